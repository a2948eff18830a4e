using System;
using System.Threading;
using System.Threading.Tasks;

namespace Branelor.DataStream
{
    /// <summary>
    /// A block of sensor data with dimensions [time, column, row]. Frames follow each other, and inside a
    /// frame the data is column-major: the value at time t, column x and row y sits at
    /// t * W * H + x * H + y, with W = Dims[1] and H = Dims[2]. Columns and rows are relative to
    /// <see cref="DataBlockMeta.Region"/>.
    /// </summary>
    /// <typeparam name="T">The element type.</typeparam>
    public class DataBlock<T>
    {
        /// <summary>
        /// Gets the data in [time, column, row] order.
        /// </summary>
        public T[] Data { get; private set; }

        /// <summary>
        /// Gets the dimensions: frames, columns, rows.
        /// </summary>
        public int[] Dims { get; private set; }

        /// <summary>
        /// Gets or sets the block description.
        /// </summary>
        public DataBlockMeta Meta { get; set; }

        private int FrameSize
        {
            get { return Dims[1] * Dims[2]; }
        }

        /// <summary>
        /// Initializes a block of zeros with the given dimensions and a copy of the meta.
        /// </summary>
        /// <param name="dims">Frames, columns, rows.</param>
        /// <param name="meta">The meta; it is copied.</param>
        public DataBlock(int[] dims, DataBlockMeta meta)
        {
            Dims = (int[])dims.Clone();
            Data = new T[GetLength(Dims)];
            Meta = meta == null ? new DataBlockMeta() : new DataBlockMeta(meta);
        }

        /// <summary>
        /// Initializes a block holding a copy of the data.
        /// </summary>
        /// <param name="data">The data in [time, column, row] order; it is copied.</param>
        /// <param name="dims">Frames, columns, rows.</param>
        /// <param name="meta">The meta; it is copied.</param>
        public DataBlock(T[] data, int[] dims, DataBlockMeta meta) : this(dims, meta)
        {
            CheckLength(data);
            Array.Copy(data, Data, Data.Length);
        }

        /// <summary>
        /// Initializes a block that takes over the data array without copying it.
        /// </summary>
        /// <param name="data">The data in [time, column, row] order; the block keeps this array.</param>
        /// <param name="dims">Frames, columns, rows.</param>
        /// <param name="meta">The meta; it is copied.</param>
        public DataBlock(ref T[] data, int[] dims, DataBlockMeta meta)
        {
            Dims = (int[])dims.Clone();
            CheckLength(data);
            Data = data;
            Meta = meta == null ? new DataBlockMeta() : new DataBlockMeta(meta);
        }

        /// <summary>
        /// Initializes a deep copy of another block.
        /// </summary>
        public DataBlock(DataBlock<T> other) : this(other.Data, other.Dims, other.Meta)
        {
        }

        /// <summary>
        /// Gets a copy of the frame at time index t (column-major, W * H values).
        /// </summary>
        public T[] Get(int t)
        {
            var frame = new T[FrameSize];
            Array.Copy(Data, (long)t * FrameSize, frame, 0, frame.Length);
            return frame;
        }

        /// <summary>
        /// Overwrites the frame at time index t with the given W * H values.
        /// </summary>
        public void Set(int t, T[] frame)
        {
            if (frame.Length != FrameSize)
            {
                throw new ArgumentException("Frame size does not match the block.", nameof(frame));
            }
            Array.Copy(frame, 0, Data, (long)t * FrameSize, frame.Length);
        }

        /// <summary>
        /// Gets a copy of the trace of column x and row y over all frames.
        /// </summary>
        public T[] Get(int x, int y)
        {
            T[] trace = null;
            Get(x, y, ref trace);
            return trace;
        }

        /// <summary>
        /// Copies the trace of column x and row y into the buffer, which is replaced by a new array
        /// when it is null or shorter than the number of frames.
        /// </summary>
        public void Get(int x, int y, ref T[] buffer)
        {
            CheckSite(x, y);
            int frames = Dims[0];
            if (buffer == null || buffer.Length < frames)
            {
                buffer = new T[frames];
            }
            int frameSize = FrameSize;
            long index = (long)x * Dims[2] + y;
            for (int t = 0; t < frames; t++, index += frameSize)
            {
                buffer[t] = Data[index];
            }
        }

        /// <summary>
        /// Tells whether the block holds no data.
        /// </summary>
        public bool IsEmpty()
        {
            return Data == null || Data.Length == 0;
        }

        /// <summary>
        /// Copies data, dimensions and meta into another block.
        /// </summary>
        public void CopyTo(DataBlock<T> target)
        {
            if (target.Data == null || target.Data.Length != Data.Length)
            {
                target.Data = new T[Data.Length];
            }
            Array.Copy(Data, target.Data, Data.Length);
            target.Dims = (int[])Dims.Clone();
            target.Meta = new DataBlockMeta(Meta);
        }

        /// <summary>
        /// Calls the action on every 1-D slice along the axis (0 time, 1 column, 2 row) and writes the
        /// changed slice back. The two int arguments are the slice's indices in the other two axes in
        /// their order, e.g. column and row for axis 0. Slices run in parallel; progress goes 0..100.
        /// </summary>
        public void ApplyAlongAxis(Action<T[], int, int> action, int axis, IProgress<int> progress)
        {
            if (axis < 0 || axis >= Dims.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(axis));
            }
            // Strides of [time, column, row].
            long[] strides = { (long)Dims[1] * Dims[2], Dims[2], 1 };
            int first = axis == 0 ? 1 : 0;
            int second = axis == 2 ? 1 : 2;
            int count = Dims[first] * Dims[second];
            int done = 0;
            int lastPercent = -1;

            Parallel.For(0, count, () => new T[Dims[axis]], (i, state, slice) =>
            {
                int a = i / Dims[second];
                int b = i % Dims[second];
                long start = a * strides[first] + b * strides[second];
                for (int k = 0; k < slice.Length; k++)
                {
                    slice[k] = Data[start + k * strides[axis]];
                }
                action(slice, a, b);
                for (int k = 0; k < slice.Length; k++)
                {
                    Data[start + k * strides[axis]] = slice[k];
                }
                if (progress != null)
                {
                    int percent = (int)(100L * Interlocked.Increment(ref done) / count);
                    if (Interlocked.Exchange(ref lastPercent, percent) != percent)
                    {
                        progress.Report(percent);
                    }
                }
                return slice;
            }, slice => { });
        }

        private static long GetLength(int[] dims)
        {
            long length = 1;
            foreach (var d in dims)
            {
                length *= d;
            }
            return length;
        }

        private void CheckLength(T[] data)
        {
            if (data == null || data.LongLength != GetLength(Dims))
            {
                throw new ArgumentException("Data length does not match the dimensions.", nameof(data));
            }
        }

        private void CheckSite(int x, int y)
        {
            if (x < 0 || x >= Dims[1] || y < 0 || y >= Dims[2])
            {
                throw new ArgumentOutOfRangeException(x < 0 || x >= Dims[1] ? nameof(x) : nameof(y));
            }
        }
    }
}
