namespace Branelor.DataStream
{
    /// <summary>
    /// Describes a <see cref="DataBlock{T}"/>: its time span and sample interval (µs), the sensor region
    /// it covers, and per sensor its ID and conversion factor.
    /// </summary>
    public class DataBlockMeta
    {
        /// <summary>
        /// Gets or sets the sample interval in µs.
        /// </summary>
        public long Tick { get; set; }

        /// <summary>
        /// Gets or sets the time of the first frame in µs.
        /// </summary>
        public long From { get; set; }

        /// <summary>
        /// Gets or sets the end of the block in µs (exclusive: (To - From) / Tick frames).
        /// </summary>
        public long To { get; set; }

        /// <summary>
        /// Gets or sets the sensor region the block covers; never null by default.
        /// </summary>
        public Frame Region { get; set; } = new Frame();

        /// <summary>
        /// Gets or sets the sensor ID of each site of the region, indexed [column, row].
        /// </summary>
        public int[,] SensorID { get; set; } = new int[0, 0];

        /// <summary>
        /// Gets or sets the factor that converts a raw value of each site to its unit, indexed [column, row].
        /// </summary>
        public long[,] ConversionFactor { get; set; } = new long[0, 0];

        /// <summary>
        /// Initializes an empty meta with an empty region.
        /// </summary>
        public DataBlockMeta()
        {
        }

        /// <summary>
        /// Initializes a deep copy of another meta.
        /// </summary>
        public DataBlockMeta(DataBlockMeta other)
        {
            Tick = other.Tick;
            From = other.From;
            To = other.To;
            Region = other.Region == null ? null : new Frame(other.Region);
            SensorID = (int[,])other.SensorID?.Clone();
            ConversionFactor = (long[,])other.ConversionFactor?.Clone();
        }
    }
}
