namespace qSpiApi
{
    /// <summary>
    /// Clock frequencies are stored as a enumeration.
    /// </summary>
    public enum ClockFrequency
    {
        /// <summary>
        /// Clock signal is Off
        /// </summary>
        Off = 0,

        /// <summary>
        /// Clock speed at 48KHz
        /// </summary>
        Khz48 = 1,

        /// <summary>
        /// Clock speed at 1MHz
        /// </summary>
        Mhz1 = 2,

        /// <summary>
        /// Clock speed at 2MHz
        /// </summary>
        Mhz2 = 3,

        /// <summary>
        /// Clock speed at 4MHz
        /// </summary>
        Mhz4 = 4,

        /// <summary>
        /// Clock speed at 6MHz
        /// </summary>
        Mhz6 = 5,

        /// <summary>
        /// Clock speed at 8MHz
        /// </summary>
        Mhz8 = 6,

        /// <summary>
        /// Clock speed at 12MHz
        /// </summary>
        Mhz12 = 7,

        /// <summary>
        /// Clock speed at 25MHz
        /// </summary>
        Mhz25 = 8,

        /// <summary>
        /// Clock speed at 50MHz
        /// </summary>
        Mhz50 = 9
    }
}
