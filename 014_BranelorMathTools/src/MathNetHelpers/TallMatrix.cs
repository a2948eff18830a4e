using System;
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.MathNetHelpers
{
    /// <summary>
    /// A matrix with very many rows, kept as a list of row blocks in time order, so that it is not
    /// bound by the size limit of a single array.
    /// </summary>
    public class TallMatrix
    {
        private readonly List<Matrix<double>> blocks = new List<Matrix<double>>();

        /// <summary>
        /// Number of columns (0 while empty).
        /// </summary>
        public int ColumnCount { get; private set; }

        /// <summary>
        /// Total number of rows of all blocks.
        /// </summary>
        public long RowCount { get; private set; }

        /// <summary>
        /// Appends the rows of <paramref name="rows"/> below the present ones. The block is kept by
        /// reference, not copied.
        /// </summary>
        public void Append(Matrix<double> rows)
        {
            if (rows == null)
                throw new ArgumentNullException(nameof(rows));
            if (blocks.Count > 0 && rows.ColumnCount != ColumnCount)
                throw new ArgumentException("All blocks must have the same number of columns.", nameof(rows));

            ColumnCount = rows.ColumnCount;
            RowCount += rows.RowCount;
            blocks.Add(rows);
        }

        /// <summary>
        /// The row blocks in order.
        /// </summary>
        internal IReadOnlyList<Matrix<double>> Blocks => blocks;

        /// <summary>
        /// Replaces block <paramref name="index"/> by one with the same number of rows (the number of
        /// columns follows the new block, so all blocks must be replaced alike).
        /// </summary>
        internal void Replace(int index, Matrix<double> block)
        {
            if (block.RowCount != blocks[index].RowCount)
                throw new ArgumentException("The new block must have the same number of rows.", nameof(block));
            blocks[index] = block;
            ColumnCount = block.ColumnCount;
        }
    }
}
