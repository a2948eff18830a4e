using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.CMOS.DeviceSettings;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.Base
{
    /// <summary>
    /// The sensor data of a recording as the reader hands it to the tools: the whole recording spans
    /// <see cref="DataBufferBase.From"/> to <see cref="DataBufferBase.To"/>, the loaded segment
    /// <see cref="BufferedFrom"/> to <see cref="BufferedTo"/>, with one data block per sensor ROI.
    /// </summary>
    /// <typeparam name="T">The sample type.</typeparam>
    public class DataBufferSensor<T> : DataBufferBase, ICloneable
    {
        /// <summary>
        /// The sample interval in µs.
        /// </summary>
        public long Tick { get; set; }

        /// <summary>
        /// Start of the loaded segment in µs.
        /// </summary>
        public long BufferedFrom { get; set; }

        /// <summary>
        /// End of the loaded segment in µs.
        /// </summary>
        public long BufferedTo { get; set; }

        /// <summary>
        /// The settings of the chip the data was recorded with.
        /// </summary>
        public SettingsCMOSMea CMosMeaMeta { get; set; }

        /// <summary>
        /// The sensor ROIs (regions of the chip recorded as one stream) by ROI ID.
        /// </summary>
        public Dictionary<int, Frame> Rois { get; set; } = new Dictionary<int, Frame>();

        /// <summary>
        /// The loaded segment: one data block per ROI, by ROI ID.
        /// </summary>
        public Dictionary<int, DataBlock<T>> Entities { get; private set; } = new Dictionary<int, DataBlock<T>>();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="owner">Identifies the writer (the reader).</param>
        /// <param name="name">The buffer's name.</param>
        public DataBufferSensor(Identifier owner, string name) : base(owner, name)
        {
        }

        /// <summary>
        /// Tells whether a segment with data is loaded.
        /// </summary>
        public bool HasData()
        {
            return Entities.Count > 0 && Entities.Values.Any(block => block != null && !block.IsEmpty());
        }

        /// <summary>
        /// Replaces the loaded segment and notifies <see cref="DataBufferBase.enState.Appended"/>.
        /// </summary>
        /// <param name="bufferedFrom">Start of the segment in µs.</param>
        /// <param name="bufferedTo">End of the segment in µs.</param>
        /// <param name="entities">One block per ROI, by ROI ID; the buffer keeps the blocks.</param>
        public void Set(long bufferedFrom, long bufferedTo, Dictionary<int, DataBlock<T>> entities)
        {
            Entities = new Dictionary<int, DataBlock<T>>(entities);
            BufferedFrom = bufferedFrom;
            BufferedTo = bufferedTo;
            SetState(enState.Appended);
        }

        /// <summary>
        /// Tells the readers that the data was changed in place (e.g. filtered) and is ready:
        /// notifies <see cref="DataBufferBase.enState.Appended"/>.
        /// </summary>
        public void NotifyFinished()
        {
            SetState(enState.Appended);
        }

        /// <summary>
        /// A copy with copies of the data blocks; chip settings and ROIs are shared.
        /// </summary>
        public object Clone()
        {
            var copy = new DataBufferSensor<T>(OwnerID, Name)
            {
                From = From,
                To = To,
                Tick = Tick,
                BufferedFrom = BufferedFrom,
                BufferedTo = BufferedTo,
                CMosMeaMeta = CMosMeaMeta,
                Rois = Rois
            };
            foreach (var entity in Entities)
            {
                copy.Entities.Add(entity.Key, new DataBlock<T>(entity.Value));
            }
            return copy;
        }

        /// <summary>
        /// Removes the loaded segment; the recording's range, tick, chip and ROIs stay.
        /// </summary>
        protected override void ClearContent()
        {
            Entities = new Dictionary<int, DataBlock<T>>();
            BufferedFrom = 0;
            BufferedTo = 0;
        }
    }
}
