/*
 * Computes finite-difference gradients of a 2D grid of values, optionally only at the cells a
 * boolean mask selects. Gradient.Compute creates a GradientInfo sized to the grid, fills the Y
 * (row) and X (column) gradient for each selected cell, and records the longest resulting vector
 * in MaxVectorLength. Cells the mask skips keep the NaN set by the GradientInfo constructor.
 */
using System;

namespace IxvoVex {
    public class GradientInfo {

        public int Rows { get; }
        public int Cols { get; }

        public double[,] GradientY { get; }
        public double[,] GradientX { get; }

        /// <summary>
        /// Starts at 0 and is only ever raised, so a grid with no selected cells reports 0.
        /// </summary>
        public double MaxVectorLength { get; set; }

        public GradientInfo(int rows, int columns) {
            Rows = rows;
            Cols = columns;
            GradientY = new double[Rows, Cols];
            GradientX = new double[Rows, Cols];

            for(int i=0; i<Rows; i++) {
                for(int j=0; j<Cols; j++) {
                    // NaN marks cells that were never computed, so they stay distinct from a true
                    // zero gradient.
                    GradientY[i,j] = double.NaN;
                    GradientX[i,j] = double.NaN;
                }
            }

        }


    }

    public static class Gradient {

        public static GradientInfo Compute(double[,] values) {
            bool[,] pointsToCompute = new bool[values.GetLength(0), values.GetLength(1)];

            for(int i=0; i<pointsToCompute.GetLength(0); i++) {
                for (int j = 0; j < pointsToCompute.GetLength(1); j++) {
                    pointsToCompute[i, j] = true;
                }
            }

            return Compute(values, pointsToCompute);
        }

        /// <summary>
        /// The mask is indexed with the same row and column as values, so it must be at least as
        /// large as the grid.
        /// </summary>
        public static GradientInfo Compute(double[,] values, bool[,] pointsToCompute) {
            GradientInfo ret = new GradientInfo(values.GetLength(0), values.GetLength(1));

            for (int i = 0; i < ret.Rows; i++) {
                for (int j = 0; j < ret.Cols; j++) {
                    if (pointsToCompute[i, j]) {
                        ret.GradientY[i, j] = ComputeGradientY(values, i, j, ret.Rows);
                        // The column index is passed first here, matching the (j, i) parameter
                        // order of ComputeGradientX.
                        ret.GradientX[i, j] = ComputeGradientX(values, j, i, ret.Cols);

                        double length = Math.Sqrt(ret.GradientY[i, j] * ret.GradientY[i, j] + ret.GradientX[i, j] * ret.GradientX[i, j]);
                        
                        if(length > ret.MaxVectorLength) {
                            ret.MaxVectorLength = length;
                        }
                    }
                }
            }

            return ret;
        }

        private static double ComputeGradientX(double[,] values, int j, int i, int columns) {
            // Edge cells use a one-sided difference, which needs at least two columns to avoid
            // reading outside the array.
            if (j == 0) {
                return values[i, j + 1] - values[i, j];
            } else if (j == columns - 1) {
                return values[i, j] - values[i, j - 1];
            } else {
                // Central difference: for neighbours 4 and 10, the gradient is (10 - 4) / 2 = 3.
                return (values[i, j + 1] - values[i, j - 1]) / 2;
            }
        }

        private static double ComputeGradientY(double[,] values, int i, int j, int rows) {
            if (i == 0) {
                return values[i + 1, j] - values[i, j];
            } else if (i == rows - 1) {
                return values[i, j] - values[i-1, j];
            } else {
                return (values[i + 1, j] - values[i - 1, j]) / 2;
            }
        }
    }
}
