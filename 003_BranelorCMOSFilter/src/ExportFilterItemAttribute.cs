/*
 * MEF export attribute that registers a class as an IFilterItem and carries its descriptive fields
 * as metadata. LibModel reads this metadata through IFilterItemMeta to list the filters and to
 * find one by GUID.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Forms;

namespace Branelor.CMOS.Filter
{
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ExportFilterItemAttribute : ExportAttribute, IFilterItemMeta
    {
        public ExportFilterItemAttribute(string name, string guid, int groupID, int iconID, string description, string shortDescription, string author, int version) : base(typeof(IFilterItem))
        {
            // Kept as a string; LibModel compares it using Guid.Parse, so it must hold a parsable
            // GUID or lookups throw.
            Guid = guid;
            Name = name;
            GroupID = groupID;
            IconID = iconID;
            Description = description;
            ShortDescription = shortDescription;
            Author = author;
            Version = version;
        }

        public string Guid { get; private set; }

        public string Name { get; private set; }

        public int GroupID { get; private set; }

        public int IconID { get; private set; }

        public string Description { get; private set; }

        public string ShortDescription { get; private set; }

        public string Author { get; private set; }

        public int Version { get; private set; }
    }
}
