namespace Branelor.CMOS.Base
{
    /// <summary>
    /// An element held by a data cache; its size counts against the cache's memory budget.
    /// </summary>
    public interface ICacheElement
    {
        /// <summary>
        /// The memory the element's content takes, in bytes.
        /// </summary>
        long TotalBytes { get; }
    }

    /// <summary>
    /// A cache element holding content of type T (e.g. a unit's source signal or STA).
    /// </summary>
    public interface ICacheElementContent<T> : ICacheElement
    {
        /// <summary>
        /// The cached content.
        /// </summary>
        T Content { get; }
    }
}
