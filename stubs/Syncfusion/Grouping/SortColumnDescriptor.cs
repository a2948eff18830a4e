// Stand-in for the commercial Syncfusion WinForms library (not served by any registry here): the sorted and
// grouped column descriptors of the grouping engine, written from the callers in 001_CMOSMEATools only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Syncfusion.Collections;

namespace Syncfusion.Grouping
{
    /// <summary>
    /// A column by which records are sorted or grouped.
    /// </summary>
    public class SortColumnDescriptor
    {
        /// <summary>
        /// Sorts ascending by the field <paramref name="name"/>.
        /// </summary>
        public SortColumnDescriptor(string name) : this(name, ListSortDirection.Ascending)
        {
        }

        /// <summary>
        /// Sorts by the field <paramref name="name"/> in the given direction.
        /// </summary>
        public SortColumnDescriptor(string name, ListSortDirection sortDirection)
        {
            Name = name;
            SortDirection = sortDirection;
        }

        /// <summary>
        /// The name of the field (property of the bound objects).
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Ascending or descending.
        /// </summary>
        public ListSortDirection SortDirection { get; set; }

        /// <summary>
        /// Compares two field values; null means the values' own ordering (Comparer.Default).
        /// </summary>
        public IComparer Comparer { get; set; }

        /// <summary>
        /// Compares two field values in this column's direction. Nulls come first when ascending.
        /// </summary>
        internal int Compare(object x, object y)
        {
            int result;
            if (x == null || y == null)
            {
                result = (x == null ? 0 : 1) - (y == null ? 0 : 1);
            }
            else
            {
                result = (Comparer ?? System.Collections.Comparer.Default).Compare(x, y);
            }
            return SortDirection == ListSortDirection.Descending ? -result : result;
        }
    }

    /// <summary>
    /// The sorted or grouped columns of a table, in order of precedence. Changing is raised before
    /// each change (its handlers may still edit the item), Changed after it.
    /// </summary>
    public class SortColumnDescriptorCollection : IEnumerable<SortColumnDescriptor>
    {
        private readonly List<SortColumnDescriptor> items = new List<SortColumnDescriptor>();

        /// <summary>
        /// Raised before an item is added or removed, or the collection is cleared.
        /// </summary>
        public event ListPropertyChangedEventHandler Changing;

        /// <summary>
        /// Raised after an item was added or removed, or the collection was cleared.
        /// </summary>
        public event ListPropertyChangedEventHandler Changed;

        /// <summary>
        /// The number of columns.
        /// </summary>
        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// The column at <paramref name="index"/>.
        /// </summary>
        public SortColumnDescriptor this[int index]
        {
            get { return items[index]; }
        }

        /// <summary>
        /// The column for the field <paramref name="name"/>, or null.
        /// </summary>
        public SortColumnDescriptor this[string name]
        {
            get { return items.Find(x => x.Name == name); }
        }

        /// <summary>
        /// Adds an ascending column for the field <paramref name="name"/> and returns its index.
        /// </summary>
        public int Add(string name)
        {
            return Add(new SortColumnDescriptor(name));
        }

        /// <summary>
        /// Adds <paramref name="column"/> and returns its index.
        /// </summary>
        public int Add(SortColumnDescriptor column)
        {
            ListPropertyChangedEventArgs args = new ListPropertyChangedEventArgs(ListPropertyChangedType.Add, items.Count, column);
            Changing?.Invoke(this, args);
            items.Add(column);
            Changed?.Invoke(this, args);
            return items.Count - 1;
        }

        /// <summary>
        /// Removes the column for the field <paramref name="name"/>; false if there is none.
        /// </summary>
        public bool Remove(string name)
        {
            int index = items.FindIndex(x => x.Name == name);
            if (index < 0)
            {
                return false;
            }
            ListPropertyChangedEventArgs args = new ListPropertyChangedEventArgs(ListPropertyChangedType.Remove, index, items[index]);
            Changing?.Invoke(this, args);
            items.RemoveAt(index);
            Changed?.Invoke(this, args);
            return true;
        }

        /// <summary>
        /// Removes all columns.
        /// </summary>
        public void Clear()
        {
            ListPropertyChangedEventArgs args = new ListPropertyChangedEventArgs(ListPropertyChangedType.Reset, -1, null);
            Changing?.Invoke(this, args);
            items.Clear();
            Changed?.Invoke(this, args);
        }

        /// <summary>
        /// Reverses the direction of the column for the field <paramref name="name"/>, if present.
        /// </summary>
        internal void ToggleDirection(string name)
        {
            int index = items.FindIndex(x => x.Name == name);
            if (index >= 0)
            {
                SortColumnDescriptor column = items[index];
                ListPropertyChangedEventArgs args = new ListPropertyChangedEventArgs(ListPropertyChangedType.ItemChanged, index, column);
                Changing?.Invoke(this, args);
                column.SortDirection = column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
                Changed?.Invoke(this, args);
            }
        }

        /// <summary>
        /// Enumerates the columns in order.
        /// </summary>
        public IEnumerator<SortColumnDescriptor> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
