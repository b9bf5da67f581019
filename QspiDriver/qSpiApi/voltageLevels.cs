namespace qSpiApi
{
    /// <summary>
    /// This set of data represents the final voltage that the data bit is held at during the high-half of its data bit
    /// </summary>
    public enum VoltageLevel
    {
        #region General voltages - to be used for Dut, FPGA and Interposer.
        
        /// <summary>
        /// 3.6V
        /// </summary>
        V360 = 360,

        /// <summary>
        /// 3.55V
        /// </summary>
        V355 = 355,

        /// <summary>
        /// 3.5 Volt
        /// </summary>
        V350 = 350,
        
        /// <summary>
        /// 3.45V
        /// </summary>
        V345 = 345,

        /// <summary>
        /// 3.4V
        /// </summary>
        V340 = 340,

        /// <summary>
        /// 3.35 Volt
        /// </summary>
        V335 = 335,

        /// <summary>
        /// 3.3V
        /// </summary>
        V33 = 330,

        /// <summary>
        /// 3.25V
        /// </summary>
        V325 = 325,

        /// <summary>
        /// 3.2V
        /// </summary>
        V320 = 320,

        /// <summary>
        /// 3.15V
        /// </summary>
        V315 = 315,

        /// <summary>
        /// 3.1V
        /// </summary>
        V310 = 310,

        /// <summary>
        /// 3.05V
        /// </summary>
        V305 = 305,

        /// <summary>
        /// 3.0V
        /// </summary>
        V300 = 300,

        /// <summary>
        /// 2.95V
        /// </summary>
        V295 = 295,

        /// <summary>
        /// 2.9V
        /// </summary>
        V290 = 290,

        /// <summary>
        /// 2.85V
        /// </summary>
        V285 = 285,

        /// <summary>
        /// 2.8V
        /// </summary>
        V280 = 280,

        /// <summary>
        /// 2.75V
        /// </summary>
        V275 = 275,

        /// <summary>
        /// 2.7V
        /// </summary>
        V270 = 270,

        /// <summary>
        /// 2.65V
        /// </summary>
        V265 = 265,

        /// <summary>
        /// 2.6V
        /// </summary>
        V260 = 260,

        /// <summary>
        /// 2.55V
        /// </summary>
        V255 = 255,

        /// <summary>
        /// 2.5V
        /// </summary>
        V250 = 250,

        /// <summary>
        /// 2.45V
        /// </summary>
        V245 = 245,

        /// <summary>
        /// 2.4V
        /// </summary>
        V240 = 240,

        /// <summary>
        /// 2.35V
        /// </summary>
        V235 = 235,

        /// <summary>
        /// 2.3V
        /// </summary>
        V230 = 230,

        /// <summary>
        /// 2.25V
        /// </summary>
        V225 = 225,

        /// <summary>
        /// 2.2V
        /// </summary>
        V220 = 220,

        /// <summary>
        /// 2.15V
        /// </summary>
        V215 = 215,

        /// <summary>
        /// 2.1V
        /// </summary>
        V210 = 210,

        /// <summary>
        /// 2.05V
        /// </summary>
        V205 = 205,

        /// <summary>
        /// 2.0V
        /// </summary>
        V200 = 200,

        /// <summary>
        /// 1.95V
        /// </summary>
        V195 = 195,

        /// <summary>
        /// 1.9V
        /// </summary>
        V190 = 190,

        /// <summary>
        /// 1.85V
        /// </summary>
        V185 = 185,

        /// <summary>
        /// 1.8V
        /// </summary>
        V18 = 180,

        /// <summary>
        /// 1.75V
        /// </summary>
        V175 = 175,

        /// <summary>
        /// 1.7V
        /// </summary>
        V170 = 170,

        /// <summary>
        /// 1.65V
        /// </summary>
        V165 = 165,

        /// <summary>
        /// 3.3V, as the driver names it
        /// </summary>
        Volt3_3 = V33,
        #endregion
    }

    /// <summary>
    /// Contains voltage values represented in float
    /// </summary>
    internal static class VoltageLevelf
    {
        /// <summary>
        /// 3.75V
        /// </summary>
        internal const float V3pt75 = 3.75f;

        /// <summary>
        /// 3.7V
        /// </summary>
        internal const float V3pt70 = 3.7f;

        /// <summary>
        /// 3.65V
        /// </summary>
        internal const float V3pt65 = 3.65f;

        /// <summary>
        /// 3.6V
        /// </summary>
        internal const float V3pt60 = 3.6f;

        /// <summary>
        /// 3.55V
        /// </summary>
        internal const float V3pt55 = 3.55f;

        /// <summary>
        /// 3.5V
        /// </summary>
        internal const float V3pt50 = 3.5f;

        /// <summary>
        /// 3.45
        /// </summary>
        internal const float V3pt45 = 3.45f;

        /// <summary>
        /// 3.4V
        /// </summary>
        internal const float V3pt40 = 3.4f;

        /// <summary>
        /// 3.35V
        /// </summary>
        internal const float V3pt35 = 3.35f;

        /// <summary>
        /// 3.3V
        /// </summary>
        internal const float V3pt30 = 3.3f;

        /// <summary>
        /// 3.25V
        /// </summary>
        internal const float V3pt25 = 3.25f;

        /// <summary>
        /// 3.2V
        /// </summary>
        internal const float V3pt20 = 3.2f;

        /// <summary>
        /// 3.15V
        /// </summary>
        internal const float V3pt15 = 3.15f;

        /// <summary>
        /// 3.1V
        /// </summary>
        internal const float V3pt10 = 3.1f;

        /// <summary>
        /// 3.05
        /// </summary>
        internal const float V3pt05 = 3.05f;

        /// <summary>
        /// 3.0V
        /// </summary>
        internal const float V3pt00 = 3.00f;

        /// <summary>
        /// 2.95V
        /// </summary>
        internal const float V2pt95 = 2.95f;

        /// <summary>
        /// 2.9V
        /// </summary>
        internal const float V2pt90 = 2.9f;

        /// <summary>
        /// 2.85V
        /// </summary>
        internal const float V2pt85 = 2.85f;

        /// <summary>
        /// 2.8V
        /// </summary>
        internal const float V2pt80 = 2.8f;

        /// <summary>
        /// 2.75V
        /// </summary>
        internal const float V2pt75 = 2.75f;

        /// <summary>
        /// 2.7V
        /// </summary>
        internal const float V2pt70 = 2.7f;

        /// <summary>
        /// 2.65V
        /// </summary>
        internal const float V2pt65 = 2.65f;

        /// <summary>
        /// 2.6V
        /// </summary>
        internal const float V2pt60 = 2.6f;

        /// <summary>
        /// 2.55
        /// </summary>
        internal const float V2pt55 = 2.55f;

        /// <summary>
        /// 2.5V
        /// </summary>
        internal const float V2pt50 = 2.5f;

        /// <summary>
        /// 2.45V
        /// </summary>
        internal const float V2pt45 = 2.45f;

        /// <summary>
        /// 2.4V
        /// </summary>
        internal const float V2pt40 = 2.4f;

        /// <summary>
        /// 2.35V
        /// </summary>
        internal const float V2pt35 = 2.35f;

        /// <summary>
        /// 2.3V
        /// </summary>
        internal const float V2pt30 = 2.3f;

        /// <summary>
        /// 2.25V
        /// </summary>
        internal const float V2pt25 = 2.25f;

        /// <summary>
        /// 2.2V
        /// </summary>
        internal const float V2pt20 = 2.2f;

        /// <summary>
        /// 2.15V
        /// </summary>
        internal const float V2pt15 = 2.15f;

        /// <summary>
        /// 2.1V
        /// </summary>
        internal const float V2pt10 = 2.1f;

        /// <summary>
        /// 2.05
        /// </summary>
        internal const float V2pt05 = 2.05f;

        /// <summary>
        /// 2.0V
        /// </summary>
        internal const float V2pt00 = 2.00f;

        /// <summary>
        /// 1.95V
        /// </summary>
        internal const float V1pt95 = 1.95f;

        /// <summary>
        /// 1.9V
        /// </summary>
        internal const float V1pt90 = 1.9f;

        /// <summary>
        /// 1.85V
        /// </summary>
        internal const float V1pt85 = 1.85f;

        /// <summary>
        /// 1.8V
        /// </summary>
        internal const float V1pt80 = 1.8f;

        /// <summary>
        /// 1.75V
        /// </summary>
        internal const float V1pt75 = 1.75f;

        /// <summary>
        /// 1.7V
        /// </summary>
        internal const float V1pt70 = 1.7f;

        /// <summary>
        /// 1.65V
        /// </summary>
        internal const float V1pt65 = 1.65f;

        /// <summary>
        /// 1.6V
        /// </summary>
        internal const float V1pt60 = 1.6f;
    }

    /// <summary>
    /// Enumeration of the Dut Level voltages.
    /// </summary>
    public enum Vcc_Vio_voltageLevel
    {
        #region Used in Dut and FPGA.

        /// <summary>
        /// Voltage level at 1.70V
        /// </summary>
        V1pt70 = 170,

        /// <summary>
        /// Voltage level at 1.80V
        /// </summary>
        V1pt80 = 180,

        /// <summary>
        /// Voltage level at 3.30V
        /// </summary>
        V3pt30 = 330,

        /// <summary>
        /// Voltage level at 3.40V
        /// </summary>
        V3pt40 = 340,

        /// <summary>
        /// Voltage level at 3.45V
        /// </summary>
        V3pt45 = 345,

        /// <summary>
        /// Voltage level at 3.50V
        /// </summary>
        V3pt50 = 350,

        /// <summary>
        /// Voltage level at 3.55V
        /// </summary>
        V3pt55 = 355,
        
        /// <summary>
        /// Voltage level at 3.60V
        /// </summary>
        V3pt60 = 360,

        #endregion
    }
}
