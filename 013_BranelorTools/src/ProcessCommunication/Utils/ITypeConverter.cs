namespace Branelor.ProcessCommunication.Utils
{
    /// <summary>
    /// Turns objects of one type into bytes and back, for sending them to another process.
    /// </summary>
    public interface ITypeConverter
    {
        /// <summary>
        /// Encodes the object into bytes.
        /// </summary>
        byte[] Encode(object parameter);

        /// <summary>
        /// Decodes an object from the array, starting at offset, and advances offset past the
        /// bytes read, so that the next value can be read from the same array.
        /// </summary>
        object Decode(byte[] array, ref int offset);
    }
}
