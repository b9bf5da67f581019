namespace qSpiApi
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using AlgoFoundation;
    using DataIO.Viper.DriverInterface.Driver;
    using DataIO.Viper.Fpga;
    using Hardware = DataIO.Viper.DriverInterface.Driver.IHardware;
    using ViperExceptions;

    public class fpgaApiFramework : MarshalByRefObject, IDutFpga
    {
        private List<IPinResource> interposerPinResources;

        /// <summary>
        /// Gets or sets the DUT ID of the specific DUT using this SPI API.
        /// </summary>
        public int DutId { get; set; }

        /// <summary>
        /// Gets the embedded FPGA firmware stream.
        /// </summary>
        public System.IO.Stream FpgaBitStream
        {
            get
            {
                // Each call opens a new stream, which the caller must dispose; it is null if the
                // embedded resource is absent.
                return System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("qSpiApi.system.bit");
            }
        }

        /// <summary>
        /// Gets a list of the interposer pins required for operation.
        /// </summary>
        public List<IPinResource> InterposerPinResources
        {
            get
            {
                // Created on first access so callers never get null.
                if (this.interposerPinResources == null)
                {
                    this.interposerPinResources = new List<IPinResource>();
                }

                return this.interposerPinResources;
            }
        }

        /// <summary>
        /// Gets a list of pin names to include in the continuity check.
        /// </summary>
        public string[] PinResourceFilter { get; protected set; }

        /// <summary>
        /// Gets or sets the SPI API interface for talking to the hardware.
        /// </summary>
        protected ISpiApi SpiApi { get; set; }

        /// <summary>
        /// Constructs the hardware control instance specifically
        /// for this FPGA API and algorithm.
        /// </summary>
        /// <param name="controlHardware">Hardware used for control.</param>
        /// <returns>An <see cref="IHardwareControl"/> instance for this FPGA type.</returns>
        public IHardwareControl ConstructHardwareControl(Hardware controlHardware)
        {
            MainboardInterposer interposer = MainboardInterposer.Instance;
            this.interposerPinResources = ((InterposerFpgaBase)interposer).PinResources;
            // Clearing this makes the next InitDut build a new AlgoFpgaApi for the hardware
            // control just constructed.
            this.SpiApi = null;
            return interposer;
        }

        /// <summary>
        /// Throws on a register readback mismatch, an unknown filter pin, or any continuity
        /// failure.
        /// </summary>
        public void InitDut(
                       Hardware dutHardware,
                            IHardwareControl control,
                            IDut dut,
                            IDutData dutData)
        {
            // The SPI API is built only once; later InitDut calls reuse it until
            // ConstructHardwareControl clears it again.
            if (this.SpiApi == null)
            {
                this.SpiApi = new AlgoFpgaApi(dutHardware, control, dut, dutData);
            }

            // Save this ID so we can get the register bank for this DUT's OSC board.
            this.DutId = dut.Id;

            // Continuity Check
            List<IPinResource> pinTestList;

            foreach (var item in control.DutSpecificRegisterSettings)
            {
                if (item.DutID == dut.Id)
                {
                    IRegister switchMatrixControl = dutHardware.GetRegister((int)item.DutSpecificAddressOffset);
                    switchMatrixControl.Write((uint)item.RegisterValue);
                    // Read back so a register that did not take the value stops setup before the
                    // continuity check runs on a misrouted switch matrix.
                    uint readBackVal = switchMatrixControl.Read();
                    if (readBackVal != item.RegisterValue)
                    {
                        throw new System.Exception(string.Format("DutSpecificRegisterSetting Error::  DutID:{0}, Tried to Set:{1}, Readback:{2}.", dut.Id, item.RegisterValue, readBackVal));
                    }
                }
            }
            // A null or empty filter means every pin of the control hardware is tested.
            if (this.PinResourceFilter == null || this.PinResourceFilter.Length == 0)
            {
                pinTestList = control.PinResources;
            }
            else
            {
                pinTestList = new List<IPinResource>();
                foreach (string pin in this.PinResourceFilter)
                {
                    // Every filter name must match a control pin, or setup throws. A name listed
                    // twice adds the first match twice.
                    if (control.PinResources.Any(x => x.PinName == pin))
                    {
                        pinTestList.Add(control.PinResources.Find(x => x.PinName == pin));
                    }
                    else
                    {
                        throw new ViperException(ErrorCodes.HwPinNotFoundError, string.Format("    DUT {0}: Pin '{1}' not found", dut.Id, pin));
                    }
                }
            }

            List<IPinResource> failList = control.DutContinuityCheck(dut, pinTestList);
            if (failList.Count != 0)
            {
                System.Text.StringBuilder failureMessage = new System.Text.StringBuilder();
                // The DUT display is set to Fail before the exception, because the throw ends this
                // method.
                control.SetDutDisplay(dut, DutState.Fail);
                failureMessage.AppendLine(string.Format("DUT {0} Continuity FAIL, on following pins:", dut.Id));
                foreach (IPinResource pin in failList)
                {
                    failureMessage.AppendLine(string.Format("    DUT {0}: {1}", dut.Id, pin.PinName));
                    Console.WriteLine(" Continuity Test failure for DUT {0}, Pin: {1}", dut.Id, pin.PinName);
                }

                throw new ViperException(ErrorCodes.HwContinuityError, failureMessage.ToString());
            }
        }
    }
}
