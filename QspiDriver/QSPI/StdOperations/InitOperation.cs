/*
 * Brings a device into a known state and reads its identity and two registers. Run clears three
 * per-run flags in the settings, drops the SPI clock to the 800 kHz setting, resets the command
 * interface and waits 10 ms before any command. It then checks the silicon signature against the
 * expected chip ID and reads Status Register 1 and Configuration Register 1 into DutConfigData
 * slots 0 and 1 of the configuration array given to the constructor. Each step reports failure as
 * a true return and adds its text to _err. Run then either logs the failure or throws, depending
 * on ErrorOutOnEID_MisCompare.
 */
namespace QSPI.StdOperations
{
    using DataIO.Logger;
    using DataIO.Viper.DriverInterface.Driver;
    using qSpiApi;
    using qSpiAlgoCmds = qSpiApi.Algo_Commands;
    using System;
    using System.Linq;
    using AlgoFoundation;
    using ViperExceptions;

    [Serializable]
    public class InitOperation : IRun
    {
        #region Private Data
        /// <summary>
        /// Failure text, reset to null at each Run. verifyChipId assigns it and the register reads
        /// append to it; appending works from null because C# string concatenation treats null as
        /// empty.
        /// </summary>
        private string _err;
        private readonly ISpiApi _api;
        /// <summary>
        /// Source of the expected chip ID, the error policy and the DUT ID; Run also clears three
        /// of its flags.
        /// </summary>
        private stdSpiAlgorithmSettings _parms;
        /// <summary>
        /// Receives the register bytes read here: slot 0 for Status Register 1, slot 1 for
        /// Configuration Register 1, slot 2 for Status Register 2.
        /// </summary>
        private ConfigurationDataArray _configRegDat;
        #endregion

        #region Public Properties

        public bool Optional => false;
        private bool _enabled = true;

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public string Name => "DUT Initialization and Read Configuration Data";
        public bool ModifiesDevice => true;
        public bool RunSerial => true;
        #endregion

        #region Constructors
        public InitOperation(ISpiApi api, stdSpiAlgorithmSettings parms, ConfigurationDataArray configRegDat)
        {
            _api = api;
            _parms = parms;
            _configRegDat = configRegDat;
            _err = null;
        }

        #endregion

        public void Run()
        {
            bool err = false;
            _err = null;
            // These flags are cleared before any device access, so they are already false even if
            // Run later throws.
            _parms.MainArrayProcessingCompleted = false;
            _parms.QuadModeOperationsEnabled = false;
            _parms.IsFailed_CheckWorkAroundFlag = false;

            // The clock is lowered and the interface reset before the first command, and the 10 ms
            // sleep separates the reset from that command.
            _api.ClockSpeed = ClockFrequency.ClockFreq_800_KHZ;
            _api.ResetCommandInterface();
            System.Threading.Thread.Sleep(10);

            // The results are combined with |= rather than ||, so both register reads still run
            // and fill DutConfigData when the signature check has already failed.
            err = verifyChipId();
            err |= rdStatReg1();
            err |= rdCfgReg1();
            // A failed read shows 0xFF here, while a read that returned no data shows whatever the
            // slot already held.
            Console.WriteLine(string.Format("ALG: Status and Configuration Data: 0x{0:X2}; 0x{1:X2} ", _configRegDat.DutConfigData[0], _configRegDat.DutConfigData[1]));
            // With ErrorOutOnEID_MisCompare false, any failure, including a register read error,
            // is only printed and logged, and Run returns normally.
            if (err && !_parms.ErrorOutOnEID_MisCompare)
            {
                Console.WriteLine("EEID Error Ignored; {0}", _err);
                Logger.Info(" qSpiAlgo.InitOperation.Run() - EEID Error Ignored: {0}", _err);

            }
            // Otherwise the same failure aborts the operation with a ViperException carrying the
            // DUT ID and the collected _err text.
            if(err && _parms.ErrorOutOnEID_MisCompare)
            {
                throw new ViperException(ErrorCodes.TypeNotSupported, " DUT " + _parms.DutId + ": " + _err);
            }
        }

        #region Private Methods 

        /// <summary>
        /// Returns true on failure. It compares the first four signature bytes with _parms.ChipId,
        /// where an expected byte of zero matches anything. For example, expected {0x12, 0x00,
        /// 0x34, 0x56} against read {0x12, 0x99, 0x34, 0x56} passes because byte 1 is skipped.
        /// </summary>
        private bool verifyChipId()
        {
            bool ret = false;

            byte[] expectedChipId = { _parms.ChipId[0], _parms.ChipId[1], _parms.ChipId[2], _parms.ChipId[3] };

            byte[] zeroChipId = { 0, 0, 0, 0 };
            // An all-zero expected ID turns the check off: no command is sent and no error is
            // reported.
            if (Enumerable.SequenceEqual(expectedChipId, zeroChipId))
            {
                return false;
            }
            apiResponseDetails response = _api.SendCommand(qSpiAlgoCmds.ReadSiliconSignature, spiApiResponseType.RESPONSE_SPI_DATA_TERMINATE_WITH_ERROR, false);

            // Every branch below overwrites these four bytes before the comparison.
            byte[] actualChipId = { 1, 2, 3, 4 };

            if (response != null)
            {
                // A leading zero byte in the reply counts as a failed read, and the actual ID is
                // then taken as all zeros.
                if (response.ResponseData[0] != 0)
                {
                    // Copies the first four reply bytes; Array.Copy throws if ResponseData holds
                    // fewer than four.
                    Array.Copy(response.ResponseData, actualChipId, 4);
                }
                else
                {
                    Array.Copy(zeroChipId, actualChipId, 4);
                    Console.WriteLine("ALG: Error in Silicon Signature read from device");
                    ret = true;
                }

            }
            else
            {
                Array.Copy(zeroChipId, actualChipId, 4);
                Console.WriteLine("  InitOperation.verifyChipId() - Error in API response details when attempting to read Silicon Signature");
                ret = true;
            }

            ret |= (expectedChipId[0] != 0 && !(expectedChipId[0] == actualChipId[0]));
            ret |= (expectedChipId[1] != 0 && !(expectedChipId[1] == actualChipId[1]));
            ret |= (expectedChipId[2] != 0 && !(expectedChipId[2] == actualChipId[2]));
            ret |= (expectedChipId[3] != 0 && !(expectedChipId[3] == actualChipId[3]));

            if (ret)
            {
                // _err is assigned here, not appended. verifyChipId runs first in Run, so nothing
                // earlier is lost.
                _err = string.Format("Expected: 0x{0:X2}; 0x{1:X2}; 0x{2:X2}; 0x{3:X2}; Read from device: 0x{4:X2}; 0x{5:X2}; 0x{6:X2}; 0x{7:X2}; ",
expectedChipId[0], expectedChipId[1], expectedChipId[2], expectedChipId[3], actualChipId[0], actualChipId[1], actualChipId[2], actualChipId[3]);
            }

            // The read ID is logged only when it matched.
            if (!ret)
                Logger.Info($"ALGINFO: EEID for DUT {_parms.DutId}: 0x{actualChipId[0]:X2}; 0x{actualChipId[1]:X2}; 0x{actualChipId[2]:X2}; 0x{actualChipId[3]:X2};      ");
            return ret;
        }

        /// <summary>
        /// Returns true only when SendCommand gives null; in that case slot 0 becomes 0xFF and a
        /// message is appended to _err. A reply with status OK_NO_DATA leaves slot 0 unchanged and
        /// counts as success. Any other status stores the first reply byte.
        /// </summary>
        private bool rdStatReg1()
        {
            bool ret = false;
            apiResponseDetails response = _api.SendCommand(qSpiAlgoCmds.rdStatusReg1, spiApiResponseType.RESPONSE_SPI_DATA_TERMINATE_WITH_ERROR, false);

            if (response != null)
            {
                if (response.Status != spiApiResponseStatus.RESPONSE_STATUS_OK_NO_DATA)
                {
                    _configRegDat.DutConfigData[0] = response.ResponseData[0];
                }

            }
            else
            {
                _configRegDat.DutConfigData[0] = 0xFF;
                _err += "Error in API response when attempting to read Status Register 1; ";
                Console.WriteLine("  InitOperation.rdStatReg1() - Error in API response when attempting to read Status Register 1");
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Follows the same pattern as rdStatReg1, but for Configuration Register 1 and
        /// DutConfigData slot 1.
        /// </summary>
        private bool rdCfgReg1()
        {
            bool ret = false;
            apiResponseDetails response = _api.SendCommand(qSpiAlgoCmds.rdConfigReg1, spiApiResponseType.RESPONSE_SPI_DATA_TERMINATE_WITH_ERROR, false);

            if (response != null)
            {
                if (response.Status != spiApiResponseStatus.RESPONSE_STATUS_OK_NO_DATA)
                {
                    _configRegDat.DutConfigData[1] = response.ResponseData[0];
                }

            }
            else
            {
                _configRegDat.DutConfigData[1] = 0xFF;
                _err += "Error in API response when attempting to read Configuration Register 1; ";
                Console.WriteLine("  InitOperation.rdCfgReg1() - Error in API response when attempting to read Configuration Register 1");
                ret = true;
            }
            return ret;
        }


        /// <summary>
        /// Follows the same pattern for Status Register 2 and slot 2, except that a null reply adds
        /// nothing to _err.
        /// </summary>
        private bool rdStatReg2()
        {
            bool ret = false;
            apiResponseDetails response = _api.SendCommand(qSpiAlgoCmds.rdStatusReg2, spiApiResponseType.RESPONSE_SPI_DATA_TERMINATE_WITH_ERROR, false);

            if (response != null)
            {
                if (response.Status != spiApiResponseStatus.RESPONSE_STATUS_OK_NO_DATA)
                {
                    _configRegDat.DutConfigData[2] = response.ResponseData[0];
                }

            }
            else
            {
                _configRegDat.DutConfigData[2] = 0xFF;
                Console.WriteLine("  InitOperation.rdStatReg2() - Error in API response when attempting to read Status Register 2");
                ret = true;
            }
            return ret;
        }
        #endregion

        #region Validation members

        /// <summary>
        /// Adds nothing to errors and returns false; the other interface members below likewise
        /// return false or null.
        /// </summary>
        public bool Validate(System.Collections.ObjectModel.Collection<DriverValidationError> errors)
        {
            return false;
        }

        public virtual bool Test(System.Collections.ObjectModel.Collection<DriverValidationError> errors)
        {
            return false;
        }

        public byte[] GetData(byte[] dat)
        {
            return null;
        }

        public byte[] PutData(byte[] dat)
        {
            return null;
        }

        public string Get(string msg)
        {
            return null;
        }

        public string Put(string cmd)
        {
            return null;
        }
        #endregion
        /// <summary>
        /// One static logger, shared by all instances of this class.
        /// </summary>
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
    }
}
