/*
 * Checks, before region processing, that the device's Status Register 1 and Configuration Register
 * 1 already hold the expected post-programming values, in runs where programming is turned off.
 * Run sets the clock to the 65 MHz setting and resets the interface, then returns at once when
 * IsProgramOperationEnabled is true. Otherwise it compares each register with
 * PostPrgConfiguratonData under ConfigDataMask and stores the bytes it read in DutConfigData. On a
 * mismatch it sets IsFailed_CheckWorkAroundFlag and throws. Put lets the host disable the step
 * with two specific commands.
 */
namespace QSPI.StdOperations
{
    using System;
    using DataIO.Logger;
    using DataIO.Viper.DriverInterface.Driver;
    using qSpiApi;
    using qSpiAlgoCmds = qSpiApi.Algo_Commands;
    using ViperExceptions;

    [Serializable]
    public class PreRegionSfVerifyOnlyWorkAroundOperation : IRun, IOperation
    {
        #region Private Data
        /// <summary>
        /// Describes the last mismatch. Each verify method replaces it rather than appending, so it
        /// holds one register's message.
        /// </summary>
        private string _err;
        private readonly ISpiApi _api;
        private stdSpiAlgorithmSettings _parms;
        /// <summary>
        /// Supplies the expected values (PostPrgConfiguratonData) and masks (ConfigDataMask) for
        /// each register slot, and receives the bytes read in DutConfigData.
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

        public string Name => "PreRegion Programming Operation";
        public bool ModifiesDevice => true;
        public bool RunSerial => true;

        #endregion

        #region Constructors
        public PreRegionSfVerifyOnlyWorkAroundOperation(ISpiApi api, stdSpiAlgorithmSettings parms, ConfigurationDataArray configRegDat)
        {
            _api = api;
            _parms = parms;
            _configRegDat = configRegDat;
            _err = null;
        }
        #endregion

        public void Run()
        {
            bool errStatReg = false;

            // The clock change, reset and 10 ms sleep come before the IsProgramOperationEnabled
            // check, so they happen even when the verify is skipped.
            _api.ClockSpeed = ClockFrequency.ClockFreq_65_MHz;
            _api.ResetCommandInterface();
            System.Threading.Thread.Sleep(10);

            if(_parms.IsProgramOperationEnabled)
                return;

            // Configuration Register 1 is checked only if Status Register 1 passed, so _err
            // describes the first register that failed.
            errStatReg = verifyStatReg1();
            if (!errStatReg) errStatReg = verifyCfgReg1();
            if (!errStatReg)
                Console.WriteLine("  DUT {0}: PreRegionSfVerifyOnlyWorkAroundOperation.Run() - Successful Verify of DUT Status and Configuration Data: 0x{1:X2}; 0x{2:X2} ", _parms.DutId,  _configRegDat.DutConfigData[0], _configRegDat.DutConfigData[1]);
            if (errStatReg)
            {
                // The failure flag is set before the throw; InitOperation.Run clears it again at
                // its start.
                _parms.IsFailed_CheckWorkAroundFlag = true;
                Logger.Info($" DUT {_parms.DutId}: " + _err);
                throw new ViperException(AlgoFoundation.ErrorCodes.DeviceNotSet, $" DUT {_parms.DutId}: " + _err);
            }
        }

        #region Private Methods
        /// <summary>
        /// Returns true on a mismatch or a null reply. Only bits set in the mask are compared: with
        /// expected 0x42, mask 0x0F and read 0x72, both sides give 0x02 and the check passes.
        /// </summary>
        private bool verifyStatReg1()
        {
            bool ret = false;
            apiResponseDetails response = _api.SendCommand(qSpiAlgoCmds.rdStatusReg1, spiApiResponseType.RESPONSE_SPI_DATA_TERMINATE_WITH_ERROR, false);

            if (response != null)
            {
                // A reply with status OK_NO_DATA is not compared. It counts as a pass and leaves
                // DutConfigData slot 0 unchanged.
                if (response.Status != spiApiResponseStatus.RESPONSE_STATUS_OK_NO_DATA)
                {
                    if (!((_configRegDat.PostPrgConfiguratonData[0] & _configRegDat.ConfigDataMask[0]) == (response.ResponseData[0] & _configRegDat.ConfigDataMask[0])))
                        ret = true;

                    // The raw byte is stored whether or not it matched.
                    _configRegDat.DutConfigData[0] = response.ResponseData[0];
                }
            }
            else
            {
                // A null reply fails the check, and 0xFF is recorded as the value read.
                _configRegDat.DutConfigData[0] = 0xFF;
                Console.WriteLine("  PostRegionProgVerifyOperation.verifyStatReg1() - Error in API response when attempting to read Status Register 1");
                ret = true;
            }

            if (ret)
            {
                // The message shows the whole expected and read bytes, not the masked ones, so
                // ConfigDataMask must be applied to see which compared bits differed.
                _err = $" Status Register Data Expected: 0x{_configRegDat.PostPrgConfiguratonData[0]:X2}; Read from device: 0x{_configRegDat.DutConfigData[0]:X2}; ";
            }
            return ret;
        }

        /// <summary>
        /// Uses the same masked comparison as verifyStatReg1, for Configuration Register 1 in slot
        /// 1.
        /// </summary>
        private bool verifyCfgReg1()
        {
            bool ret = false;
            apiResponseDetails response = _api.SendCommand(qSpiAlgoCmds.rdConfigReg1, spiApiResponseType.RESPONSE_SPI_DATA_TERMINATE_WITH_ERROR, false);

            if (response != null)
            {
                if (response.Status != spiApiResponseStatus.RESPONSE_STATUS_OK_NO_DATA)
                {
                    if (!((_configRegDat.PostPrgConfiguratonData[1] & _configRegDat.ConfigDataMask[1]) == (response.ResponseData[0] & _configRegDat.ConfigDataMask[1])))
                        ret = true;

                    _configRegDat.DutConfigData[1] = response.ResponseData[0];
                }
            }
            else
            {
                _configRegDat.DutConfigData[1] = 0xFF;
                Console.WriteLine("  PostRegionProgVerifyOperation.verifyCfgReg1() - Error in API response when attempting to read Configuration Register 1");
                ret = true;
            }

            if (ret)
            {
                _err = $" Configuration Register Data Expected: 0x{_configRegDat.PostPrgConfiguratonData[1]:X2}; Read from device: 0x{_configRegDat.DutConfigData[1]:X2}; ";
            }
            return ret;
        }


        /// <summary>
        /// Uses the same masked comparison for Status Register 2 in slot 2. It also prints the
        /// expected, mask and read bytes whatever the outcome.
        /// </summary>
        private bool verifyStatReg2()
        {
            bool ret = false;
            apiResponseDetails response = _api.SendCommand(qSpiAlgoCmds.rdStatusReg2, spiApiResponseType.RESPONSE_SPI_DATA_TERMINATE_WITH_ERROR, false);

            if (response != null)
            {
                if (response.Status != spiApiResponseStatus.RESPONSE_STATUS_OK_NO_DATA)
                {
                    if (!((_configRegDat.PostPrgConfiguratonData[2] & _configRegDat.ConfigDataMask[2]) == (response.ResponseData[0] & _configRegDat.ConfigDataMask[2])))
                        ret = true;

                    _configRegDat.DutConfigData[2] = response.ResponseData[0];
                }
            }
            else
            {
                _configRegDat.DutConfigData[2] = 0xFF;
                Console.WriteLine("  PostRegionProgVerifyOperation.verifyStatReg2() - Error in API response when attempting to read Status Register 2");
                ret = true;
            }

            if (ret)
            {
                _err = $"Expected: 0x{_configRegDat.PostPrgConfiguratonData[2]:X2}; Read from device: 0x{_configRegDat.DutConfigData[2]:X2}; ";
            }
            Console.WriteLine("  DUT {0}: PreRegionSfVerifyOnlyWorkAroundOperation.verifyStatReg2() -  PostPrgConfiguratonData[2]: 0x{1:X2}; ConfigDataMask[2]: 0x{2:X2}; ResponseData[0]: 0x{3:X2} ", _parms.DutId,  _configRegDat.PostPrgConfiguratonData[2], _configRegDat.ConfigDataMask[2], _configRegDat.DutConfigData[2]);
            return ret;
        }

        #endregion


        #region Validation members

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

        /// <summary>
        /// Host command hook. "algo_read" or "algo_lfm" disables this operation and answers "ok";
        /// any other string leaves Enabled unchanged and answers "unknown command". Every call is
        /// logged with the DUT ID.
        /// </summary>
        public string Put(string cmd)
        {
            Logger.Info("Dut {0}: qSpiAlgo.PreRegionSfVerifyOnlyWorkAroundOperation.Put(string cmd) is called with: '{1}'", _parms.DutId, cmd);
            string ret = "unknown command";
            if (cmd == "algo_read" || cmd == "algo_lfm")
            {
                Enabled = false;
                ret = "ok";
            }
            return ret;
        }

        #endregion
        /// <summary>
        /// One static logger, shared by all instances of this class.
        /// </summary>
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
    }
}
