/*
 * Runs program, verify and read jobs of the qSpiAlgo driver against one simulated DUT and reports
 * each job's outcome as a JobResult. Set keeps typed settings, which every job applies to a fresh
 * driver and later to the driver's pre- and post-region operations. Each job pads its data to
 * whole pages, validates the driver, powers up, runs the pre-region operations, then the chosen
 * region operations, then the post-region operations, and powers down. Data moves in slices of up
 * to 16 pages: consuming operations send slices to the DUT, and producing operations fill slices
 * that are copied back into the job's buffer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using AlgoFoundation;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Viper.Fpga;
using QSPI;
using ViperExceptions;
using ViperStubs;

namespace QspiHost
{
    /// <summary>
    /// The host's part of the programmer platform: runs program, verify and read jobs of qSpiAlgo
    /// on the DUT in the socket, in the order the platform runs a driver's operations.
    /// </summary>
    public class HostSequence
    {
        /// <summary>
        /// These are positions in the memory region's operation list. They are used both as the
        /// range's enabled indexes and as the loop index in Run.
        /// </summary>
        public const int ProgramOperation = 0;
        public const int ReadOperation = 1;
        public const int VerifyOperation = 2;
        /// <summary>
        /// Groups pages into slices: 40 pages give slices of 16, 16 and 8 pages.
        /// </summary>
        private const int PagesPerSlice = 16;

        private readonly SimulatedDut _dut;
        /// <summary>
        /// Read once from a separate driver instance and used to round every job's data up to whole
        /// pages.
        /// </summary>
        private readonly long _pageSize = new qSpiAlgo().PageSize;
        /// <summary>
        /// Keyed by property name, so a later Set of the same name replaces the earlier value for
        /// all following jobs.
        /// </summary>
        private readonly Dictionary<string, object> _settings = new Dictionary<string, object>();

        public HostSequence(SimulatedDut dut)
        {
            _dut = dut;
        }

        /// <summary>
        /// Sets a property of the driver, or of the operations that have it, for the jobs after this call.
        /// </summary>
        public void Set(string name, string value)
        {
            // Looks at qSpiAlgo first, then at each IOperation type in its assembly. The first
            // writable property with this name decides the type the value is converted to.
            PropertyInfo property = new[] { typeof(qSpiAlgo) }
                .Concat(typeof(qSpiAlgo).Assembly.GetTypes().Where(type => typeof(IOperation).IsAssignableFrom(type)))
                .Select(type => type.GetProperty(name))
                .FirstOrDefault(candidate => candidate != null && candidate.CanWrite);
            if (property == null)
            {
                throw new ArgumentException(string.Format("unknown setting '{0}'", name));
            }

            // Enum values are parsed by member name. Other values use the invariant culture, so
            // decimals need a dot. The stored object's runtime type equals the property type,
            // which ApplySettings checks.
            _settings[name] = property.PropertyType.IsEnum
                ? Enum.Parse(property.PropertyType, value)
                : Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture);
        }

        public string CatalogIdentity()
        {
            var algo = new qSpiAlgo();
            // The hardware control is built against the DUT before any catalog property is read.
            algo.ConstructHardwareControl(_dut);
            return string.Join(Environment.NewLine,
                "package:         " + algo.CreateAlgoFileName(),
                "driver id:       0x" + algo.DriverId.ToString("X16"),
                "adapters:        " + string.Join(", ", algo.CreateAdapterListFromAdapterString(algo.AdapterListString)),
                "parts:           " + string.Join(", ", algo.CreatePartNamesListFromPartNamesString(algo.PartNamesString)),
                "continuity pins: " + string.Join(", ", algo.ContinuityPins.Select(pin => pin.PinName)),
                "FPGA image:      " + algo.FpgaBitStream.Length + " bytes");
        }

        public JobResult Program(byte[] image)
        {
            // Both operations run in one job, in the region's list order rather than the order of
            // these arguments.
            return Run(image, ProgramOperation, VerifyOperation);
        }

        public JobResult Verify(byte[] image)
        {
            return Run(image, VerifyOperation);
        }

        public JobResult Read(int pages)
        {
            // The zero-filled array only sets the page count. Its bytes are overwritten by what
            // the read produces.
            return Run(new byte[pages * _pageSize], ReadOperation);
        }

        private JobResult Run(byte[] data, params int[] operations)
        {
            var algo = new qSpiAlgo();
            IDriverV2 driver = algo;
            IDutFpga fpga = algo;
            ApplySettings(algo);
            // Ceiling division: with a page size of 256, 600 bytes give (600 + 255) / 256 = 3
            // pages. Empty data gives 0 pages and no slices.
            long pages = (data.Length + _pageSize - 1) / _pageSize;
            // The tail of the last page is filled with the driver's blank value: 768 - 600 = 168
            // bytes in the example above.
            byte[] buffer = Enumerable.Repeat(algo.BlankState, (int)(pages * _pageSize)).ToArray();
            data.CopyTo(buffer, 0);
            // A single range in region 0 enables only the requested operation indexes.
            var range = new MemoryRange { MemoryRegionIndex = 0, EnabledOperationIndexes = operations };
            driver.MemoryRanges = new List<MemoryRange> { range };

            // Data refers to the padded buffer itself, so bytes a read copies back into it end up
            // in the result.
            var result = new JobResult { Errors = new Collection<DriverValidationError>(), Data = buffer };
            var errors = result.Errors;
            // Validate fills the collection by reference, and every entry is printed. A true
            // return stops the job before any hardware call, with Message set so Passed is false.
            bool invalid = driver.Validate(ref errors);
            foreach (DriverValidationError error in errors)
            {
                Console.WriteLine("Validation {0}: {1}", error.Code, error.Message);
            }

            if (invalid)
            {
                result.Message = "the job's settings are not valid";
                return result;
            }

            try
            {
                IHardwareControl control = fpga.ConstructHardwareControl(_dut);
                fpga.InitDut(_dut, control, _dut, _dut);
                driver.Init();
                // The pre- and post-region lists are gathered once, so the settings and the read
                // marker reach each of these operations.
                IList<IRun> regionOperations = driver.PreRegionOperations.Concat(driver.PostRegionOperations).ToList();
                foreach (IRun operation in regionOperations)
                {
                    // Operations get the same settings the driver got at the start of Run, but
                    // only after Init.
                    ApplySettings(operation);
                }

                if (operations.Contains(ReadOperation))
                {
                    // Only read jobs put this marker, on the driver and on every pre- and
                    // post-region operation.
                    driver.Put("algo_read");
                    foreach (IRun operation in regionOperations)
                    {
                        operation.Put("algo_read");
                    }
                }

                // PowerUp sits outside the inner try, so PowerDown runs only if PowerUp returned.
                driver.PowerUp.Run();
                try
                {
                    RunAll(driver.PreRegionOperations);
                    IMemoryRegion region = driver.MemoryRegions[range.MemoryRegionIndex];
                    for (int index = 0; index < region.Operations.Count; index++)
                    {
                        // An index runs only if the job requested it and the region marks that
                        // operation Enabled.
                        if (operations.Contains(index) && region.Operations[index].Enabled)
                        {
                            RunRange(region, region.Operations[index], buffer, pages);
                        }
                    }

                    RunAll(driver.PostRegionOperations);
                }
                finally
                {
                    // Runs even when an operation throws. The exception then reaches the catch
                    // below.
                    driver.PowerDown.Run();
                }
            }
            catch (Exception exception)
            {
                // Code stays null for exceptions other than ViperException. Message is always set
                // here, so the job reports failure.
                result.Code = (exception as ViperException)?.Code;
                result.Message = exception.Message.Trim();
            }

            return result;
        }

        private void ApplySettings(object target)
        {
            foreach (KeyValuePair<string, object> setting in _settings)
            {
                PropertyInfo property = target.GetType().GetProperty(setting.Key);
                // Types must match exactly: a setting stored as Int32 is skipped on a target whose
                // same-named property is Int64.
                if (property != null && property.CanWrite && property.PropertyType == setting.Value.GetType())
                {
                    property.SetValue(target, setting.Value);
                }
            }
        }

        private static void RunAll(IEnumerable<IRun> operations)
        {
            foreach (IRun operation in operations.Where(operation => operation.Enabled))
            {
                operation.Run();
            }
        }

        private void RunRange(IMemoryRegion region, IOperation operation, byte[] buffer, long pages)
        {
            // The consumer case is checked first, so an operation that is both consumer and
            // producer only writes. An operation that is neither does nothing.
            if (operation is IConsumeData consumer)
            {
                consumer.BeginRange(region, 0);
                foreach (MultiSlice slice in Slices(region, buffer, pages))
                {
                    consumer.BeginWrite(slice);
                    // Each slice's bytes go to the one DUT, by its id, between BeginWrite and
                    // EndWrite.
                    _dut.WriteToDuts(new[] { _dut.Id }, slice.Data, slice.Data.Length);
                    consumer.EndWrite(slice);
                }

                consumer.EndRange();
            }
            else if (operation is IProduceData producer)
            {
                producer.BeginRange(region, 0);
                foreach (MultiSlice slice in Slices(region, buffer, pages))
                {
                    producer.Read(slice);
                    // SliceOffset counts slices, so it is multiplied by the slice size to give a
                    // byte position. The second slice starts at 16 × SliceSizeBytes.
                    slice.Data.CopyTo(buffer, slice.SliceOffset * region.SliceSizeBytes);
                }

                producer.EndRange();
            }
        }

        private static IEnumerable<MultiSlice> Slices(IMemoryRegion region, byte[] buffer, long pages)
        {
            for (long page = 0; page < pages; page += PagesPerSlice)
            {
                // The last slice holds whatever pages remain: 8 of 40 in the example above.
                yield return new MultiSlice(page, Math.Min(PagesPerSlice, pages - page), region.SliceSizeBytes, buffer);
            }
        }

        private sealed class MultiSlice : IMultiSlice
        {
            public MultiSlice(long sliceOffset, long numberOfSlices, long sliceSize, byte[] buffer)
            {
                SliceOffset = sliceOffset;
                NumberOfSlices = numberOfSlices;
                Data = new byte[numberOfSlices * sliceSize];
                // Data is a separate copy of the buffer's bytes. Changes to it reach the buffer
                // only through the copy back in RunRange.
                Array.Copy(buffer, sliceOffset * sliceSize, Data, 0, Data.Length);
            }

            public long SliceOffset { get; }

            public long NumberOfSlices { get; }

            public byte[] Data { get; }
        }
    }

    /// <summary>
    /// What a job ended with: the validation errors, the failure's code and message, and the range's bytes.
    /// </summary>
    public class JobResult
    {
        public bool Passed
        {
            // Passed depends on Message alone, so validation errors do not fail a job when
            // Validate returned false.
            get { return Message == null; }
        }

        public Collection<DriverValidationError> Errors { get; set; }

        public ErrorCodes? Code { get; set; }

        public string Message { get; set; }

        public byte[] Data { get; set; }
    }
}
