/*
 * Lets the user choose a [BP2:BP0] setting and, when Run is called, merges it into the
 * configuration byte arrays passed to the constructor instead of writing to the device. The
 * Configurable property holds the choice. Run ORs the mask 0x1C into byte 0 of ConfigDataMask and
 * the chosen value into byte 0 of PostPrgConfiguratonData. PrePrgConfiguratonData is left alone
 * while providePreRegionProgrammingSupport is false. Run then checks the write-configuration
 * command name, and Put can switch the operation off for read and lfm passes.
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
    public class BP2_to_BP0SpecialFeatureOperation : IRun
    {
        #region Declarations

        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        private string _err;
        private bool _enabled = true;
        /// <summary>
        /// Byte copy of the selection, refreshed at the start of every Run.
        /// </summary>
        private byte tempByteValue;

        private readonly qSpiApi.ISpiApi _api;
        private stdSpiAlgorithmSettings _parms;
        private ConfigurationDataArray _configRegDat;

        /// <summary>
        /// Byte 0 of each array is edited. Together with the mask, this confines the change to bits
        /// 4..2 of that byte.
        /// </summary>
        private int byteRelativeAddress = 0;
        private bool providePreRegionProgrammingSupport = false; //set as true if supported
        /// <summary>
        /// Covers bits 4, 3 and 2, the only bits any enum value uses. Run ORs it into
        /// ConfigDataMask.
        /// </summary>
        private byte AndMask = 0x1C; // (1 << 4 | 1 << 3 | 1 << 2);

        private SfBP2_BP0_Selection _sfBP2_BP0_SelectionOp = SfBP2_BP0_Selection.BP2_BP0__000;

        /// <summary>
        /// Values already sit at bits 4..2, so Run can OR them in without shifting. For example,
        /// '1,0,1' is 0x10 | 0x04 = 0x14.
        /// </summary>
        public enum SfBP2_BP0_Selection
        {
            [Description("[BP2:BP0] Configuration: Bits = '0,0,0' (Protection Disabled, default state)")]
            BP2_BP0__000 = 0x00, // 00000000

            [Description("[BP2:BP0] Configuration: Bits = '0,0,1' ")]
            BP2_BP0__001 = 0x04, // 00000100

            [Description("[BP2:BP0] Configuration: Bits = '0,1,0' ")]
            BP2_BP0__010 = 0x08, // 00001000

            [Description("[BP2:BP0] Configuration: Bits = '0,1,1' ")]
            BP2_BP0__011 = 0x0C, // 00001100

            [Description("[BP2:BP0] Configuration: Bits = '1,0,0' ")]
            BP2_BP0__100 = 0x10, // 00010000

            [Description("[BP2:BP0] Configuration: Bits = '1,0,1' ")]
            BP2_BP0__101 = 0x14, // 00010100

            [Description("[BP2:BP0] Configuration: Bits = '1,1,0' ")]
            BP2_BP0__110 = 0x18, // 00011000

            [Description("[BP2:BP0] Configuration: Bits = '1,1,1' ")]
            BP2_BP0__111 = (0x1C)  // 00011100
        }

        #endregion
        #region Initialization

        /// <summary>
        /// Only stores references; nothing is read until Run or Put, so a null argument fails
        /// there.
        /// </summary>
        public BP2_to_BP0SpecialFeatureOperation(qSpiApi.ISpiApi api, stdSpiAlgorithmSettings parms,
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

        //======================================================= BP2_BP0 Configuration;
        [Configurable("[BP2:BP0] Configuration", ConfigurationAccess.ReadWrite, "[BP2:BP0] Configuration; protection disabled by default", Group = "Status and Configuration Register Settings")]
        public SfBP2_BP0_Selection BP2_BP0_SelectionConfiguration
        {
            get
            {
                return _sfBP2_BP0_SelectionOp;
            }
            set
            {
                _sfBP2_BP0_SelectionOp = value;
            }
        }

        public void Run()
        {
            #region Set Target State
            tempByteValue = (byte)_sfBP2_BP0_SelectionOp;
            #endregion

            #region Prepare the desired data setting

            // OR keeps bits that other operations marked in the same byte; the SRWD bit 0x80 does
            // not overlap 0x1C.
            _configRegDat.ConfigDataMask[byteRelativeAddress] |= AndMask;

            if (providePreRegionProgrammingSupport)
                _configRegDat.PrePrgConfiguratonData[byteRelativeAddress] |= tempByteValue;

            // OR can only set bits, so choosing '0,0,0' adds nothing and bits 4..2 keep what an
            // earlier writer left. For example, BP2_BP0__110 turns a zero byte into 0x18.
            _configRegDat.PostPrgConfiguratonData[byteRelativeAddress] |= tempByteValue;

            #endregion


            // The empty branch is taken when the command table's name matches the literal. Any
            // other name raises InvalidConfiguration naming the DUT, after the arrays have already
            // been updated.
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
        /// Logs every command. 'algo_read' or 'algo_lfm' disables the operation and returns 'ok';
        /// anything else returns 'unknown command' and leaves Enabled as it was.
        /// </summary>
        public string Put(string cmd)
        {
            Logger.Info("Dut {0}: qSpiAlgo.BP2_to_BP0SpecialFeatureOperation.Put(string cmd) is called with: '{1}'",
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

    } //end-of-class BP2_to_BP0SpecialFeatureOperation
}//end-of-namespace
