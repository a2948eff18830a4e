// Stand-in for the commercial Syncfusion WinForms library (not served by any registry here): the grouping
// engine of the grid grouping control (records sorted, grouped and laid out as rows), written from the callers
// in 001_CMOSMEATools only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Syncfusion.Grouping;

namespace Syncfusion.Windows.Forms.Grid.Grouping
{
    /// <summary>
    /// The records of the grid's data source, sorted within their groups, and the rows they are
    /// shown in (group captions and records of expanded groups).
    /// </summary>
    public class GridTable
    {
        private Dictionary<object, Record> recordsByData = new Dictionary<object, Record>(IdentityComparer.Instance);
        private readonly Dictionary<string, bool> expandedByPath = new Dictionary<string, bool>();
        private readonly List<Element> displayElements = new List<Element>();
        private readonly List<bool> alternate = new List<bool>();
        private readonly Dictionary<Element, int> displayIndex = new Dictionary<Element, int>();
        private readonly List<Group> topGroups = new List<Group>();
        private readonly List<Record> ungroupedRecords = new List<Record>();
        private readonly List<SortColumnDescriptor> groupColumns = new List<SortColumnDescriptor>();

        /// <summary>
        /// Creates the empty table.
        /// </summary>
        internal GridTable()
        {
            SelectedRecords = new SelectedRecordsCollection();
        }

        /// <summary>
        /// The selected records.
        /// </summary>
        public SelectedRecordsCollection SelectedRecords { get; }

        /// <summary>
        /// The shown rows, top to bottom.
        /// </summary>
        internal IList<Element> DisplayElements
        {
            get { return displayElements; }
        }

        /// <summary>
        /// The grouped column whose groups are at <paramref name="level"/>.
        /// </summary>
        internal SortColumnDescriptor GroupColumnAt(int level)
        {
            return level < groupColumns.Count ? groupColumns[level] : null;
        }

        /// <summary>
        /// Whether the row at <paramref name="index"/> is a record in an odd row of its group.
        /// </summary>
        internal bool IsAlternate(int index)
        {
            return alternate[index];
        }

        /// <summary>
        /// The row of <paramref name="element"/>, or -1 if it is not shown.
        /// </summary>
        internal int IndexOf(Element element)
        {
            int index;
            return element != null && displayIndex.TryGetValue(element, out index) ? index : -1;
        }

        /// <summary>
        /// Whether <paramref name="record"/> still stands for an item of the data source.
        /// </summary>
        internal bool Contains(Record record)
        {
            Record current;
            return recordsByData.TryGetValue(record.GetData(), out current) && current == record;
        }

        /// <summary>
        /// Forgets all records (the data source or its fields changed).
        /// </summary>
        internal void Reset()
        {
            recordsByData.Clear();
        }

        /// <summary>
        /// Rebuilds the records from <paramref name="items"/> (an item's record is kept while the
        /// item stays), sorts them by the sorted columns, groups them by the grouped columns whose
        /// fields exist, and lays out the rows.
        /// </summary>
        internal void Rebuild(IList<object> items, PropertyDescriptorCollection fields, GridTableDescriptor descriptor, GridGroupOptions groupOptions)
        {
            Dictionary<object, Record> records = new Dictionary<object, Record>(IdentityComparer.Instance);
            List<Record> ordered = new List<Record>(items.Count);
            foreach (object item in items)
            {
                if (item == null || records.ContainsKey(item))
                {
                    continue;
                }
                Record record;
                if (!recordsByData.TryGetValue(item, out record))
                {
                    record = new Record(item, fields);
                }
                records.Add(item, record);
                ordered.Add(record);
            }
            recordsByData = records;

            Sort(ordered, fields, descriptor.SortedColumns);

            groupColumns.Clear();
            foreach (SortColumnDescriptor column in descriptor.GroupedColumns)
            {
                if (fields.Find(column.Name, false) != null)
                {
                    groupColumns.Add(column);
                }
            }
            topGroups.Clear();
            ungroupedRecords.Clear();
            if (groupColumns.Count == 0)
            {
                foreach (Record record in ordered)
                {
                    record.ParentGroup = null;
                }
                ungroupedRecords.AddRange(ordered);
            }
            else
            {
                topGroups.AddRange(BuildGroups(ordered, fields, null, 0, groupOptions.IsExpandedInitialValue));
            }
            Layout(groupOptions);
        }

        /// <summary>
        /// Expands a collapsed group or collapses an expanded one, and lays out the rows again.
        /// </summary>
        internal void ToggleExpanded(Group group, GridGroupOptions groupOptions)
        {
            group.IsExpanded = !group.IsExpanded;
            expandedByPath[group.Path] = group.IsExpanded;
            Layout(groupOptions);
        }

        /// <summary>
        /// Stable sort by the sorted columns in order of precedence; columns whose field does not
        /// exist are ignored.
        /// </summary>
        private static void Sort(List<Record> records, PropertyDescriptorCollection fields, SortColumnDescriptorCollection sortedColumns)
        {
            List<KeyValuePair<SortColumnDescriptor, PropertyDescriptor>> keys = new List<KeyValuePair<SortColumnDescriptor, PropertyDescriptor>>();
            foreach (SortColumnDescriptor column in sortedColumns)
            {
                PropertyDescriptor property = fields.Find(column.Name, false);
                if (property != null)
                {
                    keys.Add(new KeyValuePair<SortColumnDescriptor, PropertyDescriptor>(column, property));
                }
            }
            if (keys.Count == 0)
            {
                return;
            }

            Dictionary<Record, int> position = new Dictionary<Record, int>();
            for (int i = 0; i < records.Count; i++)
            {
                position[records[i]] = i;
            }
            records.Sort((x, y) =>
            {
                foreach (KeyValuePair<SortColumnDescriptor, PropertyDescriptor> key in keys)
                {
                    int result = key.Key.Compare(key.Value.GetValue(x.GetData()), key.Value.GetValue(y.GetData()));
                    if (result != 0)
                    {
                        return result;
                    }
                }
                return position[x].CompareTo(position[y]);
            });
        }

        /// <summary>
        /// Splits <paramref name="records"/> (already sorted) into groups by the value of the
        /// grouped column at <paramref name="level"/>, ordered by that column, and recurses into
        /// the next level. A group keeps its expanded state across rebuilds.
        /// </summary>
        private List<Group> BuildGroups(List<Record> records, PropertyDescriptorCollection fields, Group parent, int level, bool expandedInitially)
        {
            SortColumnDescriptor column = groupColumns[level];
            PropertyDescriptor property = fields.Find(column.Name, false);
            List<Group> groups = new List<Group>();
            List<List<Record>> members = new List<List<Record>>();
            Dictionary<object, int> indexByCategory = new Dictionary<object, int>();
            int nullIndex = -1;
            foreach (Record record in records)
            {
                object category = property.GetValue(record.GetData());
                int index;
                if (category == null)
                {
                    index = nullIndex;
                }
                else if (!indexByCategory.TryGetValue(category, out index))
                {
                    index = -1;
                }
                if (index < 0)
                {
                    index = groups.Count;
                    groups.Add(new Group(parent, category, level));
                    members.Add(new List<Record>());
                    if (category == null)
                    {
                        nullIndex = index;
                    }
                    else
                    {
                        indexByCategory.Add(category, index);
                    }
                }
                members[index].Add(record);
            }

            for (int i = 0; i < groups.Count; i++)
            {
                Group group = groups[i];
                bool expanded;
                group.IsExpanded = expandedByPath.TryGetValue(group.Path, out expanded) ? expanded : expandedInitially;
                if (level + 1 < groupColumns.Count)
                {
                    group.Groups.AddRange(BuildGroups(members[i], fields, group, level + 1, expandedInitially));
                }
                else
                {
                    foreach (Record record in members[i])
                    {
                        record.ParentGroup = group;
                    }
                    group.Records.AddRange(members[i]);
                }
            }

            List<int> order = new List<int>();
            for (int i = 0; i < groups.Count; i++)
            {
                order.Add(i);
            }
            order.Sort((x, y) =>
            {
                int result = column.Compare(groups[x].Category, groups[y].Category);
                return result != 0 ? result : x.CompareTo(y);
            });
            List<Group> sorted = new List<Group>();
            foreach (int index in order)
            {
                sorted.Add(groups[index]);
            }
            return sorted;
        }

        /// <summary>
        /// Lays out the rows: for each group its caption (if captions are shown) and, when it is
        /// expanded or has no caption to expand it by, its sub-groups and records.
        /// </summary>
        private void Layout(GridGroupOptions groupOptions)
        {
            displayElements.Clear();
            alternate.Clear();
            displayIndex.Clear();
            if (groupColumns.Count == 0)
            {
                AddRecords(ungroupedRecords);
            }
            foreach (Group group in topGroups)
            {
                AddGroup(group, groupOptions.ShowCaption);
            }
        }

        private void AddGroup(Group group, bool showCaption)
        {
            if (showCaption)
            {
                Add(group.CaptionRow, false);
            }
            if (!showCaption || group.IsExpanded)
            {
                foreach (Group child in group.Groups)
                {
                    AddGroup(child, showCaption);
                }
                AddRecords(group.Records);
            }
        }

        private void AddRecords(List<Record> records)
        {
            for (int i = 0; i < records.Count; i++)
            {
                Add(records[i], i % 2 == 1);
            }
        }

        private void Add(Element element, bool isAlternate)
        {
            displayIndex[element] = displayElements.Count;
            displayElements.Add(element);
            alternate.Add(isAlternate);
        }

        /// <summary>
        /// Compares bound objects by reference, so items with their own Equals stay separate records.
        /// </summary>
        private sealed class IdentityComparer : IEqualityComparer<object>
        {
            public static readonly IdentityComparer Instance = new IdentityComparer();

            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }
    }

    /// <summary>
    /// The table model of the grid grouping control.
    /// </summary>
    public class GridTableModel
    {
        /// <summary>
        /// Creates the model of <paramref name="table"/>.
        /// </summary>
        internal GridTableModel(GridTable table)
        {
            Table = table;
        }

        /// <summary>
        /// The table (records, rows and selection).
        /// </summary>
        public GridTable Table { get; }
    }
}
