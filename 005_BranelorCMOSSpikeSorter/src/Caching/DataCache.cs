using System;
using System.Collections.Concurrent;
using Branelor.CMOS.Base;
using Branelor.CMOS.SpikeSorter.Caching;

namespace Branelor.CMOS.SpikeSorter.Caching
{
    public class DataCache
    {
        /// <summary>
        /// This is a running byte total of all cached elements; it is updated with plain +=, not
        /// atomically.
        /// </summary>
        private long currentCacheUsage;
        private UnitCacheRegistry registry;
        private ConcurrentDictionary<Guid, UnitCache> unitCache; 
        /// <summary>
        /// Get/Set the data source from/to which cached data should be pulled/stored.
        /// </summary>
        public IDataCacheSource Source { get; set; }

        /// <summary>
        /// Defines the maximum allowed bytes of memory that should be allocated for the data cache. 
        /// The holdings will slowly be pushed out of the cache to limit its memory consumption.
        /// </summary>
        public long MaxBytesInCache { get; set; }

        public DataCache()
        {
            // Eviction is effectively off until a limit is assigned.
            MaxBytesInCache = Int64.MaxValue;
            unitCache = new ConcurrentDictionary<Guid, UnitCache>();
            registry = new UnitCacheRegistry();
        }

        /// <summary>
        /// Gets the requested data of the requested unit. If the requested data is not available
        /// in the cache, it will try to get it from the source (if one is assigned). If it is still
        /// not present, a default instance of the object is returned.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="unit">The neuron unit that holds the requested data</param>
        /// <param name="type">The requested type of cached content</param>
        /// <returns></returns>
        public T Get<T>(NeuronUnit unit, UnitCache.enCacheElementType type)
        {
            // The unit is marked as recently used even on a miss, so failed lookups also refresh
            // its LRU position.
            registry.Access(unit.ID);

            if (unitCache.TryGetValue(unit.ID, out var cacheValue))
                if (cacheValue.TryGet(type, out T content))
                    return content;

            //Try to get it from the source
            if (Source == null)
                return default(T);
            var cacheElem = Source.GetFromSource<T>(unit, type);
            if (cacheElem == null)
                return default(T);
            //Yes! Save it locally
            Set(unit, type, cacheElem.Content, updateSource:false);
            return cacheElem.Content;
        }

        /// <summary>
        /// Sets the passed data item in the cache.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="unit">The neuron unit that holds the requested data</param>
        /// <param name="type">The requested type of cached content</param>
        /// <param name="content">The content that should be cached</param>
        /// <param name="updateSource">Defines, wether entry should be cached only locally or if it should be
        /// propagated to the source, if one is assigned</param>
        public void Set<T>(NeuronUnit unit, UnitCache.enCacheElementType type, T content, bool updateSource = true)
        {
            registry.Access(unit.ID);
            // The old size of this element is read first so the total below changes only by the
            // difference when an entry is replaced.
            var previousUsage = unitCache.TryGetValue(unit.ID, out var previousCache) ? previousCache.GetUsage(type) : 0;
            //Update the local cache
            var cacheValue = unitCache.AddOrUpdate(unit.ID, 
                id =>
                {
                    var tmp = new UnitCache();
                    tmp.Set(type, content);
                    return tmp;
                },
                (id, cache) =>
                {
                    cache.Set(type, content);
                    return cache;
                });

            //Also update the source
            if (updateSource)
                Source?.WriteToSource(unit, type, (ICacheElementContent<T>)CacheElementFactory.CreateElement(type, content));

            // For example, replacing an 800-byte signal with a 1600-byte one adds 800 bytes.
            currentCacheUsage += cacheValue.GetUsage(type) - previousUsage;
            // Eviction may remove the unit that was just set if it is the least recently used or
            // alone over the limit.
            while (currentCacheUsage > MaxBytesInCache)
                RemoveNextElement();
        }

        /// <summary>
        /// Removes the element that has not been used for the longest amount of time. No influence
        /// when cache is empty.
        /// </summary>
        public void RemoveNextElement()
        {
            var next = registry.NextToRemove();
            // An empty Guid means the registry is empty, which also stops the loop in Set.
            if (next == Guid.Empty)
                return;
            if (unitCache.TryRemove(next, out var cacheValue))
            {
                currentCacheUsage -= cacheValue.GetUsage();
            }
            else if (unitCache.ContainsKey(next))
            {
                // If the entry could not be removed but still exists, it is re-registered so the
                // registry keeps tracking it.
                registry.Access(next);
            }
        }

        public void Clear()
        {
            registry.Clear();
            unitCache.Clear();
            currentCacheUsage = 0;
        }

        public void Remove(NeuronUnit unit)
        {
            if (unitCache.TryRemove(unit.ID, out var cacheValue))
            {
                registry.Remove(unit.ID);
                currentCacheUsage -= cacheValue.GetUsage();
            }
            else if(unitCache.ContainsKey(unit.ID))
            {
                registry.Access(unit.ID);
            }
        }
    }
}
