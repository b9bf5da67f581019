/*
 * Prints a time-stamp line, then writes the text GetDataForTable returns for two register table
 * names. GetDataForTable always returns an empty string.
 */
using System;

namespace QSPI
{
    class GeneratedPropertyClass
    {
        public static void main(string[] args)
        {
            Console.WriteLine("String Generation Time Stamp:, file modification time is: " + "5/9/2018 12:36:02 PM");
            Console.Write(GetDataForTable("Configuration_Register"));
            Console.Write(GetDataForTable("Block_Protection_Register"));
        }

        private static string GetDataForTable(string table)
        {
            String dataForTableString = "";
            return dataForTableString;
        }
    }
}
