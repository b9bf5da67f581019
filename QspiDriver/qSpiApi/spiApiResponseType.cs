namespace qSpiApi
{
    /// <summary>
    /// Different SPI Response types are handled "uniformly". The type is listed, and then
    /// decoding the response is mapped to a particular structure.         
    /// </summary>
    public enum spiApiResponseType
    {
        /// <summary>
        /// "No Response"
        /// </summary>
        NoResponse = 0,

        /// <summary>
        /// "Response 1"
        /// </summary>
        Response1,

        /// <summary>
        /// "Response 1b"
        /// </summary>
        Response1B,

        /// <summary>
        /// "Response 2"
        /// </summary>
        Response2,

        /// <summary>
        /// SPI data response that ends with an error status
        /// </summary>
        RESPONSE_SPI_DATA_TERMINATE_WITH_ERROR,

        /// <summary>
        /// Response that reports a size error
        /// </summary>
        RESPONSE_SIZE_ERROR,

        /// <summary>
        /// Status response printed by the caller
        /// </summary>
        PrintStatus
    }
}
