/*
 * Drives an SPI state machine in an FPGA through a bank of 24 registers, to send single commands
 * to a DUT, start page writes, reads and verifies, and issue a chip-erase instruction. Each bulk
 * operation follows the same order: it loads the parameter registers (address, page count and
 * size, byte count, dummy and bus width) and the control-register bits, then writes the
 * instruction to the command register. FpgaIsBusy, WaitForSmNotBusyStatus and
 * PollSmForOperationCompletionCheck later read completion and errors from the status register.
 * Short register commands instead run a manual sequence: chip select is driven through a pin
 * resource while the control register's transaction-type field switches between manual write and
 * manual read. ResetCommandInterface pulses the reset bits, reapplies the clock and reloads
 * default registers; the constructor, BeginWriteData, BeginVerifyData, ReadDataSetup, ChipErase
 * and WriteSpecialData call it first, and a failed poll calls it afterward.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using DataIO.Viper.DriverInterface.Driver;

namespace qSpiApi
{
    public class AlgoFpgaApi : ISpiApi
    {
        #region Private Members

        /// <summary>
        /// Register handles bound by fixed index in the constructor, from the command register at 0
        /// to the data read register at 23; every hardware access goes through these fields.
        /// </summary>
        private readonly IRegister _cmd_reg;
        private readonly IRegister _address_in_reg;
        private readonly IRegister _addrAndMode_WidthAndCntReg;
        private readonly IRegister _mode_reg;
        private readonly IRegister _clk_divisor;
        private readonly IRegister _control_reg;
        private readonly IRegister _dummyCntDataWidth;
        private readonly IRegister _spi_page_count;
        private readonly IRegister _spi_page_size;
        private readonly IRegister _status_cmd;
        private readonly IRegister _wren_cmd_reg;
        private readonly IRegister _openReg;
        private readonly IRegister _verifyExpectedReg;
        private readonly IRegister _verifyActualReg;
        private readonly IRegister _verify_address;
        private readonly IRegister _verifyStatusReg;
        private readonly IRegister _manual_direction_reg;
        private readonly IRegister _manual_data_reg;
        private readonly IRegister _status_expected;
        private readonly IRegister _status_finished_mask;
        private readonly IRegister _status_error_mask;
        private readonly IRegister _spi_read_bytes;
        private readonly IRegister _timeout;
        private readonly IRegister _data_read;
        private readonly IDutData _dutData;
        private readonly IHardwareControl _control;   // reference to the VIPER FPGA controls class
        private readonly IDut _dut;

        private ClockFrequency _clock;

        /// <summary>
        /// Shared by WaitForSmNotBusyStatus and PollSmForOperationCompletionCheck, and each of them
        /// restarts it, so overlapping calls on one instance share one clock.
        /// </summary>
        private readonly Stopwatch _timer;
        private long _sliceByteSize;      // slice size in Bytes
        private long _currentSliceOffset; // lower address of the Slice, where a Write or Verify operation starts
        /// <summary>
        /// Milliseconds passed to Thread.Sleep between register steps; the ClockSpeed setter sets
        /// it to 10, 5 or 1, so slower SPI clocks get longer pauses.
        /// </summary>
        private int _threadSleepcnt;
        private uint commandArgument;

        /// <summary>
        /// Control-register bit positions: a two-bit clock-latency field at bit 8, a two-bit
        /// transaction-type field at bit 4, and single bits for verify reset (7), verify enable
        /// (6), _smCs1Cs2SelectBit (3), state-machine reset (2), WREN (1) and read/write direction
        /// (0).
        /// </summary>
        private const int _smClockLatencyBits = 8;
        private const int _smVerifyResetBit = 7;
        private const int _smVerifyEnableBit = 6;
        private const int _smTransactionTypeCtrlBits = 4;
        private const int _smCs1Cs2SelectBit = 3;
        private const int _smResetBit = 2;
        private const int _smWrtEnableCmdBit = 1;
        private const int _smRdWrtBit = 0;
        private const int _BitCntOfOne = 1;
        private const int _BitCntOfTwo = 2;
        private const int _BitCntOfFour = 4;

        private const uint BitSet = 0x1;
        private const uint BitReset = 0x0;
        /// <summary>
        /// Values for the two-bit transaction-type field: 0 is standard page operation, 1 is manual
        /// write and 2 is manual read; the code writes BitReset to return to standard mode.
        /// </summary>
        private const uint StdPageOpMode = 0x0;
        private const uint ManualWrtMode = 0x1;
        private const uint ManualRdMode = 0x2;

        private const uint BitsSet0x1 = 0x1;
        private const uint BitsSet0x2 = 0x2;
        private const uint BitsSet0x3 = 0x3;

        private const int SingleBitTest = 0x1; // single bit mask for single bit check
        private const int ServicesBitTest = 0x3; // two bit mask check for Read, Write or Verify side-effects
        private const uint onePageOp = 0x1; // single page used for operations

        private const uint spiCoreNotBusy = 0;
        private const uint serviceNotActive = 0;
        private const uint servicesAreNotActive = 0;
        private const uint servicesNotInErrBusyState = 0;

        private const uint noServicesErrors = 0;
        /// <summary>
        /// Status register bits: bit 31 flags a verify mismatch, bits 3 and 4 (0x18) flag read,
        /// write or verify errors, and bit 2 (0x4) means the SPI core is busy.
        /// </summary>
        private const uint verifyErrorFlag = 0x80000000;
        private const uint checkForServicesErrors = 0x18;
        private const uint spiCoreIsBusy = 0x4;
        private const uint spiCoreBusyStatusBits = 0x7;
        #endregion

        #region FPGA Interface Calls

        public DataBusWidth DataWidth { get; set; }
        public DataXferMode DataMode { get; set; }
        public int DmaTimeoutMs { get; set; }

        private uint _stdWreNcommand = 0x06; // default since overridden by "Flush" API
        public uint StdWRENcommand { get { return _stdWreNcommand; } set { _stdWreNcommand = value; } }
        #endregion
        // ------------------------------------  CTOR & Clock Tests -----------------------------...

        public AlgoFpgaApi(IHardware dutHardware, IHardwareControl control, IDut dut, IDutData data)
        {
            _cmd_reg = dutHardware.GetRegister(0);
            _address_in_reg = dutHardware.GetRegister(1);                      // 32 bits
            _addrAndMode_WidthAndCntReg = dutHardware.GetRegister(2);          // 32 bits: mode - address width and count
            _mode_reg = dutHardware.GetRegister(3);                            //  3 bits mode
            _clk_divisor = dutHardware.GetRegister(4);                         // 16 bits
            _control_reg = dutHardware.GetRegister(5);                         //  4 bits
            _dummyCntDataWidth = dutHardware.GetRegister(6);                   // 32 bits
            _spi_page_count = dutHardware.GetRegister(7);                      //  9 bits
            _spi_page_size = dutHardware.GetRegister(8);                       // 16 bits
            _status_cmd = dutHardware.GetRegister(9);                          //  8 bits (command to poll for device status)
            _wren_cmd_reg = dutHardware.GetRegister(10);                       //  8 bits (command to set Write Enable bit in device status)
            _openReg = dutHardware.GetRegister(11);                            // 32 bits ----------Algo FPGA Verify --------------------
            _verifyExpectedReg = dutHardware.GetRegister(12);                  // 32 bits
            _verifyActualReg = dutHardware.GetRegister(13);                    // 32 bits
            _verify_address = dutHardware.GetRegister(14);                     //  x bits
            _verifyStatusReg = dutHardware.GetRegister(15);                    // 32 bits
            _manual_direction_reg = dutHardware.GetRegister(16);               //  8 bits -----------Algo SPI Cmd Interface Support Registers ----------------
            _manual_data_reg = dutHardware.GetRegister(17);                    // 32 bits
            _status_expected = dutHardware.GetRegister(18);                    //  x bits
            _status_finished_mask = dutHardware.GetRegister(19);               //  x bits
            _status_error_mask = dutHardware.GetRegister(20);                  //  x bits
            _spi_read_bytes = dutHardware.GetRegister(21);                     //  x bits
            _timeout = dutHardware.GetRegister(22);                            // timeout register
            _data_read = dutHardware.GetRegister(23);                          // 32 bit data read register
            _dutData = data;
            _dut = dut;
            _control = control;

            // Defaults are a one-bit SDR bus and the Mhz6 clock. ClockSpeed must be assigned
            // before ResetCommandInterface runs, because that method reads the value back and
            // reapplies it after clearing the control register.
            DataWidth = DataBusWidth.Bit1;
            DataMode = DataXferMode.Sdr;
            ClockSpeed = ClockFrequency.Mhz6;
            DmaTimeoutMs = 1000;
            _threadSleepcnt = 1;
            commandArgument = 0;   // Used when a command  uses a single Op Field > 8bits to be used for codeing (e.g. setburstWrap)
            _timer = new Stopwatch();
            ResetCommandInterface();
        }

        // Affects the SPI State Machine parameters during reads only
        private void setupSpiSmRegistersForApplyingOneCmdSeq(SQspiCommandParameters command, uint pageSize)
        {
            // Loads a one-page frame for a short command: page count 1, page size from pageSize
            // (every caller passes onePageOp, so 1) and a 4-byte read count. readDeviceRegister
            // raises the page size to 4 before its read phase.
            _spi_page_count.Write(onePageOp);
            _spi_page_size.Write(pageSize);
            _spi_read_bytes.Write(0x4);
        }

        // Affects the SPI State Machine parameters during reads only
        private void readDeviceRegister(uint instruction)
        {
            // Each 0x2500 delay is a busy-wait of 9472 µs. The later 0x4000 delay gives the read
            // phase 16384 µs.
            DelayUs(0x2500);
            ChipSelectPin(false, 1);
            DelayUs(0x2500);
            // Chip select stays low over two phases. The instruction is clocked out in manual
            // write mode, then written again in manual read mode with page size 4, so the state
            // machine reads four bytes into the data read register.
            _control_reg.WriteBitMask(ManualWrtMode, _smTransactionTypeCtrlBits, _BitCntOfTwo);
            _cmd_reg.Write(instruction);
            DelayUs(0x2500);
            _control_reg.WriteBitMask(ManualRdMode, _smTransactionTypeCtrlBits, _BitCntOfTwo);
            _spi_page_size.Write(0x4);
            _cmd_reg.Write(instruction);
            DelayUs(0x4000);

            // Raising chip select ends the SPI transaction. Setting the transaction-type field
            // back to 0 leaves the state machine in standard page mode.
            ChipSelectPin(true, 1);
            _control_reg.WriteBitMask(BitReset, _smTransactionTypeCtrlBits, _BitCntOfTwo);
        }

        private void eraseCmd()
        {
            // Runs the same manual write-then-read sequence as readDeviceRegister, with the fixed
            // instruction 0x9F, so four read bytes end up in the data read register.
            DelayUs(0x2500);
            ChipSelectPin(false, 1);
            DelayUs(0x2500);
            _control_reg.WriteBitMask(ManualWrtMode, _smTransactionTypeCtrlBits, _BitCntOfTwo);
            _cmd_reg.Write(0x9F);
            DelayUs(0x2500);
            _control_reg.WriteBitMask(ManualRdMode, _smTransactionTypeCtrlBits, _BitCntOfTwo);
            _spi_page_size.Write(0x4);
            _cmd_reg.Write(0x9F);
            DelayUs(0x4000);

            ChipSelectPin(true, 1);
            _control_reg.WriteBitMask(BitReset, _smTransactionTypeCtrlBits, _BitCntOfTwo);
        }

        private void applyReset()
        {
            // Manual write only: instruction 0xF0 is clocked out under chip select, and no read
            // phase follows.
            DelayUs(0x2500);
            ChipSelectPin(false, 1);
            DelayUs(0x2500);
            _control_reg.WriteBitMask(ManualWrtMode, _smTransactionTypeCtrlBits, _BitCntOfTwo);
            _cmd_reg.Write(0xF0);
            DelayUs(0x2500);

            ChipSelectPin(true, 1);
            _control_reg.WriteBitMask(BitReset, _smTransactionTypeCtrlBits, _BitCntOfTwo);
        }

        //-------------------------- Read and Verify specific xfer APIs ------------------------
        // Read Signature ID, Status Register, Read4ByteAddrMode, setburst
        public apiResponseDetails SendCommand(SQspiCommandParameters command, spiApiResponseType expectedResponse, bool allowTimeout = false)
        {
            // Forwards with argument 0.
            return SendCommand(command, 0, expectedResponse, allowTimeout);
        }

        // -----------------------------------------------------------------------------------------------------
        // Send to Mfg specific command (command) to device duplicating the Algo Operation supported (Read..etc).
        // -----------------------------------------------------------------------------------------------------
        public apiResponseDetails SendCommand(SQspiCommandParameters command, uint argument, spiApiResponseType expectedResponse, bool allowTimeout = false)
        {
            // Placeholder success response. ResponseData is replaced from the data read register
            // after the command runs; if the busy check returns early, the caller gets these
            // placeholder bytes with status Timeout.
            apiResponseDetails apiResponse = new apiResponseDetails
            {
                Status = spiApiResponseStatus.Success,
                ResponseData = new byte[] { 0x01, 0x02, 0x03, 0x04 },
                ResponseType = spiApiResponseType.Response1,
                ResponseTimeMs = 1
            };

            commandArgument = argument;

            Thread.Sleep(_threadSleepcnt);

            // Any of status bits 0-4 or 31 counts as busy here (see FpgaIsBusy), so a pending
            // error also blocks the command. No wait or reset is attempted.
            if (FpgaIsBusy())
            {
                Console.WriteLine("SM Busy / Error Status: 0x{0:X8}", _verifyStatusReg.Read());
                apiResponse.Status = spiApiResponseStatus.Timeout;
                return apiResponse;
            }

            Thread.Sleep(_threadSleepcnt);

            // Matching uses the exact, case-sensitive string. The four register reads share one
            // path. rd4ByteAddr also reloads the default state-machine registers afterward, which
            // sets the address byte count back to 0. resetCmd sends the 0xF0 sequence.
            switch (command.algoOpCommand)   // string identifier of command created for each specific xfer type
            {
                case "ReadSiliconSignature":
                    setupSpiSmRegistersForApplyingOneCmdSeq(command, onePageOp);
                    readDeviceRegister(command.instruction);
                    break;

                case "rdStatusReg1":
                    setupSpiSmRegistersForApplyingOneCmdSeq(command, onePageOp);
                    readDeviceRegister(command.instruction);
                    break;

                case "rdConfigReg1":
                    setupSpiSmRegistersForApplyingOneCmdSeq(command, onePageOp);
                    readDeviceRegister(command.instruction);
                    break;

                case "rdStatusReg2":
                    setupSpiSmRegistersForApplyingOneCmdSeq(command, onePageOp);
                    readDeviceRegister(command.instruction);
                    break;

                case "resetCmd":
                    setupSpiSmRegistersForApplyingOneCmdSeq(command, onePageOp);
                    applyReset();
                    break;

                case "rd4ByteAddr":
                    setupSpiSmRegistersForApplyingOneCmdSeq(command, onePageOp);
                    readDeviceRegister(command.instruction);
                    initializeSmInterface();
                    break;

                // An unrecognised algoOpCommand is not reported as an error: it sends the 0xF0
                // sequence and still returns Success.
                default:
                    setupSpiSmRegistersForApplyingOneCmdSeq(command, onePageOp);
                    applyReset();
                    break;
            }

            // ReverseEndian followed by ToArray puts the register's least significant byte first:
            // 0x11223344 becomes {0x44, 0x33, 0x22, 0x11}. The reset paths read this register as
            // well.
            apiResponse.ResponseData = ToArray(ReverseEndian(_data_read.Read()));

            return apiResponse;
        } // End SendCommand

        public bool WaitForSmNotBusyStatus(long initTimeoutMs)
        {
            // Returns true on timeout and false once the state machine is idle, the reverse of a
            // success flag. The long timeout is narrowed to int, and because polling happens every
            // _threadSleepcnt ms, the wait can run past the timeout by up to one sleep.
            int timeoutMs = (int)initTimeoutMs;
            _timer.Restart();

            while (FpgaIsBusy())
            {
                if (_timer.ElapsedMilliseconds > timeoutMs)
                    return true;
                Thread.Sleep(_threadSleepcnt);
            }

            _timer.Stop();
            return false;
        }

        // called at beginning of Write slice to transfer slice data from Host to FPGA
        public spiApiResponse BeginWriteData(SQspiCommandParameters command, long numberOfPages, long pageLength, long sliceoffset)
        {
            spiApiResponse response = new spiApiResponse { Fail = false };

            // pageLength is stored as the slice size here, while BeginVerifyData stores its
            // sliceSizeByte argument.
            _sliceByteSize = pageLength;
            _currentSliceOffset = sliceoffset;

            // The start address is pageLength × sliceoffset and the length is pageLength ×
            // numberOfPages, both truncated to 32 bits. For example, pageLength 256, sliceoffset 3
            // and 16 pages give address 0x300 and 4096 bytes.
            uint memOffSetInBytes = (uint)(pageLength * sliceoffset); // startAddress
            uint numBytesXfer = (uint)(pageLength * numberOfPages);

            // The length check runs after the slice fields are stored but before any register
            // write, so a rejected call leaves the registers as they were.
            if ((pageLength % 4) != 0)
            {
                response.Fail = true;
                response.ResponseString = string.Format("AlgoFpgaApi only supports page lengths of modulo of 4 bytes");
                return response;
            }

            // The reset clears control bits left by a previous operation, such as verify enable or
            // a manual transaction type.
            ResetCommandInterface();

            // Packs the low four bits of dummy into bits 16-19 and the low four bits of bus_Width
            // into bits 0-3. For example, dummy 8 and bus width 4 give 0x00080004.
            uint dummy_count = (0x0f0000) & (command.dummy << 16);
            dummy_count |= (0xf) & (command.bus_Width);
            _dummyCntDataWidth.Write(dummy_count);

            // address_Byte_Count is ORed into the low byte of 0x1010100; a count of 4 gives
            // 0x1010104, the value ReadDataSetup writes directly.
            _addrAndMode_WidthAndCntReg.Write(0x1010100 | command.address_Byte_Count);
            _address_in_reg.Write(memOffSetInBytes);
            _spi_page_count.Write((uint)numberOfPages);
            _spi_page_size.Write((uint)pageLength);

            _spi_read_bytes.Write(numBytesXfer);
            // Control setup for a page write: verify off, write direction, WREN sent by the state
            // machine, standard page mode. The command register is written last, after every
            // parameter, and the method returns after 2 ms without waiting for completion.
            _control_reg.WriteBitMask(BitReset, _smVerifyEnableBit, _BitCntOfOne);
            _control_reg.WriteBitMask(BitSet, _smRdWrtBit, _BitCntOfOne);           // 1 = write  0 = read
            _control_reg.WriteBitMask(BitSet, _smWrtEnableCmdBit, _BitCntOfOne);    // 1 = send WREN
            _control_reg.WriteBitMask(BitReset, _smTransactionTypeCtrlBits, _BitCntOfTwo);
            _cmd_reg.Write(command.instruction);
            Thread.Sleep(2);
            return response;
        }

        // called at beginning of Verification slice to initiate verification  on FPGA
        public spiApiResponse BeginVerifyData(SQspiCommandParameters command, long numberOfPages, long pageLength, long sliceSizeByte, long sliceoffset)
        {
            spiApiResponse response = new spiApiResponse { Fail = false };

            _sliceByteSize = sliceSizeByte;
            _currentSliceOffset = sliceoffset;

            // The start address uses sliceSizeByte × sliceoffset rather than pageLength. For
            // example, slice 2 of 4096-byte slices starts at 0x2000.
            uint memOffSetInBytes = (uint)(sliceSizeByte * sliceoffset);
            uint numBytesXfer = (uint)(pageLength * numberOfPages);

            if ((pageLength % 4) != 0)
            {
                response.Fail = true;
                response.ResponseString = string.Format("AlgoFpgaApi only supports page lengths of modulo of 4 bytes");
                return response;
            }

            ResetCommandInterface();

            uint dummy_count = (0x0f0000) & (command.dummy << 16);
            dummy_count |= (0xf) & (command.bus_Width);
            _dummyCntDataWidth.Write(dummy_count);

            _addrAndMode_WidthAndCntReg.Write(0x1010100 | command.address_Byte_Count);
            _address_in_reg.Write(memOffSetInBytes);
            _spi_page_count.Write((uint)numberOfPages);
            _spi_page_size.Write((uint)pageLength);

            _spi_read_bytes.Write(numBytesXfer);
            // Read direction plus verify enable. The WREN bit is not written, so it stays clear
            // from the reset above.
            _control_reg.WriteBitMask(BitReset, _smRdWrtBit, _BitCntOfOne);
            _control_reg.WriteBitMask(BitSet, _smVerifyEnableBit, _BitCntOfOne);
            _control_reg.WriteBitMask(BitReset, _smTransactionTypeCtrlBits, _BitCntOfTwo);
            _cmd_reg.Write(command.instruction);

            Thread.Sleep(2);
            return response;
        }

        public bool FpgaIsBusy()
        {
            // Mask 0x8000001F treats the verify flag, error bits 3-4 and the low busy bits 0-2
            // alike. A status of 0x00000004 or 0x80000000 reads as busy, while 0x00000020 reads as
            // idle.
            uint statusRegVal = _verifyStatusReg.Read();
            return (0x8000001F & statusRegVal) != 0;   // covers SPI busy and Errors
        }

        public spiApiResponse CheckSmForSuccessfulCompletionOfOperation()
        {
            spiApiResponse apiResponseData = new spiApiResponse { Fail = false };

            // One-shot check with no waiting. It fails if bit 31 is set or if either of bits 3-4
            // is set (for example 0x00000010); a status that is only busy, such as 0x4, passes.
            apiResponseData.ResponseValue = _verifyStatusReg.Read();

            if (((apiResponseData.ResponseValue & verifyErrorFlag) == verifyErrorFlag)                     // Verify Error flag
                || ((apiResponseData.ResponseValue & checkForServicesErrors) != noServicesErrors))           // Check for (1s) Read, Write or Verify errors
            {
                apiResponseData.Fail = true;
                apiResponseData.ResponseString = "SM posted an Error in Operation";
            }

            return apiResponseData;
        }

        public spiApiResponse PollSmForOperationCompletionCheck(long timeoutMs, int pollingDelay)
        {
            spiApiResponse apiResponseData = new spiApiResponse { Fail = false };

            // Each pass reads the status register. If no error bit in 0x80000018 is set and time
            // remains, the loop exits with success as soon as busy bit 2 clears. Otherwise it sets
            // Fail. Once the timeout has passed, the next read takes the failure branch even if
            // the core has just gone idle.
            _timer.Restart();

            do
            {
                apiResponseData.ResponseValue = _verifyStatusReg.Read();

                if (((apiResponseData.ResponseValue & 0x80000018) == noServicesErrors) &&     // comp only Read, Write or verify Errors
                    _timer.ElapsedMilliseconds < timeoutMs)
                {
                    if ((apiResponseData.ResponseValue & spiCoreIsBusy) == spiCoreNotBusy)
                        break;
                }
                else
                {
                    apiResponseData.Fail = true;
                    // The message says Algorithm Error when bits 3-4 are set and time out
                    // otherwise, which includes a lone bit 31. That case is rewritten below.
                    string typeOfErr = ((apiResponseData.ResponseValue & checkForServicesErrors) != noServicesErrors) ? "Algorithm Error in Verify ;" : "Polling time out;";
                    string _algoStatusRegData = String.Format(" Status Register is: 0x{0:X8}", apiResponseData.ResponseValue);
                    uint CompareReg = _data_read.Read();
                    string _compareReg = String.Format(" Compare Register is: 0x{0:X8}", CompareReg);
                    apiResponseData.ResponseString = " PollSmForOperationCompletionCheck() - " + typeOfErr + _algoStatusRegData;
                }

                // A pollingDelay of 0 is treated as 1 ms. The sleep also runs once after a
                // failure, before the loop exits.
                if (pollingDelay == 0) Thread.Sleep(1);
                else Thread.Sleep(pollingDelay);
            } while (!apiResponseData.Fail);

            // On a verify mismatch the message is replaced. The address register is scaled by 4
            // (0x100 becomes byte address 0x400), and the expected and actual words are
            // byte-swapped for display.
            if (apiResponseData.Fail && ((apiResponseData.ResponseValue & verifyErrorFlag) == verifyErrorFlag)
               )
            {
                long eccMismatchAddr = _verify_address.Read() * 4u;
                apiResponseData.ResponseString = string.Format("Verify Error @ Address: 0x{0:X8} Expected: 0x{1:X8} Actual: 0x{2:X8} ",
                    eccMismatchAddr, ReverseEndian(_verifyExpectedReg.Read()), ReverseEndian(_verifyActualReg.Read()));
            }

            // Every failure, whether a verify mismatch, an error bit or a timeout, resets the
            // interface and reloads the default registers.
            if (apiResponseData.Fail)
            {
                ResetCommandInterface();
            }

            return apiResponseData;
        }

        #region random access read Api calls
        // generic read of a contiguous memory address location of a defined range for both types of random access reads that includes burst and sequential
        public spiApiResponse ReadData(SQspiCommandParameters command, uint memoryOffSet, uint numberOfSlices, uint pageSize, byte[] data, uint timeout)
        {
            spiApiResponse response = new spiApiResponse { Fail = false };
            // Each slice counts as one page, so the transfer is numberOfSlices × pageSize bytes.
            // The operations value is only logged.
            uint numberOfPages = numberOfSlices;       // == 1

            uint numBytesXfer = (numberOfSlices * pageSize);

            // A pageSize of 0 is rejected before the division below. No register has been written
            // at this point.
            if (pageSize == 0 || (pageSize % 4) != 0)
            {
                response.Fail = true;
                response.ResponseString = "Error in expected modulo of page size";
                return response;
            }

            uint operations = numBytesXfer / pageSize;

            // There is no interface reset here, so verify enable and other control bits set by
            // ReadDataSetup stay in effect. Only direction and transaction type are forced below,
            // to read and standard page mode.
            _timeout.Write(2600000);
            _address_in_reg.Write(memoryOffSet);
            _spi_page_size.Write(pageSize);
            _spi_read_bytes.Write(numBytesXfer);

            uint dummy_count = (0x0f0000) & (command.dummy << 16);
            dummy_count |= (0xf) & (command.bus_Width);
            _dummyCntDataWidth.Write(dummy_count);

            _addrAndMode_WidthAndCntReg.Write(0x1010100 | command.address_Byte_Count);
            _control_reg.WriteBitMask(BitReset, _smRdWrtBit, _BitCntOfOne);
            Thread.Sleep(_threadSleepcnt);
            _control_reg.WriteBitMask(BitReset, _smTransactionTypeCtrlBits, _BitCntOfTwo);
            _spi_page_count.Write((uint)numberOfPages);                          // larger than 1 in non-burst only

            Console.WriteLine("  AlgoFpgaApi.ReadData() - Control Register: 0x{0:X8}", _control_reg.Read());
            Console.WriteLine("  AlgoFpgaApi.ReadData() - SM Busy / Error Status current state before applying first cmd in sub-paging loop: 0x{0:X8}", _verifyStatusReg.Read());
            Console.WriteLine("  AlgoFpgaApi.ReadData() - numberOfPages {0}", numberOfPages.ToString("X8"));
            Console.WriteLine("  AlgoFpgaApi.ReadData() - numberOfPages == (numBytesXfer / pageSize) = {0}", operations.ToString("X8"));

            // Writing the instruction starts the read. ReadFromDut then fills the caller's buffer
            // for this DUT through IDutData, and Success is returned without checking the status
            // register.
            _cmd_reg.Write(command.instruction);
            _dutData.ReadFromDut(_dut.Id, data);

            return response;
        }

        public bool ReadDataSetup(long pageSize, long sliceSizeBytes, long startSliceIndex)
        {
            // Returns true when pageSize is not a multiple of 4, but still resets and configures
            // the interface, so the caller has to act on the flag. The address byte count is fixed
            // at 4 here.
            bool modErr = false;

            _sliceByteSize = sliceSizeBytes;
            _currentSliceOffset = startSliceIndex;

            if ((pageSize % 4) != 0)
            {
                modErr = true;
            }

            ResetCommandInterface();

            _addrAndMode_WidthAndCntReg.Write(0x1010104);
            _control_reg.WriteBitMask(BitReset, _smRdWrtBit, _BitCntOfOne);
            _control_reg.WriteBitMask(BitSet, _smVerifyEnableBit, _BitCntOfOne);    // spi_vde_5  hold sm busy bit in busy until read is complete
            _control_reg.WriteBitMask(BitReset, _smTransactionTypeCtrlBits, _BitCntOfTwo);
            return modErr;
        }

        public spiApiResponse EndWriteData(long timeoutMs)
        {
            // Returns a success result without touching any register.
            spiApiResponse response = new spiApiResponse { Fail = false };
            return response;
        }

        public void SetTargetData(long dataLength, byte[] data)
        {
            // Pushes dataLength bytes to this DUT only; dataLength is narrowed to int.
            int lenDataToWrite = (int)dataLength;
            _dutData.WriteToDuts(new int[] { _dut.Id }, data, lenDataToWrite);
        }

        public spiApiResponse ReadSpecialData(long numberOfBlocks, long blockLength, byte[] data, long timeout)
        {
            //Set the page parameters to one page with a size of 1
            _spi_page_count.Write(onePageOp);
            // Uses the same manual write-then-read framing as readDeviceRegister with instruction
            // 0x9F, but paced with Thread.Sleep(1) instead of DelayUs.
            _spi_page_size.Write(0x1);
            _spi_read_bytes.Write(0x4);  //Only using 4 Bytes -- Only need 1 Byte for SiliconSignature

            //Send the read command to the algorithm
            ChipSelectPin(false, 1);
            Thread.Sleep(1);                                        // API_CSN_low

            _control_reg.WriteBitMask(ManualWrtMode, _smTransactionTypeCtrlBits, _BitCntOfTwo);
            _cmd_reg.Write(0x9F);
            Thread.Sleep(1);                                      // API_PRE_DUMMY

            _control_reg.WriteBitMask(ManualRdMode, _smTransactionTypeCtrlBits, _BitCntOfTwo);
            _spi_page_size.Write(0x4);    //Only using 4 Bytes -- Only need 1 Byte for SiliconSignature

            _cmd_reg.Write(0x9F);

            Thread.Sleep(1);                                    // API_DATA_AFTER
            ChipSelectPin(true, 1);
            _control_reg.WriteBitMask(BitReset, _smTransactionTypeCtrlBits, _BitCntOfTwo);

            //Read data packet.
            uint value = ReverseEndian(_data_read.Read());

            spiApiResponse response = new spiApiResponse { Fail = false, ResponseString = "SiliconSignature", ResponseValue = value };
            Console.WriteLine("   AlgoFpgaApi.ReadSpecialData() - ResponseString: {0}; ResponseValue: {1:X8}", response.ResponseString, response.ResponseValue);

            return response;
        }

        public spiApiResponse EndReadData(long errorTimeoutMs)
        {
            // Returns a success result without touching any register.
            spiApiResponse response = new spiApiResponse { Fail = false };
            return response;
        }

        public spiApiResponse EndReadDataEcsd(long errorTimeoutMs)
        {
            // Returns a success result without touching any register.
            spiApiResponse response = new spiApiResponse { Fail = false };
            return response;
        }

        public spiApiResponse ChipErase(SQspiCommandParameters command)
        {
            spiApiResponse response = new spiApiResponse { Fail = false };

            // Sent as a write with WREN and no address, page size or read bytes. The timeout
            // register gets 460000000, about 177 times the 2600000 default, and the method returns
            // after 2 ms without waiting.
            ResetCommandInterface();

            _address_in_reg.Write(0x00000000);
            _spi_page_count.Write(onePageOp);
            _spi_page_size.Write(0x00000000);
            _spi_read_bytes.Write(0x00000000);

            _addrAndMode_WidthAndCntReg.Write(0x1010100); // No address
            _timeout.Write(460000000);

            _control_reg.WriteBitMask(BitSet, _smRdWrtBit, _BitCntOfOne);                        // '1' is write; '0' is read
            _control_reg.WriteBitMask(BitSet, _smWrtEnableCmdBit, _BitCntOfOne);
            _control_reg.WriteBitMask(BitReset, _smTransactionTypeCtrlBits, _BitCntOfTwo);
            _cmd_reg.Write(command.instruction); // ChipErase OpCode value

            Thread.Sleep(2);

            return response;
        }

        public spiApiResponse VerifySpecialData(SQspiCommandParameters command, long numberOfPages, long pageLength, byte[] data, long timeoutMs, long sliceSizeByte, long sliceoffset)
        {
            spiApiResponse response = new spiApiResponse { Fail = false };
            // Only resets the interface and reports success.
            ResetCommandInterface();
            return response;
        }

        public void ThrowError()
        {
            // Always throws, with the DUT id in the message.
            throw new Exception(String.Format("Verify Data Error DUT: {0}", _dut.Id));
        }

        public spiApiResponse WriteSpecialData(SQspiCommandParameters command, uint numberOfPages, uint pageLength, byte[] data, uint timeoutMs)
        {
            spiApiResponse response = new spiApiResponse { Fail = false };

            ResetCommandInterface();

            // data must hold at least two bytes. data[0] becomes the high byte and data[1] the low
            // byte of a 16-bit value.
            uint xferdataUpper = (uint)data[0] << 8;
            uint xferdataLower = data[1];

            // First phase: a standard-page write of 0x06 with the state machine's own WREN bit
            // cleared, so the enable command goes out once by itself.
            _address_in_reg.Write(0x00000000);
            _spi_page_count.Write(onePageOp);
            _spi_page_size.Write(0x00000000);
            _spi_read_bytes.Write(0x00000000);
            _control_reg.WriteBitMask(BitSet, _smRdWrtBit, _BitCntOfOne);                        // '1' is write; '0' is read
            _control_reg.WriteBitMask(BitReset, _smWrtEnableCmdBit, _BitCntOfOne);
            _control_reg.WriteBitMask(BitReset, _smTransactionTypeCtrlBits, _BitCntOfTwo);   // "00" for standard write page
            _cmd_reg.Write(0x06);                              // Write Enable command
            DelayUs(0x2500);                                   // API_DATA_AFTER

            // Hook for DPS Scope
            applyScopeSignal(1);

            // Second phase: a manual write of three bytes under chip select, which matches page
            // size 3.
            _control_reg.WriteBitMask(ManualWrtMode, _smTransactionTypeCtrlBits, _BitCntOfTwo);
            _spi_page_count.Write(onePageOp);
            _spi_page_size.Write(0x00000003);

            ChipSelectPin(false, 1);
            DelayUs(0x2500);                                   // API_PRE_DUMMY

            // The instruction is shifted up 16 bits above the two data bytes. For example,
            // instruction 0x01 with data {0x12, 0x34} sends 0x011234.
            _cmd_reg.Write(command.instruction << 16 | xferdataUpper | xferdataLower);  // Send instruction appended with address
            DelayUs(0x2500);                                   // API_DATA_AFTER

            ChipSelectPin(true, 1);
            // Transaction type and direction go back to standard mode and read.
            _control_reg.WriteBitMask(BitReset, _smTransactionTypeCtrlBits, _BitCntOfTwo);
            _control_reg.WriteBitMask(BitReset, _smRdWrtBit, _BitCntOfOne);                // '1' is write; '0' is read

            Thread.Sleep(2);

            return response;
        }
        #endregion

        private byte[] GetResponseData(byte responseType)
        {
            // Returns a new zero-filled 4-byte array; responseType does not change the result.
            byte dataSetSize = 4;
            byte[] returnData = new byte[dataSetSize];
            return returnData;
        }

        public void ChipSelectPin(bool value, int CsPinCnt)
        {
            // Chip select is pin EX1 unless CsPinCnt is 2, which selects EX2. Callers pass false
            // to start a transaction and true to end it.
            var csPinResource = _control.PinResources.Find(x => x.PinName == "EX1");
            if (CsPinCnt == 2)
                csPinResource = _control.PinResources.Find(x => x.PinName == "EX2");
            csPinResource.SetPin(_dut, _control, value);
        }

        public void ResetPin(bool value)
        {
            var resetPinResource = _control.PinResources.Find(x => x.PinName == "EX5");
            resetPinResource.SetPin(_dut, _control, value);
        }

        public void ScopeSignalPin(bool value)
        {
            // The scope trigger is pin EX8, pulsed by applyScopeSignal.
            var ScopeSignalPinResource = _control.PinResources.Find(x => x.PinName == "EX8");
            ScopeSignalPinResource.SetPin(_dut, _control, value);
        }

        public void ResetCommandInterface()
        {
            // Writing 0 to the control register clears the clock-latency bits along with every
            // other bit. The saved ClockSpeed is therefore reassigned afterward to rewrite the
            // divisor and the latency field.
            ClockFrequency savedClockSpeedSetting = ClockSpeed; // because it may be set to 0 in the processing

            _control_reg.Write(0x00000000);
            Thread.Sleep(_threadSleepcnt);
            // Holds the state-machine reset and verify reset bits for 3 ms, then clears the whole
            // register to release them.
            _control_reg.WriteBitMask(BitSet, _smResetBit, _BitCntOfOne);
            _control_reg.WriteBitMask(BitSet, _smVerifyResetBit, _BitCntOfOne);
            Thread.Sleep(3);
            _control_reg.Write(BitReset);        // no bits are set.. reset de-asserted
            Thread.Sleep(_threadSleepcnt);

            ClockSpeed = savedClockSpeedSetting;
            Thread.Sleep(_threadSleepcnt);
            // Runs last, after the clock is restored, to reload the default parameter registers.
            initializeSmInterface();
        }

        public ClockFrequency ClockSpeed
        {
            get { return _clock; }
            set
            {

                // Each case writes a divisor and sets _threadSleepcnt: 10 ms for Off and Khz48,
                // which share divisor 1041; 5 ms from Mhz1 to Mhz6; 1 ms from Mhz8 up. An
                // unsupported value throws before any register write and leaves _clock unchanged.
                switch (value)
                {
                    case ClockFrequency.Off:
                    case ClockFrequency.Khz48:
                        _clk_divisor.Write(1041);
                        _threadSleepcnt = 10;
                        break;
                    case ClockFrequency.Mhz1:
                        _clk_divisor.Write(49);        //6.88Mhz/50  =  343KHz
                        _threadSleepcnt = 5;
                        break;
                    case ClockFrequency.Mhz2:
                        _clk_divisor.Write(24);        //6.88Mhz/25  =  549KHz
                        _threadSleepcnt = 5;
                        break;
                    case ClockFrequency.Mhz4:
                        _clk_divisor.Write(12);        //6.88Mhz/13  = 1.06MHz
                        _threadSleepcnt = 5;
                        break;
                    case ClockFrequency.Mhz6:
                        _clk_divisor.Write(10);        //6.88Mhz/11  = 1.25MHz
                        _threadSleepcnt = 5;
                        break;
                    case ClockFrequency.Mhz8:
                        _clk_divisor.Write(6);        //6.88Mhz/7   = 1.72MHz
                        _threadSleepcnt = 1;
                        break;
                    case ClockFrequency.Mhz12:
                        _clk_divisor.Write(3);        //6.88Mhz/4   = 3.44MHz
                        _threadSleepcnt = 1;
                        break;
                    case ClockFrequency.Mhz25:
                        _clk_divisor.Write(1);        //6.88Mhz/2   = 6.88MHz
                        _threadSleepcnt = 1;
                        break;
                    case ClockFrequency.Mhz50:
                        _clk_divisor.Write(0);        //6.88Mhz/1   = 6.88MHz
                        _threadSleepcnt = 1;
                        break;

                    default:
                        throw new ArgumentException("Unsupported Clock Speed");
                }

                // Latency is written after the divisor, and _clock is updated last, so the getter
                // reports the new speed only once both registers are set.
                setupCtrlLatencyValue(value);
                Thread.Sleep(_threadSleepcnt);
                _clock = value;
            }
        }
        public void VccPowerUp(float vccVoltage)
        {
            // The power calls pass this instance's DUT to the hardware control.
            _control.VccPowerUp(_dut, vccVoltage);
        }

        public void VioPowerUp(float vioVoltage)
        {
            _control.VioPowerUp(_dut, vioVoltage);
        }

        public void VccPowerDown()
        {
            _control.VccPowerDown(_dut);
        }

        public void VioPowerDown()
        {
            _control.VioPowerDown(_dut);
        }

        private void setupCtrlLatencyValue(ClockFrequency clkFreq)
        {
            uint ctrlLatency;
            // Two-bit latency field at bit 8: 2 at Mhz50, 1 at Mhz25, 0 at every slower setting.
            if (clkFreq == ClockFrequency.Mhz50)
                ctrlLatency = 2;
            else if (clkFreq == ClockFrequency.Mhz25)
                ctrlLatency = 1;
            else
                ctrlLatency = 0;
            _control_reg.WriteBitMask(ctrlLatency, _smClockLatencyBits, _BitCntOfTwo);
            Thread.Sleep(_threadSleepcnt);
        }

        private void initializeSmInterface()
        {
            // Initialize the state machine stimulus registers
            // ------------------------------------------------------
            _address_in_reg.Write(0x00000000);
            // Default parameters: address 0, address byte count 0, single-wire width, status-poll
            // command 0x05 and WREN 0x06, expected status 0 with fixed finished and error masks,
            // and the 2600000 timeout also used by ReadData.
            _addrAndMode_WidthAndCntReg.Write(0x1010100);
            _mode_reg.Write(0x00);
            _dummyCntDataWidth.Write(0x1); // Single wire mode
            _status_cmd.Write(0x0000005);
            _wren_cmd_reg.Write(0x0000006);
            _status_expected.Write(0x00000000);
            _status_finished_mask.Write(0xFFFFFFFE);
            _status_error_mask.Write(0xFFFFFF9F);

            _timeout.Write(2600000);

            // This is in case of only algorithm is called and this will wait for the sequencer to be ready.
            Thread.Sleep(_threadSleepcnt);
        }

        private void applyScopeSignal(int cnt)
        {
            // A cnt of 0 only drives the pin high. Otherwise it emits cnt low pulses of about 9.5
            // ms each and ends high.
            if (cnt == 0)
            {
                ScopeSignalPin(true);
            }
            for (int i = 0; i < cnt; i++)
            {
                ScopeSignalPin(false);
                DelayUs(0x2500);                             // API_DATA_AFTER
                ScopeSignalPin(true);
            }
        }

        private static uint ReverseEndian(uint val)
        {
            // Swaps byte order, so 0x11223344 becomes 0x44332211; applying it twice gives back the
            // original value.
            uint retVal = ((val & 0x000000FF) << 24) |
                          ((val & 0x0000FF00) << 8) |
                          ((val & 0x00FF0000) >> 8) |
                          ((val & 0xFF000000) >> 24);
            return retVal;
        }

        private static byte[] ToArray(uint val)
        {
            // Splits a word most significant byte first: 0x11223344 gives {0x11, 0x22, 0x33,
            // 0x44}.
            byte[] arr = new byte[4];

            arr[0] = (byte)((val >> 24) & 0xFF);
            arr[1] = (byte)((val >> 16) & 0xFF);
            arr[2] = (byte)((val >> 8) & 0xFF);
            arr[3] = (byte)(val & 0xFF);

            return arr;
        }
        #region "New methods added for improved state machine"

        private static void DelayUs(uint val)
        {
            uint temp = ((val & 0x000000FF) << 24) |
                        ((val & 0x0000FF00) << 8) |
                        ((val & 0x00FF0000) >> 8) |
                        ((val & 0xFF000000) >> 24);

            // Busy-waits on Stopwatch until val microseconds have elapsed, so 0x2500 holds the
            // thread for 9472 µs.
            for (long start = Stopwatch.GetTimestamp(); Stopwatch.GetElapsedTime(start).TotalMicroseconds < val; )
            {
                if ((val & 0x00000001) == 1)
                    temp = temp >> 2;
                else
                    temp++;
            }
        }
        #endregion
    }
}
