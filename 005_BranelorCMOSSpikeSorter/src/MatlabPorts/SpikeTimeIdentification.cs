/*
 * Turns the detected peaks of one upsampled source signal into a scored neuron unit, or null when
 * none qualifies. Peak amplitudes are clustered by the pluggable one-dimensional clusterer. Each
 * peak far enough from the signal edges gets a fixed-width cutout. Clusters are ranked by the norm
 * of their mean waveform, the top one becomes the candidate unit, and weaker neighbours are folded
 * into it while the merge test holds. The best and nearest clusters that remain then feed the
 * unit's spread, isolation and separability scores, and a final relative-spread test can still
 * reject it.
 */
using Branelor.CMOS.Base;
using Branelor.MathTools.Clustering;
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Statistics;
using Branelor.MathTools.MathNetHelpers;
using Branelor.MathTools.Statistics;
using Branelor.Tools;
using static System.Math;

namespace Branelor.CMOS.SpikeSorter.MatlabPorts
{
    public class SpikeTimeIdentification
    {
        #region Properties
        public I1DClustering AmplitudeClustering { get; set; }

        public bool PerformClusterAnalysis { get; set; }

        /// <summary>
        /// Upper bound on a unit's RSTD, the amplitude standard deviation over the mean absolute
        /// amplitude. Above it the unit counts as noise, but only when cluster analysis is on.
        /// </summary>
        public double MaxRSTD { get; set; }

        /// <summary>
        /// Sample period in the same time units as the peak timestamps and CutoutWidth. Timestamps
        /// are divided by it to get sample indices into the upsampled signal.
        /// </summary>
        public long Tick { get; set; }

        /// <summary>
        /// Half-width of a cutout in time units. CutoutWidth / Tick samples are taken on each side
        /// of the peak, so every cutout holds 2 * (CutoutWidth / Tick) + 1 samples.
        /// </summary>
        public long CutoutWidth { get; set; }

        /// <summary>
        /// Relative amplitude spread of the best cluster at or below which the nearest cluster is
        /// merged into it.
        /// </summary>
        public double ClusterMergeThreshold { get; set; }

        /// <summary>
        /// Handed to the clusterer only when it is an ExponentialGMMClustering.
        /// </summary>
        public bool FixedSeed { get; set; }
        #endregion


        #region Constructors
        public SpikeTimeIdentification()
        {
            AmplitudeClustering = new ExponentialGMMClustering();
            MaxRSTD = .5;
            PerformClusterAnalysis = true;
            Tick = 10; // µs
            CutoutWidth = Branelor.Tools.Convert.Time("500 µs");
            ClusterMergeThreshold = .05;
            FixedSeed = false;
        }

        #endregion


        #region Interface
        /// <summary>
        /// The returned unit holds every edge-safe peak, not only those of the best cluster. It is
        /// null when no spike is left in the best cluster or when, with cluster analysis on, the
        /// unit fails the RSTD noise test.
        /// </summary>
        public NeuronUnit GetSpikeUnit(Vector<double> upsampledSignal, List<Peak> peaks, double noise, SorterControl.ProjectionInfo projectionInfo, long tick)
        {
            // Perform clustering
            var amplitudes = peaks.Select(x => x.Amplitude).ToList();
            if (AmplitudeClustering is ExponentialGMMClustering)
                ((ExponentialGMMClustering)AmplitudeClustering).FixedSeed = FixedSeed;
            // Labels come back in peak order; ExtractSpikes relies on amplitudeLabels[i] belonging
            // to peaks[i].
            var amplitudeLabels = AmplitudeClustering.PerformClustering(amplitudes);

            // Create cutouts
            var spikes = ExtractSpikes(upsampledSignal, peaks, amplitudeLabels);

            // Perform cluster analysis
            var uniqueClusterIDs = amplitudeLabels.Distinct().ToList();
            ClusterAnalysisInfo clusterAnalysis;
            // Without analysis the largest label is taken as best and the second largest as
            // nearest, with no waveform ranking and no merging.
            if (!PerformClusterAnalysis)
            {
                uniqueClusterIDs.Sort();
                uniqueClusterIDs.Reverse();
                clusterAnalysis = new ClusterAnalysisInfo(uniqueClusterIDs);
            }
            else if (uniqueClusterIDs.Count == 1)
            {
                clusterAnalysis = new ClusterAnalysisInfo(uniqueClusterIDs);
            }
            else
            {
                // Clusters whose peaks all lie too near the signal edges have no cutouts and get
                // no score. If every cluster drops out, BestCluster is -1 and the check below
                // returns null.
                var clusterScores = ComputeClusterScores(spikes, uniqueClusterIDs);
                clusterAnalysis = AnalyzeClusters(clusterScores, spikes);
            }

            // Without spikes in the best cluster there is no unit
            if (!spikes.Any(x => x.ClusterID == clusterAnalysis.BestCluster))
                return null;

            // Calculate unit scores
            var unit = ComputeUnitScores(spikes, clusterAnalysis, noise, projectionInfo);

            // determine whether or not this unit is a noise unit
            if (PerformClusterAnalysis && IsNoiseUnit(unit))
                return null;

            return unit;
        }
        #endregion

        #region Privates
        /// <summary>
        /// Keeps only peaks whose sample index lies at least CutoutWidth / Tick samples from both
        /// ends, so every cutout has full length. For example, with a half-width of 50 samples and
        /// a 10000-sample signal, indices 50 through 9949 are kept.
        /// </summary>
        private List<SourceSpike> ExtractSpikes(Vector<double> signal, List<Peak> peaks, List<int> clusters)
        {
            var spikes = new List<SourceSpike>();
            var peakCount = (int)(CutoutWidth / Tick);

            for (int i = 0; i < peaks.Count; i++)
            {
                if (peaks[i].TimeStamp / Tick >= peakCount && peaks[i].TimeStamp / Tick < signal.Count - peakCount)
                {
                    var spike = new SourceSpike();
                    spike.Peak = peaks[i];
                    spike.ClusterID = clusters[i];
                    spike.Tick = Tick;
                    spike.Cutout = ExtractCutout(signal, peaks[i].TimeStamp).ToArray();

                    spikes.Add(spike);
                }
            }

            return spikes;
        }

        /// <summary>
        /// Scores each cluster by the L2 norm of its average cutout, so larger mean waveforms score
        /// higher. SortedList keeps the scores ascending, and its keys must be unique, so two
        /// exactly equal norms make Add throw.
        /// </summary>
        private SortedList<double, int> ComputeClusterScores(List<SourceSpike> spikes, List<int> uniqueClusters)
        {
            var clusterScores = new SortedList<double, int>();
            foreach (var cluster in uniqueClusters)
            {
                var cutouts = spikes.Where(x => x.ClusterID == cluster).Select(x => x.Cutout).ToList();
                if (cutouts.Count > 0)
                {
                    // One row per spike; the rows have equal length because ExtractSpikes dropped
                    // the edge peaks.
                    var averageOfWaveforms = Matrix<double>.Build.DenseOfRowArrays(cutouts).ColumnMeans();
                    clusterScores.Add(averageOfWaveforms.L2Norm(), cluster);
                }
            }
            return clusterScores;
        }

        /// <summary>
        /// Folds the nearest cluster into the best one while the best cluster's relative amplitude
        /// spread is small or its mean absolute amplitude does not exceed the nearest's. For
        /// example, with threshold 0.05, best amplitudes 10 and 10.2 give mean 10.1 and a standard
        /// deviation near 0.14. That is an RSD near 0.014, so the nearest cluster is merged and the
        /// test repeats on the enlarged best cluster.
        /// </summary>
        private ClusterAnalysisInfo AnalyzeClusters(SortedList<double, int> clusterScores, List<SourceSpike> units)
        {
            // Reversed so that index 0 is the highest score (best) and index 1 the runner-up
            // (nearest).
            var clusterOrder = clusterScores.Values.Reverse().ToList();
            var info = new ClusterAnalysisInfo(clusterOrder);

            if (info.NumberOfClusters < 2)
                return info;

            bool finished = true;
            do
            {
                var best = Vector<double>.Build.DenseOfEnumerable(units.Where(x => x.ClusterID == info.BestCluster).Select(x => x.Peak.Amplitude));
                var nearest = Vector<double>.Build.DenseOfEnumerable(units.Where(x => x.ClusterID == info.NearestCluster).Select(x => x.Peak.Amplitude));
                // L1 norm over count is the mean absolute amplitude, the reference for the
                // relative spread.
                var bestAmplitudeReference = best.L1Norm() / best.Count;
                var nearestAmplitudeReference = nearest.L1Norm() / nearest.Count;
                var rsd = best.StandardDeviation() / bestAmplitudeReference;

                if (rsd <= ClusterMergeThreshold || bestAmplitudeReference <= nearestAmplitudeReference)
                {
                    // Merge Cluster
                    // Set all spikes of the nearest cluster to the best cluster ID
                    foreach (var spike in units)
                        if (spike.ClusterID == info.NearestCluster)
                            spike.ClusterID = info.BestCluster;

                    // Update clusterOrder
                    if (info.NumberOfClusters > 2)
                    {
                        // The next cluster in score order becomes nearest. With two clusters left,
                        // NearestCluster keeps the merged ID, which no longer has spikes, and the
                        // loop stops because the count falls to 1.
                        clusterOrder.Remove(info.NearestCluster);
                        info.NearestCluster = clusterOrder[1];
                    }
                    finished = false;
                    info.NumberOfClusters--;
                }
                else
                {
                    finished = true;
                }
            }
            while (!finished && info.NumberOfClusters >= 2);

            return info;
        }

        private NeuronUnit ComputeUnitScores(List<SourceSpike> spikes, ClusterAnalysisInfo clusterAnalysis, double noise, SorterControl.ProjectionInfo projectionInfo)
        {
            // Create Neuron Object
            var unit = new NeuronUnit(projectionInfo.RoiIndex, projectionInfo.Roi, projectionInfo.Unmixing);
            unit.IcaIterations = projectionInfo.IcaIterations;
            unit.IcaConverged = projectionInfo.IcaConverged;

            // Despite its name this holds the largest amplitude in the best cluster; each peak is
            // flagged by whether its amplitude is at most this value.
            var minBestAmplitude = spikes.Where(x => x.ClusterID == clusterAnalysis.BestCluster).Max(x => x.Peak.Amplitude);
            unit.Peaks.Set(
                spikes.Select(x => new SourcePeak(
                    x.Peak.TimeStamp,
                    x.Peak.Amplitude,
                    x.Cutout,
                    x.Peak.Amplitude <= minBestAmplitude))
                .ToList(), Tick, false);
            unit.NoiseStd = noise;


            // Calculate Cluster Scores
            var bestClusterSpikes = spikes.Where(x => x.ClusterID == clusterAnalysis.BestCluster).ToList();
            var bestClusterAmplitudes = bestClusterSpikes.Select(x => x.Peak.Amplitude).ToList();
            var bestClusterAmplitudesVector = Vector<double>.Build.DenseOfEnumerable(bestClusterAmplitudes);
            // Cutouts are columns here, so each row is one sample offset across all spikes, and
            // SDScore is the largest per-offset standard deviation.
            var bestCluster = Matrix<double>.Build.DenseOfColumnArrays(bestClusterSpikes.Select(x => x.Cutout));

            unit.SDScore = bestCluster.EnumerateRows().Select(x => x.StandardDeviation()).Max();
            unit.AmplitudeSD = bestClusterAmplitudesVector.StandardDeviation();
            var bestAmplitudeReference = bestClusterAmplitudesVector.L1Norm() / bestClusterAmplitudesVector.Count;
            // IsNoiseUnit compares this ratio with MaxRSTD.
            unit.RSTD = unit.AmplitudeSD / bestAmplitudeReference;

            if (clusterAnalysis.NumberOfClusters > 1)
            {
                var nearestClusterAmplitudes = spikes.Where(x => x.ClusterID == clusterAnalysis.NearestCluster).Select(x => x.Peak.Amplitude);
                var nearestClusterAmplitudesVector = Vector<double>.Build.DenseOfEnumerable(nearestClusterAmplitudes);
                unit.IsoINN = IsolationInformation.Compute(bestClusterAmplitudesVector, nearestClusterAmplitudesVector);

                // Calculate IsoIBG
                var backgroundSpikes = spikes.Where(x => x.ClusterID != clusterAnalysis.BestCluster).Select(x => x.Peak.Amplitude);
                var backgroundSpikesVector = Vector<double>.Build.DenseOfEnumerable(backgroundSpikes);
                unit.IsoIBg = IsolationInformation.Compute(bestClusterAmplitudesVector, backgroundSpikesVector);
                var nearestAmplitudeReference = nearestClusterAmplitudesVector.L1Norm() / nearestClusterAmplitudesVector.Count;
                // Difference of the mean absolute amplitudes in units of noise; for example, means
                // 12 and 8 with noise 2 give 2.
                unit.Separability = (bestAmplitudeReference - nearestAmplitudeReference) / noise;
            }
            else
            {
                // With a single cluster, separability is measured against zero and both isolation
                // scores are undefined.
                unit.Separability = bestAmplitudeReference / noise;
                unit.IsoINN = double.NaN;
                unit.IsoIBg = double.NaN;
            }

            return unit;
        }

        private Vector<double> ExtractCutout(Vector<double> signal, long timeStamp)
        {
            int cutoutSampleCount = (int)(CutoutWidth / Tick);
            // Starts CutoutWidth / Tick samples before the peak; for peaks kept by ExtractSpikes
            // the clamps never trigger.
            int start = Max(0, (int)(timeStamp / Tick - cutoutSampleCount));
            int end = Min(signal.Count, start + 2 * cutoutSampleCount + 1);

            return (Vector<double>)signal.SubVector(start, end - start);
        }

        private bool IsNoiseUnit(NeuronUnit unit)
        {
            return unit.RSTD > MaxRSTD;
        }

        #endregion

        #region Nested
        /// <summary>
        /// Best and nearest cluster IDs in score order; -1 marks a missing cluster, and
        /// NumberOfClusters counts the clusters not yet merged.
        /// </summary>
        class ClusterAnalysisInfo
        {
            public ClusterAnalysisInfo(List<int> clusterOrder)
            {
                NumberOfClusters = clusterOrder.Count;

                // In case number of Clusters is 0, there is no
                // BestCluster or NearestCluster
                BestCluster = -1;
                NearestCluster = -1;

                if (NumberOfClusters > 0)
                    BestCluster = clusterOrder[0];
                if (NumberOfClusters > 1)
                    NearestCluster = clusterOrder[1];
            }
            public int NumberOfClusters { get; set; }
            public int BestCluster { get; set; }
            public int NearestCluster { get; set; }
        }

        /// <summary>
        /// Per-peak working record; AnalyzeClusters rewrites ClusterID when it merges clusters.
        /// </summary>
        class SourceSpike
        {
            public int ClusterID { get; set; }
            public Peak Peak { get; set; }
            public double[] Cutout { get; set; }
            public long Tick { get; set; }
        }
        #endregion
    }
}
