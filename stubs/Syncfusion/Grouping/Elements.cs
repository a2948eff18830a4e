// Stand-in for the commercial Syncfusion WinForms library (not served by any registry here): the rows of the
// grouping engine (records, groups, group captions), written from the callers in 001_CMOSMEATools only.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Syncfusion.Grouping
{
    /// <summary>
    /// One displayed row of a grouped table: a record or the caption of a group.
    /// </summary>
    public abstract class Element
    {
        /// <summary>
        /// Creates an element that belongs to <paramref name="parentGroup"/> (null at top level).
        /// </summary>
        internal Element(Group parentGroup)
        {
            ParentGroup = parentGroup;
        }

        /// <summary>
        /// The group this element belongs to, or null at top level.
        /// </summary>
        public Group ParentGroup { get; internal set; }

        /// <summary>
        /// The record this element shows, or null if it shows no record (a group caption).
        /// </summary>
        public virtual Record GetRecord()
        {
            return null;
        }

        /// <summary>
        /// The record this element is part of, or null if it is part of none (a group caption).
        /// </summary>
        public virtual Record ParentRecord
        {
            get { return null; }
        }
    }

    /// <summary>
    /// One object of the grid's data source. Its fields are the item's properties.
    /// </summary>
    public sealed class Record : Element
    {
        private readonly object data;
        private readonly PropertyDescriptorCollection properties;

        /// <summary>
        /// Creates the record of <paramref name="data"/>, whose fields are <paramref name="properties"/>.
        /// </summary>
        internal Record(object data, PropertyDescriptorCollection properties) : base(null)
        {
            this.data = data;
            this.properties = properties;
        }

        /// <summary>
        /// The bound object itself.
        /// </summary>
        public object GetData()
        {
            return data;
        }

        /// <summary>
        /// The current value of the field (property) <paramref name="fieldName"/> of the bound object.
        /// Throws ArgumentException for a name that is not a field of the data source.
        /// </summary>
        public object GetValue(string fieldName)
        {
            PropertyDescriptor property = properties.Find(fieldName, false);
            if (property == null)
            {
                throw new ArgumentException("The data source has no field named '" + fieldName + "'.", nameof(fieldName));
            }
            return property.GetValue(data);
        }

        /// <summary>
        /// The record itself.
        /// </summary>
        public override Record GetRecord()
        {
            return this;
        }

        /// <summary>
        /// The record itself.
        /// </summary>
        public override Record ParentRecord
        {
            get { return this; }
        }
    }

    /// <summary>
    /// The caption row of a group ("Directory: C:\data - 3 Items").
    /// </summary>
    public sealed class CaptionRow : Element
    {
        /// <summary>
        /// Creates the caption of <paramref name="group"/>.
        /// </summary>
        internal CaptionRow(Group group) : base(group)
        {
        }
    }

    /// <summary>
    /// The records that share one value (the category) of a grouped column, possibly split
    /// further into sub-groups by the next grouped column.
    /// </summary>
    public sealed class Group
    {
        /// <summary>
        /// Creates a group of the given category at the given level (0 = grouped by the first
        /// grouped column).
        /// </summary>
        internal Group(Group parentGroup, object category, int level)
        {
            ParentGroup = parentGroup;
            Category = category;
            Level = level;
            CaptionRow = new CaptionRow(this);
            Groups = new List<Group>();
            Records = new List<Record>();
        }

        /// <summary>
        /// The enclosing group, or null for a group at level 0.
        /// </summary>
        public Group ParentGroup { get; }

        /// <summary>
        /// The grouped column's value that all records of this group share.
        /// </summary>
        public object Category { get; }

        /// <summary>
        /// The nesting level: 0 for groups of the first grouped column.
        /// </summary>
        public int Level { get; }

        /// <summary>
        /// Whether the records and sub-groups are shown under the caption.
        /// </summary>
        public bool IsExpanded { get; internal set; }

        /// <summary>
        /// The caption row of this group.
        /// </summary>
        public CaptionRow CaptionRow { get; }

        /// <summary>
        /// The number of records in this group and all its sub-groups.
        /// </summary>
        public int RecordCount
        {
            get
            {
                int count = Records.Count;
                foreach (Group group in Groups)
                {
                    count += group.RecordCount;
                }
                return count;
            }
        }

        /// <summary>
        /// The sub-groups (empty at the last grouping level).
        /// </summary>
        internal List<Group> Groups { get; }

        /// <summary>
        /// The records directly in this group (empty unless this is the last grouping level).
        /// </summary>
        internal List<Record> Records { get; }

        /// <summary>
        /// A key that names this group across rebuilds: the categories from the top down.
        /// </summary>
        internal string Path
        {
            get { return (ParentGroup == null ? "" : ParentGroup.Path + "\u001f") + Convert.ToString(Category); }
        }
    }
}
