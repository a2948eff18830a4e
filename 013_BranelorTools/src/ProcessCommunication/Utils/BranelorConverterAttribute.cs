using System;

namespace Branelor.ProcessCommunication.Utils
{
    /// <summary>
    /// Marks the public static <see cref="ITypeConverter"/> property of a
    /// <see cref="BranelorConvertableTypeAttribute"/> type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = false)]
    public sealed class BranelorConverterAttribute : Attribute
    {
    }
}
