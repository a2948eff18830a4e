namespace Branelor.ProcessCommunication.Utils
{
    /// <summary>
    /// Base of the converters that a <see cref="BranelorConvertableTypeAttribute"/> type returns
    /// from its <see cref="BranelorConverterAttribute"/> property.
    /// </summary>
    public abstract class BaseTypeConverter : ITypeConverter
    {
        /// <inheritdoc />
        public abstract byte[] Encode(object parameter);

        /// <inheritdoc />
        public abstract object Decode(byte[] array, ref int offset);
    }
}
