/*
 * Holds a block of read data with its dimensions; Rank counts the dimensions.
 */
namespace Branelor.Hdf5.FileIO
{
    public class DatasetPacket<T>
    {
        public int Rank { get { return Dims.Length; } }
        public ulong[] Dims;
        public T[] Data;

        public DatasetPacket(T[] data, ulong[] dims)
        {
            Data = data;
            Dims = dims;
        }
    }
}
