// Stand-in for the commercial Syncfusion WinForms library (not served by any registry here): the selected
// records of a grouped table, written from the callers in 001_CMOSMEATools only.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Syncfusion.Grouping
{
    /// <summary>
    /// Why the selected records changed.
    /// </summary>
    public enum SelectedRecordsChangedType
    {
        /// <summary>The user (click or keyboard) or a data change selected other records.</summary>
        SelectionChanged,
        /// <summary>The selection was cleared by code.</summary>
        Cleared,
    }

    /// <summary>
    /// Arguments of the SelectedRecordsChanged event.
    /// </summary>
    public class SelectedRecordsChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments; <paramref name="selectedRecord"/> is the first selected record
        /// after the change, or null.
        /// </summary>
        public SelectedRecordsChangedEventArgs(SelectedRecordsChangedType action, SelectedRecord selectedRecord)
        {
            Action = action;
            SelectedRecord = selectedRecord;
        }

        /// <summary>
        /// Why the selection changed.
        /// </summary>
        public SelectedRecordsChangedType Action { get; }

        /// <summary>
        /// The first selected record after the change, or null if none is selected.
        /// </summary>
        public SelectedRecord SelectedRecord { get; }
    }

    /// <summary>
    /// One entry of the selected records.
    /// </summary>
    public class SelectedRecord
    {
        /// <summary>
        /// Creates the entry for <paramref name="record"/>.
        /// </summary>
        internal SelectedRecord(Record record)
        {
            Record = record;
        }

        /// <summary>
        /// The selected record; GetData() gives the bound object.
        /// </summary>
        public Record Record { get; }
    }

    /// <summary>
    /// The records selected in a table, in the order they are shown.
    /// </summary>
    public class SelectedRecordsCollection : IEnumerable<SelectedRecord>
    {
        private readonly List<SelectedRecord> items = new List<SelectedRecord>();

        /// <summary>
        /// Raised by <see cref="Clear"/>, so the owning grid can clear its rows and report the change.
        /// </summary>
        internal event EventHandler ClearRequested;

        /// <summary>
        /// The number of selected records.
        /// </summary>
        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// The selected record at <paramref name="index"/>.
        /// </summary>
        public SelectedRecord this[int index]
        {
            get { return items[index]; }
        }

        /// <summary>
        /// Deselects all records.
        /// </summary>
        public void Clear()
        {
            ClearRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Whether <paramref name="record"/> is selected.
        /// </summary>
        public bool Contains(Record record)
        {
            return items.Exists(x => x.Record == record);
        }

        /// <summary>
        /// Replaces the selection with <paramref name="records"/>; true if it differs from before.
        /// </summary>
        internal bool Set(IList<Record> records)
        {
            bool same = records.Count == items.Count;
            for (int i = 0; same && i < records.Count; i++)
            {
                same = items[i].Record == records[i];
            }
            if (same)
            {
                return false;
            }
            items.Clear();
            foreach (Record record in records)
            {
                items.Add(new SelectedRecord(record));
            }
            return true;
        }

        /// <summary>
        /// Enumerates the selected records.
        /// </summary>
        public IEnumerator<SelectedRecord> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
