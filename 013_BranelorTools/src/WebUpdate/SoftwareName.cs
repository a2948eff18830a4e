namespace Branelor.WebUpdate
{
    /// <summary>
    /// The programs the update server knows.
    /// </summary>
    public static class SoftwareName
    {
        /// <summary>
        /// Name of a program; the update server keeps one version document per name.
        /// </summary>
        public enum enSoftwareName
        {
            /// <summary>The main program.</summary>
            CMOS_MEA_Tools,
        }
    }
}
