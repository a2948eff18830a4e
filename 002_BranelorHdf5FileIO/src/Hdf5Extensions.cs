using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Branelor.DataStream;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// HDF5 reading and writing of DataStream types, kept here so that DataStream stays free of HDF5.
    /// </summary>
    public static class Hdf5Extensions
    {
        private const string metaPrefix = "Meta.";
        private const string spikeMetaName = "SpikeEntityMeta";

        /// <summary>
        /// Reads an event from its stored record: a 4-byte event ID, an 8-byte time stamp, an 8-byte
        /// duration, then the info values of sizeT bytes each.
        /// </summary>
        public static DataEvent<T> ToEvent<T>(this byte[] record, int sizeT) where T : struct
        {
            int count = sizeT > 0 ? (record.Length - 20) / sizeT : 0;
            var info = new T[count];
            Buffer.BlockCopy(record, 20, info, 0, count * sizeT);
            return new DataEvent<T>(BitConverter.ToInt32(record, 0), BitConverter.ToInt64(record, 4), BitConverter.ToInt64(record, 12), info);
        }

        /// <summary>
        /// Appends one event to the dataset of an event stream (see <see cref="DataIOBase.Create"/>);
        /// Close writes the rest of the buffer.
        /// </summary>
        public static void Append<T>(this DataIOEvent stream, DataEvent<T> evt) where T : struct
        {
            stream.Write(evt);
        }

        /// <summary>
        /// Reads all events of an event stream (see <see cref="DataIOBase.Open"/>), grouped by event ID
        /// in stored order.
        /// </summary>
        public static Dictionary<int, List<DataEvent<T>>> ReadEvents<T>(this DataIOEvent stream) where T : struct
        {
            return stream.Read<T>();
        }

        /// <summary>
        /// Writes a block meta as attributes of a dataset: int64 "Meta.Tick", "Meta.From", "Meta.To",
        /// int32[4] "Meta.Region" (left, top, right, bottom), and, when not empty, int32[,]
        /// "Meta.SensorID" and int64[,] "Meta.ConversionFactor".
        /// </summary>
        public static void Write(this DataBlockMeta meta, Hdf5Dataset dataset)
        {
            dataset.Attributes.Add(metaPrefix + nameof(meta.Tick), meta.Tick);
            dataset.Attributes.Add(metaPrefix + nameof(meta.From), meta.From);
            dataset.Attributes.Add(metaPrefix + nameof(meta.To), meta.To);
            var region = meta.Region ?? new Frame();
            dataset.Attributes.Add(metaPrefix + nameof(meta.Region), new[] { region.Left, region.Top, region.Right, region.Bottom });
            if (meta.SensorID != null && meta.SensorID.Length > 0)
            {
                dataset.Attributes.Add(metaPrefix + nameof(meta.SensorID), meta.SensorID);
            }
            if (meta.ConversionFactor != null && meta.ConversionFactor.Length > 0)
            {
                dataset.Attributes.Add(metaPrefix + nameof(meta.ConversionFactor), meta.ConversionFactor);
            }
        }

        /// <summary>
        /// Reads a block meta written by <see cref="Write(DataBlockMeta, Hdf5Dataset)"/>; missing
        /// attributes keep their values.
        /// </summary>
        public static void Read(this DataBlockMeta meta, Hdf5Dataset dataset)
        {
            var attributes = dataset.Attributes;
            if (attributes.Contains(metaPrefix + nameof(meta.Tick))) meta.Tick = (long)attributes[metaPrefix + nameof(meta.Tick)].Value;
            if (attributes.Contains(metaPrefix + nameof(meta.From))) meta.From = (long)attributes[metaPrefix + nameof(meta.From)].Value;
            if (attributes.Contains(metaPrefix + nameof(meta.To))) meta.To = (long)attributes[metaPrefix + nameof(meta.To)].Value;
            if (attributes.Contains(metaPrefix + nameof(meta.Region)))
            {
                var r = (int[])attributes[metaPrefix + nameof(meta.Region)].Value;
                meta.Region = new Frame(r[0], r[1], r[2], r[3]);
            }
            if (attributes.Contains(metaPrefix + nameof(meta.SensorID))) meta.SensorID = (int[,])attributes[metaPrefix + nameof(meta.SensorID)].Value;
            if (attributes.Contains(metaPrefix + nameof(meta.ConversionFactor))) meta.ConversionFactor = (long[,])attributes[metaPrefix + nameof(meta.ConversionFactor)].Value;
        }

        /// <summary>
        /// Gets the record type of a spike meta dataset (one row per spike entity).
        /// </summary>
        private static List<Tuple<string, enRawDataType>> GetSpikeMetaDataType()
        {
            return new List<Tuple<string, enRawDataType>>
            {
                new Tuple<string, enRawDataType>("ID", enRawDataType.Int32),
                new Tuple<string, enRawDataType>("GroupID", enRawDataType.Int32),
                new Tuple<string, enRawDataType>("Label", enRawDataType.String),
                new Tuple<string, enRawDataType>("PreInterval", enRawDataType.Int64),
                new Tuple<string, enRawDataType>("PostInterval", enRawDataType.Int64),
                new Tuple<string, enRawDataType>("Tick", enRawDataType.Int64),
                new Tuple<string, enRawDataType>("Unit", enRawDataType.String),
                new Tuple<string, enRawDataType>("Exponent", enRawDataType.Int32),
            };
        }

        /// <summary>
        /// Writes the spike entity descriptions as the group's "SpikeEntityMeta" dataset (type
        /// <see cref="BaseH5IO.TypeIDSpikeEntityMeta"/>, one row per entry, also when empty).
        /// </summary>
        public static void WriteMetaDataset(this Hdf5Group group, Dictionary<int, InfoSpike> meta)
        {
            var strings = new List<IntPtr>();
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            foreach (var info in meta.Values)
            {
                var unit = info.Unit ?? new Unit(enUnit.none);
                strings.Add(Marshal.StringToHGlobalAnsi(info.Label ?? string.Empty));
                strings.Add(Marshal.StringToHGlobalAnsi(unit.Type.ToString()));
                writer.Write(info.ID);
                writer.Write(info.GroupID);
                writer.Write(strings[strings.Count - 2].ToInt64());
                writer.Write(info.PreInterval);
                writer.Write(info.PostInterval);
                writer.Write(info.Tick);
                writer.Write(strings[strings.Count - 1].ToInt64());
                writer.Write(unit.Exponent);
            }
            try
            {
                var id = new Identifier(BaseH5IO.TypeSpikeEntityMeta, BaseH5IO.TypeIDSpikeEntityMeta, spikeMetaName, Guid.NewGuid());
                var dataset = Writer.CreateCustomDataset(group, id, 1, Branelor.Hdf5.H5Types.Create(GetSpikeMetaDataType()), new[] { (ulong)meta.Count }, stream.ToArray());
                dataset.Close();
            }
            finally
            {
                // The library has copied the strings into the file.
                strings.ForEach(Marshal.FreeHGlobal);
            }
        }

        /// <summary>
        /// Reads a dataset written by <see cref="WriteMetaDataset"/>, keyed by entity ID.
        /// </summary>
        public static Dictionary<int, InfoSpike> ReadSpikeMetaDataset(this Hdf5Dataset dataset)
        {
            var result = new Dictionary<int, InfoSpike>();
            var packet = dataset.ReadByteArray();
            var offsets = dataset.DataType.CompoundTypes.ToDictionary(m => m.CompoundMemberName, m => m.Offset);
            int size = dataset.DataType.Size;
            try
            {
                for (int row = 0; row * size < packet.Data.Length; row++)
                {
                    int o = row * size;
                    var info = new InfoSpike
                    {
                        ID = BitConverter.ToInt32(packet.Data, o + offsets["ID"]),
                        GroupID = BitConverter.ToInt32(packet.Data, o + offsets["GroupID"]),
                        Label = Marshal.PtrToStringAnsi(new IntPtr(BitConverter.ToInt64(packet.Data, o + offsets["Label"]))),
                        PreInterval = BitConverter.ToInt64(packet.Data, o + offsets["PreInterval"]),
                        PostInterval = BitConverter.ToInt64(packet.Data, o + offsets["PostInterval"]),
                        Tick = BitConverter.ToInt64(packet.Data, o + offsets["Tick"]),
                    };
                    string unit = Marshal.PtrToStringAnsi(new IntPtr(BitConverter.ToInt64(packet.Data, o + offsets["Unit"])));
                    info.Unit = new Unit((enUnit)Enum.Parse(typeof(enUnit), unit), BitConverter.ToInt32(packet.Data, o + offsets["Exponent"]));
                    result[info.ID] = info;
                }
            }
            finally
            {
                dataset.ReleaseReadStrings();
            }
            return result;
        }
    }
}
