using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Branelor.CMOS.FileIO;
using Branelor.CMOS.Filter;
using Branelor.DataStream;
using BranelorFilterLib;


namespace Branelor.CMOS.SpikeSorter.DummyFileIO
{
    /// <summary>
    /// Wrapps the BranelorFileIO Reader to read sensor data. 
    /// </summary>
    public class ReaderWrapper : IDataSource
    {
        #region fields

        /// <summary>
        /// One reader is shared between this wrapper and all of its clones.
        /// </summary>
        private readonly Reader reader;
        /// <summary>
        /// May be null, in which case no filtering is applied and the spatial filter width is 0.
        /// </summary>
        private readonly PipeModel pipeModel;
        private readonly Func<PipeModel, PipeModel> pipeModelClone;
        private Dictionary<int, Frame> sensorRois;
        #endregion
        #region properties

        public DataSourceInfo SourceInfo { get; }

        /// <summary>
        /// Gets or Sets if the full sensor data can be accessed. 
        /// If false only the spike events may be accessed.
        /// </summary>
        public bool HasRawDataAccess => reader.FileMeta.Acquisition.SensorData.Count > 0;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ReaderWrapper"/> class.
        /// </summary>
        /// <param name="reader">Reader that</param>
        public ReaderWrapper(Reader reader, PipeModel pipeModel, Func<PipeModel, PipeModel> pipeModelClone)
        {
            this.reader = reader;
            this.pipeModel = pipeModel;
            this.pipeModelClone = pipeModelClone;

            // SourceInfo is fixed at construction from the reader's metadata; later reads do not
            // update it.
            var tick = reader.OutSensorData.Tick;
            var duration = reader.FileMeta.LabBook.RecordingDuration;
            var frame = reader.OutSensorData.CMosMeaMeta.SensorFrame;
            var type = reader.OutSensorData.CMosMeaMeta.Type;
            sensorRois = reader.OutSensorData.Rois;
            SourceInfo = new DataSourceInfo(frame, tick, duration,type, reader.FileMeta.FileID.InstanceID);
        }

        /// <summary>
        /// Clone wrapper.
        /// </summary>
        /// <returns>Returns a new instance of the same data source.</returns>
        public IDataSource Clone()
        {
            // Without a clone function, the clone gets no pipe model and therefore returns
            // unfiltered (but still offset-corrected and scaled) data.
            if (pipeModelClone == null)
            {
                return new ReaderWrapper(reader,null,null);
            }

            // Each clone gets its own pipe model, so filter state is not shared between wrappers.
            var pipeModel = pipeModelClone(this.pipeModel);
            return new ReaderWrapper(reader, pipeModel, pipeModelClone);
        }

        /// <summary>
        /// Reads the sensor data asynchronous.
        /// </summary>
        /// <param name="frame">The region of interest on the sensor.</param>
        /// <returns>Specified frame of the samples.</returns>
        public async Task<DataBlock<double>> ReadSensorDataAsync(Frame frame)
        {
            // The read is widened by the spatial filter width so the filter has neighbouring
            // channels at the edges of the requested frame.
            var newFrame = CorrectFrameForSpatialFilter(frame);

            var block = await reader.ReadSensorDataAsync<double>(newFrame);
            // Offset and scaling must come before filtering, so the filters see values in the
            // scaled unit.
            ApplyOffsetAndScaling(block);
            // Called with initialize left at true, so every full read restarts the filter state.
            ApplyFilter(block);
            
            return block;
        }

        /// <summary>
        /// Applys the filter.
        /// </summary>
        /// <param name="block">The block.</param>
        /// <param name="initialize">if set to <c>true</c> [initialize].</param>
        private void ApplyFilter(DataBlock<double> block, bool initialize = true)
        {
            if (pipeModel == null)
            {
                return;
            }

            // Filters run in pipe order; each one sees the output of the previous one.
            foreach (var filterItem in pipeModel.PipeData)
            {
                // Locking each filter item keeps a shared filter from being initialized and
                // applied by two reads at the same time.
                lock (filterItem)
                {
                    if (initialize)
                    {
                        // Resetting the filter state marks the start of a new data stream; chunked
                        // reads skip it so state carries over from the previous chunk.
                        filterItem.InitializeFilterAlgorithm();
                    }
                    filterItem.Apply(block, null);
                }
            }
        }

        /// <summary>
        /// Reads the sensor data.
        /// </summary>
        /// <param name="frame">The region of interest on the sensor.</param>
        /// <param name="from">The read start tick.</param>
        /// <param name="to">The read end tick.</param>
        /// <returns>Specified frame of the samples.</returns>
        public async Task<DataBlock<double>> ReadSensorDataAsync(Frame frame, long from, long to)
        {
            var newFrame = CorrectFrameForSpatialFilter(frame);

            var block = await reader.ReadSensorDataAsync<double>(newFrame, from, to);
            ApplyOffsetAndScaling(block);
            // Only a chunk that starts at tick 0 re-initializes the filters; later chunks continue
            // from the state left by earlier ones. Chunks must therefore be read in order.
            ApplyFilter(block, from == 0);

            return block;
        }

        /// <summary>
        /// Applies the offset (0) and scaling (conversion factor).
        /// </summary>
        /// <param name="block">The block to be manipulated before filtering.</param>
        private static void ApplyOffsetAndScaling(DataBlock<double> block)
        {
            // nothing should be changed here expect, if you know what you are doing
            // The native std is using the offset filter with the correct value (actual raw data type size)
            new OffsetFilter(0, true).Apply(block, null);
            // conv factor is in uV
            new ScalingFilter(block.Meta.ConversionFactor).Apply(block);
        }

        /// <summary>
        /// Reads the sensor data.
        /// </summary>
        /// <param name="frame">The region of interest on the sensor.</param>
        /// <param name="from">The read start tick.</param>
        /// <param name="to">The read end tick.</param>
        /// <param name="buffer">The buffer.</param>
        /// <returns>
        /// Specified frame of the samples.
        /// </returns>
        public async Task<DataBlock<double>> ReadSensorDataAsync(Frame frame, long from, long to, double[] buffer)
        {
            var newFrame = CorrectFrameForSpatialFilter(frame);

            var block = await reader.ReadSensorDataAsync<double>(newFrame, from, to, buffer);
            ApplyOffsetAndScaling(block);
            ApplyFilter(block, from == 0);

            return block;
        }

        /// <summary>
        /// Gets the sensor rois.
        /// </summary>
        /// <returns>Returns the sensor Rois or null, if no Rois exist.</returns>
        public Dictionary<int, Frame> GetSensorRois()
        {
            return sensorRois;
        }

        /// <summary>
        /// Corrects the frame for spatial filter.
        /// The frame is then extended in all dimensions by the width.
        /// </summary>
        /// <param name="frame">The frame to extend.</param>
        /// <returns>The eventually extended frame.</returns>
        private Frame CorrectFrameForSpatialFilter(Frame frame)
        {
            // A null pipe model gives width 0, so the frame is returned unchanged apart from
            // clamping.
            var filterWidth = pipeModel?.GetSpatialFilterWidth() ?? 0;
            // Example: width 2, requested Left 5 and sensor Left 4. Left becomes max(4, 3) = 4, so
            // the frame never grows past the sensor edges.
            var newFrame = new Frame(frame)
            {
                Left = Math.Max(SourceInfo.SensorFrame.Left, frame.Left - filterWidth),
                Right = Math.Min(SourceInfo.SensorFrame.Right, frame.Right + filterWidth),
                Top = Math.Max(SourceInfo.SensorFrame.Top, frame.Top - filterWidth),
                Bottom = Math.Min(SourceInfo.SensorFrame.Bottom, frame.Bottom + filterWidth)
            };
            return newFrame;
        }
    }
}
