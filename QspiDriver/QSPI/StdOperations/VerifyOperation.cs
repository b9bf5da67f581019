/*
 * Checks device memory against host data, one slice run at a time. BeginRange sets the clock,
 * resets the interface and sends a read command at the range start, then rejects a range that
 * begins below the end of the last slice run handled. BeginWrite starts a verify of a slice run
 * through BeginVerifyData, and EndWrite waits for it to finish. MaxPreviousMemoryMapOffset carries
 * the end of the previous run between calls and is cleared when a range starts at slice 0.
 */
namespace QSPI.StdOperations
{
    using DataIO.Logger;
    using ViperExceptions;
    using DataIO.Viper.DriverInterface.Driver;
    using qSpiApi;
    using qSpiAlgoCmds = qSpiApi.Algo_Commands;
    using AlgoFoundation;
    using System;

    [Serializable]
    public class VerifyOperation : IConsumeData
    {
        #region Private Data
        private readonly ISpiApi _api;
        private stdSpiAlgorithmSettings _parms;
        private ConfigurationDataArray _configRegDat;
        #endregion

        #region Public Properties

        public string Name => "Verify";
        public bool Optional => true;

        private bool _enabled = true;

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public bool ModifiesDevice => false;

        public long SliceSize => _parms.PageSize;

        /// <summary>
        /// Byte offset of the current range start, set by BeginRange.
        /// </summary>
        public long RegionMemoryMapOffset { get; set; }

        /// <summary>
        /// Byte offset just past the last slice run given to BeginWrite; BeginRange compares each
        /// new range against it.
        /// </summary>
        public long MaxPreviousMemoryMapOffset { get; set; }

        #endregion


        #region Constructors

        public VerifyOperation(ISpiApi api, stdSpiAlgorithmSettings parameters, ConfigurationDataArray configRegDat)
        {
            _api = api;
            _parms = parameters;
            _configRegDat = configRegDat;
            _enabled = true;
            MaxPreviousMemoryMapOffset = 0;
        }

        #endregion

        #region iOperation Methods

        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            // A range that starts at slice 0 clears the history, so it never fails the overlap
            // check.
            if (startSliceIndex == 0)
                MaxPreviousMemoryMapOffset = 0;

            RegionMemoryMapOffset = startSliceIndex * region.SliceSizeBytes;
            _api.ClockSpeed = _parms.ClockSpeed;
            _api.ResetCommandInterface();
            System.Threading.Thread.Sleep(10);
            // The read command is sent before the overlap check, so it reaches the device even
            // when the range is then rejected.
            _api.SendCommand(qSpiAlgoCmds.rd4ByteAddr, (UInt32)RegionMemoryMapOffset, spiApiResponseType.RESPONSE_SIZE_ERROR, false);


            if (MaxPreviousMemoryMapOffset > RegionMemoryMapOffset)
                Console.WriteLine("    VerifyOperation.BeginRange() - startSliceIndex: 0x{0}; RegionMemoryMapOffset: 0x{1}; region.SliceSizeBytes: 0x{2}; Previous Region MemoryMapOffset: 0x{3} ", startSliceIndex.ToString("X8"), RegionMemoryMapOffset.ToString("X8"), region.SliceSizeBytes.ToString("X8"), MaxPreviousMemoryMapOffset.ToString("X8"));

            // For example, a previous run that ended at 0x800, followed by a range at slice 4 with
            // 256-byte slices (0x400), throws ADDRESS_OUT_OF_RANGE. A range at 0x800 or above
            // passes.
            if (MaxPreviousMemoryMapOffset > RegionMemoryMapOffset)
                throw new ViperException(ErrorCodes.DeviceNotSet, $" DUT {_parms.DutId}: Page: {startSliceIndex.ToString("X8")} - ADDRESS_OUT_OF_RANGE");
        }

        public void BeginWrite(IMultiSlice slice)
        {
            // This is recorded before the API call, so it is updated even if the verify fails.
            // SliceOffset 2 with 3 slices of 256 bytes gives (2 + 3) * 256 = 0x500.
            MaxPreviousMemoryMapOffset = (slice.SliceOffset * _parms.PageSize) + (slice.NumberOfSlices * _parms.PageSize);
            long offsetStart = slice.SliceOffset;
            // Uses the quad read command only when QuadModeOperationsEnabled is set;
            // InitOperation.Run clears that flag.
            spiApiResponse retVal = _api.BeginVerifyData(_parms.QuadModeOperationsEnabled ? qSpiAlgoCmds.rdQuad4ByteAddr : qSpiAlgoCmds.rd4ByteAddr, slice.NumberOfSlices, _parms.PageSize, SliceSize, slice.SliceOffset);

            if (retVal.Fail)
            {
                throw new ViperException(ErrorCodes.DeviceNotSet, $" DUT {_parms.DutId}: Page: {offsetStart.ToString("X8")} - {retVal.ResponseString}");
            }
        }

        public void EndWrite(IMultiSlice slice)
        {
            long offsetStart = slice.SliceOffset;
            // Waits up to BusyTimeoutMs for the verify started in BeginWrite. A Fail result
            // throws, with the slice offset in the message.
            spiApiResponse retVal = _api.PollSmForOperationCompletionCheck(_parms.BusyTimeoutMs, 1);

            if (retVal.Fail)
            {
                throw new ViperException(ErrorCodes.DeviceNotSet, $" DUT {_parms.DutId}: Page: {offsetStart.ToString("X8")} - {retVal.ResponseString}");
            }
        }

        public void EndRange()
        {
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
