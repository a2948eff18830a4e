using System.Collections.Generic;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// Base of the classes that store a stream of records (events, segments) in one dataset.
    /// </summary>
    public abstract class DataIOBase
    {
        /// <summary>
        /// The identifier of the dataset.
        /// </summary>
        protected Identifier identifier;

        /// <summary>
        /// The dataset the records are stored in.
        /// </summary>
        protected Hdf5Dataset dataset;

        /// <summary>
        /// Gets the version written to (or read from) the dataset's "Version" attribute.
        /// </summary>
        public int Version { get; protected set; }

        /// <summary>
        /// Gets the identifier of the dataset.
        /// </summary>
        public Identifier ID
        {
            get { return identifier; }
        }

        /// <summary>
        /// Creates the dataset in a group; the derived class decides its layout.
        /// </summary>
        internal abstract void CreateDataset(Hdf5Group group, string name, Dictionary<Filter.TypeId, Filter> filterPipeline);

        /// <summary>
        /// Creates the dataset for writing records into a group.
        /// </summary>
        public void Create(Hdf5Group group, string name, Dictionary<Filter.TypeId, Filter> filterPipeline = null)
        {
            CreateDataset(group, name, filterPipeline ?? new Dictionary<Filter.TypeId, Filter>());
        }

        /// <summary>
        /// Attaches an existing dataset for reading, with its identifier and version.
        /// </summary>
        public void Open(Hdf5Dataset existing)
        {
            dataset = existing;
            identifier = new Identifier();
            identifier.Read(existing);
            if (existing.Attributes.Contains("Version"))
            {
                Version = (int)existing.Attributes["Version"].Value;
            }
        }

        /// <summary>
        /// Writes buffered records and closes the dataset.
        /// </summary>
        public void Close()
        {
            dataset?.Close();
        }

        /// <summary>
        /// Sets chunk-wise reading back to the first record.
        /// </summary>
        protected void SetFilePosToFirstChunk()
        {
            dataset.SetFilePosToFirstChunk();
        }
    }
}
