// Stand-in for the commercial Syncfusion WinForms library (not served by any registry here): how the grid
// stand-in finds the fields of the objects in its DataSource, written from the callers in 001_CMOSMEATools only.
using System;
using System.Collections;
using System.ComponentModel;

namespace Syncfusion.ComponentModel
{
    /// <summary>
    /// Finds the bindable properties of the items of a list, which the grid shows as its columns.
    /// </summary>
    public static class ItemProperties
    {
        /// <summary>
        /// Returns the properties of the items of <paramref name="dataSource"/>: the list's own
        /// description if it is an ITypedList, else the public properties of the item type of a
        /// generic list, else those of its first item. An empty collection if none can be found.
        /// </summary>
        public static PropertyDescriptorCollection Of(object dataSource)
        {
            if (dataSource is ITypedList typedList)
            {
                return typedList.GetItemProperties(null);
            }
            if (dataSource == null)
            {
                return PropertyDescriptorCollection.Empty;
            }

            Type itemType = FindItemType(dataSource.GetType());
            if (itemType != null)
            {
                return TypeDescriptor.GetProperties(itemType);
            }
            if (dataSource is IList list && list.Count > 0 && list[0] != null)
            {
                return TypeDescriptor.GetProperties(list[0]);
            }
            return PropertyDescriptorCollection.Empty;
        }

        /// <summary>
        /// The T of the first IList&lt;T&gt; the type implements, or null.
        /// </summary>
        private static Type FindItemType(Type listType)
        {
            foreach (Type implemented in listType.GetInterfaces())
            {
                if (implemented.IsGenericType && implemented.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IList<>))
                {
                    return implemented.GetGenericArguments()[0];
                }
            }
            return null;
        }
    }
}
