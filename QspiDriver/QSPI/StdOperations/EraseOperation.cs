/*
 * Runs a whole-chip erase on one device under test as one step of an operation sequence. Run reads
 * the settings object to see whether programming and erase are enabled. It then waits for the FPGA
 * state machine to go idle, issues the chip-erase command and polls for completion within the
 * configured erase timeout. Any failure throws a ViperException with EraseError. Put lets a caller
 * switch the step off by sending "algo_read" or "algo_lfm".
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using AlgoFoundation;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using qSpiApi;
using qSpiAlgoCmds = qSpiApi.Algo_Commands;
using ViperExceptions;

namespace QSPI.StdOperations
{
    [Serializable]
    public class EraseOperation : IRun, IOperation
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        private readonly ISpiApi _api;
        private stdSpiAlgorithmSettings _parms;
        private ConfigurationDataArray _configRegDat;
        public bool Optional { get { return true; } }
        private bool _enabled = true;
        public bool Enabled { get { return _enabled; } set { _enabled = value; } }
        public string Name { get { return "Erase"; } }
        public bool ModifiesDevice { get { return true; } }
        public bool RunSerial { get { return false; } }

        /// <summary>
        /// Create an Erase Operation object
        /// </summary>
        /// <param name="api">Viper API object</param>
        /// <param name="parameters">JSON parameters/settings for the task</param>
        /// <param name="configRegDat">Device Configuration Data/Mask and processing info</param>
        public EraseOperation(ISpiApi api, stdSpiAlgorithmSettings parameters, ConfigurationDataArray configRegDat)
        {
            _api = api;
            _parms = parameters;
            _configRegDat = configRegDat;
        }

        public void Run()
     {

            // Erase runs only as part of programming; with programming off, Run returns without
            // doing anything or printing.
            if (!_parms.IsProgramOperationEnabled) return;

            if (!_parms.IsEraseOperationEnabled)
            {
                Console.WriteLine("NOTE: EraseOperation.Run() - Job requirements has Erase Operation Disabled");
                return;
            }

            // Up to 10 checks 500 ms apart, so Run waits at least 500 ms and about 5 s at most
            // before giving up; each busy sample prints a message.
            bool statBusy = false;
            for (int i = 0; i < 10; i++)
            {
                Thread.Sleep(500);
                statBusy = _api.FpgaIsBusy();
                if (!statBusy) break;
                Console.WriteLine("EraseOperation.Run() - Error - Status Register shows SM is busy before starting Erase Operation");
            }

            if (statBusy)
            {
					throw new ViperException(ErrorCodes.EraseError, $" DUT {_parms.DutId}: Chip Erase Error");
            }

            Console.WriteLine("  DUT " + _parms.DutId + ": Erase Operation initiated");

            spiApiResponse apiResp = _api.ChipErase(qSpiAlgoCmds.chipErase);
            if (apiResp.Fail)
            {
					throw new ViperException(ErrorCodes.EraseError, $" DUT {_parms.DutId}: Chip Erase Error");
            }
            
            // EraseTimeoutS is in seconds and the poll takes milliseconds, so 60 s becomes 60000
            // ms; the multiply is done in long.
            Thread.Sleep(1000);
            long erasetmo = _parms.EraseTimeoutS * 1000L;
            apiResp = _api.PollSmForOperationCompletionCheck( erasetmo, 650);
            if (apiResp.Fail)
            {
					throw new ViperException(ErrorCodes.EraseError, $" DUT {_parms.DutId}: Chip Erase Error");
            }
            Console.WriteLine("  DUT " + _parms.DutId + ": Erase Operation completed");

        }

        /// <summary>
        /// Validate and Test always report false and add nothing to errors.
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
        /// Returns "ok" and disables this step for "algo_read" or "algo_lfm"; any other command
        /// returns "unknown command" and leaves Enabled unchanged.
        /// </summary>
        public string Put(string cmd) 
        {
            Logger.Info("Dut {0}: qSpiAlgo.EraseOperation.Put(string cmd) is called with: '{1}'", _parms.DutId, cmd);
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
