namespace Branelor.DataStream
{
    /// <summary>
    /// Common description of a data entity: its ID and label.
    /// </summary>
    public class InfoBase
    {
        /// <summary>
        /// Gets or sets the entity ID.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the entity label.
        /// </summary>
        public string Label { get; set; } = string.Empty;
    }

    /// <summary>
    /// Description of a sampled (analog) entity: its sample interval and unit.
    /// </summary>
    public class InfoBaseAnalog : InfoBase
    {
        /// <summary>
        /// Gets or sets the sample interval in µs.
        /// </summary>
        public long Tick { get; set; }

        /// <summary>
        /// Gets or sets the unit of the samples.
        /// </summary>
        public Unit Unit { get; set; } = new Unit(enUnit.V, -9);
    }
}
