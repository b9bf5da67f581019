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
        Mhz50 = 9,

        /// <summary>
        /// Clock speed at 12.5MHz: the driver's main array clock, the FPGA's 12MHz setting
        /// </summary>
        ClockSpeed12_50MHz = Mhz12,

        /// <summary>
        /// Clock speed at 800KHz: the driver's initialization clock, the FPGA's 1MHz setting
        /// </summary>
        ClockFreq_800_KHZ = Mhz1,

        /// <summary>
        /// Clock speed at 1MHz, as the register operations name it
        /// </summary>
        freq1MHz = Mhz1,

        /// <summary>
        /// Clock speed at 65MHz: the FPGA's fastest setting, 50MHz
        /// </summary>
        ClockFreq_65_MHz = Mhz50
    }
}
