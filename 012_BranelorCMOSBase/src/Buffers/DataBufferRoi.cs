using System.Collections.Generic;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.Base
{
    /// <summary>
    /// The spatial ROIs the spike sorter found.
    /// </summary>
    public class DataBufferRoi : DataBufferBase
    {
        private List<SpatialRoi> rois = new List<SpatialRoi>();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="owner">Identifies the tool writing the buffer.</param>
        /// <param name="name">The buffer's name.</param>
        public DataBufferRoi(Identifier owner, string name) : base(owner, name)
        {
        }

        /// <summary>
        /// Replaces the ROIs and notifies <see cref="DataBufferBase.enState.Complete"/>.
        /// </summary>
        public void Set(List<SpatialRoi> newRois)
        {
            lock (this)
            {
                rois = new List<SpatialRoi>(newRois);
            }
            SetState(enState.Complete);
        }

        /// <summary>
        /// The ROIs (a copy of the list).
        /// </summary>
        public List<SpatialRoi> Get()
        {
            lock (this)
            {
                return new List<SpatialRoi>(rois);
            }
        }

        /// <inheritdoc/>
        protected override void ClearContent()
        {
            lock (this)
            {
                rois = new List<SpatialRoi>();
            }
        }
    }
}
