namespace qSpiApi
{
    /// <summary>
    /// The S25FL256S command table. Each command's algoOpCommand is the name
    /// that AlgoFpgaApi.SendCommand and the operations know it by.
    /// </summary>
    public static class Algo_Commands
    {
        /// <summary>
        /// RDID: Read Identification (manufacturer, interface and density bytes).
        /// </summary>
        public static readonly SQspiCommandParameters ReadSiliconSignature = new SQspiCommandParameters("ReadSiliconSignature", 0x9F, 0, 0, 0, 1, 0);

        /// <summary>
        /// RDSR1: Read Status Register 1.
        /// </summary>
        public static readonly SQspiCommandParameters rdStatusReg1 = new SQspiCommandParameters("rdStatusReg1", 0x05, 0, 0, 0, 1, 0);

        /// <summary>
        /// RDCR: Read Configuration Register 1.
        /// </summary>
        public static readonly SQspiCommandParameters rdConfigReg1 = new SQspiCommandParameters("rdConfigReg1", 0x35, 0, 0, 0, 1, 0);

        /// <summary>
        /// RDSR2: Read Status Register 2.
        /// </summary>
        public static readonly SQspiCommandParameters rdStatusReg2 = new SQspiCommandParameters("rdStatusReg2", 0x07, 0, 0, 0, 1, 0);

        /// <summary>
        /// WRR: Write Registers (Status Register 1, then Configuration Register 1).
        /// </summary>
        public static readonly SQspiCommandParameters wrtConfigReg = new SQspiCommandParameters("wrtConfigReg", 0x01, 0, 0, 0, 1, 0);

        /// <summary>
        /// BE: Bulk Erase of the whole array.
        /// </summary>
        public static readonly SQspiCommandParameters chipErase = new SQspiCommandParameters("chipErase", 0x60, 0, 0, 0, 1, 0);

        /// <summary>
        /// 4READ: Read with a 4-byte address.
        /// </summary>
        public static readonly SQspiCommandParameters rd4ByteAddr = new SQspiCommandParameters("rd4ByteAddr", 0x13, 4, 0, 0, 1, 0);

        /// <summary>
        /// 4QOR: Quad Output Read with a 4-byte address and 8 dummy cycles.
        /// </summary>
        public static readonly SQspiCommandParameters rdQuad4ByteAddr = new SQspiCommandParameters("rdQuad4ByteAddr", 0x6C, 4, 0, 8, 4, 0);

        /// <summary>
        /// 4PP: Page Program with a 4-byte address.
        /// </summary>
        public static readonly SQspiCommandParameters pagePrg4ByteAddr = new SQspiCommandParameters("pagePrg4ByteAddr", 0x12, 4, 0, 0, 1, 0);

        /// <summary>
        /// 4QPP: Quad Page Program with a 4-byte address.
        /// </summary>
        public static readonly SQspiCommandParameters pagePrgQuad4ByteAddr = new SQspiCommandParameters("pagePrgQuad4ByteAddr", 0x34, 4, 0, 0, 4, 0);
    }
}
