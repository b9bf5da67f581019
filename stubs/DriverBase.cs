// Stand-in for the Viper platform SDK: the driver base classes (DataIO.Viper.DriverBase.Driver).
using System.Collections.Generic;
using DataIO.Viper.DriverInterface.Driver;

namespace DataIO.Viper.DriverBase.Driver
{
    /// <summary>
    /// A memory region of the device: its pages, their size and the operations the host runs on its ranges.
    /// </summary>
    public class MemoryRegion : IMemoryRegion
    {
        public MemoryRegion(string name, long numberOfPages, long pageSize, long startAddress, byte blankState, long linuxPageSize)
        {
            Name = name;
            NumberOfPages = numberOfPages;
            SliceSizeBytes = pageSize;
        }

        public string Name { get; }

        public long NumberOfPages { get; }

        public long SliceSizeBytes { get; }

        public IList<IOperation> Operations { get; } = new List<IOperation>();
    }

    public class AlgoVersioning : IDriverVersioning
    {
    }

    public class AlgoPerformance : IDriverPerformance
    {
    }
}
