using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Branelor.DataStream;
using MathNet.Numerics.Statistics;

namespace Branelor.CMOS.Tools
{
    /// <summary>
    /// Detects spikes on every sensor trace by a threshold of <see cref="SettingsSpikeDetector.Threshold"/>
    /// times a noise estimate of that trace, with a dead time after each detection, and cuts out the
    /// waveform around each spike.
    /// </summary>
    public class SpikeDetector
    {
        /// <summary>
        /// Gets the settings used by <see cref="Process"/>.
        /// </summary>
        public SettingsSpikeDetector Settings { get; private set; }

        /// <summary>
        /// Initializes a detector with default settings.
        /// </summary>
        public SpikeDetector()
        {
            Settings = new SettingsSpikeDetector("SettingsSpikeDetector");
        }

        /// <summary>
        /// Detects the spikes in every sensor trace of the data blocks (one per ROI).
        /// </summary>
        /// <param name="entities">The sensor data blocks, keyed by ROI.</param>
        /// <param name="cancellationToken">Stops the detection; the spikes found so far are returned.</param>
        /// <param name="progressHandler">Receives 0..100, or null.</param>
        /// <returns>The spikes of each sensor that has any, keyed by sensor ID, in time order. Time stamps are
        /// absolute (µs); waveforms are raw values of length (Pre + Post) / Tick, or empty without
        /// <see cref="SettingsSpikeDetector.ExtractWaveform"/>.</returns>
        public Dictionary<int, List<DataSpike>> Process(Dictionary<int, DataBlock<double>> entities, CancellationToken cancellationToken, IProgress<int> progressHandler)
        {
            var result = new Dictionary<int, List<DataSpike>>();
            if (entities == null)
            {
                return result;
            }
            // One snapshot, so a settings change during the run does not mix parameters.
            var settings = new SettingsSpikeDetector(string.Empty);
            settings.Copy(Settings);

            int done = 0;
            foreach (var block in entities.Values)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
                if (block != null && !block.IsEmpty() && block.Meta.Tick > 0)
                {
                    ProcessBlock(block, settings, result, cancellationToken);
                }
                done++;
                progressHandler?.Report(100 * done / entities.Count);
            }
            return result;
        }

        private static void ProcessBlock(DataBlock<double> block, SettingsSpikeDetector settings, Dictionary<int, List<DataSpike>> result, CancellationToken cancellationToken)
        {
            int width = block.Dims[1];
            int height = block.Dims[2];
            var perSite = new List<DataSpike>[width * height];
            Parallel.For(0, width * height, (site, state) =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    state.Stop();
                    return;
                }
                int x = site / height;
                int y = site % height;
                perSite[site] = DetectTrace(block.Get(x, y), block.Meta.SensorID[x, y], block.Meta.From, block.Meta.Tick, settings);
            });
            for (int site = 0; site < perSite.Length; site++)
            {
                var spikes = perSite[site];
                if (spikes == null || spikes.Count == 0)
                {
                    continue;
                }
                List<DataSpike> list;
                if (!result.TryGetValue(spikes[0].SensorID, out list))
                {
                    list = new List<DataSpike>();
                    result.Add(spikes[0].SensorID, list);
                }
                list.AddRange(spikes);
            }
        }

        /// <summary>
        /// Detects the spikes of one trace whose first sample is at time from (µs).
        /// </summary>
        internal static List<DataSpike> DetectTrace(double[] trace, int sensorID, long from, long tick, SettingsSpikeDetector settings)
        {
            var spikes = new List<DataSpike>();
            double baseline;
            double noise = EstimateNoise(trace, settings.NoiseMeasure, out baseline);
            double threshold = settings.Threshold * noise;
            if (!(threshold > 0))
            {
                return spikes;
            }
            int n = trace.Length;
            int deadSamples = (int)Math.Max(1, settings.DeadTime / tick);
            int pre = (int)(settings.PreDetectionInterval / tick);
            int post = (int)(settings.PostDetectionInterval / tick);

            int i = 0;
            while (i < n)
            {
                if (!IsBeyond(trace[i] - baseline, threshold, settings.Polarity))
                {
                    i++;
                    continue;
                }
                int index = i;
                if (settings.SpikeAlignment == enSpikeAlignment.Peak)
                {
                    index = FindPeak(trace, baseline, i, Math.Min(n, i + deadSamples), settings.Polarity);
                }
                double[] waveform = settings.ExtractWaveform ? CutOut(trace, index - pre, pre + post) : new double[0];
                spikes.Add(new DataSpike(sensorID, from + index * tick, waveform));

                // Dead time, then wait until the signal is back within the threshold, so one long
                // deflection gives one spike.
                i += deadSamples;
                while (i < n && IsBeyond(trace[i] - baseline, threshold, settings.Polarity))
                {
                    i++;
                }
            }
            return spikes;
        }

        /// <summary>
        /// Estimates the noise of a trace and its baseline (median for MAD, mean for StdDev).
        /// </summary>
        internal static double EstimateNoise(double[] trace, enNoiseMeasure measure, out double baseline)
        {
            if (trace.Length == 0)
            {
                baseline = 0;
                return double.NaN;
            }
            if (measure == enNoiseMeasure.StdDev)
            {
                baseline = ArrayStatistics.Mean(trace);
                return ArrayStatistics.PopulationStandardDeviation(trace);
            }
            var values = (double[])trace.Clone();
            baseline = ArrayStatistics.MedianInplace(values);
            for (int k = 0; k < values.Length; k++)
            {
                values[k] = Math.Abs(trace[k] - baseline);
            }
            return ArrayStatistics.MedianInplace(values) / 0.6745;
        }

        private static bool IsBeyond(double deviation, double threshold, enSpikePolarity polarity)
        {
            switch (polarity)
            {
                case enSpikePolarity.Negative:
                    return deviation < -threshold;
                case enSpikePolarity.Positive:
                    return deviation > threshold;
                default:
                    return Math.Abs(deviation) > threshold;
            }
        }

        /// <summary>
        /// Index of the extreme sample in [start, end) in the direction of the polarity.
        /// </summary>
        internal static int FindPeak(double[] trace, double baseline, int start, int end, enSpikePolarity polarity)
        {
            int best = start;
            double bestValue = double.NegativeInfinity;
            for (int k = start; k < end; k++)
            {
                double d = trace[k] - baseline;
                double value = polarity == enSpikePolarity.Negative ? -d : polarity == enSpikePolarity.Positive ? d : Math.Abs(d);
                if (value > bestValue)
                {
                    bestValue = value;
                    best = k;
                }
            }
            return best;
        }

        /// <summary>
        /// Copies length samples from start; positions outside the trace take the nearest edge sample.
        /// </summary>
        private static double[] CutOut(double[] trace, int start, int length)
        {
            var waveform = new double[length];
            for (int k = 0; k < length; k++)
            {
                waveform[k] = trace[Math.Min(trace.Length - 1, Math.Max(0, start + k))];
            }
            return waveform;
        }
    }
}
