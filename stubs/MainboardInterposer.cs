// Stand-in for the programmer's DUT hardware: the mainboard interposer (pins, continuity check, supplies).
using System.Collections.Generic;
using DataIO.Viper.DriverInterface.Driver;

namespace DataIO.Viper.Fpga
{
    public class MainboardInterposer : InterposerFpgaBase, IHardwareControl
    {
        public static readonly MainboardInterposer Instance = new MainboardInterposer();

        public List<DutSpecificRegisterSetting> DutSpecificRegisterSettings { get; } = new List<DutSpecificRegisterSetting>();

        public List<IPinResource> DutContinuityCheck(IDut dut, List<IPinResource> pins)
        {
            return new List<IPinResource>();
        }

        public void SetDutDisplay(IDut dut, DutState state)
        {
        }

        public void VccPowerUp(IDut dut, float voltage)
        {
        }

        public void VioPowerUp(IDut dut, float voltage)
        {
        }

        public void VccPowerDown(IDut dut)
        {
        }

        public void VioPowerDown(IDut dut)
        {
        }
    }
}
