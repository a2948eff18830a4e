using System.Threading.Tasks;
using Branelor.CMOS.Base;

namespace Branelor.CMOS.SpikeSorter.Caching
{
    /// <summary>
    /// A unit's source signal kept in a <see cref="DataCache"/> instead of in the unit: the samples
    /// may be evicted from memory and are then read back from the cache's source (the cache file).
    /// </summary>
    public class CacheSignalSource : SignalSource
    {
        private readonly DataCache cache;
        private readonly NeuronUnit unit;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="cache">The cache holding the signal.</param>
        /// <param name="unit">The unit whose signal this is (its ID is the cache key).</param>
        public CacheSignalSource(DataCache cache, NeuronUnit unit)
        {
            this.cache = cache;
            this.unit = unit;
        }

        /// <summary>
        /// Stores the samples in the cache (and in its source).
        /// </summary>
        protected override void SetData(double[] data)
        {
            cache.Set(unit, UnitCache.enCacheElementType.SourceSignal, data);
        }

        /// <summary>
        /// Gets the samples from the cache, which reads them from its source after an eviction; an
        /// empty signal if neither holds them.
        /// </summary>
        protected override Task<double[]> GetDataAsync()
        {
            return Task.Run(() => cache.Get<double[]>(unit, UnitCache.enCacheElementType.SourceSignal) ?? new double[0]);
        }
    }
}
