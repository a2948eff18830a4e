using System;
using System.Collections.Generic;

namespace Branelor.CMOS.SpikeSorter.Caching
{
    /// <summary>
    /// Holds unit keys ordered by their last access.
    /// </summary>
    internal class UnitCacheRegistry
    {
        /// <summary>
        /// Ordered from least recently used at index 0 to most recently used at the end; each ID
        /// appears at most once.
        /// </summary>
        private List<Guid> accessedUnits = new List<Guid>();

        /// <summary>
        /// Sets a given key at the end of the history and thus marking it as 
        /// recently used.
        /// </summary>
        /// <param name="unitID"></param>
        public void Access(Guid unitID)
        {
            // Removing first keeps each ID unique and moves it to the end; this costs O(n) per
            // access.
            Remove(unitID);
            accessedUnits.Add(unitID);
        }

        /// <summary>
        /// Returns the identification of the next element to be removed from the cache. An empty guid is
        /// returned when no elements are stored.
        /// </summary>
        /// <returns></returns>
        public Guid NextToRemove()
        {
            if (accessedUnits.Count > 0)
            {
                var id = accessedUnits[0];
                // The ID is taken out of the registry even if the caller then fails to remove it
                // from the cache.
                accessedUnits.RemoveAt(0);
                return id;
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Removes the current identification from the holding.
        /// </summary>
        /// <param name="unitID"></param>
        public void Remove(Guid unitID)
        {
            if (accessedUnits.Contains(unitID))
                accessedUnits.Remove(unitID);
        }

        public void Clear()
        {
            accessedUnits.Clear();
        }
    }
}
