using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Branelor.WebUpdate
{
    /// <summary>
    /// Result of an update check: the versions the server lists that are newer than the running one.
    /// </summary>
    public class UpdateInfo
    {
        /// <summary>
        /// Creates the result from the server's versions.
        /// </summary>
        /// <param name="currentVersion">The running version.</param>
        /// <param name="versions">All versions the server lists.</param>
        public UpdateInfo(Version currentVersion, IEnumerable<VersionInfo> versions)
        {
            CurrentVersion = currentVersion;
            NewerVersions = versions.Where(v => v.Version > currentVersion).OrderBy(v => v.Version).ToList();
        }

        /// <summary>
        /// The running version.
        /// </summary>
        public Version CurrentVersion { get; }

        /// <summary>
        /// The newer versions, oldest first.
        /// </summary>
        public List<VersionInfo> NewerVersions { get; }

        /// <summary>
        /// The newest version; null if there is no newer version.
        /// </summary>
        public VersionInfo NewestVersion
        {
            get { return NewerVersions.LastOrDefault(); }
        }

        /// <summary>
        /// True if the server lists a version newer than the running one.
        /// </summary>
        public bool HasNewerVersion()
        {
            return NewerVersions.Count > 0;
        }

        /// <summary>
        /// The most urgent level among the newer versions (a critical fix stays critical when a
        /// later version follows it); Optional if there is none.
        /// </summary>
        public VersionInfo.enUpdateLevel GetHighestUpdateLevel()
        {
            return NewerVersions.Count == 0 ? VersionInfo.enUpdateLevel.Optional : NewerVersions.Max(v => v.UpdateLevel);
        }

        /// <summary>
        /// Reads a version document:
        /// &lt;Updates Software="name"&gt;&lt;Version Number="1.2.0.0" Level="Recommended"
        /// Date="2026-01-31" Download="files/setup.exe"&gt;release notes&lt;/Version&gt;...&lt;/Updates&gt;.
        /// Relative download addresses are resolved against <paramref name="documentUri"/>.
        /// </summary>
        /// <exception cref="FormatException">The document is not a version document.</exception>
        public static UpdateInfo Parse(string document, Uri documentUri, Version currentVersion)
        {
            try
            {
                XElement root = XDocument.Parse(document).Root;
                if (root.Name != "Updates")
                {
                    throw new FormatException("The root element is " + root.Name + ", not Updates.");
                }
                List<VersionInfo> versions = root.Elements("Version").Select(e => new VersionInfo
                {
                    Version = Version.Parse((string)e.Attribute("Number")),
                    UpdateLevel = (VersionInfo.enUpdateLevel)Enum.Parse(typeof(VersionInfo.enUpdateLevel), (string)e.Attribute("Level") ?? "Optional"),
                    Date = e.Attribute("Date") == null ? DateTime.MinValue : DateTime.Parse((string)e.Attribute("Date"), CultureInfo.InvariantCulture),
                    DownloadUri = e.Attribute("Download") == null ? null : new Uri(documentUri, (string)e.Attribute("Download")),
                    ReleaseNotes = e.Value.Trim(),
                }).ToList();
                return new UpdateInfo(currentVersion, versions);
            }
            catch (Exception ex) when (!(ex is FormatException))
            {
                throw new FormatException("The update server's answer is no version document: " + ex.Message, ex);
            }
        }
    }
}
