/*
 * Powers a device up at the voltages chosen in the algorithm settings. The constructor turns the
 * Vcc and IO voltage levels into floating-point voltages held in two public properties. Run then
 * applies Vcc first and Vio second through the SPI API.
 */
using System;
using DataIO.Viper.DriverInterface.Driver;
using qSpiApi;
using AlgoFoundation;
using ViperExceptions;



namespace QSPI.StdOperations
{
    [Serializable]
    public class PowerUpOperation : IRun
    {
        private ISpiApi _api;
        stdSpiAlgorithmSettings _parms;
        private bool _enabled = true;
        /// <summary>
        /// The constructor sets both voltages, but they are publicly writable, so a caller can
        /// change either one before Run.
        /// </summary>
        public float VccVoltage { get; set; }
        public float VioVoltage { get; set; }

        public PowerUpOperation(ISpiApi api, stdSpiAlgorithmSettings parameters)
        {
            _api = api;
            _parms = parameters;
            // Only VoltageLevel.V18 maps to 1.80 V; every other level maps to 3.30 V.
            VccVoltage = _parms.VccVoltage == VoltageLevel.V18 ? VoltageLevelf.V1pt80 : VoltageLevelf.V3pt30;
            VioVoltage = _parms.IoVoltage == VoltageLevel.V18 ? VoltageLevelf.V1pt80 : VoltageLevelf.V3pt30;
        }

        #region Viper IOperation methods

        public bool Optional => false;

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public string Name => "Power Up";

        public bool ModifiesDevice => false;

        public bool RunSerial => true;

        #endregion


        public void Run()
        {
            // Vcc is applied before Vio, and PowerDownOperation removes them in the reverse order.
            _api.VccPowerUp(VccVoltage);
            _api.VioPowerUp(VioVoltage);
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
    }
}
