using System;

namespace QSPI
{
    /// <summary>
    /// The register image the operations share, each array indexed
    /// 0 = Status Register 1, 1 = Configuration Register 1, 2 = Status Register 2.
    /// </summary>
    [Serializable]
    public class ConfigurationDataArray
    {
        private const int RegisterCount = 3;

        /// <summary>
        /// What was read from the device.
        /// </summary>
        public byte[] DutConfigData { get; set; }

        /// <summary>
        /// The bits the job's settings own.
        /// </summary>
        public byte[] ConfigDataMask { get; set; }

        /// <summary>
        /// What is written before the main array is processed.
        /// </summary>
        public byte[] PrePrgConfiguratonData { get; set; }

        /// <summary>
        /// What is written after the main array is processed.
        /// </summary>
        public byte[] PostPrgConfiguratonData { get; set; }

        /// <summary>
        /// Allocates all four arrays zeroed, one byte per register. Operations only OR bits in, so
        /// Init must run before the first operation and again before the image is reused for
        /// another job.
        /// </summary>
        public void Init()
        {
            DutConfigData = new byte[RegisterCount];
            ConfigDataMask = new byte[RegisterCount];
            PrePrgConfiguratonData = new byte[RegisterCount];
            PostPrgConfiguratonData = new byte[RegisterCount];
        }
    }
}
