using HDF.PInvoke;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// One entry of the HDF5 filter pipeline applied to the chunks of a dataset.
    /// </summary>
    public class Filter
    {
        /// <summary>
        /// The HDF5 filters (values are the HDF5 filter IDs).
        /// </summary>
        public enum TypeId
        {
            /// <summary>gzip compression.</summary>
            Deflate = 1,
            /// <summary>Byte shuffling, which helps compression.</summary>
            Shuffle = 2,
            /// <summary>Fletcher32 checksum.</summary>
            Fletcher32 = 3,
        }

        /// <summary>
        /// Gets the filter.
        /// </summary>
        public TypeId Type { get; }

        /// <summary>
        /// Gets the compression level (0-9) of <see cref="TypeId.Deflate"/>.
        /// </summary>
        public uint Level { get; }

        /// <summary>
        /// Initializes a filter.
        /// </summary>
        public Filter(TypeId type, uint level = 6)
        {
            Type = type;
            Level = level;
        }

        /// <summary>
        /// Adds the filter to a dataset creation property list.
        /// </summary>
        internal void Apply(long dcpl)
        {
            switch (Type)
            {
                case TypeId.Deflate: H5P.set_deflate(dcpl, Level); break;
                case TypeId.Shuffle: H5P.set_shuffle(dcpl); break;
                case TypeId.Fletcher32: H5P.set_fletcher32(dcpl); break;
            }
        }
    }
}
