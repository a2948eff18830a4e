// Stand-in for the MathNet.Numerics.Data.Matlab package (no registry here serves it): the named MAT-file
// matrix that MatlabWriter packs and MatlabReader lists, with only the members the callers use.
namespace MathNet.Numerics.Data.Matlab
{
    /// <summary>
    /// One named MATLAB array, held as a complete uncompressed level-5 miMATRIX data element.
    /// </summary>
    public sealed class MatlabMatrix
    {
        /// <summary>
        /// Creates a matrix from its name and its encoded element.
        /// </summary>
        /// <param name="name">The MATLAB variable name.</param>
        /// <param name="data">The uncompressed miMATRIX element, tag included.</param>
        internal MatlabMatrix(string name, byte[] data)
        {
            Name = name;
            Data = data;
        }

        /// <summary>
        /// Gets the MATLAB variable name of the matrix.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the uncompressed miMATRIX data element, its 8-byte tag included, exactly as it is stored
        /// in a MAT-file after the 128-byte header (its length is a multiple of 8 bytes when written here).
        /// </summary>
        public byte[] Data { get; }
    }
}
