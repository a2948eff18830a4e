using System;
using System.Collections;
using System.Collections.Generic;

namespace Branelor.CMOS.Base
{
    /// <summary>
    /// A list that raises an event on every change.
    /// </summary>
    /// <typeparam name="T">The item type.</typeparam>
    public class NotificationList<T> : IEnumerable<T>
    {
        /// <summary>
        /// Arguments of the single-item events.
        /// </summary>
        public class ValueEventArgs : EventArgs
        {
            /// <summary>
            /// The item added or removed.
            /// </summary>
            public T Value { get; private set; }

            /// <summary>
            /// Constructor.
            /// </summary>
            public ValueEventArgs(T value)
            {
                Value = value;
            }
        }

        /// <summary>
        /// Arguments of <see cref="EvtSetItems"/>.
        /// </summary>
        public class ValuesEventArgs : EventArgs
        {
            /// <summary>
            /// The new content.
            /// </summary>
            public List<T> Values { get; private set; }

            /// <summary>
            /// Constructor.
            /// </summary>
            public ValuesEventArgs(List<T> values)
            {
                Values = values;
            }
        }

        private readonly List<T> items = new List<T>();

        /// <summary>
        /// Raised after an item was added.
        /// </summary>
        public event Action<ValueEventArgs> EvtAddedItem;

        /// <summary>
        /// Raised after an item was removed.
        /// </summary>
        public event Action<ValueEventArgs> EvtRemovedItem;

        /// <summary>
        /// Raised after the content was replaced.
        /// </summary>
        public event Action<ValuesEventArgs> EvtSetItems;

        /// <summary>
        /// Raised after the list was emptied.
        /// </summary>
        public event Action EvtCleared;

        /// <summary>
        /// The number of items.
        /// </summary>
        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// Appends an item and raises <see cref="EvtAddedItem"/>.
        /// </summary>
        public void Add(T item)
        {
            items.Add(item);
            EvtAddedItem?.Invoke(new ValueEventArgs(item));
        }

        /// <summary>
        /// Removes an item; raises <see cref="EvtRemovedItem"/> if it was in the list.
        /// </summary>
        public bool Remove(T item)
        {
            bool removed = items.Remove(item);
            if (removed)
            {
                EvtRemovedItem?.Invoke(new ValueEventArgs(item));
            }
            return removed;
        }

        /// <summary>
        /// Tells whether the item is in the list.
        /// </summary>
        public bool Contains(T item)
        {
            return items.Contains(item);
        }

        /// <summary>
        /// Empties the list and raises <see cref="EvtCleared"/>.
        /// </summary>
        public void Clear()
        {
            items.Clear();
            EvtCleared?.Invoke();
        }

        /// <summary>
        /// Replaces the content and raises <see cref="EvtSetItems"/> with a copy of it.
        /// </summary>
        public void Set(IEnumerable<T> newItems)
        {
            items.Clear();
            items.AddRange(newItems);
            EvtSetItems?.Invoke(new ValuesEventArgs(new List<T>(items)));
        }

        /// <summary>
        /// A copy of the items.
        /// </summary>
        public List<T> GetList()
        {
            return new List<T>(items);
        }

        /// <inheritdoc/>
        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
