/*
 * Stores at most one cache element per element type for a single neuron unit in a thread-safe
 * dictionary. Set wraps raw content through CacheElementFactory and TryGet unwraps it by casting.
 * The two GetUsage overloads report byte sizes that DataCache uses to track its total memory.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Branelor.CMOS.Base;

namespace Branelor.CMOS.SpikeSorter.Caching
{
    /// <summary>
    /// Cache holder for single neuron unit.
    /// </summary>
    public class UnitCache
    {
        private ConcurrentDictionary<enCacheElementType, ICacheElement> cache;

        public UnitCache()
        {
            cache = new ConcurrentDictionary<enCacheElementType, ICacheElement>();
        }

        public enum enCacheElementType
        {
            SourceSignal, STA, Cutout
        }

        public bool TryGet<T>(enCacheElementType type, out T content)
        {
            if (!cache.TryGetValue(type, out ICacheElement value))
            {
                content = default(T);
                return false;
            }
            // T must be the element's content type: double[] for SourceSignal, Dictionary<int,
            // double[]> for STA or List<SourcePeak> for Cutout. Any other T makes this cast throw
            // InvalidCastException.
            content = ((ICacheElementContent<T>) value).Content;
            return true;
        }

        public void Set(enCacheElementType type, object content)
        {
            // Both branches build a new element, so a second Set replaces the earlier content of
            // that type instead of merging with it.
            cache.AddOrUpdate(type, 
                (t) => CacheElementFactory.CreateElement(type, content), 
                (t, c) => CacheElementFactory.CreateElement(type, content));
        }

        public long GetUsage()
        {
            return cache.Values.Sum(x => x.TotalBytes);
        }

        public long GetUsage(enCacheElementType elementType)
        {
            // A missing type yields 0, which lets DataCache compute the size change of a first
            // insert.
            return cache.TryGetValue(elementType, out var value) ? value.TotalBytes : 0;
        }
    }

    /// <summary>
    /// Generell factory methods
    /// </summary>
    static class CacheElementFactory
    {
        /// <summary>
        /// Transfers the event to explicit creation methods based on type
        /// </summary>
        /// <param name="type"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public static ICacheElement CreateElement(UnitCache.enCacheElementType type, object content)
        {
            // Each case casts content to exactly one type, so content of any other type throws
            // InvalidCastException.
            switch (type)
            {
                case UnitCache.enCacheElementType.SourceSignal:
                    return new SourceCacheElement((double[])content);
                case UnitCache.enCacheElementType.STA:
                    return new StaCacheElement((System.Collections.Generic.Dictionary<int, double[]>)content);
                case UnitCache.enCacheElementType.Cutout:
                    return new CutoutCacheElement((System.Collections.Generic.List<SourcePeak>)content);
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
