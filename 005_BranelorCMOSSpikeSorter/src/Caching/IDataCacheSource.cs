using Branelor.CMOS.Base;

namespace Branelor.CMOS.SpikeSorter.Caching
{
    /// <summary>
    /// A backing store of a <see cref="DataCache"/> (e.g. a file), which keeps what the cache
    /// evicts from memory.
    /// </summary>
    public interface IDataCacheSource
    {
        /// <summary>
        /// Binds the source to a file.
        /// </summary>
        /// <param name="fileName">The file holding the cached data.</param>
        /// <param name="initializeFromFile">True to keep and index the data already in the file;
        /// false to start with an empty file.</param>
        void Initialize(string fileName, bool initializeFromFile = false);

        /// <summary>
        /// Reads an element of a unit, or returns null if the source does not hold it.
        /// </summary>
        /// <typeparam name="T">Type of the content.</typeparam>
        /// <param name="unit">The unit the element belongs to.</param>
        /// <param name="type">Which element of the unit.</param>
        ICacheElementContent<T> GetFromSource<T>(NeuronUnit unit, UnitCache.enCacheElementType type);

        /// <summary>
        /// Stores an element of a unit, replacing the stored one.
        /// </summary>
        /// <typeparam name="T">Type of the content.</typeparam>
        /// <param name="unit">The unit the element belongs to.</param>
        /// <param name="type">Which element of the unit.</param>
        /// <param name="element">The element to store.</param>
        void WriteToSource<T>(NeuronUnit unit, UnitCache.enCacheElementType type, ICacheElementContent<T> element);
    }
}
