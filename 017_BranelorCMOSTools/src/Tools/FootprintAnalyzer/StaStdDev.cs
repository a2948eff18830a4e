using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.Tools.FootprintAnalyzer
{
    /// <summary>
    /// The standard deviation of the sensor signal around the events of one unit, per sensor ID. The
    /// spike threshold on the unit's STA is a multiple of it, scaled down by the square root of the
    /// sweeps. Stored as a 1-D compound dataset of records "SensorID" (int32), "StdDev" (double).
    /// </summary>
    public class StaStdDev
    {
        /// <summary>
        /// Type ID of the dataset in files.
        /// </summary>
        public static Guid TypeID = Guid.Parse("AEFB0ACF-F4F8-4AE3-9CD6-0C964027ED71");

        private const int RecordSize = 12;

        /// <summary>
        /// Gets the identifier of the dataset (type StaStdDev, instance = label).
        /// </summary>
        public Identifier ID { get; private set; }

        /// <summary>
        /// Gets the identifier of the owning tool or analyzer.
        /// </summary>
        public Identifier OwnerID { get; private set; }

        /// <summary>
        /// Gets the standard deviation per sensor ID (in the unit of the sensor data).
        /// </summary>
        public Dictionary<int, double> Data { get; private set; }

        /// <summary>
        /// Initializes the standard deviations of one unit.
        /// </summary>
        /// <param name="owner">The identifier of the owner.</param>
        /// <param name="label">The dataset name (e.g. the unit label plus "StdDev").</param>
        /// <param name="data">The standard deviation per sensor ID; kept, not copied.</param>
        public StaStdDev(Identifier owner, string label, Dictionary<int, double> data)
        {
            OwnerID = owner;
            ID = new Identifier("StaStdDev", TypeID, label, Guid.NewGuid());
            Data = data ?? new Dictionary<int, double>();
        }

        /// <summary>
        /// Gets the compound record members.
        /// </summary>
        public List<Tuple<string, enRawDataType>> GetHdf5Type()
        {
            return new List<Tuple<string, enRawDataType>>
            {
                new Tuple<string, enRawDataType>("SensorID", enRawDataType.Int32),
                new Tuple<string, enRawDataType>("StdDev", enRawDataType.Double),
            };
        }

        /// <summary>
        /// Gets the dataset extent: the number of sensors.
        /// </summary>
        public ulong[] GetDimension()
        {
            return new[] { (ulong)Data.Count };
        }

        /// <summary>
        /// Gets the records in ascending sensor ID order.
        /// </summary>
        public byte[] ToArray()
        {
            var result = new byte[Data.Count * RecordSize];
            int offset = 0;
            foreach (var entry in Data.OrderBy(e => e.Key))
            {
                Buffer.BlockCopy(BitConverter.GetBytes(entry.Key), 0, result, offset, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(entry.Value), 0, result, offset + 4, 8);
                offset += RecordSize;
            }
            return result;
        }

        /// <summary>
        /// Adds the records read from a dataset (replacing values of the same sensor).
        /// </summary>
        public void ToData(byte[] data)
        {
            for (int offset = 0; offset + RecordSize <= data.Length; offset += RecordSize)
            {
                Data[BitConverter.ToInt32(data, offset)] = BitConverter.ToDouble(data, offset + 4);
            }
        }
    }
}
