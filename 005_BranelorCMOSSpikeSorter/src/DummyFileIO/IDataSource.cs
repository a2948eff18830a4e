using System.Collections.Generic;
using System.Threading.Tasks;
using Branelor.DataStream;

namespace Branelor.CMOS.SpikeSorter.DummyFileIO
{
    /// <summary>
    /// Where the sorter reads its sensor data from (e.g. a recording through <see cref="ReaderWrapper"/>).
    /// Reads give offset-corrected, scaled (µV) and filtered samples.
    /// </summary>
    public interface IDataSource
    {
        /// <summary>
        /// Frame, tick, duration, chip type and recording ID of the data.
        /// </summary>
        DataSourceInfo SourceInfo { get; }

        /// <summary>
        /// True if the sensor data can be read; false if only the spike events are available.
        /// </summary>
        bool HasRawDataAccess { get; }

        /// <summary>
        /// A new instance reading the same data, for use on another thread.
        /// </summary>
        IDataSource Clone();

        /// <summary>
        /// Reads the whole recording of a sensor frame.
        /// </summary>
        /// <param name="frame">The region on the sensor (1-based, inclusive).</param>
        Task<DataBlock<double>> ReadSensorDataAsync(Frame frame);

        /// <summary>
        /// Reads the time range [from, to) of a sensor frame.
        /// </summary>
        /// <param name="frame">The region on the sensor (1-based, inclusive).</param>
        /// <param name="from">Start time (µs).</param>
        /// <param name="to">End time (µs).</param>
        Task<DataBlock<double>> ReadSensorDataAsync(Frame frame, long from, long to);

        /// <summary>
        /// Reads the time range [from, to) of a sensor frame, reusing the buffer when it fits.
        /// </summary>
        /// <param name="frame">The region on the sensor (1-based, inclusive).</param>
        /// <param name="from">Start time (µs).</param>
        /// <param name="to">End time (µs).</param>
        /// <param name="buffer">A sample array that the read may reuse.</param>
        Task<DataBlock<double>> ReadSensorDataAsync(Frame frame, long from, long to, double[] buffer);

        /// <summary>
        /// The sensor ROIs of the recording by ID, or null if there are none.
        /// </summary>
        Dictionary<int, Frame> GetSensorRois();
    }
}
