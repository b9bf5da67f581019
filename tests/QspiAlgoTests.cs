/*
 * Unit tests that drive qSpiAlgo through xUnit. They check that validation of erase and operation
 * settings gives the expected error codes and program flag, that the package file name and packed
 * driver id are built from default and changed settings, that comma-separated adapter and
 * part-name strings are parsed, and that Put replies to host commands. Each test builds its own
 * fresh qSpiAlgo, so no state carries between cases.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DataIO.Viper.DriverInterface.Driver;
using QSPI;
using Xunit;

namespace QspiDriver.Tests
{
    public class QspiAlgoTests
    {
        // Operation indexes of a range: 0 program, 1 read, 2 verify.
        [Theory]
        [InlineData(qSpiAlgo.EraseSelection.Selection_Required, new[] { 0, 2 }, true, new[] { 103 }, false)]
        [InlineData(qSpiAlgo.EraseSelection.Erase_Enabled, new[] { 1 }, true, new[] { 104 }, false)]
        [InlineData(qSpiAlgo.EraseSelection.Erase_Enabled, new[] { 2 }, true, new[] { 105 }, false)]
        [InlineData(qSpiAlgo.EraseSelection.Erase_Disabled, new[] { 0 }, true, new[] { 90, 106 }, true)]
        [InlineData(qSpiAlgo.EraseSelection.Erase_Disabled, new[] { 0, 2 }, false, new[] { 90 }, true)]
        [InlineData(qSpiAlgo.EraseSelection.Erase_Enabled, new[] { 0, 2 }, false, new int[0], true)]
        public void ValidateChecksTheJobsSettings(qSpiAlgo.EraseSelection erase, int[] operations, bool fails, int[] codes, bool programEnabled)
        {
            var algo = new qSpiAlgo
            {
                PerformEraseOperation = erase,
                MemoryRanges = new List<MemoryRange> { new MemoryRange { EnabledOperationIndexes = operations } }
            };
            // Validate receives this collection by ref, and the codes are compared in the order
            // they were added.
            var errors = new Collection<DriverValidationError>();

            // The row with Erase_Disabled and indexes {0, 2} expects code 90 but a false result,
            // so the return value is not just whether errors were added.
            Assert.Equal(fails, algo.Validate(ref errors));
            Assert.Equal(codes, errors.Select(e => e.Code));
            Assert.Equal(programEnabled, algo.IsProgramOperationEnabled);
        }

        [Fact]
        public void CatalogIdentityIsBuiltFromTheDriversSettings()
        {
            var algo = new qSpiAlgo();

            Assert.Equal("L44849_T150_V1_CYP_S25FL256S_NF_00_WSON8.algpkg", algo.CreateAlgoFileName());
            // Flavor 3 inserts an _F3_ segment after V1.
            algo.AlgoFlavor = 3;
            Assert.Equal("L44849_T150_V1_F3_CYP_S25FL256S_NF_00_WSON8.algpkg", algo.CreateAlgoFileName());
            // The same numbers as in the file name are packed by shifts, e.g. flavor 3 << 8 adds
            // 768.
            Assert.Equal((44849UL << 40) + (1UL << 32) + (150UL << 20) + (3UL << 8), algo.DriverId);
            // In this input, only the six-digit all-numeric entries survive.
            Assert.Equal(new uint[] { 120104, 320104 }, algo.CreateAdapterListFromAdapterString("120104,12010,1201045,12O104,320104"));
            Assert.Empty(algo.CreateAdapterListFromAdapterString(""));
            Assert.Equal(new[] { "S25FL256S-NF-00", "S25FL256S-NF-01" }, algo.CreatePartNamesListFromPartNamesString("S25FL256S-NF-00,S25FL256S-NF-01"));
            Assert.Empty(algo.CreatePartNamesListFromPartNamesString(null));
        }

        [Theory]
        [InlineData("algo_read", "ok")]
        [InlineData("algo_lfm", "ok")]
        [InlineData("algo_erase", "unknown command")]
        public void PutAnswersTheHostsCommands(string command, string answer)
        {
            // Both read and lfm commands answer "ok", and any other command here answers "unknown
            // command".
            Assert.Equal(answer, new qSpiAlgo().Put(command));
        }
    }
}
