using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// The lab book of a recording: study, sample and people, free notes and tags, the recording
    /// duration (µs) and, in a result file, the ID of the raw data file it came from. Stored as the
    /// attributes of the root's "LabBook" group (Tags joined by ";").
    /// </summary>
    public class LabBook
    {
        /// <summary>
        /// Name of the group holding the lab book.
        /// </summary>
        public const string GroupName = "LabBook";

        /// <summary>Gets or sets the study ID.</summary>
        public string StudyID { get; set; } = string.Empty;
        /// <summary>Gets or sets the study name.</summary>
        public string StudyName { get; set; } = string.Empty;
        /// <summary>Gets or sets the experiment ID.</summary>
        public string ExperimentID { get; set; } = string.Empty;
        /// <summary>Gets or sets the serial number of the MEA.</summary>
        public string MeaSN { get; set; } = string.Empty;
        /// <summary>Gets or sets the name of the MEA.</summary>
        public string MeaName { get; set; } = string.Empty;
        /// <summary>Gets or sets the cell type.</summary>
        public string CellType { get; set; } = string.Empty;
        /// <summary>Gets or sets the cell age.</summary>
        public string CellAge { get; set; } = string.Empty;
        /// <summary>Gets or sets the compound.</summary>
        public string Compound { get; set; } = string.Empty;
        /// <summary>Gets or sets the medium.</summary>
        public string Medium { get; set; } = string.Empty;
        /// <summary>Gets or sets the institution.</summary>
        public string Institution { get; set; } = string.Empty;
        /// <summary>Gets or sets the director.</summary>
        public string Director { get; set; } = string.Empty;
        /// <summary>Gets or sets the lab.</summary>
        public string Lab { get; set; } = string.Empty;
        /// <summary>Gets or sets the scientist.</summary>
        public string Scientist { get; set; } = string.Empty;
        /// <summary>Gets or sets the operator.</summary>
        public string Operator { get; set; } = string.Empty;
        /// <summary>Gets or sets free notes.</summary>
        public string Notes { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the tags.
        /// </summary>
        public List<string> Tags { get; set; } = new List<string>();

        /// <summary>
        /// Gets or sets the recording duration in µs.
        /// </summary>
        public long RecordingDuration { get; set; }

        /// <summary>
        /// Gets or sets the instance ID of the raw data file the results came from (empty in a raw file).
        /// </summary>
        public Guid SourceFileID { get; set; }

        private static readonly string[] textFields =
        {
            nameof(StudyID), nameof(StudyName), nameof(ExperimentID), nameof(MeaSN), nameof(MeaName), nameof(CellType),
            nameof(CellAge), nameof(Compound), nameof(Medium), nameof(Institution), nameof(Director), nameof(Lab),
            nameof(Scientist), nameof(Operator), nameof(Notes),
        };

        /// <summary>
        /// Copies every entry of another lab book into this one.
        /// </summary>
        public void Copy(LabBook source)
        {
            foreach (var field in textFields)
            {
                SetText(field, source.GetText(field));
            }
            Tags = new List<string>(source.Tags);
            RecordingDuration = source.RecordingDuration;
            SourceFileID = source.SourceFileID;
        }

        /// <summary>
        /// Reads the lab book from the "LabBook" group of a root group; entries that are missing keep their values.
        /// </summary>
        public void Read(Hdf5Group root)
        {
            var group = root.Groups[GroupName];
            if (group == null)
            {
                return;
            }
            try
            {
                foreach (var field in textFields.Where(f => group.Attributes.Contains(f)))
                {
                    SetText(field, (string)group.Attributes[field].Value);
                }
                if (group.Attributes.Contains(nameof(Tags)))
                {
                    Tags = ((string)group.Attributes[nameof(Tags)].Value).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }
                if (group.Attributes.Contains(nameof(RecordingDuration)))
                {
                    RecordingDuration = (long)group.Attributes[nameof(RecordingDuration)].Value;
                }
                if (group.Attributes.Contains(nameof(SourceFileID)))
                {
                    SourceFileID = Guid.Parse((string)group.Attributes[nameof(SourceFileID)].Value);
                }
            }
            finally
            {
                group.Close();
            }
        }

        /// <summary>
        /// Writes the lab book into the "LabBook" group of a root group, replacing earlier entries.
        /// </summary>
        public void Write(Hdf5Group root)
        {
            var group = root.Groups[GroupName] ?? root.Groups.Add(GroupName);
            try
            {
                foreach (var field in textFields)
                {
                    group.Attributes.Add(field, GetText(field) ?? string.Empty);
                }
                group.Attributes.Add(nameof(Tags), string.Join(";", Tags ?? new List<string>()));
                group.Attributes.Add(nameof(RecordingDuration), RecordingDuration);
                group.Attributes.Add(nameof(SourceFileID), SourceFileID.ToString());
            }
            finally
            {
                group.Close();
            }
        }

        private string GetText(string field)
        {
            return (string)typeof(LabBook).GetProperty(field).GetValue(this);
        }

        private void SetText(string field, string value)
        {
            typeof(LabBook).GetProperty(field).SetValue(this, value);
        }
    }
}
