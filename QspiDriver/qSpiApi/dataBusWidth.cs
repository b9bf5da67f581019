namespace qSpiApi
{
    /// <summary>
    /// Data bus widths are stored as a enumeration.
    /// </summary>
    public enum DataBusWidth
    {
        /// <summary>
        /// Data bus with 1
        /// </summary>
        Bit1 = 1,

        /// <summary>
        /// Data bus with 2
        /// </summary>
        Bit2 = 2,

        /// <summary>
        /// Data bus with 4
        /// </summary>
        Bit4 = 4,

        /// <summary>
        /// Data bus with 8
        /// </summary>
        Bit8 = 8
    }
}
