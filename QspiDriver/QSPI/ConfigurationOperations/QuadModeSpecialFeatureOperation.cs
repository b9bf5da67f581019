/*
 * Merges a QUAD mode choice into bit 1 of byte 1 of the configuration arrays given to the
 * constructor. Run also passes the choice on to the shared settings object. When QUAD is selected
 * and programming is enabled, Run sets _parms.QuadModeOperationsEnabled and prints a console
 * notice whenever that flag is set. Unlike the other configuration steps here,
 * providePreRegionProgrammingSupport is true, so the value goes into both PrePrgConfiguratonData
 * and PostPrgConfiguratonData. Run then checks the write-configuration command name.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using AlgoFoundation;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using qSpiApi;
using qSpiAlgoCmds = qSpiApi.Algo_Commands;
using ViperExceptions;

namespace QSPI.ConfigurationOperations
{
    [Serializable]
    public class QuadModeSpecialFeatureOperation : IRun
    {
        #region Declarations

        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        private string _err;
        private bool _enabled = true;
        /// <summary>
        /// Byte form of the selection, rewritten each Run.
        /// </summary>
        private byte tempByteValue;

        private readonly ISpiApi _api;
        private stdSpiAlgorithmSettings _parms;
        private ConfigurationDataArray _configRegDat;

        /// <summary>
        /// Byte 1 of each array; LC1:LC0 uses bits 7..6 of the same byte, so the masks do not
        /// collide.
        /// </summary>
        private int byteRelativeAddress = 1;
        /// <summary>
        /// True here, so Run also writes the pre-programming array.
        /// </summary>
        private bool providePreRegionProgrammingSupport = true; //set as true if supported
        private byte AndMask = 0x02; // (1 << 1);

        private SfQuadModeSelection _sfQuadModeSelectionOp = SfQuadModeSelection.QuadModeDisabled;

        /// <summary>
        /// QuadModeEnabled is bit 1 already in place, 0x02, so it can be ORed in directly.
        /// </summary>
        public enum SfQuadModeSelection
        {
            [Description("QUAD Mode Configuration Disabled: Bit = '0' (default state)")]
            QuadModeDisabled = 0x00,

            [Description("QUAD Mode Configuration Enabled:  Bit = '1'")]
            QuadModeEnabled = 0x02  //i.e. (00000010) = 2^1
        }

        #endregion
        #region Initialization

        public QuadModeSpecialFeatureOperation(ISpiApi api, stdSpiAlgorithmSettings parms,
            ConfigurationDataArray configRegDat)
        {
            // save api services, settings and configuration data
            _api = api;
            _parms = parms;
            _configRegDat = configRegDat;
            _err = null;
        }

        #endregion
        #region IRun Members
        public bool Optional
        {
            get { return true; }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public string Name
        {
            get { return ""; }
        }

        public bool ModifiesDevice
        {
            get { return true; }
        }

        public bool RunSerial
        {
            get { return true; }
        }

        //=========================================== QUAD Mode Configuration Enabled/Disabled;
        [Configurable("QUAD Mode Configuration", ConfigurationAccess.ReadWrite, "Enable QUAD Mode configuration; QUAD Mode disabled by default", Group = "Status and Configuration Register Settings")]
        public SfQuadModeSelection QuadModeSelectionConfiguration
        {
            get
            {
                return _sfQuadModeSelectionOp;
            }
            set
            {
                _sfQuadModeSelectionOp = value;
            }
        }

        /// <summary>
        /// True only when the stored selection is QuadModeEnabled.
        /// </summary>
        bool QuadModeOpsEnabledForProgVrfyOps { get { return (QuadModeSelectionConfiguration == SfQuadModeSelection.QuadModeEnabled); } }

        public void Run()
        {
            #region Check for Program & Verify Operations with QUAD Enabled
            // Only ever sets the shared flag, never clears it, so a true value set elsewhere
            // survives a Disabled choice.
            if (QuadModeOpsEnabledForProgVrfyOps && _parms.IsProgramOperationEnabled)
                _parms.QuadModeOperationsEnabled = true;

            // The message reads 'QUAD Mode Program / Verify Operations Enabled!' when programming
            // is on. Otherwise 'Program / ' is replaced by a space.
            if (_parms.QuadModeOperationsEnabled)
                Console.WriteLine("  DUT " + _parms.DutId + ": QUAD Mode " +
                    (_parms.IsProgramOperationEnabled ? "Program / " : " " ) +
                    "Verify Operations Enabled!");

            #endregion

            #region Set Target State
            tempByteValue = (byte)_sfQuadModeSelectionOp;
            #endregion

            #region Prepare the desired data setting

            // Marks bit 1 of byte 1 as driven here, keeping other marked bits.
            _configRegDat.ConfigDataMask[byteRelativeAddress] |= AndMask;

            if (providePreRegionProgrammingSupport)
                _configRegDat.PrePrgConfiguratonData[byteRelativeAddress] |= tempByteValue;

            // Disabled ORs in zero and leaves bit 1 unchanged; Enabled sets it, so an empty byte
            // becomes 0x02.
            _configRegDat.PostPrgConfiguratonData[byteRelativeAddress] |= tempByteValue;

            #endregion


            // A matching name does nothing. Any other name throws InvalidConfiguration with the
            // DUT id after the arrays and the shared flag were already updated.
            if (qSpiAlgoCmds.wrtConfigReg.algoOpCommand == "wrtConfigReg")
            {
            }
            else
            {
                _err = " DUT " + _parms.DutId + ": Algorithm is using an unknown Device OpCode";
                throw new ViperException(ErrorCodes.InvalidConfiguration, _err);
            }

            return;
        }

        public bool Validate(Collection<DriverValidationError> errors)
        {
            return false;
        }

        public virtual bool Test(Collection<DriverValidationError> errors)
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
        /// Logs the command. 'algo_read' or 'algo_lfm' disables this step and returns 'ok'; other
        /// strings return 'unknown command'.
        /// </summary>
        public string Put(string cmd)
        {
            Logger.Info("Dut {0}: qSpiAlgo.QuadModeSpecialFeatureOperation.Put(string cmd) is called with: '{1}'",
                _parms.DutId, 
                cmd);

            string retStr = "unknown command";
            if (cmd == "algo_read" || cmd == "algo_lfm")
            {
                Enabled = false;
                retStr = "ok";
            }

            return retStr;
        }

        #endregion

    } //end-of-class QuadModeSpecialFeatureOperation
}//end-of-namespace
