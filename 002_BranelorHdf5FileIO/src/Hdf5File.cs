using System;
using System.Collections.Generic;
using Branelor.Hdf5;
using HDF.PInvoke;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// An open HDF5 file of the layer's layout: the root carries the file <see cref="Identifier"/>,
    /// <see cref="FileMeta"/> and the "LabBook" group; the tools' source groups sit in the "CustomData"
    /// group; "Acquisition" is the recording (a group in a raw data file, an external link in a
    /// result file).
    /// </summary>
    public class Hdf5File
    {
        /// <summary>
        /// Name of the group holding the tools' source groups.
        /// </summary>
        public const string CustomDataGroupName = "CustomData";

        /// <summary>
        /// Name of the recording group, or of the link to it.
        /// </summary>
        public const string AcquisitionName = "Acquisition";

        private long fileId;

        /// <summary>
        /// Gets the file name the file was opened with.
        /// </summary>
        public string FileName { get; }

        /// <summary>
        /// Gets the root group.
        /// </summary>
        public Hdf5Group Root { get; }

        /// <summary>
        /// Gets the file identifier (the root's ID attributes).
        /// </summary>
        public Identifier FileID
        {
            get
            {
                var id = new Identifier();
                id.Read(Root);
                return id;
            }
        }

        /// <summary>
        /// Gets the tools' source groups, each opened, keyed by its ID.InstanceID.
        /// </summary>
        public Dictionary<Guid, Hdf5Group> CustomData
        {
            get
            {
                var result = new Dictionary<Guid, Hdf5Group>();
                var customData = Root.Groups[CustomDataGroupName];
                if (customData != null)
                {
                    foreach (var group in customData.Groups)
                    {
                        var id = new Identifier();
                        id.Read(group);
                        result[id.InstanceID] = group;
                    }
                }
                return result;
            }
        }

        private Hdf5File(long fileId, string fileName)
        {
            this.fileId = fileId;
            FileName = fileName;
            Root = new Hdf5Group(H5Types.Check(H5G.open(fileId, "/", H5P.DEFAULT), "H5Gopen /"), "/") { LinkedObjects = new List<Hdf5Object>() };
        }

        /// <summary>
        /// Opens an existing file, read-only or for reading and writing.
        /// </summary>
        public static Hdf5File Open(string fileName, bool writable)
        {
            long fapl = CreateAccessList();
            try
            {
                long id = H5F.open(fileName, writable ? H5F.ACC_RDWR : H5F.ACC_RDONLY, fapl);
                if (id < 0)
                {
                    throw new System.IO.IOException("Cannot open HDF5 file " + fileName);
                }
                return new Hdf5File(id, fileName);
            }
            finally
            {
                H5P.close(fapl);
            }
        }

        /// <summary>
        /// Creates a file, replacing an existing one.
        /// </summary>
        public static Hdf5File Create(string fileName)
        {
            long fapl = CreateAccessList();
            try
            {
                long id = H5F.create(fileName, H5F.ACC_TRUNC, H5P.DEFAULT, fapl);
                if (id < 0)
                {
                    throw new System.IO.IOException("Cannot create HDF5 file " + fileName);
                }
                return new Hdf5File(id, fileName);
            }
            finally
            {
                H5P.close(fapl);
            }
        }

        /// <summary>
        /// The weak close degree, which HDF5 gives every file it opens through an external link: a
        /// file open already (the raw data file a result file links to) is only reached with the same
        /// degree. <see cref="Close"/> closes the objects left open itself.
        /// </summary>
        private static long CreateAccessList()
        {
            long fapl = H5Types.Check(H5P.create(H5P.FILE_ACCESS), "H5Pcreate");
            H5P.set_fclose_degree(fapl, H5F.close_degree_t.WEAK);
            return fapl;
        }

        /// <summary>
        /// Closes the file and every object still open in it.
        /// </summary>
        public void Close()
        {
            if (fileId >= 0)
            {
                Root.LinkedObjects.ForEach(o => o.Close());
                Root.LinkedObjects.Clear();
                Root.Close();
                const uint objects = H5F.OBJ_DATASET | H5F.OBJ_GROUP | H5F.OBJ_DATATYPE | H5F.OBJ_LOCAL;
                var left = new long[H5F.get_obj_count(fileId, objects).ToInt64()];
                H5F.get_obj_ids(fileId, objects, new IntPtr(left.Length), left);
                Array.ForEach(left, id => H5O.close(id));
                H5F.close(fileId);
                fileId = -1;
            }
        }
    }

    /// <summary>
    /// Opens an HDF5 file read-only.
    /// </summary>
    public class Reader : IDisposable
    {
        /// <summary>
        /// Gets the open file (null before Open and after Close).
        /// </summary>
        public Hdf5File File { get; private set; }

        /// <summary>
        /// Opens a file read-only, closing one opened before.
        /// </summary>
        public void Open(string fileName)
        {
            Close();
            File = Hdf5File.Open(fileName, false);
        }

        /// <summary>
        /// Closes the file.
        /// </summary>
        public void Close()
        {
            File?.Close();
            File = null;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            Close();
        }
    }
}
