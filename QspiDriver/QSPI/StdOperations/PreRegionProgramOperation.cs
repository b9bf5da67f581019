/*
 * Sets a device's status and configuration registers to their pre-programming values. Run drops
 * the SPI clock to 1 MHz, resets the command interface and returns when programming is disabled.
 * It compares the masked DutConfigData bytes with PrePrgConfiguratonData. Only on a difference
 * does it wait for the FPGA, write the configuration register, poll status register 1 until its
 * busy bit clears, and read both registers back through the prePrgVerify helpers. The helpers
 * store the bytes read in DutConfigData and mismatch text in _err. Any failure ends in a
 * ViperException.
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
    public class PreRegionProgramOperation : IRun, IOperation
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        /// <summary>
        /// Last failure text, set by the opcode check and the verify helpers and used in the logged
        /// and thrown message.
        /// </summary>
        string _err;
        private readonly ISpiApi _api;
        private stdSpiAlgorithmSettings _parms;
        private ConfigurationDataArray _configRegDat;
        public bool Optional { get { return false; } }

        private bool _enabled = true;
        public bool Enabled { get { return _enabled; } set { _enabled = value; } }
        public string Name { get { return "PreRegion Programming Operation"; } }
        public bool ModifiesDevice { get { return true; } }
        public bool RunSerial { get { return true; } }


        /// <summary>
        /// Create a Pre-Region Programming Operation object
        /// </summary>
        /// <param name="api">Viper API object</param>
        /// <param name="parms">JSON parameters/settings for the task</param>
        /// <param name="configRegDat">Device Configuration Data/Mask and processing info</param>
        public PreRegionProgramOperation(ISpiApi api, stdSpiAlgorithmSettings parms, ConfigurationDataArray configRegDat)
        {
            _api = api;
            _parms = parms;
            _configRegDat = configRegDat;
            _err = null;
        }

        /// <summary>
        /// Called by Algorithm to start the pre-region contigration programming operation.
        /// </summary>
        public void Run()
        {
            bool error = false;

            _api.ClockSpeed = ClockFrequency.freq1MHz;
            _api.ResetCommandInterface();
            Thread.Sleep(10);

            // The clock change and reset above happen even when this early return is taken.
            if (!_parms.IsProgramOperationEnabled) return;

            // A write runs when either byte differs under its mask. Example: DutConfigData[1] =
            // 0x00, PrePrg[1] = 0x02 and mask 0x02 give 0x00 against 0x02, so the write runs even
            // if byte 0 matches.
            bool runConfigWriteInstruction = !(((_configRegDat.DutConfigData[0] & _configRegDat.ConfigDataMask[0]) == (_configRegDat.PrePrgConfiguratonData[0] & _configRegDat.ConfigDataMask[0])) &&
                                             ((_configRegDat.DutConfigData[1] & _configRegDat.ConfigDataMask[1]) == (_configRegDat.PrePrgConfiguratonData[1] & _configRegDat.ConfigDataMask[1])));


            if (runConfigWriteInstruction)
            {
                bool statBusy = false;
                // Three checks 500 ms apart, between 0.5 s and about 1.5 s, before an FPGA that
                // stays busy fails the step.
                for (int i = 0; i < 3; i++)
                {
                    Thread.Sleep(500);
                    statBusy = _api.FpgaIsBusy();
                    if (!statBusy) break;
                }
                if (statBusy)
                {
					throw new ViperException(ErrorCodes.ProgramVerifyError, $"DUT: {_parms.DutId} Configuration Erase Error");
                }

                // The write goes out only if the command entry names itself "wrtConfigReg";
                // otherwise _err is set and ProgramVerifyError is thrown.
                string algoOpCommand = qSpiAlgoCmds.wrtConfigReg.algoOpCommand;
                if (algoOpCommand != "wrtConfigReg")
                {
						_err = $" DUT {_parms.DutId}: Algorithm is using an unknown Device OpCode";
						throw new ViperException(ErrorCodes.ProgramVerifyError, _err);
                }

                // Only a failed response is checked here; whether the device finished is judged
                // from the status register poll below.
                spiApiResponse apiResp = _api.WriteSpecialData(qSpiAlgoCmds.wrtConfigReg, 1, 3, _configRegDat.PrePrgConfiguratonData, 2000);  // Send Write Configuration Command to update configuration

                if (apiResp.Fail)
                {
					throw new ViperException(ErrorCodes.ProgramVerifyError, $"DUT: {_parms.DutId} Configuration Byte Programming Error");
                }

                //Now wait for the programming to complete
                long wrregtmo = _parms.WriteRegisterTimeoutMs;
                System.Diagnostics.Stopwatch timer = System.Diagnostics.Stopwatch.StartNew();
                int x;
                // x is refreshed from the stopwatch after each pass. A clear busy bit breaks with
                // x below the timeout, so x >= WriteRegisterTimeoutMs means time ran out. A
                // timeout of 0 or less throws without polling.
                for (x = 0; x < wrregtmo; x = (int)timer.ElapsedMilliseconds)
                {
                    apiResponseDetails resp = _api.SendCommand(qSpiAlgoCmds.rdStatusReg1, spiApiResponseType.PrintStatus, false);
                    // A null response is reported as ProgramError, and a failed one as
                    // ProgramVerifyError.
                    if (resp == null)
                    {
						throw new ViperException(ErrorCodes.ProgramError, $"DUT: {_parms.DutId} Error in Configuration Byte Programming Operation");
                    }
                    if (resp.Status == spiApiResponseStatus.Fail)
                    {
						throw new ViperException(ErrorCodes.ProgramVerifyError, $"DUT: {_parms.DutId} Error in Configuration Byte Programming Operation");
                    }
                    // Bit 0 is the busy bit tested: 0x01 keeps polling at about 1 ms intervals,
                    // while 0x00 ends the wait.
                    int busy = (resp.ResponseData[0] & 0x01);

                    if (busy == 0) break; 
                    Thread.Sleep(1);
                }
                if (x >= wrregtmo) 
                {
					throw new ViperException(ErrorCodes.ProgramVerifyError, $"DUT: {_parms.DutId} Configuration Byte Programming Error");
                }
                // Verify your writes
                error = prePrgVerifyStatReg1();
                if (!error) error = prePrgVerifyCfgReg1();

				if (!error) Console.WriteLine(string.Format("  DUT {0}: PreRegionProgramOperation.Run() - Successful PreRegion Verify of DUT Status and Configuration Data: 0x{1:X2}; 0x{2:X2} ",
					_parms.DutId, _configRegDat.DutConfigData[0], _configRegDat.DutConfigData[1]));
            }


            // Any verify mismatch sets the failure flag on the settings before throwing; here the
            // code is always ProgramVerifyError.
            if (error)
            {
                _parms.IsFailed_CheckWorkAroundFlag = true;
				Logger.Info(string.Format(" DUT {0}: ", _parms.DutId) + _err);
				throw new ViperException(ErrorCodes.ProgramVerifyError, string.Format(" DUT {0}: ", _parms.DutId) + _err);
            }

        }


        /// <summary>
        /// Reads status register 1 and compares it with PrePrgConfiguratonData[0] under
        /// ConfigDataMask[0]. Returns true on a mismatch, a null response or a failed status.
        /// DutConfigData[0] takes the raw byte read, or 0xFF when no byte came back, and _err
        /// records expected against read.
        /// </summary>
        private bool prePrgVerifyStatReg1()
        {
            bool err = false;
            apiResponseDetails resp = _api.SendCommand(qSpiAlgoCmds.rdStatusReg1, spiApiResponseType.PrintStatus, false);
            if (resp != null)
            {
                if (resp.Status != spiApiResponseStatus.Fail)
                {
                    if ((_configRegDat.PrePrgConfiguratonData[0] & _configRegDat.ConfigDataMask[0]) != (resp.ResponseData[0] & _configRegDat.ConfigDataMask[0])) err = true;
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
                Console.WriteLine("  PreRegionProgramOperation.verifyStatReg1() - Error in API response when attempting to read Status Register 1");
                err = true;
            }

            if (err)
            {
                _err = string.Format("Expected: 0x{0:X2}; Read from device: 0x{1:X2}; ", _configRegDat.PrePrgConfiguratonData[0], _configRegDat.DutConfigData[0]);
            }

            return err;
        }

        /// <summary>
        /// Same check for configuration register 1, against index 1 of the target, mask and
        /// DutConfigData arrays.
        /// </summary>
        private bool prePrgVerifyCfgReg1()
        {
            bool err = false;
            apiResponseDetails resp = _api.SendCommand(qSpiAlgoCmds.rdConfigReg1, spiApiResponseType.PrintStatus, false);
            if (resp != null)
            {
                if (resp.Status != spiApiResponseStatus.Fail)
                {
                    if ((_configRegDat.PrePrgConfiguratonData[1] & _configRegDat.ConfigDataMask[1]) != (resp.ResponseData[0] & _configRegDat.ConfigDataMask[1])) err = true;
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
                Console.WriteLine("  PreRegionProgramOperation.verifyCfgReg1() - Error in API response when attempting to read Configuration Register 1");
                err = true;
            }

            if (err)
            {
					_err = string.Format("Expected: 0x{0:X2}; Read from device: 0x{1:X2}; ", _configRegDat.PrePrgConfiguratonData[1], _configRegDat.DutConfigData[1]);
            }

            return err;
        }
        /// <summary>
        /// Same check for status register 2 at index 2, so the target, mask and DutConfigData
        /// arrays must have at least three entries when it runs.
        /// </summary>
        private bool prePrgVerifyStatReg2()
        {
            bool err = false;
            apiResponseDetails resp = _api.SendCommand(qSpiAlgoCmds.rdStatusReg2, spiApiResponseType.PrintStatus, false);
            if (resp != null)
            {
                if (resp.Status != spiApiResponseStatus.Fail)
                {
                    if ((_configRegDat.PrePrgConfiguratonData[2] & _configRegDat.ConfigDataMask[2]) != (resp.ResponseData[0] & _configRegDat.ConfigDataMask[2])) err = true;
                    _configRegDat.DutConfigData[2] = resp.ResponseData[0];  // Save the Configuration Data found
                }
                else
                {
                    _configRegDat.DutConfigData[2] = 0xFF;  // flag the failed read (ie resp.Status == Fail)
                    err = true;
                }
            }
            else
            {
                _configRegDat.DutConfigData[2] = 0xFF;  // Save the Configuration Data found to flag a error (ie resp == null)
                Console.WriteLine("  PreRegionProgramOperation.verifyStatReg2() - Error in API response when attempting to read Status Register 2");
                err = true;
            }

            if (err)
            {
					_err = string.Format("Expected: 0x{0:X2}; Read from device: 0x{1:X2}; ", _configRegDat.PrePrgConfiguratonData[2], _configRegDat.DutConfigData[2]);
            }

            return err;
        }

        /// <summary>
        /// Validate and Test always return false; the data and Get accessors return null.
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
        /// Disables this step and answers "ok" for "algo_read" or "algo_lfm"; every other command
        /// gets "unknown command" with Enabled unchanged.
        /// </summary>
        public string Put(string cmd) 
        { 
            Logger.Info("Dut {0}: qSpiAlgo.PreRegionProgramOperation.Put(string cmd) is called with: '{1}'", _parms.DutId, cmd);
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
