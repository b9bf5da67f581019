/*
 * Merges a chosen [LC1:LC0] setting into byte 1 of the configuration arrays handed to the
 * constructor. The selection is stored through the Configurable property. Run later ORs the mask
 * 0xC0 into ConfigDataMask and the value into PostPrgConfiguratonData, skipping
 * PrePrgConfiguratonData because providePreRegionProgrammingSupport is false. It then checks the
 * write-configuration command name and throws on a mismatch. Put disables the step for 'algo_read'
 * and 'algo_lfm'.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using AlgoFoundation;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using QSPI.ConfigurationOperations;
using qSpiAlgoCmds = qSpiApi.Algo_Commands;
using ViperExceptions;

namespace QSPI.ConfigurationOperations
{
    [Serializable]
    public class LC1_LC0SpecialFeatureOperation : IRun
    {
        #region Declarations

        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        private string _err;
        private bool _enabled = true;
        /// <summary>
        /// Holds the selection cast to a byte; it is overwritten at the start of each Run.
        /// </summary>
        private byte tempByteValue;

        private readonly qSpiApi.ISpiApi _api;
        private stdSpiAlgorithmSettings _parms;
        private ConfigurationDataArray _configRegDat;

        /// <summary>
        /// Index 1 in each array; the QUAD bit 0x02 lives in the same byte without overlapping
        /// 0xC0.
        /// </summary>
        private int byteRelativeAddress = 1;
        private bool providePreRegionProgrammingSupport = false; //set as true if supported
        /// <summary>
        /// Bits 7 and 6, marked in ConfigDataMask by OR.
        /// </summary>
        private byte AndMask = 0xC0; // (1 << 7 | 1 << 6);

        private SfLC1_LC0_Selection _sfLC1_LC0_SelectionOp = SfLC1_LC0_Selection.LC1_LC0__00;

        /// <summary>
        /// Each value is pre-shifted to bits 7..6. For example, '1,0' is 1 &lt;&lt; 7 = 0x80, ready
        /// to OR without further shifting.
        /// </summary>
        public enum SfLC1_LC0_Selection
        {
            [Description("[LC1:LC0] Configuration: Bits = '0,0' (default state)")]
            LC1_LC0__00 = 0x00, // 00000000

            [Description("[LC1:LC0] Configuration: Bits = '0,1' ")]
            LC1_LC0__01 = 0x40, // 01000000

            [Description("[LC1:LC0] Configuration: Bits = '1,0' ")]
            LC1_LC0__10 = 0x80, // 10000000

            [Description("[LC1:LC0] Configuration: Bits = '1,1' ")]
            LC1_LC0__11 = 0xC0 // 11000000
        }

        #endregion
        #region Initialization

        /// <summary>
        /// Stores the references only, with no checks.
        /// </summary>
        public LC1_LC0SpecialFeatureOperation(qSpiApi.ISpiApi api, stdSpiAlgorithmSettings parms,
            ConfigurationDataArray configRegDat)
        {
            // save api services, settings and configuration data
            _api = api;
            _parms = parms;
            _configRegDat = configRegDat;
            _err = null;

            return;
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

        //======================================================= LC1_LC0 Configuration;
        [Configurable("[LC1:LC0] Configuration", ConfigurationAccess.ReadWrite, "[LC1:LC0] Configuration; Latency Code default: [0:0]", Group = "Status and Configuration Register Settings")]
        public SfLC1_LC0_Selection LC1_LC0_SelectionConfiguration
        {
            get
            {
                return _sfLC1_LC0_SelectionOp;
            }
            set
            {
                _sfLC1_LC0_SelectionOp = value;
            }
        }

        public void Run()
        {
            #region Set Target State
            tempByteValue = (byte)_sfLC1_LC0_SelectionOp;
            #endregion

            #region Prepare the desired data setting

            // Records that bits 7..6 of byte 1 are set by this step, keeping any bits already
            // marked there.
            _configRegDat.ConfigDataMask[byteRelativeAddress] |= AndMask;

            if (providePreRegionProgrammingSupport)
                _configRegDat.PrePrgConfiguratonData[byteRelativeAddress] |= tempByteValue;

            // A '0,0' choice ORs in zero and leaves the two bits as they were. For example,
            // LC1_LC0__11 sets both, giving 0xC0 in an empty byte.
            _configRegDat.PostPrgConfiguratonData[byteRelativeAddress] |= tempByteValue;

            #endregion


            // The empty branch is the accepted case. Any other command name throws
            // InvalidConfiguration with the DUT id, after the data arrays were already changed.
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
        /// After logging, 'algo_read' or 'algo_lfm' sets Enabled to false and returns 'ok'. Any
        /// other string returns 'unknown command'.
        /// </summary>
        public string Put(string cmd)
        {
            Logger.Info("Dut {0}: qSpiAlgo.LC1_LC0SpecialFeatureOperation.Put(string cmd) is called with: '{1}'",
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

    } //end-of-class LC1_LC0SpecialFeatureOperation
}//end-of-namespace
