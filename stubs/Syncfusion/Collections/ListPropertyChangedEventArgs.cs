// Stand-in for the commercial Syncfusion WinForms library (not served by any registry here): the change
// notification of its descriptor collections, written from the callers in 001_CMOSMEATools only.
using System;

namespace Syncfusion.Collections
{
    /// <summary>
    /// The kind of change a descriptor collection is about to make (Changing) or has made (Changed).
    /// </summary>
    public enum ListPropertyChangedType
    {
        /// <summary>An item is added at the end.</summary>
        Add,
        /// <summary>An item is removed.</summary>
        Remove,
        /// <summary>A property of an item changes, e.g. the direction of a sort column.</summary>
        ItemChanged,
        /// <summary>All items are removed.</summary>
        Reset,
    }

    /// <summary>
    /// Describes one change of a descriptor collection. Handlers of a Changing event may still edit
    /// <see cref="Item"/>, e.g. attach a comparer to a sort column before it is used.
    /// </summary>
    public class ListPropertyChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments for a change of the item at an index.
        /// </summary>
        public ListPropertyChangedEventArgs(ListPropertyChangedType action, int index, object item)
        {
            Action = action;
            Index = index;
            Item = item;
        }

        /// <summary>
        /// The kind of change.
        /// </summary>
        public ListPropertyChangedType Action { get; }

        /// <summary>
        /// The index of the item in the collection, or -1 for a reset.
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// The item that is added, removed or changed; null for a reset.
        /// </summary>
        public object Item { get; }
    }

    /// <summary>
    /// Handles a change of a descriptor collection.
    /// </summary>
    public delegate void ListPropertyChangedEventHandler(object sender, ListPropertyChangedEventArgs e);
}
