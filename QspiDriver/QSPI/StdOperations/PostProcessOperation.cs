/*
 * Marks the main array as finished by setting MainArrayProcessingCompleted on the settings object
 * it was given. PostRegionProgVerifyOperation.Run reads that flag and throws ProgramError when it
 * is not set. When both steps share the same settings object, this step therefore has to run
 * first. The other interface members do nothing: Validate and Test return false, and the data and
 * string accessors return null.
 */
using System;
using System.Collections.ObjectModel;
using AlgoFoundation;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using qSpiApi; 

namespace QSPI.StdOperations
{
    [Serializable]
    public class PostProcessOperation : IRun, IOperation
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        private readonly ISpiApi _api;
        private stdSpiAlgorithmSettings _parms;
        private ConfigurationDataArray _configRegDat;
        public bool Optional { get { return false; } }
        private bool _enabled = true;
        public bool Enabled { get { return _enabled; } set { _enabled = value; } }
        public string Name { get { return "Post Process Operation"; } }
        public bool ModifiesDevice { get { return false; } }
        public bool RunSerial { get { return true; } }




        /// <summary>
        /// Create a Post Process Operation object
        /// </summary>
        /// <param name="api">Viper API object</param>
        /// <param name="parms">JSON parameters/settings for the task</param>
        /// <param name="configRegDat">Device Configuration Data/Mask and processing info</param>
        public PostProcessOperation(ISpiApi api, stdSpiAlgorithmSettings parms, ConfigurationDataArray configRegDat)
        {
            _api = api;
            _parms = parms;
            _configRegDat = configRegDat;
        }

        public void Run()
        {
            // Set without checking Enabled or the programming flag; nothing in this class clears
            // it again.
            _parms.MainArrayProcessingCompleted = true;
        }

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
        public string Put(string cmd) { return null; }
    }
}
