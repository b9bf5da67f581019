// Stand-in for the Viper platform SDK: the driver interface (DataIO.Viper.DriverInterface.Driver),
// the contracts between the programmer platform, a driver plug-in and the DUT hardware.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DataIO.Viper.DriverInterface.Driver
{
    public enum DutState
    {
        Fail
    }

    public interface IOperation
    {
        string Name { get; }
        bool Optional { get; }
        bool Enabled { get; set; }
        bool ModifiesDevice { get; }
        bool Validate(Collection<DriverValidationError> errors);
        bool Test(Collection<DriverValidationError> errors);
        string Get(string msg);
        string Put(string cmd);
    }

    public interface IRun : IOperation
    {
        bool RunSerial { get; }
        void Run();
        byte[] GetData(byte[] dat);
        byte[] PutData(byte[] dat);
    }

    public interface IProduceData : IOperation
    {
        long SliceSize { get; }
        void BeginRange(IMemoryRegion region, long startSliceIndex);
        void Read(IMultiSlice dataSlice);
        void EndRange();
    }

    public interface IConsumeData : IOperation
    {
        long SliceSize { get; }
        void BeginRange(IMemoryRegion region, long startSliceIndex);
        void BeginWrite(IMultiSlice slice);
        void EndWrite(IMultiSlice slice);
        void EndRange();
    }

    public interface IDriverV2
    {
        IRun PowerUp { get; }
        IList<IRun> PreRegionOperations { get; }
        IList<IMemoryRegion> MemoryRegions { get; }
        IList<MemoryRange> MemoryRanges { get; set; }
        IList<IRun> PostRegionOperations { get; }
        IRun PowerDown { get; }
        ulong DriverId { get; }
        void Init();
        bool Validate(ref Collection<DriverValidationError> errors);
        string Put(string cmd);
        string CreateAlgoFileName();
    }

    public interface IMemoryRegion
    {
        string Name { get; }
        long SliceSizeBytes { get; }
        IList<IOperation> Operations { get; }
    }

    public interface IMultiSlice
    {
        long SliceOffset { get; }
        long NumberOfSlices { get; }
        byte[] Data { get; }
    }

    /// <summary>
    /// A range of a memory region and the region operations enabled on it, by their index in the region's
    /// Operations: 0 program, 1 read, 2 verify.
    /// </summary>
    public class MemoryRange
    {
        public int MemoryRegionIndex { get; set; }

        public IList<int> EnabledOperationIndexes { get; set; } = new List<int>();
    }

    public class DriverValidationError
    {
        public DriverValidationError(int code, string message)
        {
            Code = code;
            Message = message;
        }

        public int Code { get; }

        public string Message { get; }
    }

    public interface IDriverVersioning
    {
    }

    public interface IDriverPerformance
    {
    }

    public interface IRegister
    {
        uint Read();
        void Write(uint value);
        void WriteBitMask(uint value, int bitPosition, int bitCount);
    }

    public interface IHardware
    {
        IRegister GetRegister(int index);
    }

    public interface IDut
    {
        int Id { get; }
    }

    public interface IDutData
    {
        void ReadFromDut(int dutId, byte[] data);
        void WriteToDuts(int[] dutIds, byte[] data, int length);
    }

    public interface IPinResource
    {
        string PinName { get; }
        void SetPin(IDut dut, IHardwareControl control, bool value);
    }

    /// <summary>
    /// A DUT-specific switch setting: the value the register at the offset gets on that DUT.
    /// </summary>
    public class DutSpecificRegisterSetting
    {
        public int DutID { get; set; }

        public uint DutSpecificAddressOffset { get; set; }

        public uint RegisterValue { get; set; }
    }

    public interface IHardwareControl
    {
        List<IPinResource> PinResources { get; }
        List<DutSpecificRegisterSetting> DutSpecificRegisterSettings { get; }
        List<IPinResource> DutContinuityCheck(IDut dut, List<IPinResource> pins);
        void SetDutDisplay(IDut dut, DutState state);
        void VccPowerUp(IDut dut, float voltage);
        void VioPowerUp(IDut dut, float voltage);
        void VccPowerDown(IDut dut);
        void VioPowerDown(IDut dut);
    }
}
