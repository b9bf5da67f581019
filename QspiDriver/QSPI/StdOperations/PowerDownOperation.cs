/*
 * Cuts power to a device as one operation step. Run switches off the Vcc supply first and then the
 * Vio supply through the SPI API, and it reads nothing from the settings.
 */
using System;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using qSpiApi;
using AlgoFoundation;
using ViperExceptions;


namespace QSPI.StdOperations
{
    [Serializable]
    public class PowerDownOperation : IRun
    {
        private readonly ISpiApi _api;
        stdSpiAlgorithmSettings _parms;
        private bool _enabled = true;
        public bool DeviceProgrammingSuccessful { get; set; }

        public PowerDownOperation(ISpiApi api, stdSpiAlgorithmSettings param)
        {
            _api = api;
            _parms = param;
        }

        #region Viper IOperation methods

        public bool Optional => false;

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public string Name => "Power Down";

        /// <summary>
        /// RunSerial is false here, while the power-up and initialization steps report true.
        /// </summary>
        public bool ModifiesDevice => false;

        public bool RunSerial => false;

        #endregion

        /// <summary>
        /// Vcc goes down before Vio, the reverse of the order in PowerUpOperation.Run.
        /// </summary>
        public void Run()
        {
            _api.VccPowerDown();
            _api.VioPowerDown();
        }

        #region Validation members

        /// <summary>
        /// Adds nothing to errors and returns false; the other validation members return false or
        /// null.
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
