namespace Branelor.CMOS.Base
{
    /// <summary>
    /// File name extensions of the files the program reads and writes, without a leading dot
    /// (callers build patterns such as "*." + extension).
    /// </summary>
    public static class FileExtensions
    {
        /// <summary>
        /// Raw data file (HDF5) made by the recording program.
        /// </summary>
        public const string ControlRawData = "cmcr";

        /// <summary>
        /// Result file (HDF5): the tools' results and settings with a link to the raw data.
        /// </summary>
        public const string ToolResults = "cmtr";

        /// <summary>
        /// Template file (HDF5): the tools' settings only.
        /// </summary>
        public const string ToolsTemplate = "cmtt";

        /// <summary>
        /// Export file (HDF5) of one tool's results.
        /// </summary>
        public const string ToolsExport = "cmte";

        /// <summary>
        /// Export file (text, comma separated) of one tool's results.
        /// </summary>
        public const string ToolsExportCSV = "csv";
    }
}
