using System;
using Branelor.CMOS.Base;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.FileIO
{
    /// <summary>
    /// Base of the tools' HDF5 IO classes. A tool writes one source group (see
    /// <see cref="Writer.AddSourceGroup"/>) holding its settings, one dataset each, and its results;
    /// a template holds the settings only.
    /// </summary>
    public abstract class BaseToolHdf5IO
    {
        private const string typeIDAttribute = "ID." + nameof(Identifier.TypeID);

        /// <summary>
        /// The identifier of the tool; its source group is named after its instance.
        /// </summary>
        protected Identifier id;

        /// <summary>
        /// Initializes the IO for a tool.
        /// </summary>
        protected BaseToolHdf5IO(Identifier id)
        {
            this.id = id;
        }

        /// <summary>
        /// Writes the tool's settings and results.
        /// </summary>
        public abstract void Export(Writer writer);

        /// <summary>
        /// Writes the tool's settings as a template.
        /// </summary>
        public abstract void ExportTemplate(Writer writer);

        /// <summary>
        /// Reads the tool's settings and results from its source group.
        /// </summary>
        public abstract void Import(Hdf5Group group);

        /// <summary>
        /// Reads the tool's settings from its source group of a template.
        /// </summary>
        public abstract void ImportTemplate(Hdf5Group group);

        /// <summary>
        /// Creates the meta of a source group: layout version and analysed span in µs.
        /// </summary>
        protected DataSourceMeta CreateDataSourceMeta(int version, long from, long to)
        {
            return new DataSourceMeta(version, from, to);
        }

        /// <summary>
        /// Writes settings as a one-record compound dataset named after settings.ID.Instance, with
        /// the settings' ID and version. Settings without stored members write nothing.
        /// </summary>
        protected void WriteSettings(Writer writer, Hdf5Group group, SettingsBase settings)
        {
            var dataType = settings.GetH5DataType();
            if (dataType.Count == 0)
            {
                return;
            }
            var dataset = writer.WriteCustomDataset(group, settings.ID, settings.Version, dataType, new ulong[] { 1 }, settings.ToArray());
            dataset.Close();
        }

        /// <summary>
        /// Reads settings from the first dataset of the group that <paramref name="match"/> accepts
        /// (by default: the type ID of the settings), in the version stored with it.
        /// </summary>
        /// <returns>False if the group holds no such dataset.</returns>
        protected bool TryReadSettings(Hdf5Group group, SettingsBase settings, Func<Identifier, bool> match = null)
        {
            match = match ?? (i => i.TypeID == settings.ID.TypeID);
            foreach (var dataset in group.Datasets)
            {
                try
                {
                    var datasetID = new Identifier();
                    datasetID.Read(dataset);
                    if (!match(datasetID))
                    {
                        continue;
                    }
                    int version = dataset.Attributes.Contains("Version") ? (int)dataset.Attributes["Version"].Value : settings.Version;
                    // String members are pointers into memory the dataset holds until it is closed.
                    settings.ToObject(dataset.ReadByteArray().Data, version);
                    return true;
                }
                finally
                {
                    dataset.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// Tells whether a dataset's ID.TypeID is the given type ID.
        /// </summary>
        protected bool HasCorrectTypeAttribute(Hdf5Dataset dataset, Guid typeID)
        {
            return dataset.Attributes.Contains(typeIDAttribute) && CompareWithGuid(dataset.Attributes[typeIDAttribute], typeID);
        }

        /// <summary>
        /// Tells whether an attribute is a string holding the given GUID.
        /// </summary>
        protected bool CompareWithGuid(Hdf5Attribute attribute, Guid guid)
        {
            return attribute?.Value is string text && Guid.TryParse(text, out Guid value) && value == guid;
        }

        /// <summary>
        /// Reads an int64 (or int32) attribute of a group; 0 if it is missing.
        /// </summary>
        protected long ReadLongAttribute(Hdf5Group group, string name)
        {
            return group.Attributes.Contains(name) ? Convert.ToInt64(group.Attributes[name].Value) : 0;
        }
    }
}
