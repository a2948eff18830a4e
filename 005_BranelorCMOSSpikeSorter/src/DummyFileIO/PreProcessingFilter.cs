/*
 * Changes each one-dimensional series along axis in place, so every sample becomes its squared
 * distance from the series mean, measured in standard deviations.
 */
using Branelor.DataStream;
using BranelorFilterLib;
using System;
using System.Collections.Concurrent;

namespace Branelor.CMOS.SpikeSorter.DummyFileIO
{
    /// <summary>
    /// Normalizes the time series along a specified axis and squares the normalized values.
    /// </summary>
    internal class PreprocessingFilter : IFilter
    {
        private readonly int axis;

        public PreprocessingFilter(int axis)
        {
            this.axis = axis;
        }

        public void Apply(DataBlock<double> source)
        {
            Apply(source, null);
        }

        public void Apply(DataBlock<double> source, IProgress<int> progress)
        {
            // Column and row are ignored; each series is handled on its own.
            source.ApplyAlongAxis((double[] data, int col, int row) => Preprocess(data), axis, progress);
        }

        private void Preprocess(double[] source)
        {
            double avg = FilterMath.Mean(source);
            double sdev = FilterMath.Std(source, avg);
            // A constant series has a deviation of zero; its factor becomes 0, so every output is
            // 0 and there is no division by zero.
            double sdevInv = sdev > 0.0 ? 1.0 / (sdev) : 0.0;

            for (int i = 0; i < source.Length; ++i)
            {
                source[i] = (source[i] - avg) * sdevInv;
                source[i] *= source[i];
            }
        }
    }
}
