namespace Branelor.InstrumentBase
{
    /// <summary>
    /// One sensor site of an instrument: its ID, name and 1-based grid position.
    /// </summary>
    public class InfoSite
    {
        /// <summary>
        /// Gets or sets the sensor ID.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the site name.
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the 1-based grid column.
        /// </summary>
        public int GridX { get; set; }

        /// <summary>
        /// Gets or sets the 1-based grid row.
        /// </summary>
        public int GridY { get; set; }

        /// <summary>
        /// Gets the horizontal position of the site, in sensor pitches.
        /// </summary>
        public double X => GridX;

        /// <summary>
        /// Gets the vertical position of the site, in sensor pitches.
        /// </summary>
        public double Y => GridY;

        /// <summary>
        /// Initializes an empty site.
        /// </summary>
        public InfoSite()
        {
        }

        /// <summary>
        /// Initializes a site.
        /// </summary>
        public InfoSite(int id, string name, int gridX, int gridY)
        {
            ID = id;
            Name = name;
            GridX = gridX;
            GridY = gridY;
        }
    }
}
