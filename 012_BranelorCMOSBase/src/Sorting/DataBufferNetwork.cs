using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.Base
{
    /// <summary>
    /// The footprints (soma and axons) of the units of a recording, by unit ID, and their HDF5 form:
    /// one record per path point (UnitID, SomaX, SomaY, AxonID, SegmentID, ConductionVelocity,
    /// Smoothed, PosX, PosY). A footprint without axons has one record with AxonID 0, an axon without
    /// segments one with SegmentID 0, a segment without points one with NaN position.
    /// </summary>
    public class DataBufferNetwork : DataBufferBase
    {
        /// <summary>
        /// The type ID of the buffer's dataset.
        /// </summary>
        public static readonly Guid TypeID = new Guid("32DE1F87-F9B1-4089-98EE-095CA658D389");

        private const int recordSize = 5 * 4 + 8 + 4 + 2 * 8;

        private readonly object footprintsLock = new object();
        private Dictionary<int, NeuronFootprint> footprints = new Dictionary<int, NeuronFootprint>();

        /// <summary>
        /// The identifier of the buffer's dataset (type ID <see cref="TypeID"/>, instance = name).
        /// </summary>
        public Identifier ID { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="owner">The identifier of the owning tool.</param>
        /// <param name="name">The name of the buffer (and of its dataset).</param>
        public DataBufferNetwork(Identifier owner, string name) : base(owner, name)
        {
            ID = new Identifier(nameof(DataBufferNetwork), TypeID, name, Guid.NewGuid());
        }

        /// <summary>
        /// The unit IDs (a copy).
        /// </summary>
        public List<int> Keys
        {
            get
            {
                lock (footprintsLock)
                {
                    return footprints.Keys.ToList();
                }
            }
        }

        /// <summary>
        /// The footprint of a unit.
        /// </summary>
        public NeuronFootprint Get(int unitID)
        {
            lock (footprintsLock)
            {
                return footprints[unitID];
            }
        }

        /// <summary>
        /// Replaces the footprints (by unit ID) and notifies <see cref="DataBufferBase.enState.Complete"/>.
        /// </summary>
        public void Set(Dictionary<int, NeuronFootprint> footprints)
        {
            lock (footprintsLock)
            {
                this.footprints = new Dictionary<int, NeuronFootprint>(footprints);
            }
            SetState(enState.Complete);
        }

        /// <summary>
        /// Removes the footprint of a unit (if held).
        /// </summary>
        public void Remove(int unitID)
        {
            lock (footprintsLock)
            {
                footprints.Remove(unitID);
            }
        }

        /// <inheritdoc/>
        protected override void ClearContent()
        {
            lock (footprintsLock)
            {
                footprints = new Dictionary<int, NeuronFootprint>();
            }
        }

        /// <summary>
        /// The members of a record.
        /// </summary>
        public List<Tuple<string, enRawDataType>> GetHdf5Type()
        {
            return new List<Tuple<string, enRawDataType>>
            {
                Tuple.Create("UnitID", enRawDataType.Int32),
                Tuple.Create("SomaX", enRawDataType.Int32),
                Tuple.Create("SomaY", enRawDataType.Int32),
                Tuple.Create("AxonID", enRawDataType.Int32),
                Tuple.Create("SegmentID", enRawDataType.Int32),
                Tuple.Create("ConductionVelocity", enRawDataType.Double),
                Tuple.Create("Smoothed", enRawDataType.Int32),
                Tuple.Create("PosX", enRawDataType.Double),
                Tuple.Create("PosY", enRawDataType.Double),
            };
        }

        /// <summary>
        /// The extent of the dataset: the number of records.
        /// </summary>
        public ulong[] GetDimension()
        {
            return new[] { (ulong)(ToArray().Length / recordSize) };
        }

        /// <summary>
        /// The records of every footprint, by ascending unit, axon and segment ID; each segment's raw
        /// path comes before its smoothed one.
        /// </summary>
        public byte[] ToArray()
        {
            var bytes = new List<byte>();
            lock (footprintsLock)
            {
                foreach (var footprint in footprints.OrderBy(x => x.Key))
                {
                    var soma = footprint.Value.SomaCenter ?? Tuple.Create(0, 0);
                    Action<int, int, double, int, double, double> add = (axonID, segmentID, velocity, smoothed, x, y) =>
                    {
                        foreach (int value in new[] { footprint.Key, soma.Item1, soma.Item2, axonID, segmentID })
                        {
                            bytes.AddRange(BitConverter.GetBytes(value));
                        }
                        bytes.AddRange(BitConverter.GetBytes(velocity));
                        bytes.AddRange(BitConverter.GetBytes(smoothed));
                        bytes.AddRange(BitConverter.GetBytes(x));
                        bytes.AddRange(BitConverter.GetBytes(y));
                    };

                    if (footprint.Value.Axons.Count == 0)
                    {
                        add(0, 0, 0, 0, double.NaN, double.NaN);
                    }
                    foreach (var axon in footprint.Value.Axons.OrderBy(x => x.Key))
                    {
                        if (axon.Value.Segments.Count == 0)
                        {
                            add(axon.Key, 0, 0, 0, double.NaN, double.NaN);
                        }
                        foreach (var segment in axon.Value.Segments.OrderBy(x => x.Key))
                        {
                            var path = segment.Value.Path ?? new List<Tuple<double, double>>();
                            var smoothedPath = segment.Value.SmoothedPath ?? new List<Tuple<double, double>>();
                            if (path.Count + smoothedPath.Count == 0)
                            {
                                add(axon.Key, segment.Key, segment.Value.ConductionVelocity, 1, double.NaN, double.NaN);
                            }
                            foreach (var point in path)
                            {
                                add(axon.Key, segment.Key, segment.Value.ConductionVelocity, 0, point.Item1, point.Item2);
                            }
                            foreach (var point in smoothedPath)
                            {
                                add(axon.Key, segment.Key, segment.Value.ConductionVelocity, 1, point.Item1, point.Item2);
                            }
                        }
                    }
                }
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// Replaces the footprints by those of the records (as <see cref="ToArray"/> writes them) and
        /// notifies <see cref="DataBufferBase.enState.Complete"/>.
        /// </summary>
        public void ToData(byte[] data)
        {
            var read = new Dictionary<int, NeuronFootprint>();
            for (int offset = 0; offset + recordSize <= data.Length; offset += recordSize)
            {
                int unitID = BitConverter.ToInt32(data, offset);
                int axonID = BitConverter.ToInt32(data, offset + 12);
                int segmentID = BitConverter.ToInt32(data, offset + 16);
                double velocity = BitConverter.ToDouble(data, offset + 20);
                bool smoothed = BitConverter.ToInt32(data, offset + 28) != 0;
                double x = BitConverter.ToDouble(data, offset + 32);
                double y = BitConverter.ToDouble(data, offset + 40);

                NeuronFootprint footprint;
                if (!read.TryGetValue(unitID, out footprint))
                {
                    footprint = new NeuronFootprint(unitID, Tuple.Create(BitConverter.ToInt32(data, offset + 4), BitConverter.ToInt32(data, offset + 8)));
                    read.Add(unitID, footprint);
                }
                if (axonID == 0)
                {
                    continue;
                }
                NeuronFootprint.Axon axon;
                if (!footprint.Axons.TryGetValue(axonID, out axon))
                {
                    axon = new NeuronFootprint.Axon { ID = axonID };
                    footprint.Axons.Add(axonID, axon);
                }
                if (segmentID == 0)
                {
                    continue;
                }
                NeuronFootprint.AxonSegment segment;
                if (!axon.Segments.TryGetValue(segmentID, out segment))
                {
                    segment = new NeuronFootprint.AxonSegment { ID = segmentID, ConductionVelocity = velocity };
                    axon.Segments.Add(segmentID, segment);
                }
                if (!double.IsNaN(x))
                {
                    (smoothed ? segment.SmoothedPath : segment.Path).Add(Tuple.Create(x, y));
                }
            }
            Set(read);
        }
    }
}
