using System;
using System.Collections.Generic;

namespace Branelor.MathTools.Clustering
{
    /// <summary>
    /// Clustering of scalar values (e.g. peak amplitudes).
    /// </summary>
    public interface I1DClustering
    {
        /// <summary>
        /// One label per value, in the order of <paramref name="values"/>. Labels run from 0 and
        /// grow with the magnitude of the cluster's values, so the highest label marks the cluster
        /// of the largest values.
        /// </summary>
        List<int> PerformClustering(List<double> values);
    }

    /// <summary>
    /// A clustering that returns labels fixed in advance (e.g. the user's include/exclude choice).
    /// </summary>
    public class DummyClustering : I1DClustering
    {
        private readonly List<int> labels;

        /// <summary>
        /// Creates the clustering that returns <paramref name="labels"/>.
        /// </summary>
        public DummyClustering(List<int> labels)
        {
            this.labels = labels ?? throw new ArgumentNullException(nameof(labels));
        }

        /// <inheritdoc/>
        public List<int> PerformClustering(List<double> values)
        {
            if (values.Count != labels.Count)
                throw new ArgumentException("There must be one stored label per value.", nameof(values));
            return new List<int>(labels);
        }
    }
}
