/*
 * Merges a chosen SRWD setting into bit 7 of byte 0 of the configuration arrays given to the
 * constructor. The choice is set through the Configurable property. Run ORs the mask 0x80 into
 * ConfigDataMask and the value into PostPrgConfiguratonData, and leaves PrePrgConfiguratonData
 * alone while providePreRegionProgrammingSupport is false. It then checks the write-configuration
 * command name. Put turns the step off for read and lfm passes.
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
    public class SRWDSpecialFeatureOperation : IRun
    {
        #region Declarations

        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        private string _err;
        private bool _enabled = true;
        /// <summary>
        /// Selection as a byte, overwritten at the start of every Run.
        /// </summary>
        private byte tempByteValue;

        private readonly qSpiApi.ISpiApi _api;
        private stdSpiAlgorithmSettings _parms;
        private ConfigurationDataArray _configRegDat;

        /// <summary>
        /// Byte 0, shared with [BP2:BP0], whose bits 4..2 do not overlap bit 7.
        /// </summary>
        private int byteRelativeAddress = 0;
        private bool providePreRegionProgrammingSupport = false; //set as true if supported
        /// <summary>
        /// Only bit 7, which Run ORs into ConfigDataMask.
        /// </summary>
        private byte AndMask = 0x80; // (1 << 7);

        private SfSRWDSelection _sfSRWDSelectionOp = SfSRWDSelection.SRWDDisabled;

        /// <summary>
        /// SRWDEnabled is bit 7 in place, so it ORs in without shifting.
        /// </summary>
        public enum SfSRWDSelection
        {
            [Description("SRWD Configuration, Protection Disabled: Bit = '0' (default state)")]
            SRWDDisabled = 0x00,

            [Description("SRWD Configuration, Protection Enabled:  Bit = '1'")]
            SRWDEnabled = 0x80  //i.e. (10000000)
        }

        #endregion
        #region Initialization

        /// <summary>
        /// Keeps the references without checking them.
        /// </summary>
        public SRWDSpecialFeatureOperation(qSpiApi.ISpiApi api, stdSpiAlgorithmSettings parms,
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

        //======================================================= SRWD Configuration;
        [Configurable("SRWD Configuration", ConfigurationAccess.ReadWrite, "SRWD Configuration; SRWD State has protection disabled by default", Group = "Status and Configuration Register Settings")]
        public SfSRWDSelection SRWDSelectionConfiguration
        {
            get
            {
                return _sfSRWDSelectionOp;
            }
            set
            {
                _sfSRWDSelectionOp = value;
            }
        }

        public void Run()
        {
            #region Set Target State
            tempByteValue = (byte)_sfSRWDSelectionOp;
            #endregion

            #region Prepare the desired data setting

            // Flags bit 7 of byte 0 as set by this step while keeping bits other steps marked.
            _configRegDat.ConfigDataMask[byteRelativeAddress] |= AndMask;

            if (providePreRegionProgrammingSupport)
                _configRegDat.PrePrgConfiguratonData[byteRelativeAddress] |= tempByteValue;

            // SRWDDisabled adds nothing, so bit 7 keeps its prior state; SRWDEnabled makes an
            // empty byte 0x80.
            _configRegDat.PostPrgConfiguratonData[byteRelativeAddress] |= tempByteValue;

            #endregion


            // The empty branch is the accepted path. A different command name throws
            // InvalidConfiguration, naming the DUT, after the arrays were already updated.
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
        /// Logs the command. 'algo_read' or 'algo_lfm' sets Enabled to false and returns 'ok';
        /// anything else returns 'unknown command'.
        /// </summary>
        public string Put(string cmd)
        {
            Logger.Info("Dut {0}: qSpiAlgo.SRWDSpecialFeatureOperation.Put(string cmd) is called with: '{1}'",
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

    } //end-of-class SRWDSpecialFeatureOperation
}//end-of-namespace
