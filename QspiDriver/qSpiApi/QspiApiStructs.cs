/*
 * Parameters for one SPI command: SendCommand matches on algoOpCommand, and the other fields
 * supply the instruction and the values packed into the parameter registers.
 */
namespace qSpiApi
{
    public struct SQspiCommandParameters
    {
        public string algoOpCommand;
        public uint instruction; //ins_Code
        public uint address_Byte_Count;
        public uint mode;
        public uint dummy;
        public uint bus_Width;
        public uint CfgReg1depndnce;

        /// <summary>
        /// Assigns the seven arguments to the fields in declaration order.
        /// </summary>
        public SQspiCommandParameters(string a, uint b, uint c, uint d, uint e, uint f, uint g)
        {
            algoOpCommand = a;
            instruction = b;
            address_Byte_Count = c;
            mode = d;
            dummy = e;
            bus_Width = f;
            CfgReg1depndnce = g;
        }
    }
}
