/*
 * Turns the recordings of a region of interest into independent source signals. Each channel is
 * time-delay embedded into a matrix, which is then reduced by PCA. A neuron count is estimated
 * from the eigenvalue spectrum and clamped, FastICA runs on the projection, positively skewed
 * sources are negated, and the sources judged noisy are dropped. Process starts from raw samples,
 * while ProcessBatched starts from an existing PCA, its projected tall matrix and a given neuron
 * count. Both paths then share the skewness, noise-check and removal steps, and they check the
 * cancellation token between stages by throwing TaskCanceledException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MathNet.Numerics;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.LinearAlgebra.Storage;
using MathNet.Numerics.Statistics;
using Branelor.CMOS.SpikeSorter.DataTypes;
using Branelor.CMOS.SpikeSorter.DummyFileIO;
using Branelor.CMOS.SpikeSorter.MatlabPorts.Helpers;
using Branelor.CMOS.SpikeSorter.Settings;
using Branelor.CMOS.SpikeSorter.Utils;
using Branelor.DataStream;
using Branelor.MathTools.Analysis.ICA;
using Branelor.MathTools.Analysis.PCA;
using Branelor.MathTools.MathNetHelpers;

namespace Branelor.CMOS.SpikeSorter.MatlabPorts
{
    /// <summary>
    /// The tuning properties are public and settable, and the constructor fills in their defaults,
    /// so callers adjust them after construction and before calling Process.
    /// </summary>
    public class RoiProcessingIca : IRoiProcessing
    {
        private readonly DataSourceInfo sourceInfo;

        public int Embedding { get; set; }

        public UnitsPerRoiBoundProvider UnitNumberBounds { get; set; }

        public double MinAbsoluteSkewness { get; set; }

        public double PeakDetectionThreshold { get; set; }

        public int MinPeaksPerSecond { get; set; }

        public bool EnableMinPeaksCriterion { get; set; }

        public int IcaMaxIterations { get; set; }

        public double IcaTolerance { get; set; }

        public bool IcaFixedInitialization { get; set; }

        public RoiProcessingIca(DataSourceInfo sourceInfo)
        {
            this.sourceInfo = sourceInfo;
            this.UnitNumberBounds = new UnitsPerRoiBoundProvider();
            Embedding = 5;
            MinAbsoluteSkewness = 0.1;
            PeakDetectionThreshold = 3.0;
            MinPeaksPerSecond = 1;
            EnableMinPeaksCriterion = true;
            IcaMaxIterations = 1000;
            IcaTolerance = 1e-4;
            IcaFixedInitialization = false;
        }

        public SourceRepresentation Process(List<int> roiChannels, DataBlock<double> sensorData, CancellationToken token)
        {
            if (token.IsCancellationRequested)
                throw new TaskCanceledException();

            var embedded = EmbedData(roiChannels, sensorData, sourceInfo.SensorFrame, Embedding);

            if (token.IsCancellationRequested)
                throw new TaskCanceledException();

            return RunICA(embedded, roiChannels.Count, token);
        }

        public SourceRepresentation ProcessBatched(IPrincipalComponentAnalysis pca, TallMatrix transformedData, int numNeurons, CancellationToken token)
        {
            if (token.IsCancellationRequested)
                throw new TaskCanceledException();

            return RunICABatched(pca, transformedData, numNeurons, token);
        }

        internal static Matrix<double> EmbedData(List<int> roiChannels, DataBlock<double> sensorData, Frame sensorFrame, int embedding)
        {
            // The row count is the number of ticks spanned by the block, truncated; for example,
            // From 0, To 1000 and Tick 50 give 20 rows.
            var N = (int)((sensorData.Meta.To - sensorData.Meta.From) / sensorData.Meta.Tick);
            var embedded = Matrix<double>.Build.Dense(N, roiChannels.Count * embedding);
            var converter = new ChannelNumberConverter(sensorFrame);
            var region = sensorData.Meta.Region;
            var tmp = new double[N];
            for (int i = 0; i < roiChannels.Count; ++i)
            {
                var pos = converter.GetRowColInDataBlock(roiChannels[i], region);
                sensorData.Get(pos.Column, pos.Row, ref tmp);
                for (int j = 0; j < embedding; ++j)
                {
                    // Column j*C+i holds channel i delayed by j samples, where C is the channel
                    // count; with 3 channels and embedding 5 there are 15 columns, and channel 1
                    // at lag 2 lands in column 7.
                    var cIndex = j * roiChannels.Count + i;
                    // This writes straight into the column-major backing array: tmp[j..] goes to
                    // the top of the column, so row r receives sample r+j and the last j rows of
                    // that column are not written. The cast requires dense column-major storage.
                    Array.Copy(tmp, j, ((DenseColumnMajorMatrixStorage<double>)embedded.Storage).Data, cIndex * embedded.RowCount, embedded.RowCount - j);
                }
            }

            return embedded;
        }

        internal static void EmbedData(List<int> roiChannels, DataBlock<double> sensorData, Frame sensorFrame, int embedding, ref Matrix<double> embedded)
        {
            var N = (int)((sensorData.Meta.To - sensorData.Meta.From) / sensorData.Meta.Tick);
            // The caller's matrix is reused when its shape already matches, so repeated calls of
            // the same size avoid a new allocation; otherwise the ref is replaced with a new zero
            // matrix.
            if (embedded.RowCount != N || embedded.ColumnCount != roiChannels.Count * embedding)
                embedded = DenseMatrix.Create(N, roiChannels.Count * embedding, 0);

            var converter = new ChannelNumberConverter(sensorFrame);
            var region = sensorData.Meta.Region;
            var tmp = new double[N];
            for (int i = 0; i < roiChannels.Count; ++i)
            {
                var pos = converter.GetRowColInDataBlock(roiChannels[i], region);
                sensorData.Get(pos.Column, pos.Row, ref tmp);
                for (int j = 0; j < embedding; ++j)
                {
                    var cIndex = j * roiChannels.Count + i;
                    Array.Copy(tmp, j, ((DenseColumnMajorMatrixStorage<double>)embedded.Storage).Data, cIndex * embedded.RowCount, embedded.RowCount - j);
                }
            }
        }

        private ICAAnalysisResult RunICA(Matrix<double> data, int numChannels, CancellationToken token)
        {
            if (token.IsCancellationRequested)
                throw new TaskCanceledException();

            // The PCA is built from the covariance about the column means, so the components
            // describe the centered embedded data.
            var mean = data.ColumnMeans();
            var cov = data.CovarianceMatrixAlongColumnInPlace(mean);
            var pca = PrincipalComponentAnalysis.FromCovarianceMatrix(mean, cov);
            pca.Compute();

            if (token.IsCancellationRequested)
                throw new TaskCanceledException();

            // The estimate fixes both the number of principal components projected and the number
            // of independent components extracted.
            var neurons = EstimateNumberOfNeurons(pca, numChannels, UnitNumberBounds);

            var result = ComputeICA(pca, data, neurons, token);

            // This must run before the noise check, because the detector receives the
            // sign-corrected signals and the absolute skewness returned here.
            var skewnessAbs = CorrectSkewness(result);

            if (token.IsCancellationRequested)
                throw new TaskCanceledException();

            var evaluation = CheckForNoisyComponents(result.SourceSignal, skewnessAbs, GetMinNumberPeaks());
            result.MinNumberPeaks = evaluation.MinNumberPeaks;
            result.NumSourcesRejectedFromNumPeaks = evaluation.NumSourcesRejectedFromNumPeaks;
            result.NumSourcesRejectedFromSkewness = evaluation.NumSourcesRejectedFromSkewness;
            result = RemoveNoisyComponents(result, evaluation.SourcesToKeep);
            return result;
        }

        private ICAAnalysisResult RunICABatched(IPrincipalComponentAnalysis pca, TallMatrix data, int numNeurons, CancellationToken token)
        {
            if (token.IsCancellationRequested)
                throw new TaskCanceledException();

            var result = ComputeICAFromTransformed(pca, data, numNeurons, token);
            // ComputeICAFromTransformed does not set the neuron count, so it is recorded here from
            // the caller's value.
            result.EstimatedNumNeurons = numNeurons;
            var skewnessAbs = CorrectSkewness(result);

            if (token.IsCancellationRequested)
                throw new TaskCanceledException();

            var evaluation = CheckForNoisyComponents(result.SourceSignal, skewnessAbs, GetMinNumberPeaks());
            result.MinNumberPeaks = evaluation.MinNumberPeaks;
            result.NumSourcesRejectedFromNumPeaks = evaluation.NumSourcesRejectedFromNumPeaks;
            result.NumSourcesRejectedFromSkewness = evaluation.NumSourcesRejectedFromSkewness;
            result = RemoveNoisyComponents(result, evaluation.SourcesToKeep);
            return result;
        }

        /// <summary>
        /// The threshold is the expected number of samples of unit Gaussian noise above
        /// PeakDetectionThreshold, plus MinPeaksPerSecond times Duration*1e-6, rounded up. For
        /// example, threshold 3 gives a tail of about 0.00135, so 20000 samples give 27.0; with
        /// Duration 10,000,000 the second term is 10, and the ceiling is 37. When the criterion is
        /// disabled, the result is 0.
        /// </summary>
        private int GetMinNumberPeaks()
        {
            if (!EnableMinPeaksCriterion)
                return 0;

            var N = sourceInfo.NSamp;
            var chance = Normal.CDF(0.0, 1.0, PeakDetectionThreshold);
            var noise = (1 - chance) * N;
            return (int)Math.Ceiling(MinPeaksPerSecond * sourceInfo.Duration * 1e-6 + noise);
        }

        internal static int EstimateNumberOfNeurons(IPrincipalComponentAnalysis pca, int numChannels, UnitsPerRoiBoundProvider unitNumberBounds)
        {
            // A straight line is fitted to the upper half of the eigenvalue indices; with 10
            // eigenvalues, start is 5 and x runs from 5 to 9.
            int range = pca.Eigenvalues.Count;
            int start = range / 2;
            int count = range - start;

            var x = Enumerable.Range(start, count).Select(v => (double)v).ToArray();
            var y = pca.Eigenvalues.SubVector(start, count);
            // Fit.Line returns (intercept, slope), which is why Item2 multiplies x and Item1 is
            // added.
            var fit = Fit.Line(x, y.ToArray());

            var eval = (Vector<double>)Vector<double>.Build.DenseOfArray(x).Multiply(fit.Item2).Add(fit.Item1);
            // This is the L2 norm of the residuals over the fitted range, not divided by the
            // count.
            var rmse = eval.Subtract(y).L2Norm();

            // The fitted line is extrapolated over every index so that each eigenvalue can be
            // compared with it.
            x = Enumerable.Range(0, range).Select(v => (double)v).ToArray();
            eval = (Vector<double>)Vector<double>.Build.DenseOfArray(x).Multiply(fit.Item2).Add(fit.Item1);
            int neurons = 1;
            for (int i = 0; i < eval.Count; ++i)
            {
                // The first eigenvalue that falls below line + 3*rmse gives the count i+1, which
                // includes that eigenvalue. If none falls below, neurons stays at 1 before the
                // bounds are applied.
                if (pca.Eigenvalues[i] < (eval[i] + 3 * rmse))
                {
                    neurons = i + 1;
                    break;
                }
            }

            neurons = unitNumberBounds.RestrictToBounds(neurons, numChannels);
            return neurons;
        }

        private IIcaAlgorithm CreateIca(bool useTallMatrix)
        {
            // Both variants receive the same iteration limit and tolerance; the tall-matrix
            // variant serves the batched path.
            FastICA ica = useTallMatrix ? new FastICATallMatrix() : new FastICA();
            ica.MaxIterations = IcaMaxIterations;
            ica.Tolerance = IcaTolerance;
            return ica;
        }

        private Matrix<double> CreateIcaInitialization(int numRows, int numCols)
        {
            if (IcaFixedInitialization)
            {
                // The fixed start is 0.1 everywhere plus 1 on the diagonal, which gives a
                // repeatable initialization; returning null leaves the choice to the ICA
                // algorithm.
                return DenseMatrix.Create(numRows, numCols, (r, c) => 0.1d + (r == c ? 1 : 0));
            }
            else
            {
                return null;
            }
        }

        private ICAAnalysisResult ComputeICA(IPrincipalComponentAnalysis pca, Matrix<double> data, int components, CancellationToken token)
        {
            if (token.IsCancellationRequested)
                throw new TaskCanceledException();

            // The data is centered and projected onto the first `components` principal components,
            // so the ICA works in that reduced space.
            var proj1 = pca.Transform(data, enCenteringMethod.SubtractMean, components);
            // The local reference is cleared and a collection is forced before the ICA allocates
            // its own work arrays.
            data = null;
            GC.Collect();

            var ica = CreateIca(false);
            var init = CreateIcaInitialization(components, proj1.ColumnCount);
            var icaResult = ica.Process(proj1, token, components, init);
            // These are the first `components` columns of the PCA basis. Multiplied by the ICA
            // demixing, they map centered embedded data straight to sources, and the mixing is
            // likewise composed with their transpose.
            var pcaDemixingMatrix = pca.ComponentMatrix.SubMatrix(0, pca.ComponentMatrix.RowCount, 0, components);

            return new ICAAnalysisResult
            {
                DemixingMatrix = pcaDemixingMatrix.Multiply(icaResult.DemixingMatrix),
                MixingMatrix = icaResult.MixingMatrix.TransposeAndMultiply(pcaDemixingMatrix),
                SourceSignal = icaResult.SourceSignal,
                NumIterations = ica.NumIterations,
                HasConverged = ica.HasConverged,
                SkewnessCorrected = Enumerable.Repeat(false, components).ToList(),
                EstimatedNumNeurons = components
            };
        }

        /// <summary>
        /// This follows the same composition as ComputeICA, but the data is already projected and
        /// EstimatedNumNeurons is left for the caller to set.
        /// </summary>
        private ICAAnalysisResult ComputeICAFromTransformed(IPrincipalComponentAnalysis pca, TallMatrix proj, int components, CancellationToken token)
        {
            if (token.IsCancellationRequested)
                throw new TaskCanceledException();

            var ica = (FastICATallMatrix)CreateIca(true);
            var init = CreateIcaInitialization(components, proj.ColumnCount);
            var icaResult = ica.Process(proj, token, components, init, true);
            var pcaDemixingMatrix = pca.ComponentMatrix.SubMatrix(0, pca.ComponentMatrix.RowCount, 0, components);

            return new ICAAnalysisResult
            {
                DemixingMatrix = pcaDemixingMatrix.Multiply(icaResult.DemixingMatrix),
                MixingMatrix = icaResult.MixingMatrix.TransposeAndMultiply(pcaDemixingMatrix),
                SourceSignal = icaResult.SourceSignal,
                NumIterations = ica.NumIterations,
                HasConverged = ica.HasConverged,
                SkewnessCorrected = Enumerable.Repeat(false, components).ToList()
            };
        }

        /// <summary>
        /// Each source with positive skewness is negated in place and flagged in SkewnessCorrected,
        /// so every kept source ends up with non-positive skewness. A NaN skewness leaves the
        /// source unchanged and stores NaN as its absolute value.
        /// </summary>
        private Vector<double> CorrectSkewness(ICAAnalysisResult result)
        {
            var components = result.SourceSignal;
            var skewnessAbs = Vector<double>.Build.Dense(components.Count);
            for (int i = 0; i < components.Count; ++i)
            {
                var component = components[i];
                var skewness = Statistics.Skewness(component);

                if (!Double.IsNaN(skewness) && skewness > 0)
                {
                    // The result is written back into the same vector in the list, so no new list
                    // entry is created.
                    component.Multiply(-1, result.SourceSignal[i]);
                    result.SkewnessCorrected[i] = true;
                }

                skewnessAbs[i] = Math.Abs(skewness);
            }

            return skewnessAbs;
        }

        private NoisyComponentsDetector.NoiseCheckResult CheckForNoisyComponents(List<Vector<double>> components, Vector<double> skewness, int minNumberPeaks)
        {
            // Tick is passed along with the thresholds, and minNumberPeaks is the value computed
            // by GetMinNumberPeaks.
            NoisyComponentsDetector icaEval = new NoisyComponentsDetector()
            {
                Tick = sourceInfo.Tick,
                EnableMinPeaksCriterion = EnableMinPeaksCriterion,
                MinAbsoluteSkewness = MinAbsoluteSkewness,
                MinPeaks = minNumberPeaks,
                PeakDetectionThreshold = PeakDetectionThreshold
            };
            var detection = icaEval.Detect(components, skewness);
            return detection;
        }

        /// <summary>
        /// The kept rows of the mixing matrix, the kept columns of the demixing matrix and the kept
        /// flags are packed into new objects, while rejected sources are removed from SourceSignal
        /// in place.
        /// </summary>
        private ICAAnalysisResult RemoveNoisyComponents(ICAAnalysisResult result, bool[] keep)
        {
            var numKeep = keep.Where(x => x).Count();
            // When nothing survives, the signal and both matrices become null, while
            // SkewnessCorrected and the rejection counts stay unchanged.
            if (numKeep == 0)
            {
                result.SourceSignal = null;
                result.MixingMatrix = null;
                result.DemixingMatrix = null;
                return result;
            }

            var mixingMatrix = Matrix<double>.Build.Dense(numKeep, result.MixingMatrix.ColumnCount);
            var demixingMatrix = Matrix<double>.Build.Dense(result.DemixingMatrix.RowCount, numKeep);

            List<bool> skewnessCorrected = new List<bool>();
            var acc = 0;
            for (int i = 0; i < keep.Length; ++i)
            {
                if (keep[i])
                {
                    mixingMatrix.SetRow(acc, result.MixingMatrix.Row(i));
                    demixingMatrix.SetColumn(acc, result.DemixingMatrix.Column(i));
                    skewnessCorrected.Add(result.SkewnessCorrected[i]);
                    ++acc;
                    continue;
                }

                // acc equals the number of sources kept before i, which is the current list
                // position of source i after the earlier removals. For example, with keep =
                // [T,F,T]: i=0 keeps it and acc becomes 1, i=1 removes index 1, and i=2 is then at
                // index 1 and is kept.
                result.SourceSignal.RemoveAt(acc);
            }

            result.MixingMatrix = mixingMatrix;
            result.DemixingMatrix = demixingMatrix;
            result.SkewnessCorrected = skewnessCorrected;
            return result;
        }
    }
}
