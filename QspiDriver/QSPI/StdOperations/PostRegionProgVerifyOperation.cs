/*
 * Brings a device's status and configuration registers to their post-programming values and checks
 * them once the main array is processed. Run drops the SPI clock to 1 MHz, resets the command
 * interface, then requires the MainArrayProcessingCompleted flag that PostProcessOperation sets.
 * If the masked bytes in DutConfigData differ from the PostPrg targets and programming is enabled,
 * it writes the configuration register and polls status register 1 until its busy bit clears. The
 * Verify helpers then read both registers back, storing the bytes in DutConfigData and mismatch
 * text in _err. Any failure ends in a ViperException.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using QSPI.StdOperations;
using AlgoFoundation;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;
using qSpiApi;
using qSpiAlgoCmds = qSpiApi.Algo_Commands;

namespace  QSPI.StdOperations
{
    [Serializable]
    public class PostRegionProgVerifyOperation : IRun, IOperation
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        /// <summary>
        /// Last failure text, set by the opcode check, the Verify helpers and the missing-flag
        /// path, and included in the logged and thrown message.
        /// </summary>
        string _err;
        private readonly ISpiApi _api;
        private stdSpiAlgorithmSettings _parms;
        private ConfigurationDataArray _configRegDat;
        public bool Optional { get { return false; } }
        private bool _enabled = true;
        public bool Enabled { get { return _enabled; } set { _enabled = value; } }
        public string Name { get { return "PostRegion Programming / Verifying Operation "; } }
        public bool ModifiesDevice { get { return true; } }
        public bool RunSerial { get { return true; } }


        /// <summary>
        /// Create a Post-Region Programming/Verifying Operation object
        /// </summary>
        /// <param name="api">Viper API object</param>
        /// <param name="parms">JSON parameters/settings for the task</param>
        /// <param name="configRegDat">Device Configuration Data/Mask and processing info</param>
        public PostRegionProgVerifyOperation(ISpiApi api, stdSpiAlgorithmSettings parms, ConfigurationDataArray configRegDat)
        {
            _api = api;
            _parms = parms;
            _configRegDat = configRegDat;
            _err = null;
        }

       public void Run()
        {
            bool error = false;

            _api.ClockSpeed = ClockFrequency.freq1MHz;
            _api.ResetCommandInterface();
            Thread.Sleep(10);

            if ( _parms.MainArrayProcessingCompleted) 
            {
                // A write is skipped only when both bytes already match under their masks.
                // Example: DutConfigData[0] = 0x02, PostPrg[0] = 0x42 and mask 0x40 give 0x00
                // against 0x40, so the write runs. With mask 0x02, both sides give 0x02 and byte 1
                // alone decides.
                bool runConfigWriteInstruction = !( ( (_configRegDat.DutConfigData[0] & _configRegDat.ConfigDataMask[0] ) == (_configRegDat.PostPrgConfiguratonData[0] & _configRegDat.ConfigDataMask[0]) )  &&
                                                  ( (_configRegDat.DutConfigData[1] & _configRegDat.ConfigDataMask[1] ) == (_configRegDat.PostPrgConfiguratonData[1] & _configRegDat.ConfigDataMask[1])) ) ;

                if (runConfigWriteInstruction && _parms.IsProgramOperationEnabled)
            {
                bool statBusy = false;
                // Up to three checks 500 ms apart, so the write waits at least 500 ms and about
                // 1.5 s at most for the FPGA to go idle.
                for (int i = 0; i < 3; i++)
                {
                    Thread.Sleep(500);
                    statBusy = _api.FpgaIsBusy();
                    if (!statBusy) break;
                }
                if (statBusy)
                {
					throw new ViperException(ErrorCodes.ProgramVerifyError, $" DUT {_parms.DutId}: Configuration Erase Error");
                }
                // The write is sent only if the command table entry names itself "wrtConfigReg";
                // otherwise _err is set and ProgramVerifyError is thrown.
                string algoOpCommand = qSpiAlgoCmds.wrtConfigReg.algoOpCommand;
                if (algoOpCommand != "wrtConfigReg")
                {
						_err = $" DUT {_parms.DutId}: Algorithm is using an unknown Device OpCode";
						throw new ViperException(ErrorCodes.ProgramVerifyError, _err);
                }

                // The whole PostPrgConfiguratonData array is passed. Only a failed response is
                // checked here; completion is judged by the status poll below.
                spiApiResponse apiResp = _api.WriteSpecialData(qSpiAlgoCmds.wrtConfigReg, 1, 3, _configRegDat.PostPrgConfiguratonData, 2000);  // Send Write Configuration Command to update configuration

                if (apiResp.Fail)
                {
					throw new ViperException(ErrorCodes.ProgramVerifyError, $" DUT {_parms.DutId}: Configuration Byte Programming Error");
                }

                //Now wait for the programming to complete
                long wrregtmo = _parms.WriteRegisterTimeoutMs;
                // x takes the stopwatch time after each pass, so the loop ends either on a clear
                // busy bit, where the break leaves x below the timeout, or once
                // WriteRegisterTimeoutMs has elapsed. With a timeout of 0 or less the loop never
                // runs and the check below throws at once.
                System.Diagnostics.Stopwatch timer = System.Diagnostics.Stopwatch.StartNew();
                        int x;
                        for (x = 0; x < wrregtmo; x = (int)timer.ElapsedMilliseconds)
                {
                    apiResponseDetails resp = _api.SendCommand(qSpiAlgoCmds.rdStatusReg1, spiApiResponseType.PrintStatus, false);
                    // A null response throws ProgramError, while a failed one throws
                    // ProgramVerifyError.
                    if (resp == null)
                    {
						throw new ViperException(ErrorCodes.ProgramError, $" DUT {_parms.DutId}: Error in Configuration Byte Programming Operation");
                    }
                    if (resp.Status == spiApiResponseStatus.Fail)
                    {
						throw new ViperException(ErrorCodes.ProgramVerifyError, $" DUT {_parms.DutId}: Error in Configuration Byte Programming Operation");
                    }
                    // Bit 0 of status register 1 is read as busy: 0x03 keeps polling at about 1 ms
                    // intervals, 0x02 ends the wait.
                    int busy = (resp.ResponseData[0] & 0x01) ;

                    if (busy == 0) break; 
                    Thread.Sleep(1);
                }
                if (x >= wrregtmo) 
                {
					throw new ViperException(ErrorCodes.ProgramVerifyError, $" DUT {_parms.DutId}: Configuration Byte Programming Error");
                }
            }

                // Read-back runs whether or not a write was made. The configuration register is
                // checked only if the status register passed, so _err describes the first
                // mismatch.
                error = VerifyStatReg1();
                if (!error) error = VerifyCfgReg1();
				if (!error) Console.WriteLine(string.Format("  DUT {0}: PostRegionProgVerifyOperation.Run() - Successful PostRegion Verify of DUT Status and Configuration Data: 0x{1:X2}; 0x{2:X2} ",
					_parms.DutId, _configRegDat.DutConfigData[0], _configRegDat.DutConfigData[1]));
            }  // end if MainArrayProcessingCompleted
            else
            {
				// Without the completion flag, nothing is written or verified and Run throws
				// ProgramError.
				_err = string.Format("{0}", " PostRegionProgVerifyOperation.Run() - NOTE: Didn't see expected value for: 'MainArrayProcessingCompleted' Flag == " + _parms.IsProgramOperationEnabled) ;
				Logger.Info(string.Format(" DUT {0}: ", _parms.DutId) + _err);
				throw new ViperException(ErrorCodes.ProgramError, string.Format(" DUT {0}: ", _parms.DutId) + _err);
            }

            if (error)
            {
                // Set on the settings object before the exception is thrown, so it stays set after
                // Run fails.
                _parms.IsFailed_CheckWorkAroundFlag = true;
            }

			if (error) Logger.Info(string.Format(" DUT {0}: ", _parms.DutId) + _err);
			if (error)
			{
				// The error code follows the programming flag: ProgramVerifyError when programming
				// is enabled, otherwise EraseVerifyError.
				throw new ViperException(_parms.IsProgramOperationEnabled ? ErrorCodes.ProgramVerifyError : ErrorCodes.EraseVerifyError,
					string.Format("DUT {0} - {1} ", _parms.DutId, _err));
			}

        }


        /// <summary>
        /// Reads status register 1 and compares it under ConfigDataMask[0] with
        /// PostPrgConfiguratonData[0]. Returns true on a mismatch or on a null or failed response.
        /// DutConfigData[0] receives the raw byte read, or 0xFF when nothing was read, so the
        /// success line and _err show the device value.
        /// </summary>
        private bool VerifyStatReg1()
        {
            bool err = false;
            apiResponseDetails resp = _api.SendCommand(qSpiAlgoCmds.rdStatusReg1, spiApiResponseType.PrintStatus, false);
            if (resp != null)
            {
                if (resp.Status != spiApiResponseStatus.Fail)
                {
                    if( (_configRegDat.PostPrgConfiguratonData[0] & _configRegDat.ConfigDataMask[0]) != (resp.ResponseData[0] & _configRegDat.ConfigDataMask[0]) ) err = true;
                    _configRegDat.DutConfigData[0] = resp.ResponseData[0];  // Save the Configuration Data found
                }
                else
                {
                    _configRegDat.DutConfigData[0] = 0xFF;  // flag the failed read (ie resp.Status == Fail)
                    err = true;
                }
            }
            else
            {
                _configRegDat.DutConfigData[0] = 0xFF;  // Save the Configuration Data found to flag a error (ie resp == null)
                Console.WriteLine("  PostRegionProgVerifyOperation.verifyStatReg1() - Error in API response when attempting to read Status Register 1");
                err = true;
            }

            if (err)
            {
					_err = string.Format("Expected: 0x{0:X2}; Read from device: 0x{1:X2}; ", _configRegDat.PostPrgConfiguratonData[0], _configRegDat.DutConfigData[0]);
            }

            return err;
        }

        /// <summary>
        /// Same as VerifyStatReg1 for configuration register 1, using index 1 of the target, mask
        /// and DutConfigData arrays and the first response byte.
        /// </summary>
        private bool VerifyCfgReg1()
        {
            bool err = false;
            apiResponseDetails resp = _api.SendCommand(qSpiAlgoCmds.rdConfigReg1, spiApiResponseType.PrintStatus, false);
            if (resp != null)
            {
                if (resp.Status != spiApiResponseStatus.Fail)
                {
                    if ((_configRegDat.PostPrgConfiguratonData[1] & _configRegDat.ConfigDataMask[1]) != (resp.ResponseData[0] & _configRegDat.ConfigDataMask[1])) err = true;
                    _configRegDat.DutConfigData[1] = resp.ResponseData[0];  // Save the Configuration Data found
                }
                else
                {
                    _configRegDat.DutConfigData[1] = 0xFF;  // flag the failed read (ie resp.Status == Fail)
                    err = true;
                }
            }
            else
            {
                _configRegDat.DutConfigData[1] = 0xFF;  // Save the Configuration Data found to flag a error (ie resp == null)
                Console.WriteLine("  PostRegionProgVerifyOperation.verifyCfgReg1() - Error in API response when attempting to read Configuration Register 1");
                err = true;
            }

            if (err)
            {
					_err = string.Format("Expected: 0x{0:X2}; Read from device: 0x{1:X2}; ", _configRegDat.PostPrgConfiguratonData[1], _configRegDat.DutConfigData[1]);
            }

            return err;
        }

        /// <summary>
        /// Same pattern for status register 2 at index 2, so the target, mask and DutConfigData
        /// arrays need at least three entries when it runs.
        /// </summary>
        private bool VerifyStatReg2()
        {
            bool err = false;
            apiResponseDetails resp = _api.SendCommand(qSpiAlgoCmds.rdStatusReg2, spiApiResponseType.PrintStatus, false);
            if (resp != null)
            {
                if (resp.Status != spiApiResponseStatus.Fail)
                {
                    if ((_configRegDat.PostPrgConfiguratonData[2] & _configRegDat.ConfigDataMask[2]) != (resp.ResponseData[0] & _configRegDat.ConfigDataMask[2])) err = true;
                    _configRegDat.DutConfigData[2] = resp.ResponseData[0];  // Save the Status Register-2 data found
                }
                else
                {
                    _configRegDat.DutConfigData[2] = 0xFF;  // flag the failed read (ie resp.Status == Fail)
                    err = true;
                }
            }
            else
            {
                _configRegDat.DutConfigData[2] = 0xFF;  // Save the Status Register-2 data found to flag a error (ie resp == null)
                Console.WriteLine("  PostRegionProgVerifyOperation.verifyStatReg2() - Error in API response when attempting to read Status Register 2");
                err = true;
            }

            if (err)
            {
					_err = string.Format("Expected: 0x{0:X2}; Read from device: 0x{1:X2}; ", _configRegDat.PostPrgConfiguratonData[2], _configRegDat.DutConfigData[2]);
            }

            return err;
        }

        /// <summary>
        /// Validate and Test always return false; GetData, PutData and Get return null.
        /// </summary>
        public bool Validate(Collection<DriverValidationError> errors)
        {
            return false;
        }
        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            return false;
        }
        public byte[] GetData(byte[] dat) { return null; }
        public byte[] PutData(byte[] dat) { return null; }
        public string Get(string msg) { return null; }
        /// <summary>
        /// Only "algo_read" and "algo_lfm" are accepted: each disables this step and returns "ok".
        /// Anything else returns "unknown command".
        /// </summary>
        public string Put(string cmd) 
        { 
            Logger.Info("Dut {0}: qSpiAlgo.PostRegionProgVerifyOperation.Put(string cmd) is called with: '{1}'", _parms.DutId, cmd);
            string response = "unknown command";
            if ( cmd == "algo_read" || cmd == "algo_lfm" )
            {
                Enabled = false;
                response = "ok";
            }
            return response;
        }
    }
}
