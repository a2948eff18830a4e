using System;

namespace Branelor.ProcessCommunication.Utils
{
    /// <summary>
    /// Marks a type that is sent between processes with its own converter: the type must have a
    /// public static property of type <see cref="ITypeConverter"/> marked with
    /// <see cref="BranelorConverterAttribute"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
    public sealed class BranelorConvertableTypeAttribute : Attribute
    {
    }
}
