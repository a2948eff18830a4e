using System;

namespace Branelor.WebUpdate
{
    /// <summary>
    /// One released version of a program, as the update server lists it.
    /// </summary>
    public class VersionInfo
    {
        /// <summary>
        /// How urgently users should install a version, from least to most urgent.
        /// </summary>
        public enum enUpdateLevel
        {
            /// <summary>Install when convenient.</summary>
            Optional,
            /// <summary>Install soon.</summary>
            Recommended,
            /// <summary>Install before going on; older versions must not be used.</summary>
            Critical,
        }

        /// <summary>
        /// The version number.
        /// </summary>
        public Version Version { get; set; }

        /// <summary>
        /// How urgent the update to this version is.
        /// </summary>
        public enUpdateLevel UpdateLevel { get; set; }

        /// <summary>
        /// Release date.
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// Address of the installer (absolute, or relative to the version document).
        /// </summary>
        public Uri DownloadUri { get; set; }

        /// <summary>
        /// What changed in this version.
        /// </summary>
        public string ReleaseNotes { get; set; }
    }
}
