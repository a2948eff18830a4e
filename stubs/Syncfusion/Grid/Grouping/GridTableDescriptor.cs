// Stand-in for the commercial Syncfusion WinForms library (not served by any registry here): the table and
// column descriptors of the grid grouping control, written from the callers in 001_CMOSMEATools only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Syncfusion.Grouping;

namespace Syncfusion.Windows.Forms.Grid.Grouping
{
    /// <summary>
    /// What part of a table descriptor changed, so the grid redoes only what is needed.
    /// </summary>
    internal enum DescriptorChange
    {
        /// <summary>Visible or grouped columns, or header texts: the columns are rebuilt.</summary>
        Columns,
        /// <summary>A column width.</summary>
        Width,
        /// <summary>Sorting: the rows are rebuilt.</summary>
        Sort,
        /// <summary>Looks only: the grid is repainted.</summary>
        Appearance,
    }

    /// <summary>
    /// The appearance of the cells of a whole table.
    /// </summary>
    public class GridTableDescriptorAppearance
    {
        /// <summary>
        /// Laid over every cell.
        /// </summary>
        public GridStyleInfo AnyCell { get; } = new GridStyleInfo();

        /// <summary>
        /// Laid over every record field cell, after <see cref="AnyCell"/>.
        /// </summary>
        public GridStyleInfo AnyRecordFieldCell { get; } = new GridStyleInfo();
    }

    /// <summary>
    /// The appearance of the cells of one column.
    /// </summary>
    public class GridColumnDescriptorAppearance
    {
        /// <summary>
        /// Laid over the column's record field cells, after the table's appearance.
        /// </summary>
        public GridStyleInfo AnyRecordFieldCell { get; } = new GridStyleInfo();
    }

    /// <summary>
    /// One column of the table: a field (property) of the bound objects.
    /// </summary>
    public class GridColumnDescriptor
    {
        private readonly GridTableDescriptor owner;
        private string headerText;
        private int width = 100;
        private bool allowSort = true;

        /// <summary>
        /// Creates the column for <paramref name="property"/>.
        /// </summary>
        internal GridColumnDescriptor(GridTableDescriptor owner, PropertyDescriptor property)
        {
            this.owner = owner;
            Property = property;
            Name = property.Name;
        }

        /// <summary>
        /// The field name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The column header (default: the field name).
        /// </summary>
        public string HeaderText
        {
            get { return headerText ?? Name; }
            set
            {
                headerText = value;
                owner.OnChanged(DescriptorChange.Columns);
            }
        }

        /// <summary>
        /// The width in pixels.
        /// </summary>
        public int Width
        {
            get { return width; }
            set
            {
                if (width != value)
                {
                    width = value;
                    owner.OnChanged(DescriptorChange.Width);
                }
            }
        }

        /// <summary>
        /// Whether a click on the header sorts by this column.
        /// </summary>
        public bool AllowSort
        {
            get { return allowSort; }
            set { allowSort = value; }
        }

        /// <summary>
        /// The look of this column's cells.
        /// </summary>
        public GridColumnDescriptorAppearance Appearance { get; } = new GridColumnDescriptorAppearance();

        /// <summary>
        /// The property that gives the field's values.
        /// </summary>
        internal PropertyDescriptor Property { get; }
    }

    /// <summary>
    /// All columns of the table, one per field of the bound objects.
    /// </summary>
    public class GridColumnDescriptorCollection : IEnumerable<GridColumnDescriptor>
    {
        private readonly List<GridColumnDescriptor> items = new List<GridColumnDescriptor>();

        /// <summary>
        /// The number of columns.
        /// </summary>
        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// The column of the field <paramref name="name"/>, or null if the data source has no such field.
        /// </summary>
        public GridColumnDescriptor this[string name]
        {
            get { return items.Find(x => x.Name == name); }
        }

        /// <summary>
        /// The column at <paramref name="index"/>.
        /// </summary>
        public GridColumnDescriptor this[int index]
        {
            get { return items[index]; }
        }

        /// <summary>
        /// Replaces the columns.
        /// </summary>
        internal void Reset(IEnumerable<GridColumnDescriptor> columns)
        {
            items.Clear();
            items.AddRange(columns);
        }

        /// <summary>
        /// Enumerates the columns.
        /// </summary>
        public IEnumerator<GridColumnDescriptor> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// One shown column, by field name.
    /// </summary>
    public class GridVisibleColumnDescriptor
    {
        /// <summary>
        /// Shows the field <paramref name="name"/>.
        /// </summary>
        public GridVisibleColumnDescriptor(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The field name.
        /// </summary>
        public string Name { get; }
    }

    /// <summary>
    /// The shown columns, left to right.
    /// </summary>
    public class GridVisibleColumnDescriptorCollection : IEnumerable<GridVisibleColumnDescriptor>
    {
        private readonly GridTableDescriptor owner;
        private readonly List<GridVisibleColumnDescriptor> items = new List<GridVisibleColumnDescriptor>();

        /// <summary>
        /// Creates the empty collection of <paramref name="owner"/>.
        /// </summary>
        internal GridVisibleColumnDescriptorCollection(GridTableDescriptor owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// The number of shown columns.
        /// </summary>
        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// The shown column at <paramref name="index"/>.
        /// </summary>
        public GridVisibleColumnDescriptor this[int index]
        {
            get { return items[index]; }
        }

        /// <summary>
        /// Shows the field <paramref name="name"/> as the last column.
        /// </summary>
        public void Add(string name)
        {
            Insert(items.Count, name);
        }

        /// <summary>
        /// Shows the field <paramref name="name"/> at position <paramref name="index"/>.
        /// </summary>
        public void Insert(int index, string name)
        {
            items.Insert(index, new GridVisibleColumnDescriptor(name));
            owner.OnChanged(DescriptorChange.Columns);
        }

        /// <summary>
        /// Hides the field <paramref name="name"/>; false if it was not shown.
        /// </summary>
        public bool Remove(string name)
        {
            int index = items.FindIndex(x => x.Name == name);
            if (index < 0)
            {
                return false;
            }
            items.RemoveAt(index);
            owner.OnChanged(DescriptorChange.Columns);
            return true;
        }

        /// <summary>
        /// Replaces the shown columns without notifying (the caller rebuilds).
        /// </summary>
        internal void Reset(IEnumerable<string> names)
        {
            items.Clear();
            foreach (string name in names)
            {
                items.Add(new GridVisibleColumnDescriptor(name));
            }
        }

        /// <summary>
        /// Enumerates the shown columns, left to right.
        /// </summary>
        public IEnumerator<GridVisibleColumnDescriptor> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// The schema of the grid's table: its columns, which are shown, how records are grouped and
    /// sorted, and the look of its cells.
    /// </summary>
    public class GridTableDescriptor
    {
        private bool allowEdit = true;

        /// <summary>
        /// Creates the empty schema; <paramref name="changed"/> is told of every change.
        /// </summary>
        internal GridTableDescriptor(Action<DescriptorChange> changed)
        {
            Changed = changed;
            Columns = new GridColumnDescriptorCollection();
            VisibleColumns = new GridVisibleColumnDescriptorCollection(this);
            GroupedColumns = new SortColumnDescriptorCollection();
            GroupedColumns.Changed += (sender, e) => OnChanged(DescriptorChange.Columns);
            SortedColumns = new SortColumnDescriptorCollection();
            SortedColumns.Changed += (sender, e) => OnChanged(DescriptorChange.Sort);
        }

        /// <summary>
        /// All columns, one per field of the bound objects; set when the DataSource is set.
        /// </summary>
        public GridColumnDescriptorCollection Columns { get; }

        /// <summary>
        /// The shown columns, left to right; all fields when the DataSource is set.
        /// </summary>
        public GridVisibleColumnDescriptorCollection VisibleColumns { get; }

        /// <summary>
        /// The columns by which records are grouped, outermost first.
        /// </summary>
        public SortColumnDescriptorCollection GroupedColumns { get; }

        /// <summary>
        /// The columns by which records are sorted within their group; a click on a header sorts by it.
        /// </summary>
        public SortColumnDescriptorCollection SortedColumns { get; }

        /// <summary>
        /// Whether cells may be edited. The stand-in grid never edits, so the value is kept only.
        /// </summary>
        public bool AllowEdit
        {
            get { return allowEdit; }
            set { allowEdit = value; }
        }

        /// <summary>
        /// The look of the table's cells.
        /// </summary>
        public GridTableDescriptorAppearance Appearance { get; } = new GridTableDescriptorAppearance();

        /// <summary>
        /// Told of every change.
        /// </summary>
        private Action<DescriptorChange> Changed { get; }

        /// <summary>
        /// Reports a change to the grid.
        /// </summary>
        internal void OnChanged(DescriptorChange change)
        {
            Changed(change);
        }

        /// <summary>
        /// Makes one column per property and shows them all.
        /// </summary>
        internal void SetFields(PropertyDescriptorCollection properties)
        {
            List<GridColumnDescriptor> columns = new List<GridColumnDescriptor>();
            List<string> names = new List<string>();
            foreach (PropertyDescriptor property in properties)
            {
                if (property.IsBrowsable)
                {
                    columns.Add(new GridColumnDescriptor(this, property));
                    names.Add(property.Name);
                }
            }
            Columns.Reset(columns);
            VisibleColumns.Reset(names);
        }
    }

    /// <summary>
    /// Table-wide behaviour.
    /// </summary>
    public class GridTableOptions
    {
        private readonly Action changed;
        private System.Windows.Forms.SelectionMode listBoxSelectionMode = System.Windows.Forms.SelectionMode.One;
        private int indentWidth = 20;

        /// <summary>
        /// Creates the options; <paramref name="changed"/> is told when the layout must be redone.
        /// </summary>
        internal GridTableOptions(Action changed)
        {
            this.changed = changed;
        }

        /// <summary>
        /// How many records a click selects: None, One, or several (MultiSimple/MultiExtended).
        /// </summary>
        public System.Windows.Forms.SelectionMode ListBoxSelectionMode
        {
            get { return listBoxSelectionMode; }
            set
            {
                listBoxSelectionMode = value;
                changed();
            }
        }

        /// <summary>
        /// Whether the user may drag columns to other places. The stand-in never moves columns on a
        /// drag, so the value is kept only.
        /// </summary>
        public bool AllowDragColumns { get; set; }

        /// <summary>
        /// The width of each group indent column.
        /// </summary>
        public int IndentWidth
        {
            get { return indentWidth; }
            set
            {
                indentWidth = value;
                changed();
            }
        }
    }

    /// <summary>
    /// How groups are shown.
    /// </summary>
    public class GridGroupOptions
    {
        private readonly Action changed;
        private bool showCaption = true;
        private bool isExpandedInitialValue;

        /// <summary>
        /// Creates the options; <paramref name="changed"/> is told when the rows must be rebuilt.
        /// </summary>
        internal GridGroupOptions(Action changed)
        {
            this.changed = changed;
        }

        /// <summary>
        /// Whether a group shows its caption row. For the top-level options (the whole table) the
        /// stand-in never shows a caption, so the value is kept only.
        /// </summary>
        public bool ShowCaption
        {
            get { return showCaption; }
            set
            {
                showCaption = value;
                changed();
            }
        }

        /// <summary>
        /// Whether an empty row for a new record is shown before the records. The stand-in grid
        /// never adds records, so the value is kept only.
        /// </summary>
        public bool ShowAddNewRecordBeforeDetails { get; set; }

        /// <summary>
        /// Whether an empty row for a new record is shown after the records. The stand-in grid
        /// never adds records, so the value is kept only.
        /// </summary>
        public bool ShowAddNewRecordAfterDetails { get; set; }

        /// <summary>
        /// Whether a group starts expanded when it first appears.
        /// </summary>
        public bool IsExpandedInitialValue
        {
            get { return isExpandedInitialValue; }
            set
            {
                isExpandedInitialValue = value;
                changed();
            }
        }
    }
}
