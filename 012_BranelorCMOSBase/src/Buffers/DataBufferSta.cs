using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.Base
{
    /// <summary>
    /// Spike-triggered averages (STAs) by unit ID: per unit its info, the number of sweeps averaged
    /// and one averaged data block per sensor ROI.
    /// </summary>
    public class DataBufferSta : DataBufferBase
    {
        private class UnitSta
        {
            public UnitInfo Info;
            public int Sweeps;
            public readonly Dictionary<int, DataBlock<double>> Blocks = new Dictionary<int, DataBlock<double>>();
        }

        private readonly Dictionary<int, UnitSta> stas = new Dictionary<int, UnitSta>();

        /// <summary>
        /// Constructor for a buffer without owner.
        /// </summary>
        public DataBufferSta()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="owner">Identifies the tool writing the buffer.</param>
        /// <param name="name">The buffer's name.</param>
        public DataBufferSta(Identifier owner, string name) : base(owner, name)
        {
        }

        /// <summary>
        /// The unit IDs.
        /// </summary>
        public List<int> Keys
        {
            get
            {
                lock (stas)
                {
                    return stas.Keys.ToList();
                }
            }
        }

        /// <summary>
        /// Tells whether the unit has STAs.
        /// </summary>
        public bool Contains(int unitID)
        {
            lock (stas)
            {
                return stas.ContainsKey(unitID);
            }
        }

        /// <summary>
        /// The STAs of a unit by ROI ID (a new dictionary holding the buffer's blocks).
        /// </summary>
        public Dictionary<int, DataBlock<double>> Get(int unitID)
        {
            lock (stas)
            {
                return new Dictionary<int, DataBlock<double>>(stas[unitID].Blocks);
            }
        }

        /// <summary>
        /// The STA of a unit in one ROI.
        /// </summary>
        public DataBlock<double> Get(int unitID, int roiID)
        {
            lock (stas)
            {
                return stas[unitID].Blocks[roiID];
            }
        }

        /// <summary>
        /// The number of sweeps averaged for a unit.
        /// </summary>
        public int GetN(int unitID)
        {
            lock (stas)
            {
                return stas[unitID].Sweeps;
            }
        }

        /// <summary>
        /// Stores the STA of a unit in one ROI (replacing an earlier one) with the unit's info and
        /// sweep count, and notifies <see cref="DataBufferBase.enState.Appended"/>.
        /// </summary>
        public void Add(int unitID, UnitInfo info, int roiID, DataBlock<double> sta, int sweeps)
        {
            lock (stas)
            {
                UnitSta entry;
                if (!stas.TryGetValue(unitID, out entry))
                {
                    entry = new UnitSta();
                    stas.Add(unitID, entry);
                }
                entry.Info = info;
                entry.Sweeps = sweeps;
                entry.Blocks[roiID] = sta;
            }
            SetState(enState.Appended);
        }

        /// <summary>
        /// Removes the STAs of a unit.
        /// </summary>
        public void Remove(int unitID)
        {
            lock (stas)
            {
                stas.Remove(unitID);
            }
        }

        /// <summary>
        /// The infos of all units, in unit ID order.
        /// </summary>
        public List<UnitInfo> GetStaUnitInfo()
        {
            lock (stas)
            {
                return stas.OrderBy(entry => entry.Key).Select(entry => entry.Value.Info).ToList();
            }
        }

        /// <summary>
        /// The info of one unit.
        /// </summary>
        public UnitInfo GetStaUnitInfo(int unitID)
        {
            lock (stas)
            {
                return stas[unitID].Info;
            }
        }

        /// <summary>
        /// The info of one unit; <see cref="UnitInfo.Invalid"/> if the unit has no STAs.
        /// </summary>
        public UnitInfo GetUnitInfo(int unitID)
        {
            lock (stas)
            {
                UnitSta entry;
                return stas.TryGetValue(unitID, out entry) ? entry.Info : UnitInfo.Invalid;
            }
        }

        /// <summary>
        /// The element type of a stored STA.
        /// </summary>
        public enRawDataType GetH5DataType()
        {
            return enRawDataType.Double;
        }

        /// <summary>
        /// The dimensions of a unit's STA in one ROI (frames, columns, rows).
        /// </summary>
        public ulong[] GetDimension(int unitID, int roiID)
        {
            return Get(unitID, roiID).Dims.Select(d => (ulong)d).ToArray();
        }

        /// <summary>
        /// The values of a unit's STA in one ROI as bytes (doubles in block order).
        /// </summary>
        public byte[] ToArray(int unitID, int roiID)
        {
            var data = Get(unitID, roiID).Data;
            var bytes = new byte[data.Length * sizeof(double)];
            Buffer.BlockCopy(data, 0, bytes, 0, bytes.Length);
            return bytes;
        }

        /// <inheritdoc/>
        protected override void ClearContent()
        {
            lock (stas)
            {
                stas.Clear();
            }
        }
    }
}
