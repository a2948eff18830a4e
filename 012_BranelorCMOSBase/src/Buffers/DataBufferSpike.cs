using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.Base
{
    /// <summary>
    /// Detected spikes grouped by sensor ID. Stored in HDF5 as one compound dataset of
    /// <see cref="Count"/> records (see <see cref="InfoSpike"/>) tagged with <see cref="TypeID"/>.
    /// </summary>
    public class DataBufferSpike : DataBufferBase
    {
        /// <summary>
        /// Tags the spike datasets in HDF5 files.
        /// </summary>
        public static Guid TypeID = new Guid("221637B1-EBFF-4936-8AEC-CE20A57A3A3D");

        private readonly Dictionary<int, List<DataSpike>> spikes = new Dictionary<int, List<DataSpike>>();

        /// <summary>
        /// Identifies the buffer (and its dataset): Type "DataBufferSpike", <see cref="TypeID"/>, the name as instance.
        /// </summary>
        public Identifier ID { get; private set; }

        /// <summary>
        /// Describes the spikes: cutout interval, tick and unit.
        /// </summary>
        public InfoSpike Meta { get; set; } = new InfoSpike();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="owner">Identifies the tool writing the buffer.</param>
        /// <param name="name">The buffer's name.</param>
        public DataBufferSpike(Identifier owner, string name) : base(owner, name)
        {
            ID = new Identifier("DataBufferSpike", TypeID, name, Guid.NewGuid());
        }

        /// <summary>
        /// The number of spikes of all sensors.
        /// </summary>
        public int Count
        {
            get
            {
                lock (spikes)
                {
                    return spikes.Values.Sum(list => list.Count);
                }
            }
        }

        /// <summary>
        /// The number of waveform samples of a spike, as <see cref="Meta"/> gives it.
        /// </summary>
        public int WaveformLength
        {
            get { return Meta.Samples; }
        }

        /// <summary>
        /// The sensor IDs that have an entry.
        /// </summary>
        public List<int> Keys
        {
            get
            {
                lock (spikes)
                {
                    return spikes.Keys.ToList();
                }
            }
        }

        /// <summary>
        /// All spikes by sensor ID (a new dictionary holding the buffer's lists).
        /// </summary>
        public Dictionary<int, List<DataSpike>> Get()
        {
            lock (spikes)
            {
                return new Dictionary<int, List<DataSpike>>(spikes);
            }
        }

        /// <summary>
        /// The spikes of one sensor; an empty list if it has none.
        /// </summary>
        public List<DataSpike> Get(int sensorID)
        {
            lock (spikes)
            {
                List<DataSpike> list;
                return spikes.TryGetValue(sensorID, out list) ? list : new List<DataSpike>();
            }
        }

        /// <summary>
        /// The number of spikes per sensor ID.
        /// </summary>
        public Dictionary<int, int> GetCount()
        {
            lock (spikes)
            {
                return spikes.ToDictionary(entry => entry.Key, entry => entry.Value.Count);
            }
        }

        /// <summary>
        /// Appends spikes by sensor ID and notifies <see cref="DataBufferBase.enState.Appended"/>.
        /// </summary>
        public void Add(Dictionary<int, List<DataSpike>> newSpikes)
        {
            lock (spikes)
            {
                foreach (var entry in newSpikes)
                {
                    Append(entry.Key, entry.Value);
                }
            }
            SetState(enState.Appended);
        }

        /// <summary>
        /// Appends the spikes of one sensor and notifies <see cref="DataBufferBase.enState.Appended"/>.
        /// </summary>
        public void Add(int sensorID, List<DataSpike> newSpikes)
        {
            lock (spikes)
            {
                Append(sensorID, newSpikes);
            }
            SetState(enState.Appended);
        }

        /// <summary>
        /// All spikes as stored records of <see cref="WaveformLength"/> samples, sensor by sensor.
        /// </summary>
        public byte[] ToArray()
        {
            var stream = new MemoryStream();
            int samples = WaveformLength;
            lock (spikes)
            {
                foreach (var list in spikes.Values)
                {
                    foreach (var spike in list)
                    {
                        var record = spike.ToArray(samples);
                        stream.Write(record, 0, record.Length);
                    }
                }
            }
            return stream.ToArray();
        }

        /// <summary>
        /// Adds the spikes of stored records of <paramref name="recordSize"/> bytes, grouped by
        /// their sensor ID, and notifies <see cref="DataBufferBase.enState.Appended"/>.
        /// </summary>
        public void ToData(byte[] data, int recordSize)
        {
            var read = new Dictionary<int, List<DataSpike>>();
            for (int offset = 0; recordSize > 0 && offset + recordSize <= data.Length; offset += recordSize)
            {
                var spike = new DataSpike(data, offset, recordSize);
                List<DataSpike> list;
                if (!read.TryGetValue(spike.SensorID, out list))
                {
                    list = new List<DataSpike>();
                    read.Add(spike.SensorID, list);
                }
                list.Add(spike);
            }
            Add(read);
        }

        /// <inheritdoc/>
        protected override void ClearContent()
        {
            lock (spikes)
            {
                spikes.Clear();
            }
        }

        private void Append(int sensorID, List<DataSpike> newSpikes)
        {
            List<DataSpike> list;
            if (!spikes.TryGetValue(sensorID, out list))
            {
                list = new List<DataSpike>();
                spikes.Add(sensorID, list);
            }
            if (newSpikes != null)
            {
                list.AddRange(newSpikes);
            }
        }
    }
}
