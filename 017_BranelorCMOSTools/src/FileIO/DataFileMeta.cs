using System;
using System.Collections.Generic;
using Branelor.CMOS.DeviceSettings;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.FileIO
{
    /// <summary>
    /// What <see cref="Reader"/> finds in an open file: its ID, when and by which program it was
    /// written, its lab book, its recording and the tools' result groups.
    /// </summary>
    public class DataFileMeta
    {
        /// <summary>
        /// Gets the file ID; its InstanceID is the file GUID that result files refer to.
        /// </summary>
        public Identifier FileID { get; internal set; } = new Identifier();

        /// <summary>
        /// Gets when and by which program version the file was written.
        /// </summary>
        public FileMeta Meta { get; internal set; } = new FileMeta();

        /// <summary>
        /// Gets the lab book.
        /// </summary>
        public LabBook LabBook { get; internal set; } = new LabBook();

        /// <summary>
        /// Gets the streams of the recording (empty if the file holds no recording and links to none
        /// that can be found).
        /// </summary>
        public AcquisitionMeta Acquisition { get; internal set; } = new AcquisitionMeta();

        /// <summary>
        /// Gets the tools' source groups, opened while the file is open, by their instance ID.
        /// </summary>
        public Dictionary<Guid, Hdf5Group> CustomData { get; internal set; } = new Dictionary<Guid, Hdf5Group>();
    }

    /// <summary>
    /// The streams of a recording.
    /// </summary>
    public class AcquisitionMeta
    {
        /// <summary>
        /// Gets the sensor streams by stream ID.
        /// </summary>
        public Dictionary<Guid, SensorStreamMeta> SensorData { get; } = new Dictionary<Guid, SensorStreamMeta>();

        /// <summary>
        /// Gets the event streams by stream ID.
        /// </summary>
        public Dictionary<Guid, EventStreamMeta> EventData { get; } = new Dictionary<Guid, EventStreamMeta>();
    }

    /// <summary>
    /// A sensor stream: the chip, its sample interval, its time range and its ROIs.
    /// </summary>
    public class SensorStreamMeta
    {
        /// <summary>Gets the stream ID.</summary>
        public Identifier ID { get; internal set; }

        /// <summary>Gets the sample interval in µs.</summary>
        public long Tick { get; internal set; }

        /// <summary>Gets the start of the stream in µs.</summary>
        public long From { get; internal set; }

        /// <summary>Gets the end of the stream in µs (exclusive).</summary>
        public long To { get; internal set; }

        /// <summary>Gets the chip geometry.</summary>
        public SettingsCMOSMea Chip { get; internal set; }

        /// <summary>Gets the ADC value of 0 V.</summary>
        public int ADZero { get; internal set; }

        /// <summary>Gets the frames of the ROIs by ROI ID.</summary>
        public Dictionary<int, Frame> Rois { get; } = new Dictionary<int, Frame>();
    }

    /// <summary>
    /// An event stream: its kind and the labels of its event IDs.
    /// </summary>
    public class EventStreamMeta
    {
        /// <summary>Gets the stream ID.</summary>
        public Identifier ID { get; internal set; }

        /// <summary>Gets the kind of events.</summary>
        public enEventSubType SubType { get; internal set; }

        /// <summary>Gets the labels by event ID.</summary>
        public Dictionary<int, string> Labels { get; } = new Dictionary<int, string>();
    }
}
