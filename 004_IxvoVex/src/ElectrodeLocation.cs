namespace IxvoVex
{
    /// <summary>
    /// Class containing electrode locations in 2D electrode grid
    /// </summary>
    internal class ElectrodeLocation
    {
        #region Properties

        /// <summary>
        /// Gets or sets the pin code.
        /// </summary>
        /// <value>
        /// The pin code.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the column.
        /// </summary>
        /// <value>
        /// The column.
        /// </value>
        public int Column { get; set; }

        /// <summary>
        /// Gets or sets the row.
        /// </summary>
        /// <value>
        /// The row.
        /// </value>
        public int Row { get; set; }
        #endregion
    }
}
