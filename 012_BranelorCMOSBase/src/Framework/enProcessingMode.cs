namespace Branelor.CMOS.Base
{
    /// <summary>
    /// Where the tools take their data from, as set by the program for all tools at once.
    /// </summary>
    public enum enProcessingMode
    {
        /// <summary>A raw data file is open; the tools process its sensor data directly.</summary>
        Direct,
        /// <summary>A result file is open; the tools show the results stored in it.</summary>
        FromResult,
        /// <summary>Batch analysis of many files; no file is open in the tools' views.</summary>
        Batch
    }
}
