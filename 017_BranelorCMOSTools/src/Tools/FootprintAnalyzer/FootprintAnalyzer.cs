using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Branelor.CMOS.DeviceSettings;
using Branelor.CMOS.Tools;
using Branelor.CMOS.Tools.FootprintAnalyzer;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;
using BranelorFilterLib;
using BranelorFilterLib.SpaceFilter;

// The class sits in Branelor.CMOS.Base because Branelor.CMOS.Tools.FootprintAnalyzer is a namespace
// (StaStdDev), and a type of that full name would clash with it.
namespace Branelor.CMOS.Base
{
    /// <summary>
    /// Analyzes the spike-triggered averages (STAs) of units: collects per unit the standard deviation
    /// of the sensor signal around its events (<see cref="StaStdDevs"/>), finds the sensors where the STA
    /// shows a spike above a multiple of that noise, and from these spikes extracts the network layout:
    /// the soma (the sensor with the largest STA spike), the axon path (sensors with rising spike
    /// latency, smoothed) and the conduction velocity along it (m/s).
    /// </summary>
    public class FootprintAnalyzer
    {
        /// <summary>
        /// Centre-to-centre distance of neighbouring sensors (µm) for the velocities; the chip settings
        /// carry no pitch.
        /// </summary>
        private const double SensorPitch = 16.0;

        /// <summary>
        /// Sensors within this distance (in sensors) of the last path point can continue an axon path.
        /// </summary>
        private const double MaxPathStep = 2.0;

        private readonly Identifier id = new Identifier("FootprintAnalyzer", Guid.Parse("B85DBFF1-D745-4E1C-B3A1-7FC1F173D54A"), "FootprintAnalyzer", Guid.NewGuid());
        private readonly Dictionary<int, Dictionary<int, double[]>> stdDevSums = new Dictionary<int, Dictionary<int, double[]>>();
        private readonly Dictionary<int, int> stdDevEvents = new Dictionary<int, int>();

        /// <summary>
        /// Initializes an analyzer with default settings.
        /// </summary>
        public FootprintAnalyzer()
        {
            Settings = new SettingsFootprintAnalyzer("SettingsFootprintAnalyzer");
        }

        /// <summary>
        /// Gets the settings.
        /// </summary>
        public SettingsFootprintAnalyzer Settings { get; private set; }

        /// <summary>
        /// Sets the chip layout that places the sensors.
        /// </summary>
        public SettingsCMOSMea SettingsCMosMea { private get; set; }

        /// <summary>
        /// Gets the standard deviations per unit ID. The dictionary object stays the same for the
        /// analyzer's life (loaders add to it).
        /// </summary>
        public Dictionary<int, StaStdDev> StaStdDevs { get; } = new Dictionary<int, StaStdDev>();

        /// <summary>
        /// Forgets the collected standard deviations.
        /// </summary>
        public void Clear()
        {
            stdDevSums.Clear();
            stdDevEvents.Clear();
            StaStdDevs.Clear();
        }

        /// <summary>
        /// Adds the sensor data around each unit's time stamps (the spike detection's Pre/Post window)
        /// to the per-unit sums, and updates <see cref="StaStdDevs"/> of the units that have at least
        /// minimumEventCount events so far.
        /// </summary>
        /// <param name="timeStamps">The units and their time stamps (µs).</param>
        /// <param name="minimumEventCount">Events a unit needs to get standard deviations.</param>
        /// <param name="sensorData">The sensor data blocks by ROI.</param>
        /// <param name="cancellationToken">Stops after the current unit.</param>
        public void CollectStdDevData(DataBufferTimestamp timeStamps, int minimumEventCount, DataBufferSensor<double> sensorData, CancellationToken cancellationToken)
        {
            if (timeStamps == null || sensorData == null)
            {
                return;
            }
            long preInterval = Settings.SpikeDetector.PreDetectionInterval;
            long postInterval = Settings.SpikeDetector.PostDetectionInterval;
            foreach (var unit in timeStamps.Get())
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
                var info = unit.Value.SourceInfo;
                Dictionary<int, double[]> sums;
                if (!stdDevSums.TryGetValue(info.ID, out sums))
                {
                    sums = new Dictionary<int, double[]>();
                    stdDevSums.Add(info.ID, sums);
                    stdDevEvents.Add(info.ID, 0);
                }
                int events = 0;
                foreach (var block in sensorData.Entities.Values)
                {
                    if (block != null && !block.IsEmpty() && block.Meta.Tick > 0)
                    {
                        events = Math.Max(events, AddWindows(block, unit.Value.TimeStamps, preInterval, postInterval, sums));
                    }
                }
                stdDevEvents[info.ID] += events;
                if (stdDevEvents[info.ID] >= minimumEventCount && sums.Count > 0)
                {
                    var values = new Dictionary<int, double>();
                    foreach (var sensor in sums)
                    {
                        double n = sensor.Value[0];
                        values[sensor.Key] = n > 1 ? Math.Sqrt(Math.Max(0, (sensor.Value[2] - sensor.Value[1] * sensor.Value[1] / n) / (n - 1))) : 0;
                    }
                    StaStdDevs[info.ID] = new StaStdDev(id, info.Label + "StdDev", values);
                }
            }
        }

        /// <summary>
        /// Adds count, sum and sum of squares of every site over the windows that fit in the block.
        /// </summary>
        /// <returns>The number of windows.</returns>
        private static int AddWindows(DataBlock<double> block, List<long> timeStamps, long preInterval, long postInterval, Dictionary<int, double[]> sums)
        {
            long tick = block.Meta.Tick;
            long pre = preInterval / tick;
            long post = postInterval / tick;
            int frames = block.Dims[0];
            int width = block.Dims[1];
            int height = block.Dims[2];
            int frameSize = width * height;
            var sum = new double[frameSize];
            var sumSq = new double[frameSize];
            int windows = 0;
            foreach (long t in timeStamps)
            {
                long offset = t - block.Meta.From;
                long index = offset / tick;
                if (offset < 0 || index - pre < 0 || index + post > frames)
                {
                    continue;
                }
                for (long frame = index - pre; frame < index + post; frame++)
                {
                    long start = frame * frameSize;
                    for (int site = 0; site < frameSize; site++)
                    {
                        double value = block.Data[start + site];
                        sum[site] += value;
                        sumSq[site] += value * value;
                    }
                }
                windows++;
            }
            if (windows == 0)
            {
                return 0;
            }
            for (int site = 0; site < frameSize; site++)
            {
                int sensorID = block.Meta.SensorID[site / height, site % height];
                double[] entry;
                if (!sums.TryGetValue(sensorID, out entry))
                {
                    entry = new double[3];
                    sums.Add(sensorID, entry);
                }
                entry[0] += windows * (pre + post);
                entry[1] += sum[site];
                entry[2] += sumSq[site];
            }
            return windows;
        }

        /// <summary>
        /// Finds the STA spikes of every unit with the threshold of the settings.
        /// </summary>
        /// <param name="staBuffer">The STAs.</param>
        /// <param name="cancellationToken">Stops after the current unit.</param>
        /// <returns>The spikes per unit ID (see <see cref="ExtractSpikes(DataBufferSta, UnitInfo, double)"/>).</returns>
        public Dictionary<int, DataBufferSpike> ExtractSpikes(DataBufferSta staBuffer, CancellationToken cancellationToken)
        {
            var result = new Dictionary<int, DataBufferSpike>();
            foreach (var unit in staBuffer.GetStaUnitInfo())
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
                result[unit.ID] = ExtractSpikes(staBuffer, unit, Settings.SpikeDetector.Threshold);
            }
            return result;
        }

        /// <summary>
        /// Finds the sensors where the unit's STA has a spike: the extreme sample (in the direction of the
        /// polarity) deviates from the trace's median by more than threshold times the noise, which is
        /// the unit's standard deviation at that sensor divided by the square root of the sweeps, or the
        /// MAD of the STA trace where no standard deviation is known.
        /// </summary>
        /// <param name="staBuffer">The STAs.</param>
        /// <param name="unit">The unit.</param>
        /// <param name="threshold">The threshold as a multiple of the noise.</param>
        /// <returns>One spike per sensor, keyed by sensor ID: its time stamp is the latency relative to the
        /// unit's events (µs) and its waveform the STA trace. Empty for a unit without STAs.</returns>
        public DataBufferSpike ExtractSpikes(DataBufferSta staBuffer, UnitInfo unit, double threshold)
        {
            var result = new DataBufferSpike(id, unit.Label + " Spikes");
            if (!staBuffer.Contains(unit.ID))
            {
                return result;
            }
            int sweeps = staBuffer.GetN(unit.ID);
            StaStdDev stdDev;
            StaStdDevs.TryGetValue(unit.ID, out stdDev);
            var polarity = Settings.SpikeDetector.Polarity;
            var spikes = new Dictionary<int, List<DataSpike>>();
            DataBlockMeta meta = null;

            foreach (var block in staBuffer.Get(unit.ID).Values)
            {
                var sta = block;
                if (Settings.ApplyGaussianFilter)
                {
                    sta = new DataBlock<double>(block);
                    new Gaussian(1.0, BorderHandlingMethod.Mirror).Apply(sta);
                }
                meta = sta.Meta;
                for (int x = 0; x < sta.Dims[1]; x++)
                {
                    for (int y = 0; y < sta.Dims[2]; y++)
                    {
                        double[] trace = sta.Get(x, y);
                        int sensorID = sta.Meta.SensorID[x, y];
                        double baseline;
                        double noise = SpikeDetector.EstimateNoise(trace, enNoiseMeasure.MAD, out baseline);
                        double sensorStdDev;
                        if (stdDev != null && sweeps > 0 && stdDev.Data.TryGetValue(sensorID, out sensorStdDev) && sensorStdDev > 0)
                        {
                            noise = sensorStdDev / Math.Sqrt(sweeps);
                        }
                        int peak = SpikeDetector.FindPeak(trace, baseline, 0, trace.Length, polarity);
                        if (trace.Length > 0 && Math.Abs(trace[peak] - baseline) > threshold * noise)
                        {
                            var spike = new DataSpike(sensorID, sta.Meta.From + peak * sta.Meta.Tick, trace);
                            spikes[sensorID] = new List<DataSpike> { spike };
                        }
                    }
                }
            }

            result.Meta.ID = unit.ID;
            result.Meta.GroupID = 1;
            result.Meta.Label = unit.Label;
            if (meta != null)
            {
                result.Meta.Tick = meta.Tick;
                result.Meta.PreInterval = -meta.From;
                result.Meta.PostInterval = meta.To;
            }
            result.Meta.Unit = new Unit(enUnit.Volt, -9);
            result.Add(spikes);
            return result;
        }

        /// <summary>
        /// Extracts the footprint of each unit from its STA spikes: the soma at the sensor with the largest
        /// spike, and where a path of at least MinAxonLength sensors leads away from it with rising
        /// latency, one axon (ID 1) with one segment (ID 1) holding that path, its Savitzky-Golay smoothed
        /// form and the conduction velocity.
        /// </summary>
        /// <param name="spikes">The STA spikes per unit ID.</param>
        /// <param name="units">The units.</param>
        /// <param name="cancellationToken">Stops after the current unit.</param>
        /// <returns>The footprints per unit ID, for the units with STA spikes.</returns>
        public Dictionary<int, NeuronFootprint> ExtractNetworkLayout(Dictionary<int, DataBufferSpike> spikes, IEnumerable<UnitInfo> units, CancellationToken cancellationToken)
        {
            var result = new Dictionary<int, NeuronFootprint>();
            foreach (var unit in units)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
                DataBufferSpike unitSpikes;
                if (!spikes.TryGetValue(unit.ID, out unitSpikes))
                {
                    continue;
                }
                var points = GetPoints(unitSpikes);
                if (points.Count == 0)
                {
                    continue;
                }
                var soma = points.OrderByDescending(p => p.Amplitude).First();
                var footprint = new NeuronFootprint(unit.ID, new Tuple<int, int>(soma.X, soma.Y));

                var path = TraceAxon(points, soma);
                if (path.Count >= Math.Max(2, Settings.MinAxonLength))
                {
                    var segment = new NeuronFootprint.AxonSegment { ID = 1 };
                    segment.Path = path.Select(p => new Tuple<double, double>(p.X, p.Y)).ToList();
                    segment.SmoothedPath = Smooth(segment.Path, Settings.SmoothingFilterFrameLength, Settings.SmoothingFilterOrder);
                    segment.ConductionVelocity = GetVelocity(path);
                    var axon = new NeuronFootprint.Axon { ID = 1 };
                    axon.Segments.Add(1, segment);
                    footprint.Axons.Add(1, axon);
                }
                result.Add(unit.ID, footprint);
            }
            return result;
        }

        /// <summary>
        /// Recomputes the conduction velocity of every axon segment in the network from the latencies of
        /// the STA spikes at the sensors of its path.
        /// </summary>
        /// <param name="spikes">The STA spikes per unit ID.</param>
        /// <param name="network">The footprints to update.</param>
        public void ExtractNetworkConductionVelocities(Dictionary<int, DataBufferSpike> spikes, DataBufferNetwork network)
        {
            foreach (int unitID in network.Keys)
            {
                DataBufferSpike unitSpikes;
                if (!spikes.TryGetValue(unitID, out unitSpikes))
                {
                    continue;
                }
                var points = GetPoints(unitSpikes).ToDictionary(p => new Tuple<int, int>(p.X, p.Y));
                foreach (var axon in network.Get(unitID).Axons.Values)
                {
                    foreach (var segment in axon.Segments.Values)
                    {
                        var pathPoints = segment.Path.Count > 0 ? segment.Path : segment.SmoothedPath;
                        var path = new List<SpikePoint>();
                        foreach (var position in pathPoints)
                        {
                            SpikePoint point;
                            var key = new Tuple<int, int>((int)Math.Round(position.Item1), (int)Math.Round(position.Item2));
                            if (points.TryGetValue(key, out point) && !path.Contains(point))
                            {
                                path.Add(point);
                            }
                        }
                        segment.ConductionVelocity = GetVelocity(path);
                    }
                }
            }
        }

        /// <summary>
        /// One STA spike: the sensor's grid position, latency (µs) and amplitude (in the polarity's direction).
        /// </summary>
        private class SpikePoint
        {
            public int X;
            public int Y;
            public long Latency;
            public double Amplitude;
        }

        private List<SpikePoint> GetPoints(DataBufferSpike spikes)
        {
            var points = new List<SpikePoint>();
            var mea = SettingsCMosMea;
            var polarity = Settings.SpikeDetector.Polarity;
            foreach (var sensor in spikes.Get())
            {
                var site = mea?.GetSensorInfo(sensor.Key);
                if (site == null || sensor.Value.Count == 0)
                {
                    continue;
                }
                var spike = sensor.Value[0];
                double amplitude = 0;
                if (spike.Waveform.Length > 0)
                {
                    double baseline;
                    SpikeDetector.EstimateNoise(spike.Waveform, enNoiseMeasure.MAD, out baseline);
                    int peak = SpikeDetector.FindPeak(spike.Waveform, baseline, 0, spike.Waveform.Length, polarity);
                    amplitude = Math.Abs(spike.Waveform[peak] - baseline);
                }
                points.Add(new SpikePoint { X = site.GridX, Y = site.GridY, Latency = spike.TimeStamp, Amplitude = amplitude });
            }
            return points;
        }

        /// <summary>
        /// Follows the spikes from the soma: each step goes to the sensor within <see cref="MaxPathStep"/>
        /// of the last point whose latency is later and smallest, preferring the one farthest from
        /// the soma.
        /// </summary>
        private static List<SpikePoint> TraceAxon(List<SpikePoint> points, SpikePoint soma)
        {
            var path = new List<SpikePoint> { soma };
            var left = new HashSet<SpikePoint>(points);
            left.Remove(soma);
            var current = soma;
            while (true)
            {
                var next = left
                    .Where(p => p.Latency > current.Latency && Distance(p, current) <= MaxPathStep)
                    .OrderBy(p => p.Latency)
                    .ThenByDescending(p => Distance(p, soma))
                    .FirstOrDefault();
                if (next == null)
                {
                    return path;
                }
                path.Add(next);
                left.Remove(next);
                current = next;
            }
        }

        private static double Distance(SpikePoint a, SpikePoint b)
        {
            return Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
        }

        /// <summary>
        /// Least-squares slope of the distance along the path (µm) over the latency (µs), i.e. m/s; 0
        /// when the latencies do not differ.
        /// </summary>
        private static double GetVelocity(List<SpikePoint> path)
        {
            if (path.Count < 2)
            {
                return 0;
            }
            var distance = new double[path.Count];
            for (int i = 1; i < path.Count; i++)
            {
                distance[i] = distance[i - 1] + Distance(path[i], path[i - 1]) * SensorPitch;
            }
            double meanT = path.Average(p => (double)p.Latency);
            double meanD = distance.Average();
            double covariance = 0;
            double variance = 0;
            for (int i = 0; i < path.Count; i++)
            {
                covariance += (path[i].Latency - meanT) * (distance[i] - meanD);
                variance += (path[i].Latency - meanT) * (path[i].Latency - meanT);
            }
            return variance > 0 ? covariance / variance : 0;
        }

        /// <summary>
        /// Savitzky-Golay smoothing of both coordinates: each point is the value at that point of the
        /// polynomial of the given order fitted to the frame around it (frames shifted inward at the ends).
        /// </summary>
        internal static List<Tuple<double, double>> Smooth(List<Tuple<double, double>> path, int frameLength, int order)
        {
            int n = path.Count;
            int frame = Math.Min(n, frameLength % 2 == 0 ? frameLength + 1 : frameLength);
            int degree = Math.Max(0, Math.Min(order, frame - 1));
            var result = new List<Tuple<double, double>>();
            if (n == 0)
            {
                return result;
            }
            for (int i = 0; i < n; i++)
            {
                int start = Math.Max(0, Math.Min(i - frame / 2, n - frame));
                var t = new double[frame];
                var xs = new double[frame];
                var ys = new double[frame];
                for (int k = 0; k < frame; k++)
                {
                    t[k] = start + k - i;
                    xs[k] = path[start + k].Item1;
                    ys[k] = path[start + k].Item2;
                }
                // Fitted around point i, so the value at i is the constant coefficient.
                double x = degree == 0 ? xs.Average() : MathNet.Numerics.Fit.Polynomial(t, xs, degree)[0];
                double y = degree == 0 ? ys.Average() : MathNet.Numerics.Fit.Polynomial(t, ys, degree)[0];
                result.Add(new Tuple<double, double>(x, y));
            }
            return result;
        }
    }
}
