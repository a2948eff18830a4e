using System;
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Analysis
{
    /// <summary>
    /// Connected components of a graph given by its adjacency matrix: nodes i and j are linked
    /// when entry [i, j] or [j, i] is nonzero.
    /// </summary>
    public class NetworkComponents
    {
        /// <summary>
        /// Number of components (every node is in one, an isolated node forms its own).
        /// </summary>
        public int ClusterCount => Clusters.Count;

        /// <summary>
        /// The node indices of each component, ascending; components are ordered by their first
        /// node.
        /// </summary>
        public List<List<int>> Clusters { get; } = new List<List<int>>();

        /// <summary>
        /// Finds the connected components of the square matrix <paramref name="adjacency"/>.
        /// </summary>
        public static NetworkComponents Compute(Matrix<double> adjacency)
        {
            if (adjacency.RowCount != adjacency.ColumnCount)
                throw new ArgumentException("The adjacency matrix must be square.", nameof(adjacency));

            int n = adjacency.RowCount;
            var result = new NetworkComponents();
            var visited = new bool[n];
            for (int start = 0; start < n; start++)
            {
                if (visited[start])
                    continue;

                var members = new List<int>();
                var stack = new Stack<int>();
                stack.Push(start);
                visited[start] = true;
                while (stack.Count > 0)
                {
                    int i = stack.Pop();
                    members.Add(i);
                    for (int j = 0; j < n; j++)
                    {
                        if (!visited[j] && (adjacency.At(i, j) != 0 || adjacency.At(j, i) != 0))
                        {
                            visited[j] = true;
                            stack.Push(j);
                        }
                    }
                }
                members.Sort();
                result.Clusters.Add(members);
            }
            return result;
        }
    }
}
