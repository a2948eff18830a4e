using System;
using System.Collections.Concurrent;
using System.Reflection;

namespace Branelor.ProcessCommunication.Utils
{
    /// <summary>
    /// Finds the converter of a <see cref="BranelorConvertableTypeAttribute"/> type.
    /// </summary>
    internal static class TypeConverters
    {
        private static readonly ConcurrentDictionary<Type, ITypeConverter> converters = new ConcurrentDictionary<Type, ITypeConverter>();

        /// <summary>
        /// True if the type is marked with <see cref="BranelorConvertableTypeAttribute"/>.
        /// </summary>
        public static bool IsConvertable(Type type)
        {
            return type.IsDefined(typeof(BranelorConvertableTypeAttribute), false);
        }

        /// <summary>
        /// The converter that the type's <see cref="BranelorConverterAttribute"/> property
        /// returns; it is read once per type and kept.
        /// </summary>
        /// <exception cref="InvalidOperationException">The type has no such property.</exception>
        public static ITypeConverter Get(Type type)
        {
            return converters.GetOrAdd(type, t =>
            {
                foreach (PropertyInfo property in t.GetProperties(BindingFlags.Public | BindingFlags.Static))
                {
                    if (property.IsDefined(typeof(BranelorConverterAttribute), false) && typeof(ITypeConverter).IsAssignableFrom(property.PropertyType))
                    {
                        var converter = (ITypeConverter)property.GetValue(null);
                        if (converter != null)
                            return converter;
                    }
                }
                throw new InvalidOperationException(t.FullName + " has no public static ITypeConverter property marked [BranelorConverter].");
            });
        }
    }
}
