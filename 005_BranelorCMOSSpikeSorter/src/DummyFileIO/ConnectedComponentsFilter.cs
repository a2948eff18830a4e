/*
 * Finds groups of touching true samples in a boolean block laid out as time × column × row, where
 * samples touch if they lie within one step on every axis. Apply overwrites the size fields from
 * the block and cuts the time axis into nCore slices that share one frame at each seam. It
 * searches the slices in parallel with DetectComponents and then merges their lists in slice
 * order. Inside a slice, NextNonVisitedPoint finds each seed, and GetNeighbours and CheckNeighbour
 * grow it breadth-first. Visited samples are set to false, so source.Data is changed by the call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Branelor.CMOS.Base;
using Branelor.CMOS.SpikeSorter.DataTypes;
using Branelor.DataStream;
using BranelorFilterLib;

namespace Branelor.CMOS.SpikeSorter.DummyFileIO
{
    public class ConnectedComponentsFilter : Aggregation<DataBlock<bool>, List<ConnectedComponent>>
    {
        /// <summary>
        /// Set from source.Dims by Apply and read by every helper during that call; the product
        /// nChanX * nChanY is the number of sensors in one frame.
        /// </summary>
        private int nChanX;
        private int nChanY;
        private int nSamp;
        /// <summary>
        /// Added to each stixel's frame number, so output times are shifted by this amount.
        /// </summary>
        private int timeOffset;
        /// <summary>
        /// Number of time slices searched in parallel.
        /// </summary>
        private int nCore;

        /// <summary>
        /// A component is kept only when its GetSensors count reaches this value.
        /// </summary>
        public int MinNumberOfStixels { get; set; } = 4;

        /// <summary>
        /// Limits how many frames, counted from a component's seed frame, samples from source.Data
        /// may join.
        /// </summary>
        public int MaxFramesPerCC { get; set; } = 10;

        public ConnectedComponentsFilter(int timeOffset, int nCore)
        {
            this.timeOffset = timeOffset;
            this.nCore = nCore;
        }

        /// <summary>
        /// Returns all connected components in the boolean source.
        /// A connected component consist of adjoining boolean true samples in the boolean source.
        /// </summary>
        /// <param name="source">The source boolean data in which the connected components shall be determined.</param>
        /// <returns>A list containing the connected components found in the source.</returns>
        public override List<ConnectedComponent> Apply(DataBlock<bool> source)
        {
            nChanX = source.Dims[1];
            nChanY = source.Dims[2];
            nSamp = source.Dims[0];
            PointFactory pf = new PointFactory(nSamp, nChanX, nChanY);

            // Each slice i covers frames from[i] up to but not including to[i]; the + 1 makes it
            // overlap the next slice by one frame. With nSamp = 10 and nCore = 3 this gives 0–4,
            // 3–7 and 6–10, so frames 3 and 6 are shared.
            List<ConnectedComponent>[] ccSegments = new List<ConnectedComponent>[nCore];
            int[] from = new int[nCore];
            int[] to = new int[nCore];
            for (int i = 0; i < nCore; i++)
            {
                from[i] = i * nSamp / nCore;
                to[i] = Math.Min((i + 1) * nSamp / nCore + 1, nSamp);
            }
            Parallel.For(0, nCore, (int i) =>
            {
                // The first slice has no startFrame and the last has no endFrame, so their outer
                // frames are read from source.Data. For every other slice, visits on its shared
                // frames are recorded in these arrays.
                bool[] startFrame = from[i] > 0 ? source.Get(from[i]) : null;
                bool[] endFrame = to[i] < nSamp ? source.Get(to[i] - 1) : null;
                ccSegments[i] = DetectComponents(source, pf, from[i], to[i], startFrame, endFrame);
            });
            List<ConnectedComponent> ccs;
            // Each merge folds the next slice into the result built so far, passing from[i] as the
            // shared frame.
            if (nCore > 1)
            {
                ccs = ConnectedComponent.MergeComponents(ccSegments[0], ccSegments[1], from[1], nChanX, nChanY);
                for (int i = 2; i < ccSegments.Length; i++)
                {
                    ccs = ConnectedComponent.MergeComponents(ccs, ccSegments[i], from[i], nChanX, nChanY);
                }
            }
            else
            {
                ccs = ccSegments[0];
            }

            return ccs;
        }

        /// <summary>
        /// Detects the components in the source.
        /// </summary>
        /// <param name="source">The source to get the connected Components from.</param>
        /// <param name="timeStart">The time start.</param>
        private List<ConnectedComponent> DetectComponents(DataBlock<bool> source, PointFactory pf, int timeStart, int timeEnd, bool[] startFrame, bool[] endFrame)
        {
            List<ConnectedComponent> ccs = new List<ConnectedComponent>();
            // take current point from pos
            // find if adjacent point is valid (aka true in the source)
            // if yes take that point as the next
            // repeat until no valid neighbor exists
            PointLinear pos = pf.CreatePoint(timeStart, 0, 0);

            // The scan starts at the slice's first sample.
            pos = NextNonVisitedPoint(source, pos, pf, timeStart, timeEnd, startFrame, endFrame);

            // The scan can run past the slice into later frames, so the Time check stops at the
            // slice end; an Index of -1 means no true sample was left.
            while (pos.Index > -1 && pos.Time < timeEnd)
            {
                ConnectedComponent cc = new ConnectedComponent();
                Queue<PointLinear> localQueue = new Queue<PointLinear>(1000);
                localQueue.Enqueue(pos);
                // The seed is marked visited before the search begins, in the same store that
                // CheckNeighbour uses for its frame, so it is never queued a second time.
                if (pos.Time == timeStart && startFrame != null)
                {
                    // Index modulo the frame size gives the sensor's offset inside its frame: with
                    // 4 columns, 3 rows and index 29, 29 % 12 = 5, which is col 1 × 3 + row 2.
                    startFrame[pos.Index % ((long)nChanX * nChanY)] = false;
                }
                else if (pos.Time == timeEnd - 1 && endFrame != null)
                {
                    endFrame[pos.Index % ((long)nChanX * nChanY)] = false;
                }
                else
                {
                    source.Data[pos.Index] = false;
                }

                while (localQueue.Count > 0)
                {
                    var localPos = localQueue.Dequeue();
                    // Turns block coordinates into sensor coordinates by adding the region's Left
                    // and Top minus one.
                    Point3 stixelP = new Point3(localPos.Col + source.Meta.Region.Left - 1, localPos.Row + source.Meta.Region.Top - 1, localPos.Time + timeOffset);
                    cc.AddStixel(stixelP);
                    // These flags mark components that reach a slice edge.
                    if (localPos.Time == timeStart)
                    {
                        cc.OnLeftFace = true;
                    }
                    if (localPos.Time == timeEnd - 1)
                    {
                        cc.OnRightFace = true;
                    }
                    var neighbours = GetNeighbours(localPos, pf, timeStart, timeEnd);
                    foreach (var neighbour in neighbours)
                    {
                        // The seed's frame, not the current sample's, is passed as the start of
                        // the MaxFramesPerCC window.
                        CheckNeighbour(source, neighbour, localQueue, timeStart, timeEnd, startFrame, endFrame, pos.Time);
                    }
                }
                if (cc.GetSensors().Count >= MinNumberOfStixels)
                {
                    ccs.Add(cc);
                }
                // Scanning resumes from the seed. The seed and every sample of this component are
                // now false, so the scan never returns them again.
                pos = NextNonVisitedPoint(source, pos, pf, timeStart, timeEnd, startFrame, endFrame);
            }
            return ccs;
        }

        /// <summary>
        /// Checks the neighbour.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="neighbour">The neighbour.</param>
        /// <param name="localQueue">The local queue.</param>
        private void CheckNeighbour(DataBlock<bool> source, PointLinear neighbour, Queue<PointLinear> localQueue, int timeStart, int timeEnd, bool[] startFrame, bool[] endFrame, int ccStartTime)
        {
            // Samples on the shared first or last frame are checked and marked in the frame
            // arrays. Other samples are checked and marked in source.Data and must also fall
            // inside the frame window: with a seed at frame 5 and MaxFramesPerCC 10, they may join
            // up to frame 14. Marking at enqueue time keeps a sample from being queued twice.
            var sensors = (long)nChanX * nChanY;
            if (neighbour.Time == timeStart && startFrame != null)
            {
                long sensorIndex = neighbour.Index % sensors;
                if (startFrame[sensorIndex])
                {
                    localQueue.Enqueue(neighbour);
                    startFrame[sensorIndex] = false;
                }
            }
            else if (neighbour.Time == timeEnd - 1 && endFrame != null)
            {
                long sensorIndex = neighbour.Index % sensors;
                if (endFrame[sensorIndex])
                {
                    localQueue.Enqueue(neighbour);
                    endFrame[sensorIndex] = false;
                }
            }
            else if (source.Data[neighbour.Index] && neighbour.Time < ccStartTime + MaxFramesPerCC)
            {
                localQueue.Enqueue(neighbour);
                source.Data[neighbour.Index] = false;
            }
        }

        /// <summary>
        /// Gets the neighbours.
        /// </summary>
        /// <param name="pos">The position.</param>
        private List<PointLinear> GetNeighbours(PointLinear pos, PointFactory pf, int timeStart, int timeEnd)
        {
            // Walks the 3 × 3 × 3 box around pos, clipped to the sensor grid and to the slice's
            // frames, so it returns at most 27 points. The box includes pos itself, which is
            // already marked and is skipped later.
            List<PointLinear> neighbours = new List<PointLinear>();
            for (int j = pos.Row - 1; j < pos.Row + 2; j++)
            {
                if (j < 0 || j >= nChanY)
                {
                    continue;
                }
                for (int i = pos.Col - 1; i < pos.Col + 2; i++)
                {
                    if (i < 0 || i >= nChanX)
                    {
                        continue;
                    }
                    for (int k = pos.Time - 1; k < pos.Time + 2; k++)
                    {
                        if (k < timeStart || k >= timeEnd)
                        {
                            continue;
                        }
                        neighbours.Add(pf.CreatePoint(k, i, j));
                    }
                }
            }
            return neighbours;
        }

        /// <summary>
        /// Returns the next non visited point.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="current">The current.</param>
        /// <param name="timeStart">The time start.</param>
        private PointLinear NextNonVisitedPoint(DataBlock<bool> source, PointLinear current, PointFactory pf, int timeStart, int timeEnd, bool[] startFrame, bool[] endFrame)
        {
            // Walks the linear index forward one sample at a time. It keeps the sensor offset and
            // frame number in step by hand, wrapping the offset to 0 and adding one to the frame
            // each time a whole frame has passed, so no division is needed at each step.
            long current1D = current.Index;
            int currentTime = current.Time;
            var sensors = (long)nChanX * nChanY;
            long currentSensorIndex = current1D % sensors;
            while (current1D < source.Data.Length)
            {
                if (currentTime == timeStart && startFrame != null)
                {
                    if (startFrame[currentSensorIndex]) // is true
                    {
                        return pf.CreatePoint(current1D);
                    }
                }
                else if (currentTime == timeEnd - 1 && endFrame != null)
                {
                    if (endFrame[currentSensorIndex]) // is true
                    {
                        return pf.CreatePoint(current1D);
                    }
                }
                else if (source.Data[current1D])
                {
                    return pf.CreatePoint(current1D);
                }

                ++current1D;
                ++currentSensorIndex;
                if (currentSensorIndex == sensors)
                {
                    ++currentTime;
                    currentSensorIndex = 0;
                }
            }
            // Reaching the end of the data returns the empty point, whose Index of -1 ends the
            // loop in DetectComponents.
            return pf.CreateEmpty();
        }

        private struct PointLinear
        {
            public int Row { get; set; }

            public int Col { get; set; }

            public int Time { get; set; }

            public long Index { get; set; }

            public PointLinear(int time, int col, int row, long index)
            {
                Row = row;
                Col = col;
                Time = time;
                Index = index;
            }
        }

        private class PointFactory
        {
            private int[] dims;

            public PointFactory(int nSamp, int nCol, int nRow)
            {
                dims = new int[] { nSamp, nCol, nRow };
            }

            public PointLinear CreatePoint(int time, int col, int row)
            {
                // Row changes fastest, then column, then time: with 4 columns and 3 rows, (time 2,
                // col 1, row 2) gives 3 × (4 × 2 + 1) + 2 = 29.
                long index = dims[2] * (dims[1] * time + col) + row;
                return new PointLinear(time, col, row, index);
            }

            public PointLinear CreatePoint(long index)
            {
                // Reverses the layout: 29 / 12 gives time 2, the remainder 5 / 3 gives col 1, and
                // the rest gives row 2.
                int time = (int)(index / (dims[2] * dims[1]));
                int rest = (int)(index - time * dims[1] * dims[2]);
                int col = (int)(rest / dims[2]);
                int row = (int)(index - dims[2] * (dims[1] * time + col));
                return new PointLinear(time, col, row, index);
            }

            public PointLinear CreateEmpty()
            {
                // A marker for "no point", recognised by its Index of -1.
                return new PointLinear(-1, -1, -1, -1);
            }
        }

    }
}
