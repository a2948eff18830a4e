using System;
using System.Globalization;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// When and by which program version a file was written; stored as the string attributes
    /// "FileMeta.Date" (ISO 8601) and "FileMeta.ProgramVersion" of the root group.
    /// </summary>
    public class FileMeta
    {
        private const string prefix = "FileMeta.";

        /// <summary>
        /// Gets or sets the date the file was written.
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// Gets or sets the version of the program that wrote the file.
        /// </summary>
        public string ProgramVersion { get; set; } = string.Empty;

        /// <summary>
        /// Reads the attributes from a root group; missing ones keep their values.
        /// </summary>
        public void Read(Hdf5Group root)
        {
            if (root.Attributes.Contains(prefix + nameof(Date)))
            {
                Date = DateTime.Parse((string)root.Attributes[prefix + nameof(Date)].Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            if (root.Attributes.Contains(prefix + nameof(ProgramVersion)))
            {
                ProgramVersion = (string)root.Attributes[prefix + nameof(ProgramVersion)].Value;
            }
        }

        /// <summary>
        /// Writes the attributes to a root group.
        /// </summary>
        public void Write(Hdf5Group root)
        {
            root.Attributes.Add(prefix + nameof(Date), Date.ToString("o", CultureInfo.InvariantCulture));
            root.Attributes.Add(prefix + nameof(ProgramVersion), ProgramVersion ?? string.Empty);
        }
    }
}
