using System.Collections.Generic;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.Base
{
    /// <summary>
    /// The units the spike sorter found in the range From..To.
    /// </summary>
    public class DataBufferSortedUnits : DataBufferBase
    {
        private readonly object unitsLock = new object();
        private List<NeuronUnit> units = new List<NeuronUnit>();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="owner">The identifier of the owning tool.</param>
        /// <param name="name">The name of the buffer.</param>
        public DataBufferSortedUnits(Identifier owner, string name) : base(owner, name)
        {
        }

        /// <summary>
        /// Replaces the units and notifies <see cref="DataBufferBase.enState.Complete"/>.
        /// </summary>
        public void Set(List<NeuronUnit> units)
        {
            lock (unitsLock)
            {
                this.units = new List<NeuronUnit>(units);
            }
            SetState(enState.Complete);
        }

        /// <summary>
        /// The units (a new list of the held units).
        /// </summary>
        public List<NeuronUnit> Get()
        {
            lock (unitsLock)
            {
                return new List<NeuronUnit>(units);
            }
        }

        /// <inheritdoc/>
        protected override void ClearContent()
        {
            lock (unitsLock)
            {
                units = new List<NeuronUnit>();
            }
        }
    }
}
