namespace qSpiApi
{
    /// <summary>
    /// The status values of a SPI API response.
    /// </summary>
    public enum spiApiResponseStatus
    {
        /// <summary>
        /// Response Success
        /// </summary>
        Success = 0x0,

        /// <summary>
        /// Response Timeout
        /// </summary>
        Timeout = 0x1,

        /// <summary>
        /// Response Command error
        /// </summary>
        CmdError = 0x2,

        /// <summary>
        /// Response OK without data
        /// </summary>
        RESPONSE_STATUS_OK_NO_DATA,

        /// <summary>
        /// Response failed
        /// </summary>
        Fail
    }
}
