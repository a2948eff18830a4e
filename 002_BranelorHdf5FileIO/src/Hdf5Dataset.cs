using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Branelor.DataStream;
using Branelor.Hdf5;
using HDF.PInvoke;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// The extent of a dataset.
    /// </summary>
    public class Hdf5DataSpace
    {
        /// <summary>
        /// Gets the current size of each dimension.
        /// </summary>
        public ulong[] Dims { get; }

        /// <summary>
        /// Gets the maximum size of each dimension (ulong.MaxValue: unlimited).
        /// </summary>
        public ulong[] MaxDims { get; }

        /// <summary>
        /// Initializes a data space.
        /// </summary>
        public Hdf5DataSpace(ulong[] dims, ulong[] maxDims)
        {
            Dims = dims;
            MaxDims = maxDims;
        }
    }

    /// <summary>
    /// One member of a compound datatype.
    /// </summary>
    public class Hdf5CompoundMember
    {
        /// <summary>
        /// Gets the member name.
        /// </summary>
        public string CompoundMemberName { get; internal set; }

        /// <summary>
        /// Gets the byte offset of the member in a record.
        /// </summary>
        public int Offset { get; internal set; }

        /// <summary>
        /// Gets the member size in bytes (8 for a variable-length string, the size of its pointer).
        /// </summary>
        public int Size { get; internal set; }
    }

    /// <summary>
    /// The datatype of a dataset as it is read into memory.
    /// </summary>
    public class Hdf5DataType
    {
        /// <summary>
        /// Gets the size of one element (one record of a compound) in bytes.
        /// </summary>
        public int Size { get; internal set; }

        /// <summary>
        /// Gets the members of a compound type (empty for other types).
        /// </summary>
        public List<Hdf5CompoundMember> CompoundTypes { get; } = new List<Hdf5CompoundMember>();

        /// <summary>
        /// Gets whether the type holds variable-length strings, whose read memory the library allocates.
        /// </summary>
        internal bool HasVariableStrings { get; set; }

        internal static Hdf5DataType FromTypeId(long typeId)
        {
            var result = new Hdf5DataType { Size = H5T.get_size(typeId).ToInt32() };
            if (H5T.get_class(typeId) == H5T.class_t.COMPOUND)
            {
                int n = H5T.get_nmembers(typeId);
                for (uint i = 0; i < n; i++)
                {
                    long memberType = H5T.get_member_type(typeId, i);
                    IntPtr namePointer = H5T.get_member_name(typeId, i);
                    result.CompoundTypes.Add(new Hdf5CompoundMember
                    {
                        CompoundMemberName = Marshal.PtrToStringAnsi(namePointer),
                        Offset = H5T.get_member_offset(typeId, i).ToInt32(),
                        Size = H5T.get_size(memberType).ToInt32(),
                    });
                    result.HasVariableStrings |= H5T.is_variable_str(memberType) > 0;
                    H5.free_memory(namePointer);
                    H5T.close(memberType);
                }
            }
            else
            {
                result.HasVariableStrings = H5T.is_variable_str(typeId) > 0;
            }
            return result;
        }
    }

    /// <summary>
    /// An HDF5 dataset: whole and chunk-wise reads as bytes, whole writes and buffered appends along
    /// the first dimension.
    /// </summary>
    public class Hdf5Dataset : Hdf5Object
    {
        private readonly Hdf5Group parent;
        private long memoryType = -1;
        private Hdf5DataType dataType;

        // Chunk-wise reading: the next row to read.
        private ulong readPosition;

        // Buffered appending: rows written to the file and rows waiting in the buffer.
        private bool appending;
        private ulong rowsWritten;
        private ulong bufferedRows;
        private ulong flushRows = 100;
        private readonly MemoryStream appendBuffer = new MemoryStream();

        // Buffers read with variable-length strings, whose strings are released on Close.
        private readonly List<byte[]> variableStringReads = new List<byte[]>();

        /// <summary>
        /// Initializes a dataset for an open dataset handle.
        /// </summary>
        internal Hdf5Dataset(long id, string name) : base(id, name)
        {
        }

        /// <summary>
        /// Initializes a dataset that <see cref="Initialize"/> creates in the parent group.
        /// </summary>
        internal Hdf5Dataset(Hdf5Group parent, string name) : base(-1, name)
        {
            this.parent = parent;
        }

        /// <summary>
        /// Gets the current extent.
        /// </summary>
        public Hdf5DataSpace FileSpace
        {
            get
            {
                long space = H5Types.Check(H5D.get_space(Id), "H5Dget_space " + Name);
                try
                {
                    int rank = H5S.get_simple_extent_ndims(space);
                    var dims = new ulong[rank];
                    var maxDims = new ulong[rank];
                    H5S.get_simple_extent_dims(space, dims, maxDims);
                    return new Hdf5DataSpace(dims, maxDims);
                }
                finally
                {
                    H5S.close(space);
                }
            }
        }

        /// <summary>
        /// Gets the element type as read into memory: a packed compound keeps the member offsets it was
        /// written with, and a variable-length string member is an 8-byte char*.
        /// </summary>
        public Hdf5DataType DataType
        {
            get
            {
                if (dataType == null)
                {
                    dataType = Hdf5DataType.FromTypeId(MemoryType);
                }
                return dataType;
            }
        }

        private long MemoryType
        {
            get
            {
                if (memoryType < 0)
                {
                    // H5Dget_type marks variable-length members as memory types, so reading with
                    // it gives the record layout the data were written with.
                    memoryType = H5Types.Check(H5D.get_type(Id), "H5Dget_type " + Name);
                    // The type is no object of the file: the file's Close closes it (and this dataset).
                    LinkedObjects?.Add(this);
                }
                return memoryType;
            }
        }

        /// <summary>
        /// Creates the dataset as a chunked, extendible dataset of compound records, for buffered
        /// appends along the first dimension.
        /// </summary>
        /// <param name="filterPipeline">Filters applied to the chunks (may be null or empty).</param>
        /// <param name="dataType">The compound record members.</param>
        /// <param name="chunk">The chunk size; appends are written to the file a chunk at a time.</param>
        /// <param name="maxDims">The maximum size (ulong.MaxValue: unlimited).</param>
        /// <param name="dims">The initial size; on Close the dataset is cut to the rows appended.</param>
        public void Initialize(Dictionary<Filter.TypeId, Filter> filterPipeline, List<Tuple<string, enRawDataType>> dataType, ulong[] chunk, ulong[] maxDims, ulong[] dims)
        {
            long type = H5Types.Create(dataType);
            Create(type, dims, maxDims, chunk, filterPipeline);
            appending = true;
            flushRows = Math.Max(1, chunk[0]);
        }

        /// <summary>
        /// Creates the dataset in the parent group with the given type (owned by the dataset from now
        /// on), extent, maximum extent and, if given, chunking and filters.
        /// </summary>
        internal void Create(long type, ulong[] dims, ulong[] maxDims, ulong[] chunk, Dictionary<Filter.TypeId, Filter> filterPipeline)
        {
            if (parent == null || Id >= 0)
            {
                throw new InvalidOperationException("Dataset " + Name + " exists already");
            }
            memoryType = type;
            LinkedObjects?.Add(this);
            long space = H5Types.Check(H5S.create_simple(dims.Length, dims, maxDims), "H5Screate_simple " + Name);
            long dcpl = H5P.create(H5P.DATASET_CREATE);
            try
            {
                if (chunk != null)
                {
                    H5Types.Check(H5P.set_chunk(dcpl, chunk.Length, chunk), "H5Pset_chunk " + Name);
                    foreach (var filter in (filterPipeline ?? new Dictionary<Filter.TypeId, Filter>()).Values)
                    {
                        filter.Apply(dcpl);
                    }
                }
                Id = H5Types.Check(H5D.create(parent.Id, Name, type, space, H5P.DEFAULT, dcpl, H5P.DEFAULT), "H5Dcreate " + Name);
            }
            finally
            {
                H5P.close(dcpl);
                H5S.close(space);
            }
        }

        /// <summary>
        /// Writes the whole dataset from its bytes (records in memory layout).
        /// </summary>
        public void Write(byte[] data)
        {
            ulong bytes = (ulong)DataType.Size * FileSpace.Dims.Aggregate(1UL, (a, b) => a * b);
            if ((ulong)data.Length != bytes)
            {
                throw new ArgumentException("Dataset " + Name + " needs " + bytes + " bytes, got " + data.Length);
            }
            if (data.Length == 0)
            {
                return;
            }
            var pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                H5Types.Check(H5D.write(Id, MemoryType, H5S.ALL, H5S.ALL, H5P.DEFAULT, pin.AddrOfPinnedObject()), "H5Dwrite " + Name);
            }
            finally
            {
                pin.Free();
            }
        }

        /// <summary>
        /// Reads the whole dataset as bytes. Variable-length strings come as char* pointers that stay
        /// valid until the dataset is closed.
        /// </summary>
        public DatasetPacket<byte> ReadByteArray()
        {
            var dims = FileSpace.Dims;
            return new DatasetPacket<byte>(ReadRows(0, dims.Length == 0 ? 1 : dims[0], dims), dims);
        }

        /// <summary>
        /// Sets chunk-wise reading back to the first row.
        /// </summary>
        public void SetFilePosToFirstChunk()
        {
            readPosition = 0;
        }

        /// <summary>
        /// Reads the next chunk of rows (as many as the dataset's chunk size, the rest at the end);
        /// null once every row has been read.
        /// </summary>
        public DatasetPacket<byte> ReadNextChunk()
        {
            var dims = FileSpace.Dims;
            if (dims.Length == 0 || readPosition >= dims[0])
            {
                return null;
            }
            ulong rows = Math.Min(GetChunkRows(dims[0]), dims[0] - readPosition);
            var chunkDims = (ulong[])dims.Clone();
            chunkDims[0] = rows;
            var data = ReadRows(readPosition, rows, dims);
            readPosition += rows;
            return new DatasetPacket<byte>(data, chunkDims);
        }

        private ulong GetChunkRows(ulong allRows)
        {
            long dcpl = H5D.get_create_plist(Id);
            try
            {
                var chunk = new ulong[32];
                int rank = H5P.get_chunk(dcpl, chunk.Length, chunk);
                return rank > 0 && chunk[0] > 0 ? chunk[0] : Math.Max(1, allRows);
            }
            finally
            {
                H5P.close(dcpl);
            }
        }

        private byte[] ReadRows(ulong start, ulong rows, ulong[] dims)
        {
            ulong rowElements = 1;
            for (int i = 1; i < dims.Length; i++)
            {
                rowElements *= dims[i];
            }
            var data = new byte[(long)((ulong)DataType.Size * rowElements * rows)];
            if (data.Length == 0)
            {
                return data;
            }

            long fileSpace = H5S.ALL;
            long memorySpace = H5S.ALL;
            if (dims.Length > 0 && (start > 0 || rows < dims[0]))
            {
                var offset = new ulong[dims.Length];
                offset[0] = start;
                var count = (ulong[])dims.Clone();
                count[0] = rows;
                fileSpace = H5D.get_space(Id);
                H5Types.Check(H5S.select_hyperslab(fileSpace, H5S.seloper_t.SET, offset, null, count, null), "H5Sselect_hyperslab " + Name);
                memorySpace = H5S.create_simple(count.Length, count, null);
            }

            var pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                H5Types.Check(H5D.read(Id, MemoryType, memorySpace, fileSpace, H5P.DEFAULT, pin.AddrOfPinnedObject()), "H5Dread " + Name);
            }
            finally
            {
                pin.Free();
                if (fileSpace != H5S.ALL) H5S.close(fileSpace);
                if (memorySpace != H5S.ALL) H5S.close(memorySpace);
            }
            if (DataType.HasVariableStrings)
            {
                variableStringReads.Add(data);
            }
            return data;
        }

        /// <summary>
        /// Appends count records (their bytes in memory layout) at the end of the dataset. The records
        /// are buffered and written a chunk at a time; <see cref="Close"/> writes the rest.
        /// </summary>
        public void WriteToBuffer(byte[] record, int count)
        {
            if (record.Length != count * DataType.Size)
            {
                throw new ArgumentException(count + " records of dataset " + Name + " need " + count * DataType.Size + " bytes, got " + record.Length);
            }
            appending = true;
            appendBuffer.Write(record, 0, record.Length);
            bufferedRows += (ulong)count;
            if (bufferedRows >= flushRows)
            {
                Flush();
            }
        }

        /// <summary>
        /// Writes the buffered records to the file, extending the dataset as needed.
        /// </summary>
        public void Flush()
        {
            if (bufferedRows == 0)
            {
                return;
            }
            var dims = FileSpace.Dims;
            ulong needed = rowsWritten + bufferedRows;
            if (needed > dims[0])
            {
                dims[0] = needed;
                H5Types.Check(H5D.set_extent(Id, dims), "H5Dset_extent " + Name);
            }

            var offset = new ulong[dims.Length];
            offset[0] = rowsWritten;
            var count = (ulong[])dims.Clone();
            count[0] = bufferedRows;
            long fileSpace = H5D.get_space(Id);
            long memorySpace = H5S.create_simple(count.Length, count, null);
            var bytes = appendBuffer.ToArray();
            var pin = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                H5Types.Check(H5S.select_hyperslab(fileSpace, H5S.seloper_t.SET, offset, null, count, null), "H5Sselect_hyperslab " + Name);
                H5Types.Check(H5D.write(Id, MemoryType, memorySpace, fileSpace, H5P.DEFAULT, pin.AddrOfPinnedObject()), "H5Dwrite " + Name);
            }
            finally
            {
                pin.Free();
                H5S.close(memorySpace);
                H5S.close(fileSpace);
            }
            rowsWritten = needed;
            bufferedRows = 0;
            appendBuffer.SetLength(0);
        }

        /// <summary>
        /// Writes buffered appends and cuts an appended dataset to the rows written, releases the
        /// strings of variable-length reads, then closes the dataset.
        /// </summary>
        public override void Close()
        {
            if (Id < 0)
            {
                return;
            }
            if (appending)
            {
                Flush();
                var dims = FileSpace.Dims;
                if (dims[0] != rowsWritten)
                {
                    dims[0] = rowsWritten;
                    H5Types.Check(H5D.set_extent(Id, dims), "H5Dset_extent " + Name);
                }
                appending = false;
            }
            ReleaseReadStrings();
            if (memoryType >= 0)
            {
                H5T.close(memoryType);
                memoryType = -1;
            }
            H5D.close(Id);
            Id = -1;
        }

        /// <summary>
        /// Releases the variable-length strings of every read so far; their pointers are invalid afterwards.
        /// </summary>
        internal void ReleaseReadStrings()
        {
            foreach (var data in variableStringReads)
            {
                ReleaseStrings(data);
            }
            variableStringReads.Clear();
        }

        private void ReleaseStrings(byte[] data)
        {
            var rows = new ulong[] { (ulong)(data.Length / DataType.Size) };
            long space = H5S.create_simple(1, rows, null);
            var pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                H5D.vlen_reclaim(MemoryType, space, H5P.DEFAULT, pin.AddrOfPinnedObject());
            }
            finally
            {
                pin.Free();
                H5S.close(space);
            }
        }
    }
}
