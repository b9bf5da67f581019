/*
 * Runs the driver's jobs through the example's HostSequence against a fresh SimulatedDut for each
 * test and the one process-wide MainboardInterposer, then checks the flash bytes, chip registers,
 * opcodes and the JobResult codes and messages. Most tests set PerformEraseOperation and then call
 * Program, Verify or Read. A few skip the host: they build AlgoFpgaApi directly, or wrap it in a
 * DispatchProxy that fails one chosen register read or keeps the busy bit set, and run a Pre- or
 * PostRegion register operation on its own. Because the interposer is shared, the constructor
 * clears its per-test lists and the tests run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using AlgoFoundation;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Viper.Fpga;
using QSPI;
using QSPI.StdOperations;
using QspiHost;
using qSpiApi;
using ViperExceptions;
using ViperStubs;
using Xunit;

// The simulated interposer is one object for the process: the jobs run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QspiDriver.Tests
{
    /// <summary>
    /// The driver's jobs, run by the example's host sequence on the simulated DUT, and the FPGA API steps they rest on.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// One instance for the whole process, so pins opened, settings added or displays set by
        /// one test would carry into the next without the clearing in the constructor.
        /// </summary>
        private static readonly MainboardInterposer Interposer = MainboardInterposer.Instance;
        /// <summary>
        /// A new simulated DUT per test, so each test starts with all-0xFF flash, zero register
        /// bytes and the default four ID bytes.
        /// </summary>
        private readonly SimulatedDut _dut = new SimulatedDut(1);
        private readonly HostSequence _host;

        public JobTests()
        {
            // Vcc and Vio are not cleared; the power test reads them only after its own job has
            // written them.
            Interposer.OpenPins.Clear();
            Interposer.DutSpecificRegisterSettings.Clear();
            Interposer.DutDisplays.Clear();
            _host = new HostSequence(_dut);
        }

        /// <summary>
        /// Byte i is (i*7+3) mod 256, for example 3, 10, 17 for i = 0, 1, 2; since 7 is odd, the
        /// 256 bytes of one page all differ, and the pattern repeats only every 256 bytes.
        /// </summary>
        private static byte[] Image(int length)
        {
            return Enumerable.Range(0, length).Select(i => (byte)(i * 7 + 3)).ToArray();
        }

        private bool ChipIsBlankFrom(int address)
        {
            // IndexOfAnyExcept gives -1 when every byte from the address to the end of the flash
            // is 0xFF.
            return _dut.Flash.AsSpan(address).IndexOfAnyExcept((byte)0xFF) < 0;
        }

        [Fact]
        public void ProgramWithEraseLeavesOnlyTheImageOnANonBlankChip()
        {
            byte[] image = Image(600);
            // Zeroing the first 8 KiB and one byte at 0x1000000, beyond the first 16 MiB, means
            // only an erase of the whole chip can leave it blank after the image.
            Array.Clear(_dut.Flash, 0, 8192);
            _dut.Flash[0x1000000] = 0x12;
            _host.Set("PerformEraseOperation", "Erase_Enabled");

            JobResult result = _host.Program(image);

            Assert.True(result.Passed, result.Message);
            Assert.Equal(image, _dut.Flash.Take(600));
            // Bytes 600 onward, including the rest of the third 256-byte page, must still read
            // 0xFF.
            Assert.True(ChipIsBlankFrom(600));
        }

        [Fact]
        public void ProgramWithoutEraseFailsWhereNorFlashCannotRaiseABit()
        {
            // Flash can only clear bits, so programming 0x5A over 0x00 at 0x105 leaves 0x00; the
            // verify compares 4-byte words, so the failure is reported at 0x104 with bytes 5A 00
            // 5A 5A.
            _dut.Flash[0x105] = 0x00;
            _host.Set("PerformEraseOperation", "Erase_Disabled");

            JobResult result = _host.Program(Enumerable.Repeat((byte)0x5A, 512).ToArray());

            Assert.Equal(new[] { 90 }, result.Errors.Select(e => e.Code));
            Assert.Equal(ErrorCodes.DeviceNotSet, result.Code);
            Assert.Contains("Verify Error @ Address: 0x00000104 Expected: 0x5A5A5A5A Actual: 0x5A005A5A", result.Message);
        }

        [Fact]
        public void VerifyPassesOnAMatchAndFailsAtAChangedByte()
        {
            byte[] image = Image(1024);
            image.CopyTo(_dut.Flash, 0);
            _host.Set("PerformEraseOperation", "Erase_Disabled");

            Assert.True(_host.Verify(image).Passed);
            // The word at 0x2A0 holds image bytes 672 to 675: 0x63, 0x6A (673*7+3 = 4714, mod 256
            // = 106), 0x71 and 0x78. Zeroing 0x2A1 changes the second byte, which gives the
            // expected and actual values below, printed in address order.
            _dut.Flash[0x2A1] = 0x00;
            JobResult result = _host.Verify(image);

            Assert.Equal(ErrorCodes.DeviceNotSet, result.Code);
            Assert.Contains("Verify Error @ Address: 0x000002A0 Expected: 0x636A7178 Actual: 0x63007178", result.Message);
        }

        [Fact]
        public void ReadGivesTheChipsBytesWhateverItsRegisterBits()
        {
            byte[] image = Image(3 * 256);
            image.CopyTo(_dut.Flash, 0);
            // 0x1C sets bits 2 to 4 of Status Register 1, the bits the register operations below
            // compare against the settings; a read must not depend on them.
            _dut.StatusRegister1 = 0x1C;
            _host.Set("PerformEraseOperation", "Erase_Disabled");

            JobResult result = _host.Read(3);

            Assert.True(result.Passed, result.Message);
            // Read(3) returns 768 bytes, three pages of 256 at the default page size, read with
            // the single-I/O opcode 0x13 while quad mode is off.
            Assert.Equal(image, result.Data);
            Assert.Equal(0x13u, _dut.LastReadOpcode);

            _host.Set("PageSize", "6");
            result = _host.Read(3);
            Assert.Equal(ErrorCodes.ReadDataInvalid, result.Code);
            Assert.Equal("DUT 1: Error in expected modulo of page size", result.Message);
        }

        [Fact]
        public void ProgramWritesTheRegisterSettingsAndQuadModeUsesTheQuadOpcodes()
        {
            _host.Set("PerformEraseOperation", "Erase_Enabled");
            _host.Set("SRWDSelectionConfiguration", "SRWDEnabled");
            _host.Set("BP2_BP0_SelectionConfiguration", "BP2_BP0__011");
            _host.Set("LC1_LC0_SelectionConfiguration", "LC1_LC0__10");
            _host.Set("QuadModeSelectionConfiguration", "QuadModeEnabled");

            JobResult result = _host.Program(Image(256));

            Assert.True(result.Passed, result.Message);
            // SRWD is bit 7 and BP2..BP0 = 011 sits in bits 4..2, so Status Register 1 is 0x80 +
            // 0x0C = 0x8C; in Configuration Register 1, latency code 10 in bits 7..6 gives 0x80
            // and the quad bit 1 gives 0x02, 0x82 together.
            Assert.Equal(0x8C, _dut.StatusRegister1);
            Assert.Equal(0x82, _dut.ConfigurationRegister1);
            // With quad mode on, programming uses 4QPP (0x34) and the verify read uses 4QOR (0x6C)
            // from the command table.
            Assert.Equal(0x34u, _dut.LastProgramOpcode);
            Assert.Equal(0x6Cu, _dut.LastReadOpcode);
        }

        [Fact]
        public void VerifyFailsWhenTheChipsRegisterBitsDifferFromTheSettings()
        {
            // 0x0C sets BP1 and BP0, while the default settings ask for 0x00, so even a Verify of
            // an empty image fails on the register check.
            _dut.StatusRegister1 = 0x0C;
            _host.Set("PerformEraseOperation", "Erase_Disabled");

            JobResult result = _host.Verify(new byte[0]);

            Assert.Equal(ErrorCodes.DeviceNotSet, result.Code);
            Assert.Equal("DUT 1:  Status Register Data Expected: 0x00; Read from device: 0x0C;", result.Message);
        }

        /// <summary>
        /// The FPGA API on the DUT, but for one register read that answers with a Fail status.
        /// </summary>
        public class FailedRegisterRead : DispatchProxy
        {
            public ISpiApi Api { get; set; }

            public string FailedCommand { get; set; }

            public int ReadsBefore { get; set; }

            /// <summary>
            /// Sets the busy bit in every Status Register 1 read, as a chip that stays busy.
            /// </summary>
            public bool StaysBusy { get; set; }

            protected override object Invoke(MethodInfo method, object[] args)
            {
                // Each call reaches the real AlgoFpgaApi first; only the response object it
                // returns is changed afterwards.
                object result = method.Invoke(Api, args);
                if (result is apiResponseDetails response)
                {
                    // Methods returning apiResponseDetails are taken to carry the command as their
                    // first argument, and the command's name selects the failure.
                    string command = ((SQspiCommandParameters)args[0]).algoOpCommand;
                    // The decrement runs only for the chosen command and compares the old value.
                    // With ReadsBefore 1, the first matching read passes (1 becomes 0), the second
                    // fails (0 becomes -1) and later ones pass, so exactly one read fails.
                    if (command == FailedCommand && ReadsBefore-- == 0)
                    {
                        response.Status = spiApiResponseStatus.Fail;
                    }

                    if (StaysBusy && command == "rdStatusReg1")
                    {
                        // Bit 0 of Status Register 1 is the chip's write-in-progress bit, so every
                        // poll sees the chip as busy.
                        response.ResponseData[0] |= 0x01;
                    }
                }

                return result;
            }
        }

        [Theory]
        [InlineData(false, "rdStatusReg1", 1, "DUT 1: Expected: 0x0C; Read from device: 0xFF;")]
        [InlineData(false, "rdConfigReg1", 0, "DUT 1: Expected: 0x02; Read from device: 0xFF;")]
        [InlineData(true, "rdStatusReg1", 0, "DUT 1 - Expected: 0x0C; Read from device: 0xFF;")]
        public void AFailedRegisterReadFailsTheRegisterVerify(bool postRegion, string failedCommand, int readsBefore, string message)
        {
            // In the post-region case the chip and the read-back image are seeded with the
            // settings, so only the injected failed read can fail the verify; the pre-region case
            // starts from a chip whose registers are zero.
            IRun operation = RegisterOperation(postRegion, postRegion, failedCommand, readsBefore, false);
            var exception = Assert.Throws<ViperException>(() => operation.Run());

            Assert.Equal(ErrorCodes.ProgramVerifyError, exception.Code);
            // The failed read shows as 0xFF in the message; the pre- and post-region operations
            // write the DUT prefix differently, and Trim drops any whitespace around the text.
            Assert.Equal(message, exception.Message.Trim());
        }

        [Theory]
        [InlineData(false, "DUT: 1 Configuration Byte Programming Error")]
        [InlineData(true, "DUT 1: Configuration Byte Programming Error")]
        public void AChipThatStaysBusyFailsTheRegisterWriteWhenItsTimeoutInMillisecondsIsOver(bool postRegion, string message)
        {
            // No read fails here; the proxy only keeps the busy bit set, so the operation can end
            // only when its wait for the chip times out.
            IRun operation = RegisterOperation(postRegion, false, null, 0, true);
            var timer = System.Diagnostics.Stopwatch.StartNew();
            var exception = Assert.Throws<ViperException>(() => operation.Run());

            Assert.Equal(ErrorCodes.ProgramVerifyError, exception.Code);
            Assert.Equal(message, exception.Message.Trim());
            // WriteRegisterTimeoutMs is 10, so the failure must come after at least 10 ms and well
            // before 5 s; a timeout counted in seconds would pass the upper bound.
            Assert.InRange(timer.ElapsedMilliseconds, 10, 5000);
        }

        /// <summary>
        /// The Pre- or PostRegion register operation for Status 0x0C and Configuration 0x02, on the DUT's API as the proxy changes it.
        /// </summary>
        private IRun RegisterOperation(bool postRegion, bool chipHoldsTheSettings, string failedCommand, int readsBefore, bool staysBusy)
        {
            var api = DispatchProxy.Create<ISpiApi, FailedRegisterRead>();
            // The proxy object both implements ISpiApi and is a FailedRegisterRead, so the cast
            // reaches its properties.
            var failure = (FailedRegisterRead)api;
            failure.Api = new AlgoFpgaApi(_dut, Interposer, _dut, _dut);
            failure.FailedCommand = failedCommand;
            failure.ReadsBefore = readsBefore;
            failure.StaysBusy = staysBusy;
            var settings = new stdSpiAlgorithmSettings { DutId = 1, IsProgramOperationEnabled = true, MainArrayProcessingCompleted = true, WriteRegisterTimeoutMs = 10 };
            var registers = new ConfigurationDataArray();
            registers.Init();
            // The masks 0x1C for Status Register 1 and 0x02 for Configuration Register 1 cover
            // exactly the set bits of 0x0C and 0x02; no bit of Status Register 2 is owned.
            registers.ConfigDataMask = new byte[] { 0x1C, 0x02, 0x00 };
            // Pre- and post-program values are one array object, so both operations expect the
            // same bytes.
            registers.PrePrgConfiguratonData = registers.PostPrgConfiguratonData = new byte[] { 0x0C, 0x02, 0x00 };
            if (chipHoldsTheSettings)
            {
                registers.DutConfigData = new byte[] { 0x0C, 0x02, 0x00 };
                _dut.StatusRegister1 = 0x0C;
                _dut.ConfigurationRegister1 = 0x02;
            }

            return postRegion ? new PostRegionProgVerifyOperation(api, settings, registers) : new PreRegionProgramOperation(api, settings, registers);
        }

        [Fact]
        public void TheFourByteAddressCommandSendsItsOwnInstructionNotAReset()
        {
            var api = new AlgoFpgaApi(_dut, Interposer, _dut, _dut);

            // Only register 0, the simulated DUT's command register, is checked: it must hold the
            // read opcode 0x13.
            api.SendCommand(Algo_Commands.rd4ByteAddr, 0, spiApiResponseType.RESPONSE_SIZE_ERROR);

            Assert.Equal(0x13u, _dut.GetRegister(0).Read());
        }

        [Fact]
        public void ARegisterReadWaitsItsMicrosecondDelaysBetweenThePinAndRegisterSteps()
        {
            var api = new AlgoFpgaApi(_dut, Interposer, _dut, _dut);
            _dut.StatusRegister1 = 0x1C;
            var timer = System.Diagnostics.Stopwatch.StartNew();

            apiResponseDetails response = api.SendCommand(Algo_Commands.rdStatusReg1, spiApiResponseType.PrintStatus);

            Assert.Equal(0x1C, response.ResponseData[0]);
            // The lower bound is 3 * 0x2500 + 0x4000 = 28416 + 16384 = 44800 microseconds, about
            // 45 ms, for a single register read.
            Assert.True(timer.Elapsed.TotalMicroseconds >= 3 * 0x2500 + 0x4000, timer.Elapsed.ToString());
        }

        [Fact]
        public void AnotherPartsIdFailsTheJobUnlessOnlyLogged()
        {
            // This ID differs from the expected bytes in its first two bytes. The default
            // simulated ID passes in the other tests, although its fourth byte is not the 0x00 the
            // message shows as expected.
            _dut.ChipId = new byte[] { 0xEF, 0x40, 0x19, 0x00 };
            _host.Set("PerformEraseOperation", "Erase_Disabled");

            JobResult result = _host.Read(1);

            Assert.Equal(ErrorCodes.TypeNotSupported, result.Code);
            Assert.Equal("DUT 1: Expected: 0x01; 0x02; 0x19; 0x00; Read from device: 0xEF; 0x40; 0x19; 0x00;", result.Message);
            // With the mismatch not treated as an error, the same read passes.
            _host.Set("ErrorOutOnEID_MisCompare", "false");
            Assert.True(_host.Read(1).Passed);
        }

        [Fact]
        public void AnOpenPinFailsTheContinuityCheck()
        {
            // Both pins are open, but the message lists only DATA1, so CMD is not among the pins
            // the check reports.
            Interposer.OpenPins.Add("DATA1");
            Interposer.OpenPins.Add("CMD");
            _host.Set("PerformEraseOperation", "Erase_Disabled");

            JobResult result = _host.Read(1);

            Assert.Equal(ErrorCodes.HwContinuityError, result.Code);
            Assert.Equal("DUT 1 Continuity FAIL, on following pins:" + Environment.NewLine + "    DUT 1: DATA1", result.Message);
            Assert.Equal(DutState.Fail, Interposer.DutDisplays[1]);
        }

        [Fact]
        public void TheDutsOwnSwitchSettingIsWrittenToItsRegister()
        {
            // Two settings for DUTs 1 and 2 at different offsets; only the entry whose DutID
            // matches the simulated DUT's id 1 reaches a register.
            Interposer.DutSpecificRegisterSettings.Add(new DutSpecificRegisterSetting { DutID = 1, DutSpecificAddressOffset = 40, RegisterValue = 0x5A });
            Interposer.DutSpecificRegisterSettings.Add(new DutSpecificRegisterSetting { DutID = 2, DutSpecificAddressOffset = 41, RegisterValue = 0xA5 });
            _host.Set("PerformEraseOperation", "Erase_Disabled");

            Assert.True(_host.Read(1).Passed);
            Assert.Equal(0x5Au, _dut.GetRegister(40).Read());
            Assert.Equal(0u, _dut.GetRegister(41).Read());
        }

        [Fact]
        public void PowerUpSetsTheSupplyVoltagesAndPowerDownRemovesThem()
        {
            var console = new StringWriter();
            TextWriter standardOutput = Console.Out;
            // The interposer stub reports supplies only as console lines, so standard output is
            // captured, then restored in finally even if the job throws.
            Console.SetOut(console);
            _host.Set("PerformEraseOperation", "Erase_Disabled");
            _host.Set("VccVoltage", "V18");
            try
            {
                Assert.True(_host.Read(1).Passed);
            }
            finally
            {
                Console.SetOut(standardOutput);
            }

            string[] supplies = console.ToString().Split(Environment.NewLine).Where(line => line.StartsWith("DUT 1: V")).ToArray();
            // V18 gives Vcc 1.80 V, Vio keeps its default 3.30 V, and power-down takes both to 0,
            // Vcc first.
            Assert.Equal(new[] { "DUT 1: Vcc 1.80 V", "DUT 1: Vio 3.30 V", "DUT 1: Vcc 0.00 V", "DUT 1: Vio 0.00 V" }, supplies);
            Assert.Equal(0f, Interposer.Vcc[1]);
            Assert.Equal(0f, Interposer.Vio[1]);
        }

        [Fact]
        public void AJobWithInvalidSettingsLeavesTheChipAlone()
        {
            // Unlike the other job tests, PerformEraseOperation is never set here, and validation
            // reports error 103 alone.
            JobResult result = _host.Program(Image(256));

            Assert.Equal(new[] { 103 }, result.Errors.Select(e => e.Code));
            Assert.False(result.Passed);
            Assert.True(ChipIsBlankFrom(0));
            // Register 5 is the simulated DUT's control register; 0 shows that no transaction was
            // ever set up.
            Assert.Equal(0u, _dut.GetRegister(5).Read());
        }

        [Fact]
        public void TheCatalogIdentityNamesThePackageAdaptersPartsPinsAndImage()
        {
            string identity = _host.CatalogIdentity();

            Assert.Contains("L44849_T150_V1_CYP_S25FL256S_NF_00_WSON8.algpkg", identity);
            Assert.Contains("0x00AF310109600000", identity);
            Assert.Contains("120104, 320104", identity);
            Assert.Contains("S25FL256S-NF-00", identity);
            Assert.Contains("CLK, CMD, DATA0, DATA1, DATA2, DATA3", identity);
            Assert.Contains("0 bytes", identity);
        }
    }
}
