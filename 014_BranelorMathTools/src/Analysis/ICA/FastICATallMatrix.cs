using System.Collections.Generic;
using System.Threading;
using Branelor.MathTools.MathNetHelpers;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Analysis.ICA
{
    /// <summary>
    /// <see cref="FastICA"/> on a <see cref="TallMatrix"/>: every pass runs block by block, so the
    /// data never have to fit into one array.
    /// </summary>
    public class FastICATallMatrix : FastICA
    {
        /// <summary>
        /// Separates the columns of <paramref name="data"/> into <paramref name="numComponents"/>
        /// sources (see <see cref="IIcaAlgorithm.Process"/>).
        /// </summary>
        /// <param name="data">Mixed signals, one column per signal, rows in time order.</param>
        /// <param name="token">Cancels the iteration (TaskCanceledException).</param>
        /// <param name="numComponents">Number of sources.</param>
        /// <param name="init">Start of the rotation, or null for a random start.</param>
        /// <param name="inPlace">True: the blocks of <paramref name="data"/> are replaced one by
        /// one by their whitened versions, so only one copy of the data is held at a time and
        /// <paramref name="data"/> holds the whitened data afterwards. False: a whitened copy is
        /// made and <paramref name="data"/> stays unchanged.</param>
        public IcaResult Process(TallMatrix data, CancellationToken token, int numComponents, Matrix<double> init, bool inPlace)
        {
            var whitening = Whitening(data.Blocks, numComponents, out var mean);
            var white = new List<Matrix<double>>();
            for (int i = 0; i < data.Blocks.Count; i++)
            {
                var z = Whiten(data.Blocks[i], mean, whitening);
                if (inPlace)
                    data.Replace(i, z);
                else
                    white.Add(z);
            }
            return Separate(inPlace ? data.Blocks : white, whitening, init, token);
        }
    }
}
