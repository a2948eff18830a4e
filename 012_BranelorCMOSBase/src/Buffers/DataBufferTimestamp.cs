using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.Base
{
    /// <summary>
    /// Time stamps grouped by unit (a sensor or a sorted neuron) with a unit selection that
    /// following tools can watch through the selection events.
    /// </summary>
    public class DataBufferTimestamp : DataBufferBase
    {
        private readonly Dictionary<int, TimeStampData> units = new Dictionary<int, TimeStampData>();
        private readonly List<int> selectedUnits = new List<int>();

        /// <summary>
        /// Raised with the unit ID when a unit was selected.
        /// </summary>
        public event Action<int> EvtUnitSelectionSelect;

        /// <summary>
        /// Raised with the unit ID when a unit was deselected.
        /// </summary>
        public event Action<int> EvtUnitSelectionDeselect;

        /// <summary>
        /// Raised with the unit IDs when several units were selected at once.
        /// </summary>
        public event Action<List<int>> EvtUnitSelectionSelectCollection;

        /// <summary>
        /// Raised when the selection was emptied.
        /// </summary>
        public event Action EvtUnitSelectionCleared;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="owner">Identifies the tool writing the buffer.</param>
        /// <param name="name">The buffer's name.</param>
        public DataBufferTimestamp(Identifier owner, string name) : base(owner, name)
        {
        }

        /// <summary>
        /// The selected unit IDs, in selection order.
        /// </summary>
        public List<int> SelectedUnits
        {
            get
            {
                lock (units)
                {
                    return new List<int>(selectedUnits);
                }
            }
        }

        /// <summary>
        /// Adds time stamps by unit ID: a new unit is stored with a copy of its list, the time stamps
        /// of a known one are appended. Notifies <see cref="DataBufferBase.enState.Appended"/>.
        /// </summary>
        public void Add(Dictionary<int, TimeStampData> timeStamps)
        {
            lock (units)
            {
                foreach (var entry in timeStamps)
                {
                    Append(entry.Key, entry.Value.SourceInfo, entry.Value.TimeStamps);
                }
            }
            SetState(enState.Appended);
        }

        /// <summary>
        /// Adds the time stamps of one unit under its ID and notifies <see cref="DataBufferBase.enState.Appended"/>.
        /// </summary>
        public void Add(UnitInfo info, List<long> timeStamps)
        {
            lock (units)
            {
                Append(info.ID, info, timeStamps);
            }
            SetState(enState.Appended);
        }

        /// <summary>
        /// All units by ID (a new dictionary holding the buffer's entries).
        /// </summary>
        public Dictionary<int, TimeStampData> Get()
        {
            lock (units)
            {
                return new Dictionary<int, TimeStampData>(units);
            }
        }

        /// <summary>
        /// Empties the selection and raises <see cref="EvtUnitSelectionCleared"/>.
        /// </summary>
        public void ClearUnitSelection()
        {
            lock (units)
            {
                selectedUnits.Clear();
            }
            EvtUnitSelectionCleared?.Invoke();
        }

        /// <summary>
        /// Selects a unit; raises <see cref="EvtUnitSelectionSelect"/> unless it was selected already.
        /// </summary>
        public void SelectUnit(int unitID)
        {
            lock (units)
            {
                if (selectedUnits.Contains(unitID))
                {
                    return;
                }
                selectedUnits.Add(unitID);
            }
            EvtUnitSelectionSelect?.Invoke(unitID);
        }

        /// <summary>
        /// Selects several units and raises <see cref="EvtUnitSelectionSelectCollection"/> with those
        /// that were not selected yet.
        /// </summary>
        public void SelectUnits(IEnumerable<int> unitIDs)
        {
            var added = new List<int>();
            lock (units)
            {
                foreach (int unitID in unitIDs.Distinct())
                {
                    if (!selectedUnits.Contains(unitID))
                    {
                        selectedUnits.Add(unitID);
                        added.Add(unitID);
                    }
                }
            }
            EvtUnitSelectionSelectCollection?.Invoke(added);
        }

        /// <summary>
        /// Deselects a unit; raises <see cref="EvtUnitSelectionDeselect"/> if it was selected.
        /// </summary>
        public void DeselectUnit(int unitID)
        {
            bool removed;
            lock (units)
            {
                removed = selectedUnits.Remove(unitID);
            }
            if (removed)
            {
                EvtUnitSelectionDeselect?.Invoke(unitID);
            }
        }

        /// <summary>
        /// Removes the time stamps; the selection stays.
        /// </summary>
        protected override void ClearContent()
        {
            lock (units)
            {
                units.Clear();
            }
        }

        private void Append(int unitID, UnitInfo info, List<long> timeStamps)
        {
            TimeStampData entry;
            if (units.TryGetValue(unitID, out entry))
            {
                entry.TimeStamps.AddRange(timeStamps);
            }
            else
            {
                units.Add(unitID, new TimeStampData(info, new List<long>(timeStamps)));
            }
        }
    }
}
