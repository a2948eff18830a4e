using System;
using System.Collections.Generic;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.Base
{
    /// <summary>
    /// The events of a recording: event streams by stream ID, each with its events grouped by event ID.
    /// </summary>
    /// <typeparam name="T">The type of the events' info samples.</typeparam>
    public class DataBufferEvent<T> : DataBufferBase
    {
        /// <summary>
        /// The events of one event ID.
        /// </summary>
        public class EventEntity
        {
            /// <summary>
            /// The event's name.
            /// </summary>
            public string Label { get; set; } = string.Empty;

            /// <summary>
            /// The events in time order.
            /// </summary>
            public List<DataEvent<T>> Data { get; } = new List<DataEvent<T>>();
        }

        /// <summary>
        /// One event stream.
        /// </summary>
        public class EventStream
        {
            /// <summary>
            /// The kind of events in the stream.
            /// </summary>
            public enEventSubType DataSubType { get; set; }

            /// <summary>
            /// The events by event ID.
            /// </summary>
            public Dictionary<int, EventEntity> Entities { get; } = new Dictionary<int, EventEntity>();
        }

        /// <summary>
        /// The streams by stream ID.
        /// </summary>
        public Dictionary<Guid, EventStream> Streams { get; } = new Dictionary<Guid, EventStream>();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="owner">Identifies the writer (the reader).</param>
        /// <param name="name">The buffer's name.</param>
        public DataBufferEvent(Identifier owner, string name) : base(owner, name)
        {
        }

        /// <summary>
        /// Appends events of one event ID to a stream, creating stream and entity as needed, and
        /// notifies <see cref="DataBufferBase.enState.Appended"/>.
        /// </summary>
        public void Add(Guid streamID, enEventSubType subType, int eventID, string label, IEnumerable<DataEvent<T>> events)
        {
            EventStream stream;
            if (!Streams.TryGetValue(streamID, out stream))
            {
                stream = new EventStream { DataSubType = subType };
                Streams.Add(streamID, stream);
            }
            EventEntity entity;
            if (!stream.Entities.TryGetValue(eventID, out entity))
            {
                entity = new EventEntity { Label = label };
                stream.Entities.Add(eventID, entity);
            }
            entity.Data.AddRange(events);
            SetState(enState.Appended);
        }

        /// <inheritdoc/>
        protected override void ClearContent()
        {
            Streams.Clear();
        }
    }
}
