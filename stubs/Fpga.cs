// Stand-in for the Viper platform SDK: the FPGA plug-in contract and the mainboard interposer (DataIO.Viper.Fpga).
using System.Collections.Generic;
using System.IO;
using DataIO.Viper.DriverInterface.Driver;

namespace DataIO.Viper.Fpga
{
    public interface IDutFpga
    {
        int DutId { get; set; }
        Stream FpgaBitStream { get; }
        List<IPinResource> InterposerPinResources { get; }
        string[] PinResourceFilter { get; }
        IHardwareControl ConstructHardwareControl(IHardware controlHardware);
        void InitDut(IHardware dutHardware, IHardwareControl control, IDut dut, IDutData dutData);
    }

    public abstract class InterposerFpgaBase
    {
        public List<IPinResource> PinResources { get; } = new List<IPinResource>();
    }
}
