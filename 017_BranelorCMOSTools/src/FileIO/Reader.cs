using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Branelor.CMOS.Base;
using Branelor.CMOS.DeviceSettings;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.FileIO
{
    /// <summary>
    /// Reads raw data files (layout: <see cref="RawDataLayout"/>), result files and templates. A
    /// metadata open reads the file's ID, meta, lab book, streams and tool groups; a full open also
    /// publishes the recording's geometry and events in <see cref="OutSensorData"/> and
    /// <see cref="OutEventData"/> and raises <see cref="EvtFileState"/>. Segments of the sensor data
    /// are then loaded with <see cref="LoadSelectedSensorDataAsync"/> (in nV) or read raw with
    /// <see cref="ReadSensorDataAsync{T}(Frame, long, long, T[])"/>. A result file's recording is
    /// read through its link to the raw data file.
    /// </summary>
    public class Reader
    {
        /// <summary>
        /// Arguments of <see cref="EvtFileState"/>.
        /// </summary>
        public class EvtFileStateEventArgs : EventArgs
        {
            /// <summary>
            /// Gets the full path of the file.
            /// </summary>
            public string FileName { get; }

            /// <summary>
            /// Gets whether the file was opened (true) or closed (false).
            /// </summary>
            public bool Open { get; }

            /// <summary>
            /// Initializes the arguments.
            /// </summary>
            public EvtFileStateEventArgs(string fileName, bool open)
            {
                FileName = fileName;
                Open = open;
            }
        }

        /// <summary>
        /// How the reader delivers sensor data.
        /// </summary>
        public class ReaderSettings
        {
            /// <summary>
            /// Gets or sets whether each sensor's recorded offset is subtracted from its samples
            /// (the ADC zero is always subtracted).
            /// </summary>
            public bool CorrectSensorOffsets { get; set; }
        }

        /// <summary>
        /// One open ROI dataset of the sensor stream.
        /// </summary>
        private class RoiData
        {
            public Hdf5Dataset Dataset;
            public DataBlockMeta Meta = new DataBlockMeta();
            public int[,] SensorOffset;
            public long Frames;
        }

        private static readonly Guid typeID = new Guid("164aa631-058b-4129-bc7c-0f5b714e7782");

        private readonly object fileLock = new object();
        private readonly Dictionary<int, RoiData> rois = new Dictionary<int, RoiData>();
        private Hdf5File file;
        private bool fullOpen;
        private string rawDataLink = string.Empty;
        private SensorStreamMeta sensorStream;
        private List<Tuple<EventStreamMeta, int, List<DataEvent<uint>>>> loadedEvents;

        /// <summary>
        /// Raised on the caller's thread after a full open and after closing a fully opened file.
        /// </summary>
        public event Action<EvtFileStateEventArgs> EvtFileState;

        /// <summary>
        /// Gets the reader's settings.
        /// </summary>
        public ReaderSettings Settings { get; } = new ReaderSettings();

        /// <summary>
        /// Gets the identifier the reader's buffers are owned by.
        /// </summary>
        public Identifier ID { get; } = new Identifier("DataReader", typeID, "Data Reader", Guid.NewGuid());

        /// <summary>
        /// Gets the sensor data: the recording's range (From/To), tick, chip and ROIs after a full
        /// open, and the segment last loaded (BufferedFrom/BufferedTo, one block per ROI, in nV).
        /// </summary>
        public DataBufferSensor<double> OutSensorData { get; }

        /// <summary>
        /// Gets the events of the recording after a full open.
        /// </summary>
        public DataBufferEvent<uint> OutEventData { get; }

        /// <summary>
        /// Gets whether a file is open.
        /// </summary>
        public bool IsFileOpen
        {
            get { return file != null; }
        }

        /// <summary>
        /// Gets the full path of the open (or last opened) file.
        /// </summary>
        public string RawDataFile { get; private set; } = string.Empty;

        /// <summary>
        /// Gets the name of the open (or last opened) file without its extension, which the program
        /// offers as the name of an export (the save dialog adds the export's extension).
        /// </summary>
        public string RawDataFileName
        {
            get { return Path.GetFileNameWithoutExtension(RawDataFile); }
        }

        /// <summary>
        /// Gets what the open file holds (empty when no file is open).
        /// </summary>
        public DataFileMeta FileMeta { get; private set; } = new DataFileMeta();

        /// <summary>
        /// Initializes a reader without a file.
        /// </summary>
        public Reader()
        {
            OutSensorData = new DataBufferSensor<double>(ID, "Sensor Data");
            OutEventData = new DataBufferEvent<uint>(ID, "Event Data");
        }

        /// <summary>
        /// Opens a file, closing the one open before. With <paramref name="full"/> false only the
        /// metadata is read (<see cref="FileMeta"/>); with true the recording's geometry and events
        /// are published and <see cref="EvtFileState"/> is raised.
        /// </summary>
        /// <returns>True once the file is open.</returns>
        /// <exception cref="FileNotFoundException">The file does not exist.</exception>
        /// <exception cref="InvalidDataException">The file is no HDF5 file or has no file ID, so it is
        /// neither a recording nor a file of the tools.</exception>
        public async Task<bool> OpenFile(string path, bool full)
        {
            CloseFile();
            string fullPath = Path.GetFullPath(path);
            await Task.Run(() => Open(fullPath, full));
            if (full)
            {
                fullOpen = true;
                PublishRecording();
                EvtFileState?.Invoke(new EvtFileStateEventArgs(fullPath, true));
            }
            return true;
        }

        /// <summary>
        /// Closes the open file; the loaded segment and events are cleared. Does nothing if no file is open.
        /// </summary>
        public void CloseFile()
        {
            if (file == null)
            {
                return;
            }
            lock (fileLock)
            {
                foreach (var roi in rois.Values)
                {
                    roi.Dataset.Close();
                }
                rois.Clear();
                file.Close();
                file = null;
            }
            sensorStream = null;
            loadedEvents = null;
            rawDataLink = string.Empty;
            FileMeta = new DataFileMeta();
            if (fullOpen)
            {
                fullOpen = false;
                OutSensorData.Clear();
                OutEventData.Clear();
                EvtFileState?.Invoke(new EvtFileStateEventArgs(RawDataFile, false));
            }
        }

        /// <summary>
        /// Gets where the open file's recording is: the file's own path for a raw data file, the
        /// linked raw data file for a result file, and an empty string if there is no recording.
        /// </summary>
        public string GetRawDataLinkLocation()
        {
            return rawDataLink;
        }

        /// <summary>
        /// Loads the sensor data of [from, to) µs of every ROI into <see cref="OutSensorData"/>, in nV.
        /// A cancelled load leaves the buffer as it was.
        /// </summary>
        /// <exception cref="InvalidOperationException">No recording is open.</exception>
        public async Task LoadSelectedSensorDataAsync(long from, long to, CancellationToken cancellationToken)
        {
            var stream = CheckRecording();
            var blocks = await Task.Run(() => ReadSegment(stream, from, to, cancellationToken));
            if (blocks != null)
            {
                var span = GetFrameSpan(stream, from, to, long.MaxValue);
                OutSensorData.Set(stream.From + span.Item1 * stream.Tick, stream.From + span.Item2 * stream.Tick, blocks);
            }
        }

        /// <summary>
        /// Reads the raw data of a sensor frame over the whole recording (see
        /// <see cref="ReadSensorDataAsync{T}(Frame, long, long, T[])"/>).
        /// </summary>
        public Task<DataBlock<T>> ReadSensorDataAsync<T>(Frame frame)
        {
            var stream = CheckRecording();
            return ReadSensorDataAsync<T>(frame, stream.From, stream.To, null);
        }

        /// <summary>
        /// Reads the raw data of a sensor frame over [from, to) µs (see
        /// <see cref="ReadSensorDataAsync{T}(Frame, long, long, T[])"/>).
        /// </summary>
        public Task<DataBlock<T>> ReadSensorDataAsync<T>(Frame frame, long from, long to)
        {
            return ReadSensorDataAsync<T>(frame, from, to, null);
        }

        /// <summary>
        /// Reads the raw data of a sensor frame (1-based chip columns and rows) over [from, to) µs:
        /// ADC values minus the ADC zero (and minus each sensor's offset if
        /// <see cref="ReaderSettings.CorrectSensorOffsets"/> is set), which the block's
        /// Meta.ConversionFactor turns into nV. Sensors outside every ROI read 0 with factor 0.
        /// </summary>
        /// <param name="frame">The sensors to read.</param>
        /// <param name="from">Start in µs.</param>
        /// <param name="to">End in µs (exclusive).</param>
        /// <param name="buffer">An array the block takes over if it has exactly the block's size; may be null.</param>
        /// <exception cref="InvalidOperationException">No recording is open.</exception>
        public Task<DataBlock<T>> ReadSensorDataAsync<T>(Frame frame, long from, long to, T[] buffer)
        {
            var stream = CheckRecording();
            return Task.Run(() => ReadFrame(stream, new Frame(frame), from, to, buffer));
        }

        private SensorStreamMeta CheckRecording()
        {
            var stream = sensorStream;
            if (file == null || stream == null)
            {
                throw new InvalidOperationException("No recording is open.");
            }
            return stream;
        }

        /// <summary>
        /// Opens the file and reads its metadata (runs on a worker thread).
        /// </summary>
        private void Open(string path, bool full)
        {
            Hdf5Frames.SilenceErrors();
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("File not found: " + path, path);
            }
            Hdf5File opened;
            try
            {
                opened = Hdf5File.Open(path, false);
            }
            catch (IOException ex)
            {
                throw new InvalidDataException(path + " cannot be read as an HDF5 file.", ex);
            }

            lock (fileLock)
            {
                try
                {
                    var meta = new DataFileMeta { FileID = opened.FileID };
                    if (meta.FileID.InstanceID == Guid.Empty)
                    {
                        throw new InvalidDataException(path + " is no CMOS-MEA data file: it has no file ID.");
                    }
                    meta.Meta.Read(opened.Root);
                    meta.LabBook.Read(opened.Root);
                    meta.CustomData = opened.CustomData;
                    file = opened;
                    RawDataFile = path;
                    FileMeta = meta;
                    ReadAcquisition(path, full);
                }
                catch
                {
                    foreach (var roi in rois.Values)
                    {
                        roi.Dataset.Close();
                    }
                    rois.Clear();
                    opened.Close();
                    file = null;
                    sensorStream = null;
                    FileMeta = new DataFileMeta();
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads the streams of the recording, keeps the ROI datasets of the first sensor stream open
        /// and, for a full open, reads the events.
        /// </summary>
        private void ReadAcquisition(string path, bool full)
        {
            var root = file.Root;
            string link = root.GetExternalLinkTarget(Hdf5File.AcquisitionName);
            rawDataLink = link ?? (root.Groups.Contains(Hdf5File.AcquisitionName) ? path : string.Empty);
            loadedEvents = new List<Tuple<EventStreamMeta, int, List<DataEvent<uint>>>>();

            var acquisition = root.Groups[Hdf5File.AcquisitionName];
            if (acquisition == null)
            {
                return;
            }
            try
            {
                ForEachGroup(acquisition, RawDataLayout.SensorDataGroupName, RawDataLayout.TypeIDSensorStream, ReadSensorStream);
                ForEachGroup(acquisition, RawDataLayout.EventDataGroupName, RawDataLayout.TypeIDEventStream, group => ReadEventStream(group, full));
            }
            finally
            {
                acquisition.Close();
            }
        }

        private static void ForEachGroup(Hdf5Group parent, string name, Guid typeID, Action<Hdf5Group> action)
        {
            var container = parent.Groups[name];
            if (container == null)
            {
                return;
            }
            try
            {
                foreach (var group in container.Groups)
                {
                    try
                    {
                        if (HasType(group, typeID))
                        {
                            action(group);
                        }
                    }
                    finally
                    {
                        group.Close();
                    }
                }
            }
            finally
            {
                container.Close();
            }
        }

        private static bool HasType(Hdf5Object item, Guid typeID)
        {
            var id = new Identifier();
            id.Read(item);
            return id.TypeID == typeID;
        }

        private void ReadSensorStream(Hdf5Group group)
        {
            var id = new Identifier();
            id.Read(group);
            var frame = (int[])group.Attributes[RawDataLayout.AttributeSensorFrame].Value;
            var chipType = (enChipType)Enum.Parse(typeof(enChipType), (string)group.Attributes[RawDataLayout.AttributeChipType].Value);
            var stream = new SensorStreamMeta
            {
                ID = id,
                Tick = (long)group.Attributes[RawDataLayout.AttributeTick].Value,
                From = (long)group.Attributes[RawDataLayout.AttributeFrom].Value,
                To = (long)group.Attributes[RawDataLayout.AttributeTo].Value,
                ADZero = (int)group.Attributes[RawDataLayout.AttributeADZero].Value,
                Chip = new SettingsCMOSMea(chipType, new Frame(frame[0], frame[1], frame[2], frame[3])),
            };
            // The first sensor stream is the one the reader delivers.
            bool deliver = sensorStream == null;
            foreach (var dataset in group.Datasets)
            {
                if (!HasType(dataset, RawDataLayout.TypeIDSensorRoi))
                {
                    dataset.Close();
                    continue;
                }
                var roi = new RoiData { Dataset = dataset, Frames = (long)dataset.FileSpace.Dims[0] };
                roi.Meta.Read(dataset);
                roi.SensorOffset = (int[,])dataset.Attributes[RawDataLayout.AttributeSensorOffset].Value;
                int roiID = (int)dataset.Attributes[RawDataLayout.AttributeRoiID].Value;
                stream.Rois[roiID] = new Frame(roi.Meta.Region);
                if (deliver)
                {
                    rois[roiID] = roi;
                }
                else
                {
                    dataset.Close();
                }
            }
            if (deliver)
            {
                sensorStream = stream;
            }
            FileMeta.Acquisition.SensorData[id.InstanceID] = stream;
        }

        private void ReadEventStream(Hdf5Group group, bool full)
        {
            var id = new Identifier();
            id.Read(group);
            var stream = new EventStreamMeta
            {
                ID = id,
                SubType = (enEventSubType)Enum.Parse(typeof(enEventSubType), (string)group.Attributes[RawDataLayout.AttributeSubType].Value),
            };
            foreach (var dataset in group.Datasets)
            {
                try
                {
                    if (!HasType(dataset, BaseH5IO.TypeIDEventEntityData))
                    {
                        continue;
                    }
                    int eventID = (int)dataset.Attributes[RawDataLayout.AttributeEventID].Value;
                    var info = new InfoEvent { EventID = eventID, ID = eventID };
                    var io = new DataIOEvent(new Dictionary<int, InfoEvent> { { eventID, info } });
                    io.Open(dataset);
                    stream.Labels[eventID] = io.ID.Instance;
                    if (full)
                    {
                        var events = io.ReadEvents<uint>();
                        loadedEvents.Add(Tuple.Create(stream, eventID, events.ContainsKey(eventID) ? events[eventID] : new List<DataEvent<uint>>()));
                    }
                }
                finally
                {
                    dataset.Close();
                }
            }
            FileMeta.Acquisition.EventData[id.InstanceID] = stream;
        }

        /// <summary>
        /// Publishes the recording of a full open in the output buffers.
        /// </summary>
        private void PublishRecording()
        {
            OutSensorData.Clear();
            var stream = sensorStream;
            if (stream != null)
            {
                OutSensorData.Tick = stream.Tick;
                OutSensorData.From = stream.From;
                OutSensorData.To = stream.To;
                OutSensorData.CMosMeaMeta = stream.Chip;
                OutSensorData.Rois = new Dictionary<int, Frame>(stream.Rois);
            }
            else
            {
                // A file without a (reachable) recording: the tools still get a chip to lay out
                // their results on, the standard 1K chip.
                OutSensorData.Tick = 0;
                OutSensorData.From = 0;
                OutSensorData.To = FileMeta.LabBook.RecordingDuration;
                OutSensorData.CMosMeaMeta = new SettingsCMOSMea(enChipType.MEA1K);
                OutSensorData.Rois = new Dictionary<int, Frame>();
            }

            OutEventData.Clear();
            foreach (var entity in loadedEvents)
            {
                OutEventData.Add(entity.Item1.ID.InstanceID, entity.Item1.SubType, entity.Item2, entity.Item1.Labels[entity.Item2], entity.Item3);
            }
            OutEventData.From = 0;
            OutEventData.To = OutSensorData.To;
            loadedEvents = null;
        }

        /// <summary>
        /// Gets the frames [first, end) of the stream that cover [from, to) µs, clipped to the
        /// recorded frames.
        /// </summary>
        private static Tuple<long, long> GetFrameSpan(SensorStreamMeta stream, long from, long to, long frames)
        {
            long total = Math.Min(frames, (stream.To - stream.From) / stream.Tick);
            long first = Math.Max(0, Math.Min(total, FloorDiv(from - stream.From, stream.Tick)));
            long end = Math.Max(first, Math.Min(total, -FloorDiv(stream.From - to, stream.Tick)));
            return Tuple.Create(first, end);
        }

        private static long FloorDiv(long a, long b)
        {
            long q = a / b;
            return (a % b != 0 && (a < 0) != (b < 0)) ? q - 1 : q;
        }

        /// <summary>
        /// Reads a segment of every ROI in nV; null if cancelled.
        /// </summary>
        private Dictionary<int, DataBlock<double>> ReadSegment(SensorStreamMeta stream, long from, long to, CancellationToken cancellationToken)
        {
            Hdf5Frames.SilenceErrors();
            var result = new Dictionary<int, DataBlock<double>>();
            bool correct = Settings.CorrectSensorOffsets;
            lock (fileLock)
            {
                foreach (var item in rois)
                {
                    if (cancellationToken.IsCancellationRequested || file == null)
                    {
                        return null;
                    }
                    var roi = item.Value;
                    var region = roi.Meta.Region;
                    var span = GetFrameSpan(stream, from, to, roi.Frames);
                    int frames = (int)(span.Item2 - span.Item1);
                    var raw = Hdf5Frames.ReadInt32(roi.Dataset,
                        new[] { (ulong)span.Item1, 0UL, 0UL },
                        new[] { (ulong)frames, (ulong)region.Width, (ulong)region.Height });

                    var meta = new DataBlockMeta(roi.Meta)
                    {
                        Tick = stream.Tick,
                        From = stream.From + span.Item1 * stream.Tick,
                        To = stream.From + span.Item2 * stream.Tick,
                    };
                    var data = new double[raw.Length];
                    int frameSize = region.Width * region.Height;
                    for (int x = 0; x < region.Width; x++)
                    {
                        for (int y = 0; y < region.Height; y++)
                        {
                            int zero = stream.ADZero + (correct ? roi.SensorOffset[x, y] : 0);
                            long factor = roi.Meta.ConversionFactor[x, y];
                            for (long i = x * region.Height + y; i < raw.Length; i += frameSize)
                            {
                                data[i] = (double)(raw[i] - zero) * factor;
                            }
                        }
                    }
                    result.Add(item.Key, new DataBlock<double>(ref data, new[] { frames, region.Width, region.Height }, meta));
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the raw data of a frame from the ROIs that overlap it.
        /// </summary>
        private DataBlock<T> ReadFrame<T>(SensorStreamMeta stream, Frame frame, long from, long to, T[] buffer)
        {
            Hdf5Frames.SilenceErrors();
            bool correct = Settings.CorrectSensorOffsets;
            var span = GetFrameSpan(stream, from, to, long.MaxValue);
            int width = frame.Width;
            int height = frame.Height;
            int frameSize = width * height;
            var meta = new DataBlockMeta
            {
                Tick = stream.Tick,
                From = stream.From + span.Item1 * stream.Tick,
                To = stream.From + span.Item2 * stream.Tick,
                Region = new Frame(frame),
                SensorID = new int[width, height],
                ConversionFactor = new long[width, height],
            };
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    meta.SensorID[x, y] = stream.Chip.GetSensorInfo(frame.Left + x, frame.Top + y)?.ID ?? 0;
                }
            }

            int frames = (int)(span.Item2 - span.Item1);
            long length = (long)frames * frameSize;
            var values = (object)buffer as double[];
            if (values == null || values.LongLength != length)
            {
                values = new double[length];
            }
            else
            {
                Array.Clear(values, 0, values.Length);
            }

            lock (fileLock)
            {
                if (file == null)
                {
                    throw new InvalidOperationException("No recording is open.");
                }
                foreach (var roi in rois.Values)
                {
                    var region = roi.Meta.Region;
                    int left = Math.Max(region.Left, frame.Left), right = Math.Min(region.Right, frame.Right);
                    int top = Math.Max(region.Top, frame.Top), bottom = Math.Min(region.Bottom, frame.Bottom);
                    if (left > right || top > bottom)
                    {
                        continue;
                    }
                    int w = right - left + 1, h = bottom - top + 1;
                    long roiFrames = Math.Min(frames, Math.Max(0, roi.Frames - span.Item1));
                    var raw = Hdf5Frames.ReadInt32(roi.Dataset,
                        new[] { (ulong)span.Item1, (ulong)(left - region.Left), (ulong)(top - region.Top) },
                        new[] { (ulong)roiFrames, (ulong)w, (ulong)h });
                    for (int x = 0; x < w; x++)
                    {
                        for (int y = 0; y < h; y++)
                        {
                            int rx = left - region.Left + x, ry = top - region.Top + y;
                            int fx = left - frame.Left + x, fy = top - frame.Top + y;
                            int zero = stream.ADZero + (correct ? roi.SensorOffset[rx, ry] : 0);
                            meta.ConversionFactor[fx, fy] = roi.Meta.ConversionFactor[rx, ry];
                            long source = x * h + y;
                            long target = fx * height + fy;
                            for (long t = 0; t < roiFrames; t++, source += w * h, target += frameSize)
                            {
                                values[target] = raw[source] - zero;
                            }
                        }
                    }
                }
            }

            T[] data = typeof(T) == typeof(double)
                ? (T[])(object)values
                : values.Select(v => (T)Convert.ChangeType(v, typeof(T))).ToArray();
            return new DataBlock<T>(ref data, new[] { frames, width, height }, meta);
        }
    }
}
