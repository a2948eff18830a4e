namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// The version and analysed time span (µs) of a tool's source group, stored as the int32 attribute
    /// "DataSource.Version" and the int64 attributes "DataSource.From" and "DataSource.To".
    /// </summary>
    public class DataSourceMeta
    {
        private const string prefix = "DataSource.";

        /// <summary>
        /// Gets or sets the version of the group layout.
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// Gets or sets the start of the analysed span in µs.
        /// </summary>
        public long From { get; set; }

        /// <summary>
        /// Gets or sets the end of the analysed span in µs.
        /// </summary>
        public long To { get; set; }

        /// <summary>
        /// Initializes an empty meta.
        /// </summary>
        public DataSourceMeta()
        {
        }

        /// <summary>
        /// Initializes a meta.
        /// </summary>
        public DataSourceMeta(int version, long from, long to)
        {
            Version = version;
            From = from;
            To = to;
        }

        /// <summary>
        /// Reads the meta attributes of a group; missing ones keep their values.
        /// </summary>
        public void Read(Hdf5Group group)
        {
            if (group.Attributes.Contains(prefix + nameof(Version))) Version = (int)group.Attributes[prefix + nameof(Version)].Value;
            if (group.Attributes.Contains(prefix + nameof(From))) From = (long)group.Attributes[prefix + nameof(From)].Value;
            if (group.Attributes.Contains(prefix + nameof(To))) To = (long)group.Attributes[prefix + nameof(To)].Value;
        }

        /// <summary>
        /// Writes the meta attributes to a group.
        /// </summary>
        public void Write(Hdf5Group group)
        {
            group.Attributes.Add(prefix + nameof(Version), Version);
            group.Attributes.Add(prefix + nameof(From), From);
            group.Attributes.Add(prefix + nameof(To), To);
        }
    }
}
