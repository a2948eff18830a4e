/*
 * Keeps the analysed neuron units in a dictionary keyed by Index, together with a sorted and
 * filtered View list that UpdateView rebuilds after every change. Filter, sort and rejection
 * changes are recorded as commands in History before they are applied. Each command gets a handler
 * here that applies the filter, sorter or rejection state carried by its event. Selection and
 * removal are applied directly and are not recorded. Every mutation runs under accessLock and ends
 * with UpdateView, which also stores LastChange; EvtViewChanged is raised through SignalUpdate
 * after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.CMOS.Base;
using Branelor.CMOS.SpikeSorter.Commands;
using Branelor.CMOS.SpikeSorter.Utils;

namespace Branelor.CMOS.SpikeSorter.ResultsView
{
    /// <summary>
    /// Per-unit state wrapped around a NeuronUnit; Index is the key in the collection, and Filtered
    /// starts as true but is recomputed by UpdateView as soon as the unit is placed in a
    /// collection.
    /// </summary>
    public class AnalysisUnit
    {
        public AnalysisUnit(int index)
        {
            Index = index;
            Rejected = false;
            Selected = false;
            Filtered = true;
        }

        public NeuronUnit Unit { get; set; }

        public int Index { get; set; }

        /// <summary>
        /// Set to true by rejection changes in RejectUnitInternal and never cleared in this class.
        /// </summary>
        public bool HasChanged { get; set; }

        public bool Rejected { get; set; }

        public bool Selected { get; set; }

        public bool Filtered { get; set; }
    }

    public class AnalysisUnitCollection
    {
        /// <summary>
        /// Stored in LastChange to tell listeners which kind of change produced the current View.
        /// </summary>
        public enum enChangeType
        {
            /// <summary>
            /// Nothing changed.
            /// </summary>
            None,
            /// <summary>
            /// Selection changed.
            /// </summary>
            Selection,
            /// <summary>
            /// Rejection changed.
            /// </summary>
            Rejection,
            /// <summary>
            /// Filter changed.
            /// </summary>
            Filter,
            /// <summary>
            /// Sort changed.
            /// </summary>
            Sort,
            /// <summary>
            /// Items removed.
            /// </summary>
            Remove
        }

        public event EventHandler EvtViewChanged;

        /// <summary>
        /// Guards source, View, CurrentFilter and CurrentSorter; SignalUpdate is called only after
        /// this lock has been released.
        /// </summary>
        private object accessLock = new object();


        /// <summary>
        /// All units by Index; View holds references to the same objects, so flag changes made
        /// through either are seen by both.
        /// </summary>
        Dictionary<int, AnalysisUnit> source;

        public UnitFilter CurrentFilter { get; private set; }

        public UnitSorter CurrentSorter { get; private set; }

        /// <summary>
        /// Units from source that pass CurrentFilter, ordered by CurrentSorter; each update
        /// replaces it with a new list, so a list obtained earlier is not changed later.
        /// </summary>
        public List<AnalysisUnit> View { get; private set; }

        public UndoRedo History { get; }

        public enChangeType LastChange { get; private set; }

        /// <summary>
        /// Gets the number of units that are stored in this collection.
        /// </summary>
        /// <value>
        /// The number of units that are stored in this collection.
        /// </value>
        public int Count
        {
            get
            {
                lock (accessLock)
                {
                    return source.Count;
                }
            }
        }


        /// <summary>
        /// Index values must be unique, because ToDictionary throws on a duplicate key; the view
        /// starts with an empty filter and index sorting.
        /// </summary>
        public AnalysisUnitCollection(List<AnalysisUnit> units)
        {
            source = units.ToDictionary(x => x.Index, x => x);
            CurrentFilter = UnitFilter.MakeEmptyFilter();
            CurrentSorter = UnitSorter.MakeIndexSorter();
            History = new UndoRedo();
            UpdateView(enChangeType.None);
        }

        /// <summary>
        /// The command keeps both the previous and the new filter and is pushed before the filter
        /// is applied; pushing it clears any redo entries.
        /// </summary>
        public void SetFilter(UnitFilter newFilter)
        {
            lock (accessLock)
            {
                FilterCommand filterCommand = new FilterCommand();
                filterCommand.FilterAfter = newFilter;
                filterCommand.FilterBefore = CurrentFilter;
                filterCommand.EvtExecuteFilter += OnExecuteFilter;
                History.Insert(filterCommand);

                CurrentFilter = newFilter;
                UpdateView(enChangeType.Filter);
            }

            SignalUpdate();
        }

        /// <summary>
        /// Runs when a FilterCommand raises its event and applies the filter carried by that event
        /// without recording a new command.
        /// </summary>
        private void OnExecuteFilter(object sender, FilterCommand.FilterEventArgs e)
        {
            lock (accessLock)
            {
                CurrentFilter = e.Filter;
                UpdateView(enChangeType.Filter);
            }

            SignalUpdate();
        }

        public void SetSorter(UnitSorter newSorter)
        {
            lock (accessLock)
            {
                SortCommand sortCommand = new SortCommand();
                sortCommand.SorterAfter = newSorter;
                sortCommand.SorterBefore = CurrentSorter;
                sortCommand.EvtExecuteSorter += OnExecuteSorter;
                History.Insert(sortCommand);

                CurrentSorter = newSorter;
                UpdateView(enChangeType.Sort);
            }

            SignalUpdate();
        }

        private void OnExecuteSorter(object sender, SortCommand.SorterEventArgs e)
        {
            lock (accessLock)
            {
                CurrentSorter = e.Sorter;
                UpdateView(enChangeType.Sort);
            }

            SignalUpdate();
        }

        /// <summary>
        /// Resolves the predicate to ids under the lock, then releases the lock before calling the
        /// list overload, which takes it again; units can change between the two steps.
        /// </summary>
        public void RejectUnits(Func<AnalysisUnit, bool> crop, bool reject = true)
        {
            List<int> ids;
            lock (accessLock)
            {
                ids = source.Values.Where(crop).Select(x => x.Index).ToList();
            }

            RejectUnits(ids, reject);
        }

        public void RejectUnits(List<int> ids, bool reject = true)
        {
            lock (accessLock)
            {
                // Nothing is recorded when every id is unknown or already in the requested state.
                if (ids.All(x => !source.ContainsKey(x) || source[x].Rejected == reject))
                {
                    return;
                }

                RejectCommand rejectCommand = new RejectCommand();
                // The command records only the ids whose state actually changes; for example, ids
                // 1, 2 and 9, with 2 already rejected and 9 unknown, give IDs = [1].
                rejectCommand.IDs = ids.Where(x => source.ContainsKey(x) && source[x].Rejected != reject).ToList();
                rejectCommand.Reject = reject;
                rejectCommand.EvtExecuteReject += OnExecuteReject;
                History.Insert(rejectCommand);

                // Applies to every id passed in: unknown ids are skipped by RejectUnitInternal,
                // and ids already in the target state still get HasChanged set.
                foreach (var unitId in ids)
                {
                    RejectUnitInternal(unitId, reject);
                }

                UpdateView(enChangeType.Rejection);
            }

            SignalUpdate();
        }

        private void OnExecuteReject(object sender, RejectCommand.RejectEventArgs e)
        {
            lock (accessLock)
            {
                foreach (var unitId in e.IDs)
                {
                    RejectUnitInternal(unitId, e.Reject);
                }

                UpdateView(enChangeType.Rejection);
            }

            SignalUpdate();
        }

        /// <summary>
        /// Returns early only for a known id that is already in the requested state.
        /// </summary>
        public void RejectUnit(int id, bool reject = true)
        {
            lock (accessLock)
            {
                if (source.ContainsKey(id) && source[id].Rejected == reject)
                {
                    return;
                }


                RejectCommand rejectCommand = new RejectCommand();
                rejectCommand.IDs = new List<int>() { id };
                rejectCommand.Reject = reject;
                rejectCommand.EvtExecuteReject += OnExecuteReject;
                History.Insert(rejectCommand);

                RejectUnitInternal(id, reject);

                UpdateView(enChangeType.Rejection);
            }

            SignalUpdate();
        }

        private void RejectUnitInternal(int id, bool reject)
        {
            if (source.ContainsKey(id))
            {
                source[id].Rejected = reject;
                source[id].HasChanged = true;
            }
        }

        /// <summary>
        /// Replaces the whole selection: listed ids become selected and all others are deselected,
        /// and ids not in the collection are ignored. A listed unit outside View is deselected
        /// again by UpdateView. The early return skips the update and the event when nothing would
        /// change.
        /// </summary>
        public void SelectUnits(List<int> ids)
        {
            lock (accessLock)
            {
                if (source.Values.All(x => x.Selected == ids.Contains(x.Index)))
                {
                    return;
                }

                foreach (var sourceId in source.Keys)
                {
                    SelectUnitInternal(sourceId, ids.Contains(sourceId));
                }

                UpdateView(enChangeType.Selection);
            }

            SignalUpdate();
        }

        public void SelectUnit(int id)
        {
            SelectUnits(new List<int> { id });
        }

        private void SelectUnitInternal(int id, bool select)
        {
            if (source.ContainsKey(id))
            {
                source[id].Selected = select;
            }
        }

        /// <summary>
        /// Called with accessLock held, or from the constructor. It marks as Filtered only the
        /// units that pass the filter and builds View by ordering first and filtering second. Every
        /// unit left out of View is deselected, so a selected unit hidden by a new filter loses its
        /// selection.
        /// </summary>
        private void UpdateView(enChangeType changeType)
        {
            foreach (AnalysisUnit unit in source.Values)
            {
                unit.Filtered = false;
            }

            var filteredUnits = source.Values
                .OrderBy(CurrentSorter.Sorter)
                .Where(CurrentFilter.Filter);

            View = filteredUnits.ToList();
            foreach (var unit in View)
            {
                unit.Filtered = true;
            }

            // Except uses the default equality, which for AnalysisUnit compares references.
            foreach (var unit in source.Values.Except(View))
            {
                unit.Selected = false;
            }

            LastChange = changeType;
        }

        /// <summary>
        /// Returns null for an unknown id.
        /// </summary>
        public AnalysisUnit GetUnitForID(int id)
        {
            lock (accessLock)
            {
                if (source.ContainsKey(id))
                {
                    return source[id];
                }
            }

            return null;
        }

        /// <summary>
        /// Skips unknown ids and keeps the order of the ids list.
        /// </summary>
        public List<AnalysisUnit> GetUnitsForIds(List<int> ids)
        {
            lock (accessLock)
            {
                return ids.Where(x => source.ContainsKey(x)).Select(x => source[x]).ToList();
            }
        }

        public List<AnalysisUnit> GetAllUnits()
        {
            lock (accessLock)
            {
                return source.Values.ToList();
            }
        }

        /// <summary>
        /// Applied directly and not recorded in History; unknown ids are ignored.
        /// </summary>
        public void RemoveUnits(List<int> ids)
        {
            lock (accessLock)
            {
                foreach (var id in ids)
                {
                    if (source.ContainsKey(id))
                    {
                        source.Remove(id);
                    }
                }

                UpdateView(enChangeType.Remove);
            }

            SignalUpdate();
        }

        /// <summary>
        /// Called outside accessLock, so handlers run while the collection is not locked.
        /// </summary>
        private void SignalUpdate()
        {
            EvtViewChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Takes a snapshot of the keys under the lock and removes them through RemoveUnits, so
        /// listeners see a Remove change; History is left unchanged.
        /// </summary>
        public void Clear()
        {
            List<int> ids;
            lock (accessLock)
            {
                ids = source.Keys.ToList();
            }

            RemoveUnits(ids);
        }
    }
}
