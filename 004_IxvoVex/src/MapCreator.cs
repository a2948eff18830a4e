using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;

namespace IxvoVex {

    #region Event Arguments
    /// <summary>
    /// Turns electrode frames into map bitmaps and legends and raises them by event, either on the
    /// caller's thread or on a single worker that drains a queue.
    /// </summary>
    public class MapCreator {

        public int ID { get; private set; }

        /// <summary>
        /// Defines a new event, which reports the new map if generated
        /// </summary>
        public event EventHandler<NewMapEventArgs> EvtNewMap;
        public class NewMapEventArgs : EventArgs {

            /// <summary>
            /// Defines the ID of the Creator
            /// </summary>
            public int ID { get; private set; }

            /// <summary>
            /// The time of the included data frame
            /// </summary>
            public long TimeStamp { get; private set; }

            /// <summary>
            /// The used lower boundary of the map
            /// </summary>
            public long MapMin { get; private set; }

            /// <summary>
            /// The used upper boundary of the map
            /// </summary>
            public long MapMax { get; private set; }

            /// <summary>
            /// The current colore palette
            /// </summary>
            public List<Color> Colors { get; private set; }

            /// <summary>
            /// The created map
            /// </summary>
            public Bitmap Map { get; private set; }

            /// <summary>
            /// Initializes a new NewMapEventArgs
            /// </summary>
            /// <param name="id">Id of the MapCreator</param>
            /// <param name="timeStamp">The time of the mapped data</param>
            /// <param name="mapMin">The current lower map boundary</param>
            /// <param name="mapMax">The current upper map booundary</param>
            /// <param name="bm">The map as Image</param>
            /// <param name="colors">The current colore palette</param>
            public NewMapEventArgs(int id, long timeStamp, long mapMin, long mapMax, Bitmap bm, List<Color> colors) {
                ID = id;
                TimeStamp = timeStamp;
                MapMin = mapMin;
                MapMax = mapMax;
                Colors = colors;
                Map = bm;
            }
        }

        /// <summary>
        /// Defines a new event, which reports the new legend if generated
        /// </summary>
        public event EventHandler<NewLegendEventArgs> EvtNewLegend;
        public class NewLegendEventArgs : EventArgs {

            /// <summary>
            /// Defines the ID of the Creator
            /// </summary>
            public int ID { get; private set; }

            /// <summary>
            /// The reported legend as Image
            /// </summary>
            public Bitmap Legend { get; private set; }

            /// <summary>
            /// Initializes a new NewMapEventArgs
            /// </summary>
            /// <param name="id">Id of the MapCreator</param>
            /// <param name="legend">The new legend</param>
            public NewLegendEventArgs(int id, Bitmap legend) {
                ID = id;
                Legend = legend;
            }
        }
        #endregion
        #region public Methods
        /// <summary>
        /// Initializes a new instance of the MapCreator class
        /// </summary>
        /// <param name="property">Configuration of the new instance</param>
        public MapCreator(MapCreatorProperty property) {
            // An ID of -1 marks a creator that was built without an explicit id.
            ID = -1;
            On = true; // default
            Property = property;
            map.LayoutSetGrid(property.ElectrodeGridColumns, property.ElectrodeGridRows);
        }

        /// <summary>
        /// Initializes a new instance of the MapCreator class
        /// </summary>
        /// <param name="property">Configuration of the new instance</param>
        /// <param name="id">Id of the MapCreator</param>
        public MapCreator(MapCreatorProperty property, int id)
            : this(property) {
            ID = id;
        }

        /// <summary>
        /// Property, which configures the mapping of the data
        /// </summary>
        public MapCreatorProperty Property { get; set; }

        /// <summary>
        /// Sets the properties for the channel layout of the mapping
        /// </summary>
        /// <param name="columns">The number of grid columns</param>
        /// <param name="rows">The number of grid rows</param>
        /// <param name="layout">All channel configurations</param>
        public void SetChannelLayout(int columns, int rows, List<Channel> layout, bool showLayout = true) {
            Property.ElectrodeGridColumns = columns;
            Property.ElectrodeGridRows = rows;
            map.DrawOuterRegions = Property.DrawOuterRegion;

            map.LayoutSetGrid(columns, rows);

            foreach (Channel ch in layout) {
                map.LayoutAddChannel(ch.ID, ch.Name, ch.GridColumn, ch.GridRow);
            }

            if (showLayout) {
                ShowLayout();
            }
        }

        /// <summary>
        /// !!! Only for internal use !!!
        /// Mapping of the electrodes using MminAuto and MaxAuto properties of Property
        /// </summary>
        public void ShowLayout() {
            // Uses the last frame's measured bounds, which start as MaxValue and MinValue before
            // any data, but renders with Property.Min and Max and time stamp 0.
            InitializeMap(measuredMin, measuredMax);
            map.SetData();
            CreateAndSendMap(0L, Property.Min, Property.Max);
            CreateAndSendLegend();
        }

        /// <summary>
        /// Gets the optimal scale factor dependent on the output map size in px
        /// </summary>
        /// <param name="outputMapWidth">Width of the output</param>
        /// <param name="outputMapHeight">Height of the output</param>
        /// <returns>the optimal scale factor</returns>
        public int GetOptimalScaleSize(int outputMapWidth, int outputMapHeight) {
            CopyProperties();
            return map.GetOptimalScaleSize(outputMapWidth, outputMapHeight);
        }

        /// <summary>
        /// Updates the map, but must be manually called (no performance intensive auto update)
        /// </summary>
        public void Update() {
            if (On) {
                InitializeMap(measuredMin, measuredMax);
                CreateAndSendMap(currentTimeStamp, min, max);
                CreateAndSendLegend();
            }
        }

        /// <summary>
        /// Generates a new map (and creates and sends a new event with the new map if On is set)
        /// </summary>
        /// <param name="timeStamp">The time of the data</param>
        /// <param name="chIDs">All analyzed channel IDs</param>
        /// <param name="measuredData">The measured data as dictionary with channel IDs (key), data (value)</param>
        /// <param name="interpolatedData">The interpolated data as dictionary with channel IDs (key), data (value)</param>
        public void Create(long timeStamp, List<int> chIDs, Dictionary<int, long> measuredData, Dictionary<int, long> interpolatedData) {
            if (On) {
                DataPacket data = CreateDataPacket(timeStamp, chIDs, measuredData, interpolatedData);

                // Synchron defaults to true, so frames are rendered on the calling thread until it
                // is switched off.
                if (synchron) {
                    CreateSynchron(data);
                } else {
                    CreateAsynchron(data);
                }
            }
        }

        /// <summary>
        /// Ends the created thread
        /// </summary>
        public void Finish() {
            runningThread = false;
        }
        #endregion
        #region private Methods
        #region Producer/Consumer
        private MapCreator.DataPacket CreateDataPacket(long timeStamp, List<int> chIDs, Dictionary<int, long> measuredData, Dictionary<int, long> interpolatedData) {
            // Every key in measuredData and interpolatedData must be present in chIDs, or the
            // indexer throws. Channels listed only in chIDs keep their default ElectrodeData.
            Dictionary<int, ElectrodeData> eData = chIDs.ToDictionary(x => x, x => new ElectrodeData());

            // measured data
            foreach (KeyValuePair<int, long> item in measuredData) {
                eData[item.Key].DataType = enElectrodeDataType.Measured;
                eData[item.Key].Value = item.Value;
            }

            // interpolated data
            foreach (KeyValuePair<int, long> item in interpolatedData) {
                eData[item.Key].DataType = enElectrodeDataType.Interpolated;
                eData[item.Key].Value = item.Value;
            }

            return new DataPacket(timeStamp, eData);
        }

        private void CreateAsynchron(MapCreator.DataPacket dataPacket) {
            // The worker must already exist before the first asynchronous frame, because IsAlive
            // is read on processData and the Synchron setter is where it gets created. A finished
            // worker is replaced rather than restarted, since a Thread cannot be started twice.
            if (!processData.IsAlive) {
                runningThread = true;
                processData = new Thread(ProcessDataFunction);
                processData.Name = "MapCreator";
                processData.Start();

            }

            lock (dataQueue) {
                dataQueue.Enqueue(dataPacket);
            }
        }

        private void CreateSynchron(MapCreator.DataPacket dataPacket) {
            currentTimeStamp = dataPacket.TimeStamp;
            measuredMin = dataPacket.MeasuredMin;
            measuredMax = dataPacket.MeasuredMax;
            InitializeMap(measuredMin, measuredMax);
            map.SetData(currentTimeStamp, dataPacket.ElectrodeData, dataPacket.MinChIDs, dataPacket.MaxChIDs);
            CreateAndSendMap(currentTimeStamp, min, max);
            CreateAndSendLegend();
        }

        private void ProcessDataFunction() {
            while (runningThread) {
                // Count is checked outside the lock. Only this thread dequeues, so the queue
                // cannot empty between the check and the Dequeue.
                if (dataQueue.Count > 0) {
                    // The whole render happens under the queue lock, so Create blocks on Enqueue
                    // for the length of one frame.
                    lock (dataQueue) {
                        DataPacket packet = dataQueue.Dequeue();
                        currentTimeStamp = packet.TimeStamp;
                        measuredMin = packet.MeasuredMin;
                        measuredMax = packet.MeasuredMax;
                        InitializeMap(measuredMin, measuredMax);
                        map.SetData(currentTimeStamp, packet.ElectrodeData, packet.MinChIDs, packet.MaxChIDs);
                        CreateAndSendMap(packet.TimeStamp, min, max);
                        CreateAndSendLegend();
                    }
                } else {
                    // The worker stops itself only once the queue is empty after On was cleared.
                    // The On setter also clears runningThread, which makes the loop exit with
                    // packets still queued.
                    if (!On) {
                        runningThread = false;
                    }
                    Thread.Sleep(50);
                }
            }

            // Packets that are still queued when the loop ends are dropped.
            dataQueue.Clear();
        }
        #endregion
        #region Map Preparation
        /// <summary>
        /// Copies all Properties from the MapCreatorProperty object to the BRANELOR2DMap object
        /// </summary>
        private void CopyProperties() {
            // copy properties
            map.MapParameter = Property.MapParameter;
            map.MaskMissingData = Property.MaskMissingData;
            map.BackColor = Property.BackColor;
            map.ShowElectrodeMarker = Property.ShowElectrodes;
            map.ShowElectrodeValues = Property.ShowElectrodeValues;
            map.ShowElectrodeLabels = Property.ShowElectrodeLabels;
            map.ShowMinMaxMarkers = Property.ShowMinMaxMarkers;
            map.ElectrodeDiameter = Property.ElectrodeDiameter;
            map.ColorMap = Property.ColorMap;
            map.CustomMapColors = Property.CustomMapColors;
            map.ColorMapInverted = Property.ColorMapInvert;
            map.ContourMap = Property.Contour;
            map.ContourInterval = Property.ContourInterval;
            map.ArrowMap = Property.Arrow;
            map.ScaleSize = Property.ScaleFactor;
            map.Interpolation = Property.MapInterpolation;
            map.ShowTimeStamp = Property.ShowTimeStamp;
            map.DrawBorder = Property.DrawBorder;
            map.DrawOuterRegions = Property.DrawOuterRegion;
        }

        private void InitializeMap(long measuredMin, long measuredMax) {
            CopyProperties();
            // Notify is switched off while the auto-scaled bounds are written back into Property,
            // so those writes raise no property-change notices, and it is switched back on
            // afterwards.
            Property.Notify = false;

            // In adaptive mode the bound follows the current frame. A frame with no measured
            // channels therefore gives min = MaxValue and max = MinValue.
            if (Property.MaxAuto && Property.MaxAutoScaleMode == enAutoScaleMode.Adaptive) {
                max = measuredMax;
                Property.Max = max;
            } else {
                max = Property.Max;
            }

            if (Property.MinAuto && Property.MinAutoScaleMode == enAutoScaleMode.Adaptive) {
                min = measuredMin;
                Property.Min = min;
            } else {
                min = Property.Min;
            }

            map.Min = min;
            map.Max = max;

            Property.Notify = true;
        }

        private void CreateAndSendLegend() {
            // Send new map and color legend    
            if (EvtNewLegend != null) {

                // The bitmap is built only when someone is subscribed. The null-conditional on the
                // next line still guards against a handler that is removed in between.
                Bitmap bm = ColorMapLegend.Create(Property);
                EvtNewLegend?.Invoke(this, new MapCreator.NewLegendEventArgs(ID, legend: bm));


            }
        }

        private void CreateAndSendMap(long timeStamp, long mapMin, long mapMax) {
            // Send new map and color legend    
            if (EvtNewMap != null) {
                Bitmap bm = map.CreateBitmap();
                EvtNewMap?.Invoke(this, new MapCreator.NewMapEventArgs(id: ID, timeStamp: timeStamp, mapMin: mapMin,
                    mapMax: mapMax, colors: map.ColorPalette, bm: bm));
            }
        }
        #endregion
        
        #region Nested Types
        private class DataPacket { 

            public long TimeStamp { get; set; }

            public Dictionary<int, ElectrodeData> ElectrodeData { get; set; }

            /// <summary>
            /// With no measured channel this returns long.MaxValue, a sentinel that stops Min() on
            /// an empty sequence from throwing.
            /// </summary>
            public long MeasuredMin {
                get {
                    if (ElectrodeData.Values.All(x => x.DataType != enElectrodeDataType.Measured)) {
                        return long.MaxValue;
                    } else {
                        return ElectrodeData.Values.Where(x => x.DataType == enElectrodeDataType.Measured).Min(x => x.Value);
                    }
                }
            }

            public List<int> MinChIDs { get; set; }

            /// <summary>
            /// With no measured channel this returns long.MinValue for the same reason.
            /// </summary>
            public long MeasuredMax {
                get {
                    if (ElectrodeData.Values.All(x => x.DataType != enElectrodeDataType.Measured)) {
                        return long.MinValue;
                    } else {
                        return ElectrodeData.Values.Where(x => x.DataType == enElectrodeDataType.Measured).Max(x => x.Value);
                    }
                }
            }

            public List<int> MaxChIDs { get; set; }

            public DataPacket(long timeStamp, Dictionary<int, ElectrodeData> electrodeData) {
                TimeStamp = timeStamp;
                ElectrodeData = electrodeData;
                MinChIDs = new List<int>();
                MaxChIDs = new List<int>();
                ExtractMinMaxChannelIDs();
            }

            private void ExtractMinMaxChannelIDs() {
                MinChIDs.Clear();
                MaxChIDs.Clear();

                long minVal = long.MaxValue;
                long maxVal = long.MinValue;

                foreach (ElectrodeData value in ElectrodeData.Values) {
                    if (value.DataType == enElectrodeDataType.Measured) {
                        if (value.Value < minVal) {
                            minVal = value.Value;
                        }

                        if (value.Value > maxVal) {
                            maxVal = value.Value;
                        }
                    }
                }

                // Equal bounds mean either that every measured value is the same or that nothing
                // was measured, and in both cases no channel is marked as min or max.
                if (minVal == maxVal) {
                    return;
                }

                foreach (KeyValuePair<int, ElectrodeData> item in ElectrodeData) {
                    if (item.Value.DataType == enElectrodeDataType.Measured) {
                        if (item.Value.Value == minVal) {
                            MinChIDs.Add(item.Key);
                        }

                        if (item.Value.Value == maxVal) {
                            MaxChIDs.Add(item.Key);
                        }
                    }
                }
            }

        }
        #endregion
        #region Nested Types
        public class Channel {
            public int ID { get; set; }
            public string Name { get; set; }
            public int GridColumn { get; set; }
            public int GridRow { get; set; }

            public Channel() { }
        }
        #endregion

        #endregion
        private Thread processData;

        private long currentTimeStamp;

        private BRANELOR2DMap map = new BRANELOR2DMap();
        private Queue<DataPacket> dataQueue = new Queue<DataPacket>();

        long measuredMin = long.MaxValue;
        long measuredMax = long.MinValue;

        private volatile bool on;
        private volatile bool runningThread = true;
        /// <summary>
        /// True (default) if new frames are mapped
        /// </summary>
        public bool On {
            get { return on; }
            set {
                on = value;
                // Switching off stops the asynchronous worker. Switching back on does not restart
                // it, which happens in CreateAsynchron on the next frame.
                if (!on && runningThread) {
                    runningThread = false;
                }
            }
        }

        private volatile bool synchron = true;
        /// <summary>
        /// True (default) if a new frame can be directly mapped (lower performance with a very high framerate)
        /// </summary>
        public bool Synchron { 
            get 
            { 
                return synchron; 
            } 
            set 
            { 
                synchron = value;
                // Switching to synchronous mode only signals the worker to stop and does not wait
                // for it. Switching to asynchronous mode keeps a worker that is still alive, or else
                // creates the thread but leaves starting it to CreateAsynchron.
                if (synchron) {
                    runningThread = false;
                } else {
                    runningThread = true;
                    if (processData == null || !processData.IsAlive) {
                        processData = new Thread(ProcessDataFunction);
                    }
                }
            } 
        }

        private long min = long.MaxValue;
        private long max = long.MinValue;
    }
}
