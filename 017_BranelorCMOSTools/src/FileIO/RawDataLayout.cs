using System;

namespace Branelor.CMOS.FileIO
{
    /// <summary>
    /// Names, type IDs and attribute names of the raw data file layout that <see cref="Reader"/> reads.
    /// Every group and dataset carries the ID attributes of <see cref="Branelor.Hdf5.FileIO.Identifier"/>;
    /// streams and ROIs are found by their ID.TypeID, not by their names.
    /// <code>
    /// /                               file ID (InstanceID = file GUID), FileMeta.Date, FileMeta.ProgramVersion
    /// /LabBook                        lab book attributes (RecordingDuration in µs, MeaSN, MeaName, ...)
    /// /Acquisition                    the recording (in a result file: an external link to the raw file's /Acquisition)
    /// /Acquisition/SensorData/&lt;s&gt;     sensor stream group: Tick, From, To (int64 µs), ChipType (string),
    ///                                 SensorFrame (int32[4]: left, top, right, bottom; 1-based), ADZero (int32)
    /// /Acquisition/SensorData/&lt;s&gt;/Roi &lt;n&gt;   int32 [frames, columns, rows] raw ADC values of one ROI: RoiID (int32),
    ///                                 Meta.Tick/From/To/Region/SensorID/ConversionFactor (DataBlockMeta, nV per ADC step),
    ///                                 SensorOffset (int32 [columns, rows], ADC steps)
    /// /Acquisition/EventData/&lt;e&gt;      event stream group: SubType (string, enEventSubType)
    /// /Acquisition/EventData/&lt;e&gt;/&lt;label&gt;   event records (DataIOEvent) of one event ID: EventID (int32)
    /// </code>
    /// A sample in nV is (raw - ADZero - SensorOffset) * ConversionFactor.
    /// </summary>
    public static class RawDataLayout
    {
        /// <summary>Name of the group of the sensor streams inside the acquisition.</summary>
        public const string SensorDataGroupName = "SensorData";

        /// <summary>Name of the group of the event streams inside the acquisition.</summary>
        public const string EventDataGroupName = "EventData";

        /// <summary>Type name of the acquisition group.</summary>
        public const string TypeAcquisition = "Acquisition";

        /// <summary>Type ID of the acquisition group.</summary>
        public static readonly Guid TypeIDAcquisition = new Guid("5373f01b-ea39-489e-9755-4e883b9cd142");

        /// <summary>Type name of a sensor stream group.</summary>
        public const string TypeSensorStream = "SensorStream";

        /// <summary>Type ID of a sensor stream group.</summary>
        public static readonly Guid TypeIDSensorStream = new Guid("cb4f64ee-07c8-4dc6-b916-b4533e81ab0f");

        /// <summary>Type name of the dataset of one sensor ROI.</summary>
        public const string TypeSensorRoi = "SensorRoi";

        /// <summary>Type ID of the dataset of one sensor ROI.</summary>
        public static readonly Guid TypeIDSensorRoi = new Guid("d0b6cb1b-feb2-4045-84d5-e90729d80c97");

        /// <summary>Type name of an event stream group.</summary>
        public const string TypeEventStream = "EventStream";

        /// <summary>Type ID of an event stream group.</summary>
        public static readonly Guid TypeIDEventStream = new Guid("5a44bf2c-6388-4f04-972d-9f85ecdea7a2");

        /// <summary>Layout version of a sensor ROI dataset.</summary>
        public const int SensorRoiVersion = 1;

        /// <summary>Sample interval of a sensor stream (int64, µs).</summary>
        public const string AttributeTick = "Tick";

        /// <summary>Start of a sensor stream (int64, µs).</summary>
        public const string AttributeFrom = "From";

        /// <summary>End of a sensor stream, exclusive (int64, µs).</summary>
        public const string AttributeTo = "To";

        /// <summary>Chip type of a sensor stream (string, an enChipType name).</summary>
        public const string AttributeChipType = "ChipType";

        /// <summary>Frame of all sensors of the chip (int32[4]: left, top, right, bottom; 1-based).</summary>
        public const string AttributeSensorFrame = "SensorFrame";

        /// <summary>ADC value of 0 V (int32).</summary>
        public const string AttributeADZero = "ADZero";

        /// <summary>ID of a ROI (int32).</summary>
        public const string AttributeRoiID = "RoiID";

        /// <summary>Offset of each sensor of a ROI in ADC steps (int32 [columns, rows]).</summary>
        public const string AttributeSensorOffset = "SensorOffset";

        /// <summary>Sub type of an event stream (string, an enEventSubType name).</summary>
        public const string AttributeSubType = "SubType";

        /// <summary>Event ID of an event dataset (int32).</summary>
        public const string AttributeEventID = "EventID";
    }
}
