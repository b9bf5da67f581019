/*
 * Holds the job's settings as plain properties with no logic of their own, and because it is a
 * class, every operation handed the same instance sees the flags another operation sets.
 */
using System;
using qSpiApi;

namespace QSPI
{
    /// <summary>
    /// The job's settings that qSpiAlgo.Init hands to every operation, and the flags the operations share.
    /// </summary>
    [Serializable]
    public class stdSpiAlgorithmSettings
    {
        public ClockFrequency ClockSpeed { get; set; }
        public long InitTimeoutMs { get; set; }
        public long BusyTimeoutMs { get; set; }
        public long EraseTimeoutS { get; set; }
        /// <summary>
        /// The tests set this to 10 and expect a chip that stays busy to fail the register write
        /// after 10 ms and well within 5 s, so the value counts milliseconds.
        /// </summary>
        public long WriteRegisterTimeoutMs { get; set; }
        public byte[] ChipId { get; set; }
        public byte BlankState { get; set; }
        public int DutId { get; set; }
        public VoltageLevel VccVoltage { get; set; }
        public VoltageLevel IoVoltage { get; set; }
        public long PageSize { get; set; }
        public bool IsEraseOperationEnabled { get; set; }
        public bool IsProgramOperationEnabled { get; set; }
        public bool ErrorOutOnEID_MisCompare { get; set; }
        public long NumMainArrayPages { get; set; }
        public bool MainArrayProcessingCompleted { get; set; }
        public bool QuadModeOperationsEnabled { get; set; }
        public bool IsFailed_CheckWorkAroundFlag { get; set; }
    }
}
