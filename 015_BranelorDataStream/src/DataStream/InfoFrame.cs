namespace Branelor.DataStream
{
    /// <summary>
    /// A region of interest: an ID and the frame it covers.
    /// </summary>
    public class InfoFrame
    {
        /// <summary>
        /// Gets or sets the region ID.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the covered frame.
        /// </summary>
        public Frame Frame { get; set; } = new Frame();
    }
}
