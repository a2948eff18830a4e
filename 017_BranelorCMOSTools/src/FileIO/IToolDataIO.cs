namespace Branelor.CMOS.FileIO
{
    /// <summary>
    /// The data a tool hands to its HDF5 IO class for export and gets back from an import.
    /// </summary>
    public interface IToolDataIO
    {
        /// <summary>
        /// Gets or sets the start of the analysed time span in µs.
        /// </summary>
        long From { get; set; }

        /// <summary>
        /// Gets or sets the end of the analysed time span in µs.
        /// </summary>
        long To { get; set; }

        /// <summary>
        /// Gets or sets whether the import failed in part.
        /// </summary>
        bool HasError { get; set; }

        /// <summary>
        /// Gets or sets what went wrong in an import.
        /// </summary>
        string ErrorMessage { get; set; }
    }
}
