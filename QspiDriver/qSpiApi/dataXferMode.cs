namespace qSpiApi
{
    /// <summary>
    /// The different data transfer modes.
    /// </summary>
    public enum DataXferMode
    {
        /// <summary>
        /// Single Data Rate Mode (SDR) - One bit on rising and one bit on falling
        /// </summary>
        Sdr = 0,

        /// <summary>
        /// Dual Data Rate Mode (DDR) - Two bits on rising and two bits on falling.
        /// </summary>
        Ddr = 1,

        /// <summary>
        /// Standard SPI mode, as the driver names Single Data Rate Mode
        /// </summary>
        StandardSPI = Sdr
    }
}
