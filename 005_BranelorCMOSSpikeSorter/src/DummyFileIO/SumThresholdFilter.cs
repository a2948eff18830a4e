using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Branelor.DataStream;
using MathNet.Numerics.Distributions;

namespace Branelor.CMOS.SpikeSorter.DummyFileIO {
    /// <summary>
    /// Class to cumulate over frames and evaluate events
    /// </summary>
    class SumThresholdFilter : BranelorFilterLib.Aggregation<DataBlock<double>, DataBlock<bool>> {
        /// <summary>
        /// These dimensions are static, so every instance shares them and the thresholds; a new
        /// instance with other sizes forces re-initialisation of all of them through
        /// dimensionChanged.
        /// </summary>
        private static int nTime;
        private static int nRow;
        private static int nCol;
        private readonly int nCore;
        private static readonly Dictionary<int, double> thresh = new Dictionary<int, double>();
        private bool dimensionChanged;
        private static int[][] numNeighbourChannels;


        public Func<int, double> NeighbourThresholdProvider { get; set; }
        public SumThresholdFilter(int nTime, int nRow, int nCol, int nCore) {
            // Compared before the assignments below, so the flag is true only when this instance
            // changes the shared sizes.
            dimensionChanged = SumThresholdFilter.nTime != nTime ||
                               SumThresholdFilter.nRow != nRow ||
                               SumThresholdFilter.nCol != nCol;

            SumThresholdFilter.nTime = nTime;
            SumThresholdFilter.nRow = nRow;
            SumThresholdFilter.nCol = nCol;
            this.nCore = nCore;
            // Default threshold is the chi-squared quantile at 1 - 1e-8 with n degrees of freedom,
            // n being the number of summed samples; assign another provider before the first Apply
            // to change it.
            NeighbourThresholdProvider = n => ChiSquared.InvCDF(n, 1 - Math.Pow(10, -8));
        }

        private void Initialize(DataBlock<double> source) {
            // A block shorter than 2 * nTime + 1 frames gets a smaller half window so the window
            // still fits; for 7 frames and nTime 5 this gives (7 - 1) / 2 = 3.
            int timeFrames = source.Dims[0] < 2 * nTime + 1 ? (source.Dims[0] - 1) / 2 : nTime;

            var region = source.Meta.Region;
            // Indexed [col][row] with Width outer and Height inner, but the counts are looked up
            // later as [row][col]; both orders must agree with the region's shape.
            numNeighbourChannels = new int[region.Width][];
            for (int col = 0; col < region.Width; col++) {
                numNeighbourChannels[col] = new int[region.Height];
                for (int row = 0; row < region.Height; row++) {
                    numNeighbourChannels[col][row] = GetNumNeighbourChannels(col, row, source.Dims);
                }
            }
            // Only the distinct channel counts get thresholds, so the dictionary stays small even
            // for large arrays.
            var distinctNumNeigbours = numNeighbourChannels.SelectMany(x => x.Distinct()).Distinct();
            foreach (int numNeighbor in distinctNumNeigbours) {
                // Time window sizes range from timeFrames + 1 (at a block edge) to 2 * timeFrames
                // + 1 (in the middle); every product with a channel count must be present or
                // GetThreshold throws KeyNotFoundException.
                for (int curRadiusTime = timeFrames + 1; curRadiusTime <= timeFrames * 2 + 1; curRadiusTime++) {
                    int numNeighboringSamples = curRadiusTime * numNeighbor;
                    thresh[numNeighboringSamples] = NeighbourThresholdProvider.Invoke(numNeighboringSamples);
                }
            }
        }

        /// <summary>
        /// The window is clipped at each border by the amount it would overhang; with nCol 2 at row
        /// 0 the row count is 5 - 2 = 3.
        /// </summary>
        private int GetNumNeighbourChannels(int row, int col, int[] dims) {
            int topDev = row - nCol;
            int topOffset = topDev < 0 ? topDev : 0;
            int bottomDev = dims[1] - row - nCol - 1;
            int bottomOffset = bottomDev < 0 ? bottomDev : 0;
            int numNeighbourChannelRows = (2 * nCol + 1) + topOffset + bottomOffset;

            int leftDev = col - nRow;
            int leftOffest = leftDev < 0 ? leftDev : 0;
            int rightDev = dims[2] - col - nRow - 1;
            int rightOffset = rightDev < 0 ? rightDev : 0;

            int numNeighbourChannelCols = (2 * nRow + 1) + leftOffest + rightOffset;
            return numNeighbourChannelRows * numNeighbourChannelCols;
        }

        /// <summary>
        /// The three sums run in place and overwrite source, so the input block holds summed values
        /// after this call.
        /// </summary>
        public override DataBlock<bool> Apply(DataBlock<double> source) {
            // The channel dimensions can differ between frames (if a recording lasts long enough) and do not
            // neccesarily match the filter values for the borders that we calculated at first. Since we expect
            // this case to happen very rarely, we simply initialize again when detected.
            if (dimensionChanged || (numNeighbourChannels == null) 
                || (numNeighbourChannels.Length != source.Meta.Region.Width) || (numNeighbourChannels[0].Length != source.Meta.Region.Height)
                || source.Dims[0] < 2 * nTime + 1) {
                Initialize(source);
            }
            // Order matters: time is summed first, then the two channel axes, each pass reading
            // the result of the previous one.
            SumAlongTimePerColumnInPlace(source);
            SumAlongColumnPerTimeInPlace(source);

            return SumAlongRowPerTimeAndThreshold(source);
        }

        private DataBlock<bool> SumAlongRowPerTimeAndThreshold(DataBlock<double> source) {
            int time = source.Dims[0];
            int rows = source.Dims[1];
            int cols = source.Dims[2];
            // Frames are split evenly among nCore workers; for 10 frames and 3 cores the ranges
            // are 0-3, 3-6 and 6-10.
            int[] timeFrom = new int[nCore]; // "from" is already taken
            int[] timeTo = new int[nCore];

            for (int curCore = 0; curCore < nCore; curCore++) {
                timeFrom[curCore] = Math.Max(curCore * time / nCore, 0);
                timeTo[curCore] = Math.Min((curCore + 1) * time / nCore, time);
            }

            var result = new DataBlock<bool>(source.Dims, source.Meta);
            // Always zero, so results are written at the same flat index as the source value.
            long offset = 0;

            Parallel.For(0, nCore, core => {
                for (int curTime = timeFrom[core]; curTime < timeTo[core]; curTime++) {
                    // we need to know how many time frames to the edges we have to account for the decreased
                    // number of neighbouring channels
                    var timeNeighbours = GetTimeNeighbours(curTime, source.Dims);
                    // Data is laid out time-major, then rows, then columns: index = (time * rows +
                    // row) * cols + col.
                    long pos = (long)cols * rows * curTime;
                    for (int curRow = 0; curRow < rows; curRow++) {
                        long curPos = pos;
                        // iteration over top border
                        for (int curCol = 0; curCol < nRow; curCol++) {
                            double sum = 0;
                            // At the start of a line the window begins at the first element, so
                            // fewer values are summed.
                            for (int neighbour = -curCol; neighbour <= nRow; neighbour++) {
                                sum += source.Data[curPos + neighbour];
                            }
                            // here we already know the maximum of summation window
                            int numNeighbors = GetNumNeighbours(timeNeighbours, curRow, curCol);
                            double threshold = GetThreshold(numNeighbors);
                            // Strictly greater than, so a sum equal to the threshold is not an
                            // event.
                            result.Data[curPos + offset] = sum > threshold;
                            curPos++;
                        }

                        // iteration over the middle (where we don't have to account for border effects)
                        for (int curCol = nRow; curCol < cols - nRow; curCol++) {
                            double sum = 0;

                            for (int neighbour = -nRow; neighbour <= nRow; neighbour++) {
                                sum += source.Data[curPos + neighbour];
                            }
                            // here we already know the maximum of summation window
                            int numNeighbors = GetNumNeighbours(timeNeighbours, curRow, curCol);
                            double threshold = GetThreshold(numNeighbors);
                            result.Data[curPos + offset] = sum > threshold;
                            curPos++;
                        }

                        // iteration over bottom border
                        for (int curCol = cols - nRow; curCol < cols; curCol++) {
                            double sum = 0;
                            // The upper bound stops at the last element of the line so the window
                            // never reads into the next line.
                            for (int neighbour = -nRow; neighbour < cols - curCol; neighbour++) {
                                sum += source.Data[curPos + neighbour];
                            }
                            // here we already know the maximum of summation window
                            int numNeighbors = GetNumNeighbours(timeNeighbours, curRow, curCol);
                            double threshold = GetThreshold(numNeighbors);
                            result.Data[curPos + offset] = sum > threshold;
                            curPos++;
                        }

                        pos += cols;
                    }
                }
            }
            );
            return result;
        }

        /// <summary>
        /// Throws KeyNotFoundException if n was not precomputed in Initialize.
        /// </summary>
        private double GetThreshold(int n) {
            return thresh[n];
        }

        /// <summary>
        /// Since we have to sum values in different directions and because the boundary conditions are different
        /// per channel, it's easier and faster to do the filtering in place.
        /// In order to achieve this, we have to be careful to not overwrite the values that we need.
        /// </summary>
        /// <param name="source"></param>
        private void SumAlongTimePerColumnInPlace(DataBlock<double> source) {
            int time = source.Dims[0];
            int rows = source.Dims[1];
            int cols = source.Dims[2];
            int slice = cols * rows;
            // Must match the half window used in Initialize, otherwise the window sizes here would
            // have no threshold.
            int localnTime = time < 2 * nTime + 1 ? (time - 1) / 2 : nTime;
            Parallel.For(0, rows, row => {
                // One buffer per row worker holds all frames of that row, so workers never share
                // writable state.
                double[] buffer = new double[time * cols];
                // We pre-sum the first nTime + 1 elements of our current row and save the results 
                // to a separate buffer. Then we write start writing back the filtered values to the
                // array, but since we iterate from left to right and we are always summing over
                // at least two elements (because the filter is symmetric around the central element)
                // this does not overwrite elements that we have not used

                // Sum from the beginning until we've seen all the frames that are to be summed for the next row
                // We cannot set the values yet but set them temporarily to the buffer
                long bufferPos = cols * row;
                long bufferArrayPos = 0;
                // The first localnTime frames cannot be written back yet, because later frames
                // still read their raw values.
                for (int curTime = 0; curTime < localnTime; curTime++) {
                    long curPos = bufferPos;
                    long curBufPos = bufferArrayPos;
                    for (int curCol = 0; curCol < cols; curCol++) {
                        for (int neighbour = -curTime; neighbour <= localnTime; neighbour++) {
                            buffer[curBufPos] += source.Data[curPos + neighbour * slice];
                        }
                        curPos++;
                        curBufPos++;
                    }
                    bufferPos += slice;
                    bufferArrayPos += cols;
                }

                // The main loop where we start to write into the source array: We use values from the buffer if they
                // will be overwritten in the source array before they are used again
                for (int curTime = localnTime; curTime < time - localnTime; curTime++) {
                    long curPos = bufferPos;
                    long curBufPos = bufferArrayPos;
                    for (int curCol = 0; curCol < cols; curCol++) {
                        for (int neighbour = -localnTime; neighbour <= localnTime; neighbour++) {
                            buffer[curBufPos] += source.Data[curPos + neighbour * slice];
                        }
                        // here we overwrite the value at localnTime * slice with the value from the array at index (curInterator - localnTime)
                        source.Data[curPos - localnTime * slice] = buffer[curBufPos - localnTime * cols];
                        curPos++;
                        curBufPos++;
                    }
                    bufferPos += slice;
                    bufferArrayPos += cols;
                }
                // here we summmed already over all the frames, so we don't need values from the buffer anymore
                for (int curTime = time - localnTime; curTime < time; curTime++) {
                    long curPos = bufferPos;
                    long curBufPos = bufferArrayPos;
                    for (int curCol = 0; curCol < cols; curCol++) {
                        for (int neighbour = -localnTime; neighbour < time - curTime; neighbour++) {
                            buffer[curBufPos] += source.Data[curPos + neighbour * slice];
                        }
                        source.Data[curPos - localnTime * slice] = buffer[curBufPos - localnTime * cols];
                        curPos++;
                        curBufPos++;
                    }
                    bufferPos += slice;
                    bufferArrayPos += cols;
                }
                // we still have to write the remaining time frames back to the source array
                bufferPos = slice * (time - localnTime) + (row * cols);
                bufferArrayPos = cols * (time - localnTime);
                for (int curTime = 0; curTime < localnTime; curTime++) {
                    long curPos = bufferPos;
                    long curBufPos = bufferArrayPos;
                    for (int curCol = 0; curCol < cols; curCol++) {
                        source.Data[curPos] = buffer[curBufPos];
                        curPos++;
                        curBufPos++;
                    }
                    bufferPos += slice;
                    bufferArrayPos += cols;
                }
            }
            );
        }

        private void SumAlongColumnPerTimeInPlace(DataBlock<double> source) {
            int time = source.Dims[0];
            int rows = source.Dims[1];
            int cols = source.Dims[2];

            int[] from = new int[nCore];
            int[] to = new int[nCore];

            for (int curCore = 0; curCore < nCore; curCore++) {
                from[curCore] = Math.Max(curCore * time / nCore, 0);
                to[curCore] = Math.Min((curCore + 1) * time / nCore, time);
            }

            Parallel.For(0, nCore, core => {
                 // Allocated per worker so that clearing the buffer with Array.Copy needs no
                 // locking.
                 double[] zeros = new double[rows * cols];
                 double[] buffer = new double[rows * cols];

                 for (int curTime = from[core]; curTime < to[core]; curTime++) {
                     Array.Copy(zeros, buffer, zeros.Length);

                     // We pre sum the first nCol elements of our current frame and save 
                     // the results to a separate buffer. Then we start writing back the
                     // filtered values to the array, i.e. in place.
                     long pos = cols * (rows * curTime);
                     long bufPos = pos;
                     for (int curRow = 0; curRow < nCol; curRow++) {
                         // if we iterate the neighbours first, we can omit the comparison for every channel
                         for (int neighbour = -curRow; neighbour <= nCol; neighbour++) {
                             // from left to right with the current row as offset
                             long curPos = pos;
                             for (int curCol = 0; curCol < cols; curCol++) {
                                 // important: the result has to be written to the buffer at the same position as every other channel in it
                                 buffer[curPos - bufPos] += source.Data[curPos + neighbour * cols];
                                 curPos++;
                             }
                         }
                         pos += cols;
                     }
                     // write the sums in the central part to the buffer
                     for (int curCol = nCol; curCol < rows - nCol; curCol++) {
                         for (int neighbour = -nCol; neighbour <= nCol; neighbour++) {
                             long curPos = pos;
                             for (int curRow = 0; curRow < cols; curRow++) {
                                 buffer[curPos - bufPos] += source.Data[curPos + neighbour * cols];
                                 curPos++;
                             }
                         }
                         pos += cols;
                     }
                     // write the sums in top border part
                     for (int curCol = rows - nCol; curCol < rows; curCol++) {
                         // Near the last row the window is clipped so it never reads into the next
                         // frame.
                         for (int neighbour = -nCol; neighbour < rows - curCol; neighbour++) {
                             long curPos = pos;
                             for (int curRow = 0; curRow < cols; curRow++) {
                                 buffer[curPos - bufPos] += source.Data[curPos + neighbour * cols];
                                 curPos++;
                             }
                         }
                         pos += cols;
                     }
                     // replace current time frame with sums
                     source.Set(curTime, buffer);
                 }
             }
            );
        }

        /// <summary>
        /// The window size is the product of the time and channel window sizes, matching the keys
        /// built in Initialize.
        /// </summary>
        private int GetNumNeighbours(int timeNeighbours, int row, int col) {
            int channelNeighbours = numNeighbourChannels[row][col];
            int numNeighbours = timeNeighbours * channelNeighbours;
            return numNeighbours;
        }

        /// <summary>
        /// First, get the number of effective time frames to be used (always nTime, or fewer at the acquisition boundaries)
        /// Then calculate the number of neighboring time frames to a given time point
        /// </summary>
        /// <param name="time">Origin time</param>
        /// <param name="dims">The dimensions of the data block to be filtered</param>
        /// <returns></returns>
        private int GetTimeNeighbours(int time, int[] dims) {
            // Uses the same shortened half window as Initialize so the counts match the threshold
            // keys.
            int validTimeFrames = dims[0] < 2 * nTime + 1 ? (dims[0] - 1) / 2 : nTime;

            int dev = time - validTimeFrames;
            int leftOffset = dev < 0 ? dev : 0;

            int dev2 = dims[0] - time - validTimeFrames - 1;
            int rightOffset = dev2 < 0 ? dev2 : 0;

            // Frame 0 with 3 valid frames and a long block gives 2 * 3 + 1 - 3 = 4 frames.
            int timeNeighbours = 2 * validTimeFrames + 1 + leftOffset + rightOffset;
            return timeNeighbours;
        }
    }
}
