// Stand-in for the recording program: simulates a recording and writes it as a raw data file in the
// layout of Branelor.CMOS.FileIO.RawDataLayout, through the project's own HDF5 layer.
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.CMOS.DeviceSettings;
using Branelor.CMOS.FileIO;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;

namespace RecordingStandIn
{
    /// <summary>
    /// What to simulate.
    /// </summary>
    public class RecordingOptions
    {
        /// <summary>Gets or sets the length of the recording in µs.</summary>
        public long Duration { get; set; } = 5000000;

        /// <summary>Gets or sets the sample interval in µs.</summary>
        public long Tick { get; set; } = 50;

        /// <summary>Gets or sets the seed of the random numbers (noise, offsets, firing times).</summary>
        public int Seed { get; set; } = 1;

        /// <summary>Gets or sets the standard deviation of the sensor noise in nV.</summary>
        public double NoiseNanoVolt { get; set; } = 10000;

        /// <summary>
        /// Gets or sets whether cells 1 to 3 sit close together in ROI 1, sharing sensors, fire at 15 Hz
        /// and vary the amplitude of their spikes (by 10 % standard deviation); otherwise each sits on
        /// sensors of its own and all its spikes are alike.
        /// </summary>
        public bool CellsShareSensors { get; set; }
    }

    /// <summary>
    /// One simulated cell.
    /// </summary>
    public class SimulatedCell
    {
        /// <summary>Gets the cell number (1-based).</summary>
        public int ID { get; internal set; }

        /// <summary>Gets the name of the waveform shape.</summary>
        public string Shape { get; internal set; }

        /// <summary>Gets the chip column of the sensor closest to the cell (1-based).</summary>
        public int Column { get; internal set; }

        /// <summary>Gets the chip row of the sensor closest to the cell (1-based).</summary>
        public int Row { get; internal set; }

        /// <summary>Gets the sensor ID of the sensor closest to the cell.</summary>
        public int SensorID { get; internal set; }

        /// <summary>Gets the value of the spike's trough in nV (negative) on each sensor it reaches, by sensor ID.</summary>
        public Dictionary<int, double> Amplitudes { get; } = new Dictionary<int, double>();

        /// <summary>Gets the times of the spikes' troughs in µs (multiples of the tick).</summary>
        public List<long> FiringTimes { get; } = new List<long>();

        internal Func<double, double> Waveform { get; set; }

        /// <summary>Gets the factor each spike's amplitude is scaled by, per firing time (none: 1).</summary>
        internal List<double> Scales { get; } = new List<double>();
    }

    /// <summary>
    /// What was written: the recording's geometry and scaling and the simulated truth.
    /// </summary>
    public class RecordingTruth
    {
        /// <summary>Gets the file GUID.</summary>
        public Guid FileID { get; internal set; }

        /// <summary>Gets the length of the recording in µs.</summary>
        public long Duration { get; internal set; }

        /// <summary>Gets the sample interval in µs.</summary>
        public long Tick { get; internal set; }

        /// <summary>Gets the chip.</summary>
        public SettingsCMOSMea Chip { get; internal set; }

        /// <summary>Gets the recorded ROIs by ROI ID.</summary>
        public Dictionary<int, Frame> Rois { get; } = new Dictionary<int, Frame>();

        /// <summary>Gets the ADC value of 0 V.</summary>
        public int ADZero { get; internal set; }

        /// <summary>Gets the nV of one ADC step (the same for every sensor).</summary>
        public long ConversionFactor { get; internal set; }

        /// <summary>Gets each recorded sensor's offset in ADC steps, by sensor ID.</summary>
        public Dictionary<int, int> SensorOffsets { get; } = new Dictionary<int, int>();

        /// <summary>Gets the simulated cells.</summary>
        public List<SimulatedCell> Cells { get; } = new List<SimulatedCell>();

        /// <summary>Gets the digital events.</summary>
        public List<DataEvent<uint>> Events { get; } = new List<DataEvent<uint>>();

        /// <summary>Gets the lab book written.</summary>
        public LabBook LabBook { get; internal set; }
    }

    /// <summary>
    /// Simulates a recording of a 32 x 32 chip (1K type) with three ROIs: Gaussian noise, a DC offset
    /// per sensor, four cells of distinct waveform shape firing at random (Poisson, with a refractory
    /// time) and spreading over their neighbouring sensors with decaying amplitude, and two digital
    /// inputs. It writes the recording as a raw data file.
    /// </summary>
    public static class Recording
    {
        private const int adZero = 32768;
        private const long conversionFactor = 500;
        private const long windowBefore = 1000;
        private const long windowAfter = 2000;
        private const long refractory = 4000;

        /// <summary>
        /// Simulates a recording and writes it to <paramref name="path"/>, replacing an existing file.
        /// </summary>
        /// <returns>The simulated truth.</returns>
        public static RecordingTruth Write(string path, RecordingOptions options)
        {
            var random = new Random(options.Seed);
            var truth = new RecordingTruth
            {
                Duration = options.Duration - options.Duration % options.Tick,
                Tick = options.Tick,
                Chip = new SettingsCMOSMea(enChipType.MEA1K),
                ADZero = adZero,
                ConversionFactor = conversionFactor,
            };
            truth.Rois.Add(1, new Frame(4, 4, 9, 9));
            truth.Rois.Add(2, new Frame(20, 6, 25, 11));
            truth.Rois.Add(3, new Frame(10, 22, 17, 25));
            foreach (var roi in truth.Rois.Values)
            {
                ForEachSensor(roi, (x, y) => truth.SensorOffsets[SensorID(truth, x, y)] = random.Next(-2000, 2001));
            }
            // Column, row and rate of cells 1 to 3.
            var sites = options.CellsShareSensors ? new[,] { { 5, 5, 15 }, { 8, 6, 15 }, { 6, 8, 15 } } : new[,] { { 6, 6, 6 }, { 22, 8, 4 }, { 11, 23, 3 } };
            AddCell(truth, random, 1, "narrow biphasic", sites[0, 0], sites[0, 1], 250000, sites[0, 2], t => -Gauss(t, 0, 150) + 0.35 * Gauss(t, 400, 250));
            AddCell(truth, random, 2, "broad biphasic", sites[1, 0], sites[1, 1], 180000, sites[1, 2], t => -Gauss(t, 0, 350) + 0.2 * Gauss(t, 900, 500));
            AddCell(truth, random, 3, "triphasic", sites[2, 0], sites[2, 1], 220000, sites[2, 2], t => 0.3 * Gauss(t, -350, 150) - Gauss(t, 0, 180) + 0.4 * Gauss(t, 500, 300));
            AddCell(truth, random, 4, "sharp rebound", 16, 24, 300000, 8, t => -Gauss(t, 0, 120) + 0.6 * Gauss(t, 300, 180));
            if (options.CellsShareSensors)
            {
                // A generator of its own, so that the noise and the firing times stay as without it.
                var scales = new Random(options.Seed + 1);
                foreach (var cell in truth.Cells.Take(3))
                {
                    cell.Scales.AddRange(cell.FiringTimes.Select(f => 1 + 0.1 * Math.Sqrt(-2 * Math.Log(1 - scales.NextDouble())) * Math.Cos(2 * Math.PI * scales.NextDouble())));
                }
            }
            AddEvents(truth, random);

            using (var writer = new Writer())
            {
                writer.Create(path);
                var fileID = new Identifier();
                fileID.Read(writer.Root);
                truth.FileID = fileID.InstanceID;
                truth.LabBook = new LabBook
                {
                    StudyName = "Synthetic recording",
                    ExperimentID = "SIM-" + options.Seed,
                    MeaSN = "SIM-0001",
                    MeaName = "MEA1K 32x32 (simulated)",
                    CellType = "simulated cells",
                    Operator = "RecordingStandIn",
                    Notes = "Written by the recording stand-in: noise, four simulated cells, digital events.",
                    Tags = new List<string> { "synthetic" },
                    RecordingDuration = truth.Duration,
                };
                truth.LabBook.Write(writer.Root);

                var acquisition = writer.AddGroup(writer.Root, new Identifier(RawDataLayout.TypeAcquisition, RawDataLayout.TypeIDAcquisition, Hdf5File.AcquisitionName, Guid.NewGuid()));
                WriteSensorStream(writer, acquisition.Groups.Add(RawDataLayout.SensorDataGroupName), truth, options, random);
                WriteEventStream(writer, acquisition.Groups.Add(RawDataLayout.EventDataGroupName), truth);
            }
            return truth;
        }

        private static double Gauss(double t, double centre, double width)
        {
            double z = (t - centre) / width;
            return Math.Exp(-z * z);
        }

        private static void ForEachSensor(Frame frame, Action<int, int> action)
        {
            for (int x = frame.Left; x <= frame.Right; x++)
            {
                for (int y = frame.Top; y <= frame.Bottom; y++)
                {
                    action(x, y);
                }
            }
        }

        private static int SensorID(RecordingTruth truth, int x, int y)
        {
            return truth.Chip.GetSensorInfo(x, y).ID;
        }

        /// <summary>
        /// Adds a cell whose spike, normalized to a trough of -1 at 0 µs, reaches the sensors of its
        /// ROI within two sensor pitches with amplitude * exp(-distance / 0.9).
        /// </summary>
        private static void AddCell(RecordingTruth truth, Random random, int id, string shape, int column, int row, double amplitude, double rate, Func<double, double> waveform)
        {
            double norm = -waveform(0);
            var cell = new SimulatedCell
            {
                ID = id,
                Shape = shape,
                Column = column,
                Row = row,
                SensorID = SensorID(truth, column, row),
                Waveform = t => waveform(t) / norm,
            };
            var roi = truth.Rois.Values.First(r => r.Containes(column, row));
            ForEachSensor(roi, (x, y) =>
            {
                double distance = Math.Sqrt((x - column) * (x - column) + (y - row) * (y - row));
                if (distance <= 2)
                {
                    cell.Amplitudes[SensorID(truth, x, y)] = -amplitude * Math.Exp(-distance / 0.9);
                }
            });
            // Poisson firing with a refractory time, kept a spike window away from both ends.
            double time = windowBefore;
            while (true)
            {
                time += refractory - Math.Log(1 - random.NextDouble()) * 1e6 / rate;
                long firing = (long)time / truth.Tick * truth.Tick;
                if (firing + windowAfter >= truth.Duration)
                {
                    break;
                }
                cell.FiringTimes.Add(firing);
            }
            truth.Cells.Add(cell);
        }

        /// <summary>
        /// Digital input 1 pulses every second (10 ms), digital input 2 at three random times (50 ms).
        /// </summary>
        private static void AddEvents(RecordingTruth truth, Random random)
        {
            for (long t = 500000; t < truth.Duration; t += 1000000)
            {
                truth.Events.Add(new DataEvent<uint>(1, t, 10000, new uint[] { 1 }));
            }
            foreach (long t in Enumerable.Range(0, 3).Select(i => (long)(random.NextDouble() * truth.Duration)).OrderBy(t => t))
            {
                truth.Events.Add(new DataEvent<uint>(2, t / truth.Tick * truth.Tick, 50000, new uint[] { 2 }));
            }
        }

        private static void WriteSensorStream(Writer writer, Hdf5Group sensorData, RecordingTruth truth, RecordingOptions options, Random random)
        {
            var stream = writer.AddGroup(sensorData, new Identifier(RawDataLayout.TypeSensorStream, RawDataLayout.TypeIDSensorStream, "Sensor Stream", Guid.NewGuid()));
            var frame = truth.Chip.SensorFrame;
            stream.Attributes.Add(RawDataLayout.AttributeTick, truth.Tick);
            stream.Attributes.Add(RawDataLayout.AttributeFrom, 0L);
            stream.Attributes.Add(RawDataLayout.AttributeTo, truth.Duration);
            stream.Attributes.Add(RawDataLayout.AttributeChipType, truth.Chip.Type.ToString());
            stream.Attributes.Add(RawDataLayout.AttributeSensorFrame, new[] { frame.Left, frame.Top, frame.Right, frame.Bottom });
            stream.Attributes.Add(RawDataLayout.AttributeADZero, truth.ADZero);

            int frames = (int)(truth.Duration / truth.Tick);
            foreach (var item in truth.Rois)
            {
                var roi = item.Value;
                int width = roi.Width, height = roi.Height;
                var meta = new DataBlockMeta
                {
                    Tick = truth.Tick,
                    From = 0,
                    To = truth.Duration,
                    Region = new Frame(roi),
                    SensorID = new int[width, height],
                    ConversionFactor = new long[width, height],
                };
                var offsets = new int[width, height];
                var samples = new int[(long)frames * width * height];
                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        int sensor = SensorID(truth, roi.Left + x, roi.Top + y);
                        meta.SensorID[x, y] = sensor;
                        meta.ConversionFactor[x, y] = truth.ConversionFactor;
                        offsets[x, y] = truth.SensorOffsets[sensor];
                        var trace = Simulate(truth, sensor, frames, options.NoiseNanoVolt, random);
                        int zero = truth.ADZero + offsets[x, y];
                        for (int t = 0, i = x * height + y; t < frames; t++, i += width * height)
                        {
                            samples[i] = zero + (int)Math.Round(trace[t] / truth.ConversionFactor);
                        }
                    }
                }
                var bytes = new byte[samples.Length * sizeof(int)];
                Buffer.BlockCopy(samples, 0, bytes, 0, bytes.Length);
                var id = new Identifier(RawDataLayout.TypeSensorRoi, RawDataLayout.TypeIDSensorRoi, "Roi " + item.Key, Guid.NewGuid());
                var dataset = writer.WriteCustomDataset(stream, id, RawDataLayout.SensorRoiVersion, enRawDataType.Int32, new[] { (ulong)frames, (ulong)width, (ulong)height }, bytes);
                dataset.Attributes.Add(RawDataLayout.AttributeRoiID, item.Key);
                dataset.Attributes.Add(RawDataLayout.AttributeSensorOffset, offsets);
                meta.Write(dataset);
                dataset.Close();
            }
        }

        /// <summary>
        /// Simulates one sensor's signal in nV: Gaussian noise plus the spikes of the cells that reach it.
        /// </summary>
        private static double[] Simulate(RecordingTruth truth, int sensor, int frames, double noise, Random random)
        {
            var trace = new double[frames];
            for (int t = 0; t < frames; t++)
            {
                // Box-Muller.
                double u = 1 - random.NextDouble(), v = random.NextDouble();
                trace[t] = noise * Math.Sqrt(-2 * Math.Log(u)) * Math.Cos(2 * Math.PI * v);
            }
            foreach (var cell in truth.Cells.Where(c => c.Amplitudes.ContainsKey(sensor)))
            {
                double amplitude = -cell.Amplitudes[sensor];
                for (int i = 0; i < cell.FiringTimes.Count; i++)
                {
                    long firing = cell.FiringTimes[i];
                    double scale = i < cell.Scales.Count ? cell.Scales[i] : 1;
                    for (long time = firing - windowBefore; time <= firing + windowAfter; time += truth.Tick)
                    {
                        trace[time / truth.Tick] += scale * amplitude * cell.Waveform(time - firing);
                    }
                }
            }
            return trace;
        }

        private static void WriteEventStream(Writer writer, Hdf5Group eventData, RecordingTruth truth)
        {
            var stream = writer.AddGroup(eventData, new Identifier(RawDataLayout.TypeEventStream, RawDataLayout.TypeIDEventStream, "Digital Events", Guid.NewGuid()));
            stream.Attributes.Add(RawDataLayout.AttributeSubType, enEventSubType.DigitalInput.ToString());
            foreach (var entity in truth.Events.GroupBy(e => e.EventID))
            {
                string label = "Digital In " + entity.Key;
                var info = new InfoEvent { ID = entity.Key, EventID = entity.Key, Label = label };
                var io = new DataIOEvent(new Dictionary<int, InfoEvent> { { entity.Key, info } });
                io.Create(stream, label);
                foreach (var evt in entity)
                {
                    io.Append(evt);
                }
                io.Close();
                var dataset = stream.Datasets[label];
                dataset.Attributes.Add(RawDataLayout.AttributeEventID, entity.Key);
                dataset.Close();
            }
        }
    }
}
