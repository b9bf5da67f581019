// Stand-in for the programmer's DUT hardware: the mainboard interposer. It keeps the pins' levels,
// the DUTs' displays and supplies, and reports the pins a test or the example sets as open.
using System;
using System.Collections.Generic;
using System.Linq;
using DataIO.Viper.DriverInterface.Driver;

namespace DataIO.Viper.Fpga
{
    public class MainboardInterposer : InterposerFpgaBase, IHardwareControl
    {
        public static readonly MainboardInterposer Instance = new MainboardInterposer();

        private MainboardInterposer()
        {
            foreach (string name in new[] { "CLK", "CMD", "DATA0", "DATA1", "DATA2", "DATA3", "DATA4", "DATA5", "DATA6", "DATA7", "EX1", "EX2", "EX5", "EX8" })
            {
                PinResources.Add(new InterposerPin(name));
            }
        }

        public List<DutSpecificRegisterSetting> DutSpecificRegisterSettings { get; } = new List<DutSpecificRegisterSetting>();

        /// <summary>
        /// Names of the pins whose continuity check fails, as on a badly seated device.
        /// </summary>
        public HashSet<string> OpenPins { get; } = new HashSet<string>();

        public Dictionary<int, DutState> DutDisplays { get; } = new Dictionary<int, DutState>();

        public Dictionary<int, float> Vcc { get; } = new Dictionary<int, float>();

        public Dictionary<int, float> Vio { get; } = new Dictionary<int, float>();

        public List<IPinResource> DutContinuityCheck(IDut dut, List<IPinResource> pins)
        {
            return pins.Where(pin => OpenPins.Contains(pin.PinName)).ToList();
        }

        public void SetDutDisplay(IDut dut, DutState state)
        {
            DutDisplays[dut.Id] = state;
        }

        public void VccPowerUp(IDut dut, float voltage)
        {
            SetSupply(Vcc, "Vcc", dut, voltage);
        }

        public void VioPowerUp(IDut dut, float voltage)
        {
            SetSupply(Vio, "Vio", dut, voltage);
        }

        public void VccPowerDown(IDut dut)
        {
            SetSupply(Vcc, "Vcc", dut, 0);
        }

        public void VioPowerDown(IDut dut)
        {
            SetSupply(Vio, "Vio", dut, 0);
        }

        private static void SetSupply(Dictionary<int, float> supply, string name, IDut dut, float voltage)
        {
            supply[dut.Id] = voltage;
            Console.WriteLine("DUT {0}: {1} {2:F2} V", dut.Id, name, voltage);
        }

        private sealed class InterposerPin : IPinResource
        {
            public InterposerPin(string pinName)
            {
                PinName = pinName;
            }

            public string PinName { get; }

            public bool Level { get; private set; }

            public void SetPin(IDut dut, IHardwareControl control, bool value)
            {
                Level = value;
            }
        }
    }
}
