/*
 * Removes duplicate neuron units found by spike sorting. Units are first linked when their sensors
 * lie within MaxDistance of each other, and each linked group is handled on its own, either in
 * sequence or in parallel. Inside a group, units already flagged ToDelete are skipped and the
 * others are marked Merged. When the members come from more than one ROI, their STAs are
 * recomputed over the union of those ROIs. Pairwise spike coincidence and STA shape correlation
 * then decide which units duplicate each other. In each set of duplicates only the units with the
 * highest Separability survive; the rest get state ToDelete, which lives on the shared NeuronUnit
 * objects.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Branelor.CMOS.Base;
using Branelor.CMOS.DeviceSettings;
using Branelor.CMOS.SpikeSorter.DummyFileIO;
using Branelor.CMOS.SpikeSorter.Utils;
using MathNet.Numerics.LinearAlgebra;
using Branelor.DataStream;
using Branelor.MathTools.Analysis;
using Branelor.MathTools.Clustering;
using Branelor.MathTools.MathNetHelpers;
using MathNet.Numerics.Statistics;
using System.Threading;
using System.Threading.Tasks;

namespace Branelor.CMOS.SpikeSorter.MatlabPorts
{
    /// <summary>
    /// Thresholds are public properties, so callers can change them after construction. dataSource
    /// supplies the recording for STA recomputation and the tick for spike alignment; meaSettings
    /// supplies sensor positions and the channel mapping.
    /// </summary>
    public class RedundancyRemoval
    {
        private readonly IDataSource dataSource;
        private readonly SettingsCMOSMea meaSettings;
        /// <summary>
        /// Largest distance between two units' sensors, in the X/Y units of the sensor info, at
        /// which the two units fall into the same group; the default is 16.
        /// </summary>
        public double MaxDistance { get; set; }
        /// <summary>
        /// Both directional matched-spike fractions must reach this value for a pair to count as
        /// redundant.
        /// </summary>
        public double FractionCoincidentSpikes { get; set; }
        /// <summary>
        /// Minimum Pearson correlation of the peak-aligned STAs for a pair to count as redundant.
        /// </summary>
        public double SimilarityAverageWaveforms { get; set; }
        /// <summary>
        /// MaxShift and Jitter are passed together with the source tick to SpikeTrainAlignment.
        /// </summary>
        public long MaxShift { get; set; }
        public long Jitter { get; set; }
        /// <summary>
        /// Length of each read batch when STAs are recomputed; it is stepped against
        /// SourceInfo.Duration.
        /// </summary>
        public long MaxBatchDuration { get; set; }
        public RedundancyRemoval(IDataSource dataSource, SettingsCMOSMea meaSettings)
        {
            MaxDistance = 16;
            FractionCoincidentSpikes = 0.5;
            SimilarityAverageWaveforms = 0.5;
            MaxShift = 500;
            Jitter = 1000;
            MaxBatchDuration = Branelor.Tools.Convert.Time("20 s");

            this.dataSource = dataSource;
            this.meaSettings = meaSettings;
        }

        /// <summary>
        /// Reports failures through the result object instead of throwing. Three cases become an
        /// error result with null units: any exception from a group on the sequential path, the
        /// last exception recorded by a worker on the parallel path, and cancellation of
        /// Parallel.For. On success the units come out of a ConcurrentBag, so their order is not
        /// tied to the input order.
        /// </summary>
        public async Task<RedundancyRemovalResult> RemoveRedundantUnits(List<NeuronUnit> units, int numThreads, CancellationToken token)
        {
            // An empty input is returned as the same list object, and no matrix work is done.
            if (units.Count == 0)
            {
                return RedundancyRemovalResult.CreateSuccessfulResult(units);
            }

            ConcurrentBag<NeuronUnit> finalUnits = new ConcurrentBag<NeuronUnit>();

            // After the cutoff, the entry for a pair is 0 only when the sensors are farther apart
            // than MaxDistance. Same-sensor pairs and the diagonal become 1, so they get a nonzero
            // entry like other close pairs.
            Matrix<double> euclideanDistances = ComputeEuclideanDistance(units);
            ApplyCutoff(euclideanDistances, MaxDistance);

            // Each cluster is a list of indices into units, and RemoveRedundantUnitsFromCluster
            // reads those indices.
            var clusters = NetworkComponents.Compute(euclideanDistances);
            // With numThreads of 1 or less, groups run in order and the first failing group ends
            // the whole call.
            if (numThreads <= 1)
            {
                for (int clusterID = 0; clusterID < clusters.ClusterCount; clusterID++)
                {
                    try
                    {
                        var unitsInCluster = await RemoveRedundantUnitsFromCluster(clusters.Clusters[clusterID], units, token);
                        foreach (var u in unitsInCluster)
                        {
                            finalUnits.Add(u);
                        }
                    }
                    catch (Exception ex)
                    {
                        return RedundancyRemovalResult.CreateErrorResult(ex.Message, ex.ToString());
                    }
                }
            }
            else
            {
                var paralleloptions = new ParallelOptions();
                paralleloptions.MaxDegreeOfParallelism = numThreads;
                paralleloptions.CancellationToken = token;
                Exception processEx = null;
                try
                {
                    // Each worker blocks on the async group method through Task.Run. All groups
                    // share the units list, and their results go into the thread-safe bag.
                    Parallel.For(0, clusters.ClusterCount, paralleloptions, clusterID =>
                    {
                        try
                        {
                            var unitsInCluster = Task.Run(() => RemoveRedundantUnitsFromCluster(clusters.Clusters[clusterID], units, token)).GetAwaiter().GetResult();
                            foreach (var u in unitsInCluster)
                            {
                                finalUnits.Add(u);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Only one exception is kept, so when several workers fail the last
                            // assignment wins. The remaining iterations still run, because the
                            // exception is caught inside the loop body.
                            processEx = ex;
                        }
                    });
                }
                catch (OperationCanceledException ex)
                {
                    return RedundancyRemovalResult.CreateErrorResult(ex.Message, ex.ToString());
                }
                if (processEx != null)
                {
                    return RedundancyRemovalResult.CreateErrorResult(processEx.Message, processEx.ToString());
                }
            }

            // ToList copies the units into the result first, so emptying the bag afterwards leaves
            // the returned list intact.
            var returnUnits = RedundancyRemovalResult.CreateSuccessfulResult(finalUnits.ToList());
            while (finalUnits.Count > 0)
            {
                finalUnits.TryTake(out NeuronUnit u);
            }
            return returnUnits;
        }

        /// <summary>
        /// Handles one distance group. Units already marked ToDelete are excluded; every other
        /// member is marked Merged and its ROI is added to the merged ROI. A group with a single
        /// surviving unit is returned with only its state changed. Returns null when cancellation
        /// is seen after any stage.
        /// </summary>
        private async Task<List<NeuronUnit>> RemoveRedundantUnitsFromCluster(List<int> networkMembers, List<NeuronUnit> units, CancellationToken token)
        {
            var memberUnitIndices = networkMembers.Where(x => units[x].State != NeuronUnit.enState.ToDelete).ToList();
            MergedSpatialRoi totalRoi = new MergedSpatialRoi();
            foreach (var memberUnitIdx in memberUnitIndices)
            {
                units[memberUnitIdx].State = NeuronUnit.enState.Merged;
                totalRoi.MergeWith(units[memberUnitIdx].RoiIndex, units[memberUnitIdx].Roi);
            }
            List<NeuronUnit> clusterUnits = memberUnitIndices.Select(x => units[x]).ToList();
            if (memberUnitIndices.Count > 1)
            {
                // recalculate sta inside total roi
                if (totalRoi.ContainedRois.Count > 1)
                {
                    // STAs are recomputed only when the members came from more than one ROI, so
                    // that every member's STA covers the merged ROI's channels before the
                    // comparison.
                    RecomputeSTA(networkMembers, units, totalRoi, token);
                    if (token.IsCancellationRequested)
                    {
                        return null;
                    }
                }

                // Both matrices are indexed by position in clusterUnits. GetRedundancyClusters
                // relies on this to map graph components back to units.
                var spikeCoincidence = ComputeCoincidentSpikes(clusterUnits, token);
                if (token.IsCancellationRequested)
                {
                    return null;
                }

                var staSims = await ComputeStaSimilarities(clusterUnits, token);
                if (token.IsCancellationRequested)
                {
                    return null;
                }

                var redundancyClusters = GetRedundancyClusters(clusterUnits, spikeCoincidence, staSims);
                clusterUnits = ReduceToMostSeparableUnits(redundancyClusters);
            }
            return clusterUnits;
        }

        /// <summary>
        /// Builds an N x N matrix. Entry [i, j] is the fraction of matched spikes when unit i's
        /// spike times are aligned against unit j's, and [j, i] is the same with the roles swapped,
        /// so the matrix is generally not symmetric. The diagonal is never written and stays 0.
        /// Returns null on cancellation.
        /// </summary>
        internal Matrix<double> ComputeCoincidentSpikes(List<NeuronUnit> unitsInRoi, CancellationToken token)
        {
            int N = unitsInRoi.Count;
            Matrix<double> fracMatchedSpikesGT1 = Matrix<double>.Build.Dense(N, N);

            SpikeTrainAlignment alignment = new SpikeTrainAlignment(dataSource.SourceInfo.Tick, MaxShift, Jitter);
            for (int i = 0; i < N; i++)
            {
                for (int j = i + 1; j < N; j++)
                {
                    if (token.IsCancellationRequested)
                    {
                        return null;
                    }
                    var gt1Spikes = unitsInRoi[i].Time.ToList();
                    var gt2Spikes = unitsInRoi[j].Time.ToList();
                    var alignment12 = alignment.Compute(gt1Spikes, gt2Spikes);
                    fracMatchedSpikesGT1[i, j] = alignment12.GetFractionMatchedSpikes(true);

                    // Fresh copies of the time lists are made for the reverse alignment, so the
                    // second Compute call does not receive the lists passed to the first.
                    gt1Spikes = unitsInRoi[i].Time.ToList();
                    gt2Spikes = unitsInRoi[j].Time.ToList();
                    var alignment21 = alignment.Compute(gt2Spikes, gt1Spikes);
                    fracMatchedSpikesGT1[j, i] = alignment21.GetFractionMatchedSpikes(true);
                }
            }

            return fracMatchedSpikesGT1;
        }

        /// <summary>
        /// Fills a symmetric matrix with the Pearson correlation between each pair's STAs after
        /// aligning them on their peak sample; the diagonal stays 0. STAs are fetched again for
        /// every pair, and the method returns null on cancellation.
        /// </summary>
        internal async Task<Matrix<double>> ComputeStaSimilarities(List<NeuronUnit> unitsInRoi, CancellationToken token)
        {
            int N = unitsInRoi.Count;
            Matrix<double> sim = Matrix<double>.Build.Dense(N, N);

            for (int i = 0; i < N; i++)
            {
                for (int j = i + 1; j < N; j++)
                {
                    if (token.IsCancellationRequested)
                    {
                        return null;
                    }
                    var stasi = await unitsInRoi[i].STA.GetAsync();
                    var stasj = await unitsInRoi[j].STA.GetAsync();

                    // A pair where either STA has no channels gets similarity 0.
                    if (stasi.Values.Count == 0 || stasj.Values.Count == 0)
                    {
                        sim[i, j] = 0;
                        sim[j, i] = 0;
                        continue;
                    }
                    // Only a differing channel count triggers the reduction to shared channels.
                    // After it, both matrices have one row per common channel.
                    if (stasi.Keys.Count != stasj.Keys.Count)
                    {
                        // in case the sta ROIs are different, we need to take the common channels
                        var commonKeys = stasi.Keys.Intersect(stasj.Keys).ToList();
                        stasi = stasi.Where(x => commonKeys.Contains(x.Key)).ToDictionary(x => x.Key, x => x.Value);
                        stasj = stasj.Where(x => commonKeys.Contains(x.Key)).ToDictionary(x => x.Key, x => x.Value);
                    }
                    // Rows are ordered by channel key, so row k of both matrices holds the same
                    // channel.
                    var stmi = Matrix<double>.Build.DenseOfRowArrays(stasi.OrderBy(x => x.Key).Select(x => x.Value));
                    var stmj = Matrix<double>.Build.DenseOfRowArrays(stasj.OrderBy(x => x.Key).Select(x => x.Value));

                    // Shifts the windows so both peaks land on the same column. Example: peaks at
                    // columns 12 and 9 give diff 3. stmi keeps columns 3 to the end and stmj drops
                    // its last 3 columns. With equal widths, both keep ColumnCount-3 columns and
                    // both peaks sit at column 9.
                    var maxIndex1 = GetAbsoluteMaximumIndexAlongRow(stmi);
                    var maxIndex2 = GetAbsoluteMaximumIndexAlongRow(stmj);
                    int diff = Math.Abs(maxIndex1 - maxIndex2);
                    if (maxIndex1 >= maxIndex2)
                    {
                        stmi = stmi.SubMatrix(0, stmi.RowCount, diff, stmi.ColumnCount - diff);
                        stmj = stmj.SubMatrix(0, stmj.RowCount, 0, stmj.ColumnCount - diff);
                    }
                    else
                    {
                        stmj = stmj.SubMatrix(0, stmj.RowCount, diff, stmj.ColumnCount - diff);
                        stmi = stmi.SubMatrix(0, stmi.RowCount, 0, stmi.ColumnCount - diff);
                    }

                    // Both matrices are flattened column by column into vectors of equal length,
                    // so matching entries hold the same channel and time offset.
                    var vi = stmi.AsColumnMajorArray().ToVector(false);
                    var vj = stmj.AsColumnMajorArray().ToVector(false);
                    sim[i, j] = MathNet.Numerics.Statistics.Correlation.Pearson(vi, vj);
                    sim[j, i] = sim[i, j];
                }
            }

            return sim;
        }

        /// <summary>
        /// Returns the column, or sample index, of the largest absolute value anywhere in the
        /// matrix. Each row's absolute peak is found, and the row with the biggest peak supplies
        /// its column. OrderBy is stable, so among tied rows the last one wins.
        /// </summary>
        private int GetAbsoluteMaximumIndexAlongRow(Matrix<double> matrix)
        {
            var rows = matrix.EnumerateRows();
            var absMaxs = rows.Select(x => new Tuple<int, double>(x.AbsoluteMaximumIndex(), x.AbsoluteMaximum()));
            var maxOfAll = absMaxs.OrderBy(x => x.Item2).Last();
            return maxOfAll.Item1;
        }

        /// <summary>
        /// Groups units whose coincident spike fractions (in both directions) and shape similarity are at or above the given thresholds.
        /// The spikes in both neurons that are matching within the given jitter bound are counted and divided by the number of spikes in total without the jitter criterion.
        /// This gives the coincident spike index - Grün (2002).
        /// A Cs value of 0 indicates that no spikes match. A value of 1 indicates that all spikes of both units are matching.
        /// This computation "tolerates imperfect synchrony but at the same time respects the possibility of spike patterns that vary in intensity but are consistent and stereotyped relative to one another" - Redundancy Elimination, 2006
        /// So recognizing common structures with bursts with same abundance of spikes but different firingrates is possible because not only the stereotypivity is considered but also the firing rate.
        /// Redundancy Elimination, 2006
        /// </summary>
        internal List<List<NeuronUnit>> GetRedundancyClusters(List<NeuronUnit> unitsInRoi, Matrix<double> spikeCoincidence, Matrix<double> staSimilarity)
        {
            // Entry [r, c] is 1 only when both directional coincidence fractions reach
            // FractionCoincidentSpikes and the STA correlation reaches SimilarityAverageWaveforms.
            // Example with both thresholds at 0.5: fractions of 0.7 and 0.4 give 0 even with a
            // correlation of 0.9. The input diagonals are 0, so the diagonal here is 1 only if
            // both thresholds are at most 0.
            var oneIfGreaterOrEqualThanCutoffs = Matrix<double>.Build.Dense(spikeCoincidence.RowCount, spikeCoincidence.ColumnCount);
            for (int r = 0; r < oneIfGreaterOrEqualThanCutoffs.RowCount; r++)
            {
                for (int c = 0; c < oneIfGreaterOrEqualThanCutoffs.ColumnCount; c++)
                {
                    var isRedundancy = (spikeCoincidence[r, c] >= FractionCoincidentSpikes && spikeCoincidence[c, r] >= FractionCoincidentSpikes) && staSimilarity[r, c] >= SimilarityAverageWaveforms;
                    oneIfGreaterOrEqualThanCutoffs[r, c] = isRedundancy ? 1 : 0;
                }
            }

            // Components of this redundancy graph are mapped back from indices to units, and each
            // component becomes one set of duplicates.
            var redundancyClusters = NetworkComponents.Compute(oneIfGreaterOrEqualThanCutoffs);
            var unitClusters = new List<List<NeuronUnit>>();
            foreach (var cluster in redundancyClusters.Clusters)
            {
                var cl = new List<NeuronUnit>();
                cl.AddRange(cluster.Select(x => unitsInRoi[x]));
                unitClusters.Add(cl);
            }
            return unitClusters;
        }

        /// <summary>
        /// In each duplicate set, keeps every unit whose Separability equals the set's maximum, so
        /// a tie keeps several units. All other units are marked ToDelete, the state that the
        /// filter in RemoveRedundantUnitsFromCluster checks.
        /// </summary>
        private List<NeuronUnit> ReduceToMostSeparableUnits(List<List<NeuronUnit>> unitClusters)
        {
            var units = new List<NeuronUnit>();
            foreach (var unitCluster in unitClusters)
            {
                var maxSep = unitCluster.Select(x => x.Separability).Max();
                foreach (var unit in unitCluster)
                {
                    if (unit.Separability == maxSep)
                    {
                        units.Add(unit);
                    }
                    else
                    {
                        unit.State = NeuronUnit.enState.ToDelete;
                    }
                }
            }
            return units;
        }

        /// <summary>
        /// Recomputes every group member's STA over the merged ROI. The recording is read from a
        /// clone of the data source in batches of MaxBatchDuration, all accumulating into one
        /// DataBufferSta. Each member's buffered blocks are then turned into a map from channel to
        /// trace. Returns early on cancellation, possibly after some members were already updated.
        /// </summary>
        private void RecomputeSTA(List<int> networkMembers, List<NeuronUnit> units, MergedSpatialRoi totalRoi, CancellationToken token)
        {
            var localDataSource = dataSource.Clone();
            DataBufferSta staBuffer = new DataBufferSta();
            var unitsInRoi = networkMembers.Select(x => units[x]).ToList();

            if (token.IsCancellationRequested)
            {
                return;
            }
            // memoryPool starts empty and is passed by ref, so CreateStas can replace it and later
            // batches reuse the same buffer.
            double[] memoryPool = new double[0];

            for (long batchStartTick = 0; batchStartTick < localDataSource.SourceInfo.Duration; batchStartTick += MaxBatchDuration)
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }
                // The value passed is the batch end tick, capped at the duration. With 20 s
                // batches and a 50 s source, the starts 0, 20 s and 40 s pass 20 s, 40 s and 50 s.
                long batchDuration = Math.Min(batchStartTick + MaxBatchDuration, localDataSource.SourceInfo.Duration);
                StaHelper.CreateStas(staBuffer, localDataSource, unitsInRoi, totalRoi, batchStartTick, batchDuration, ref memoryPool);
            }

            var channelConverter = new ChannelNumberConverter(meaSettings.SensorFrame);
            foreach (var unitIdx in networkMembers)
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }
                // Each member takes the merged ROI as its own. Its STA is rebuilt from the buffer
                // slot that matches its position in unitsInRoi, which is the list order given to
                // CreateStas.
                units[unitIdx].Roi = totalRoi;
                units[unitIdx].STA.Clear();
                var staChannelRoi = new Dictionary<int, double[]>();
                var blocks = staBuffer.Get(unitsInRoi.IndexOf(units[unitIdx]));

                // Sensors are grouped by the data source's ROI index. Each channel's trace is read
                // from that ROI's block, at the row and column the converter gives for the block's
                // region.
                var sensorsPerRoi1Based = ((SpatialRoi)totalRoi).GetSensorsPerRoi1Based(localDataSource.GetSensorRois());
                foreach (var roiIndex in sensorsPerRoi1Based.Keys)
                {
                    var channelsInRoi = ChannelNumberConverter.GetChannelIDsFrom1BasedSensors(sensorsPerRoi1Based[roiIndex], meaSettings);
                    foreach (var channelInRoi in channelsInRoi)
                    {
                        var rc = channelConverter.GetRowColInDataBlock(channelInRoi, blocks[roiIndex].Meta.Region);
                        staChannelRoi.Add(channelInRoi, blocks[roiIndex].Get(rc.Column, rc.Row));
                    }
                }

                // The pre and post intervals and the tick are read from the unit's STA and passed
                // back in.
                units[unitIdx].STA.Set(staChannelRoi, units[unitIdx].STA.PreInterval, units[unitIdx].STA.PostInterval, units[unitIdx].STA.Tick);
            }
        }

        /// <summary>
        /// Fills a symmetric matrix with the planar distance between the sensors of each pair of
        /// units; the diagonal stays 0.
        /// </summary>
        internal Matrix<double> ComputeEuclideanDistance(List<NeuronUnit> units)
        {
            Matrix<double> mat = Matrix<double>.Build.Dense(units.Count, units.Count);
            for (int i = 0; i < units.Count - 1; i++)
            {
                for (int j = i + 1; j < units.Count; j++)
                {
                    var infoI = meaSettings.GetSensorInfo(units[i].SensorID);
                    var infoJ = meaSettings.GetSensorInfo(units[j].SensorID);
                    double yj = infoI.Y - infoJ.Y;
                    double xj = infoI.X - infoJ.X;
                    mat[i, j] = Math.Sqrt(xj * xj + yj * yj);
                    mat[j, i] = mat[i, j];
                }
            }
            return mat;
        }

        /// <summary>
        /// distances to 1 if they are 0 and to 0 if they are higher than maxDistance.
        /// </summary>
        internal void ApplyCutoff(Matrix<double> distances, double maxDistance)
        {
            // Distances in (0, maxDistance] pass through unchanged. With maxDistance 16: 0 becomes
            // 1, 10 stays 10, and 17.5 becomes 0.
            distances.MapInplace(x => x == 0 ? 1 : ((x > maxDistance) ? 0 : x));
        }

        /// <summary>
        /// Outcome of RemoveRedundantUnits. On error the unit list is null and both messages are
        /// set; on success both messages are empty strings.
        /// </summary>
        public class RedundancyRemovalResult
        {
            public List<NeuronUnit> UnitsAfterRedundancyRemoval { get; private set; }
            public string ErrorMessage { get; private set; }
            public string FullErrorInfo { get; private set; }
            public bool HasError { get; private set; }

            public static RedundancyRemovalResult CreateErrorResult(string message, string errorInfo)
            {
                return new RedundancyRemovalResult()
                {
                    UnitsAfterRedundancyRemoval = null,
                    ErrorMessage = message,
                    FullErrorInfo = errorInfo,
                    HasError = true
                };
            }

            public static RedundancyRemovalResult CreateSuccessfulResult(List<NeuronUnit> units)
            {
                return new RedundancyRemovalResult()
                {
                    UnitsAfterRedundancyRemoval = units,
                    ErrorMessage = "",
                    FullErrorInfo = "",
                    HasError = false
                };
            }
        }
    }
}
