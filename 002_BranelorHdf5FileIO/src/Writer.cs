using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Branelor.DataStream;
using Branelor.Hdf5;
using HDF.PInvoke;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// Writes the layer's file layout (see <see cref="Hdf5File"/>): tools' source groups, groups and
    /// custom datasets carrying <see cref="Identifier"/> attributes, and the link to the recording.
    /// </summary>
    public class Writer : IDisposable
    {
        /// <summary>
        /// Gets the open file (null before Create/Open and after Close).
        /// </summary>
        public Hdf5File File { get; private set; }

        /// <summary>
        /// Gets the root group of the open file.
        /// </summary>
        public Hdf5Group Root
        {
            get { return File.Root; }
        }

        /// <summary>
        /// Creates a file (replacing an existing one) with a new file identifier (type "File", instance
        /// = file name without extension) and a <see cref="FileMeta"/> of now and the program's version.
        /// </summary>
        public void Create(string fileName)
        {
            Close();
            File = Hdf5File.Create(fileName);
            new Identifier(BaseH5IO.TypeFile, BaseH5IO.TypeIDFile, Path.GetFileNameWithoutExtension(fileName), Guid.NewGuid()).Write(Root);
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            new FileMeta { Date = DateTime.Now, ProgramVersion = assembly.GetName().Version.ToString() }.Write(Root);
        }

        /// <summary>
        /// Opens an existing file for writing (e.g. to add results to a raw data file).
        /// </summary>
        public void Open(string fileName)
        {
            Close();
            File = Hdf5File.Open(fileName, true);
        }

        /// <summary>
        /// Closes the file and every group and dataset still open in it.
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

        /// <summary>
        /// Adds a tool's source group to the "CustomData" group, named after the identifier's instance and
        /// replacing a group of that name, with the identifier and the meta as attributes.
        /// </summary>
        public Hdf5Group AddSourceGroup(Identifier id, DataSourceMeta meta)
        {
            var customData = Root.Groups[Hdf5File.CustomDataGroupName] ?? Root.Groups.Add(Hdf5File.CustomDataGroupName);
            if (customData.Groups.Contains(id.Instance))
            {
                H5Types.Check(H5L.delete(customData.Id, id.Instance, H5P.DEFAULT), "H5Ldelete " + id.Instance);
            }
            var group = AddGroup(customData, id);
            meta.Write(group);
            return group;
        }

        /// <summary>
        /// Adds a group named after the identifier's instance, with the identifier as attributes.
        /// </summary>
        public Hdf5Group AddGroup(Hdf5Group parent, Identifier id)
        {
            var group = parent.Groups.Add(id.Instance);
            id.Write(group);
            return group;
        }

        /// <summary>
        /// Adds a group (see <see cref="AddGroup(Hdf5Group, Identifier)"/>) typed as T (Hdf5Group).
        /// </summary>
        public T AddGroup<T>(Hdf5Group parent, Identifier id) where T : Hdf5Group
        {
            return (T)AddGroup(parent, id);
        }

        /// <summary>
        /// Writes an n-dimensional array of one raw data type as a dataset named after the identifier's
        /// instance, with the identifier and an int32 "Version" attribute.
        /// </summary>
        public Hdf5Dataset WriteCustomDataset(Hdf5Group parent, Identifier id, int version, enRawDataType dataType, ulong[] dims, byte[] data)
        {
            return CreateCustomDataset(parent, id, version, H5Types.Create(dataType), dims, data);
        }

        /// <summary>
        /// Writes records of a packed compound type (members in list order; a String member is a char*
        /// written as 8 bytes) as a dataset named after the identifier's instance, with the identifier
        /// and an int32 "Version" attribute. The String members' native strings (from
        /// Marshal.StringToHGlobalAnsi, as the records' ToArray makes them) are freed once written.
        /// </summary>
        public Hdf5Dataset WriteCustomDataset(Hdf5Group parent, Identifier id, int version, List<Tuple<string, enRawDataType>> dataType, ulong[] dims, byte[] data)
        {
            var dataset = CreateCustomDataset(parent, id, version, H5Types.Create(dataType), dims, data);
            for (int offset = 0; dataType.Count > 0 && offset < data.Length;)
            {
                foreach (var member in dataType)
                {
                    if (member.Item2 == enRawDataType.String)
                        Marshal.FreeHGlobal(new IntPtr(BitConverter.ToInt64(data, offset)));
                    offset += member.Item2.GetSize();
                }
            }
            return dataset;
        }

        internal static Hdf5Dataset CreateCustomDataset(Hdf5Group parent, Identifier id, int version, long type, ulong[] dims, byte[] data)
        {
            var dataset = parent.Datasets.Add(id.Instance);
            dataset.Create(type, dims, null, null, null);
            dataset.Write(data);
            id.Write(dataset);
            dataset.Attributes.Add("Version", version);
            return dataset;
        }

        /// <summary>
        /// Writes an attribute, converting the value to the raw data type (String, Double, Int32,
        /// Int64, UInt32, UInt64, TimeStamp).
        /// </summary>
        public void SetAttribute(Hdf5Dataset dataset, enRawDataType dataType, string name, object value)
        {
            dataset.Attributes.Add(name, Convert.ChangeType(value, GetClrType(dataType)));
        }

        private static Type GetClrType(enRawDataType dataType)
        {
            switch (dataType)
            {
                case enRawDataType.String: return typeof(string);
                case enRawDataType.Double: return typeof(double);
                case enRawDataType.Int32: return typeof(int);
                case enRawDataType.UInt32: return typeof(uint);
                case enRawDataType.UInt64: return typeof(ulong);
                default: return typeof(long);
            }
        }

        /// <summary>
        /// Links "Acquisition" of this file to the recording of a raw data file, replacing an earlier
        /// link. A file that holds its own recording (a raw data file) keeps it.
        /// </summary>
        public void AddLinkToExternalAcquisition(string rawFile)
        {
            var link = new H5L.info_t();
            if (Root.Groups.Contains(Hdf5File.AcquisitionName))
            {
                H5Types.Check(H5L.get_info(Root.Id, Hdf5File.AcquisitionName, ref link, H5P.DEFAULT), "H5Lget_info");
                if (link.type == H5L.type_t.HARD)
                {
                    return;
                }
                H5Types.Check(H5L.delete(Root.Id, Hdf5File.AcquisitionName, H5P.DEFAULT), "H5Ldelete");
            }
            H5Types.Check(H5L.create_external(Path.GetFullPath(rawFile), "/" + Hdf5File.AcquisitionName, Root.Id, Hdf5File.AcquisitionName, H5P.DEFAULT, H5P.DEFAULT), "H5Lcreate_external");
        }

        /// <summary>
        /// Opens a result file, links its "Acquisition" to a raw data file and closes it.
        /// </summary>
        public static void AddLinkToExternalAcquisition(string resultFile, string rawFile)
        {
            using (var writer = new Writer())
            {
                writer.Open(resultFile);
                writer.AddLinkToExternalAcquisition(rawFile);
            }
        }
    }
}
