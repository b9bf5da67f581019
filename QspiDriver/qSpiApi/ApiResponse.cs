/*
 * Result holders: apiResponseDetails carries SendCommand's status and four data bytes, and
 * spiApiResponse carries a fail flag, a register value and a message.
 */
namespace qSpiApi
{
    public class apiResponseDetails
    {
        public spiApiResponseStatus Status { get; set; }
        public spiApiResponseType ResponseType { get; set; }
        public byte[] ResponseData { get; set; }
        public long ResponseTimeMs { get; set; }
    }

    public class spiApiResponse
    {
        public bool Fail { get; set; }
        public uint ResponseValue { get; set; }
        public string ResponseString { get; set; }
    }
}
