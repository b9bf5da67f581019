/*
 * Reads device memory page by page into buffers the host supplies. BeginRange stores the region,
 * resets the interface, sets the clock from the settings and sends a read command addressed at the
 * range start. Each Read call then fetches a run of pages into the given slice buffer, and
 * EndRange resets the interface. BeginRange must come before Read, because Read uses the stored
 * region.
 */
namespace QSPI.StdOperations
{
    using DataIO.Logger;
    using DataIO.Viper.DriverInterface.Driver;
    using AlgoFoundation;
    using qSpiApi;
    using qSpiAlgoCmds = qSpiApi.Algo_Commands;
    using System;
    using ViperExceptions;

    [Serializable]
    public class ReadOperation : IProduceData
    {
        #region Private Data
        private readonly ISpiApi _api;
        private stdSpiAlgorithmSettings _parms;
        private ConfigurationDataArray _configRegDat;
        #endregion
        #region Public Properties
        /// <summary>
        /// The field starts false, but the constructor sets it true, so a new instance is enabled.
        /// </summary>
        private bool _enabled;

        public bool Optional => true;


        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public string Name => "Read";
        public bool ModifiesDevice => false;
        /// <summary>
        /// Page size from the settings; Read refuses to run unless it equals the region's slice
        /// size.
        /// </summary>
        public long SliceSize => _parms.PageSize;

        #endregion

        #region Constructors

        public ReadOperation(ISpiApi api, stdSpiAlgorithmSettings parameters, ConfigurationDataArray configRegDat)
        {
            _api = api;
            _parms = parameters;
            _configRegDat = configRegDat;
            _enabled = true;
        }

        #endregion

        #region iOperation Methods

        /// <summary>
        /// Region from the latest BeginRange. Read uses its slice size both for the size check and
        /// for the address arithmetic.
        /// </summary>
        IMemoryRegion _currentRegion;

        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            _currentRegion = region;
            // Byte address of the range start; for example, slice index 3 with 256-byte slices
            // gives 0x300.
            UInt32 memOffset = (UInt32)(startSliceIndex * region.SliceSizeBytes);
            Console.WriteLine("    ReadOperation.BeginRange() - region.SliceSizeBytes: 0x{0}  startSliceIndex: 0x{1}  ", region.SliceSizeBytes.ToString("X8"), startSliceIndex.ToString("X8"));
            _api.ResetCommandInterface();

            System.Threading.Thread.Sleep(10);
            // Here the clock is set after the reset, whereas VerifyOperation and WriteOperation
            // set it before.
            _api.ClockSpeed = _parms.ClockSpeed;
            _api.SendCommand(qSpiAlgoCmds.rd4ByteAddr, memOffset, spiApiResponseType.RESPONSE_SIZE_ERROR, false);
        }

        public void Read(IMultiSlice dataSlice)
        {
            Console.WriteLine("    ReadOperation.Read() - dataSlice.SliceOffset: 0x{0} ", dataSlice.SliceOffset.ToString("X8"));
            Console.WriteLine("    ReadOperation.Read() - dataSlice.NumberOfSlices: 0x{0} ", dataSlice.NumberOfSlices.ToString("X8"));
            Console.WriteLine("    ReadOperation.Read() - SliceSize (this class property): 0x{0} ", SliceSize.ToString("X8"));
            Console.WriteLine("    ReadOperation.Read() - _currentRegion.SliceSizeBytes: 0x{0} ", _currentRegion.SliceSizeBytes.ToString("X8"));
            Console.WriteLine("    ReadOperation.Read() - _parms.PageSize: 0x{0} ", _parms.PageSize.ToString("X8"));
            long offsetStart = dataSlice.SliceOffset;
            // A mismatch throws before any read, because the address and packet sizes below take
            // one slice to be one page.
            if (SliceSize != _currentRegion.SliceSizeBytes)
            {
                throw new ViperException(ErrorCodes.ReadDataInvalid, $" DUT {_parms.DutId}: Page Size not Byte count of individual data packets");
            }

            // Each Read computes its own start address from the slice offset; for example,
            // SliceOffset 4 with 256-byte slices reads from 0x400.
            UInt32 memOffset = (UInt32)(offsetStart * _currentRegion.SliceSizeBytes);
            UInt32 numberOfSlices = (UInt32)(dataSlice.NumberOfSlices);
            UInt32 pageSize = (UInt32)_currentRegion.SliceSizeBytes;
            UInt32 busy_timeout = (UInt32)_parms.BusyTimeoutMs;
            Console.WriteLine("    ReadOperation.Read() - _memOffset: 0x{0} ", memOffset.ToString("X8"));
            // Reads numberOfSlices pages of pageSize bytes into dataSlice.Data, waiting up to
            // BusyTimeoutMs. A Fail result becomes a ViperException with the API's message.
            spiApiResponse apiResp = _api.ReadData(qSpiAlgoCmds.rd4ByteAddr, memOffset, numberOfSlices, pageSize, dataSlice.Data, busy_timeout);
            if (apiResp.Fail)
            {
                throw new ViperException(ErrorCodes.ReadDataInvalid, $" DUT {_parms.DutId}: {apiResp.ResponseString}");
            }
        }

        public void EndRange()
        {
            // Resets the command interface once the range is done.
            _api.ResetCommandInterface();
        }

        #endregion

        #region Validation members

        public bool Validate(System.Collections.ObjectModel.Collection<DriverValidationError> errors)
        {
            return false;
        }

        public virtual bool Test(System.Collections.ObjectModel.Collection<DriverValidationError> errors)
        {
            return false;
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

        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
    }
}
