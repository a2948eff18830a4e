using System.Drawing;

namespace IxvoVex
{
    /// <summary>
    /// Defines the map size.
    /// </summary>
    internal class MapSize
    {
        #region Properties
        /// <summary>
        /// Gets or sets the total size, meaning the size of the electrode grids image .
        /// </summary>
        /// <value>
        /// The total.
        /// </value>
        public Size Total { get; set; }

        /// <summary>
        /// Gets or sets the color map.
        /// </summary>
        /// <value>
        /// The color map.
        /// </value>
        public Size ColorMap { get; set; }

        /// <summary>
        /// Gets or sets the border.
        /// </summary>
        /// <value>
        /// The border.
        /// </value>
        public Point Border { get; set; }

        /// <summary>
        /// Gets or sets the clip color map.
        /// </summary>
        /// <value>
        /// The clip color map.
        /// </value>
        public Rectangle ClipColorMap { get; set; }

        /// <summary>
        /// Gets or sets the electrode grid offset.
        /// </summary>
        /// <value>
        /// The electrode grid offset.
        /// </value>
        public Point ElectrodeGridOffset { get; set; }

        /// <summary>
        /// Gets or sets the electrode distance.
        /// </summary>
        /// <value>
        /// The electrode distance.
        /// </value>
        public Point ElectrodeDistance { get; set; }
        #endregion
    }
}
