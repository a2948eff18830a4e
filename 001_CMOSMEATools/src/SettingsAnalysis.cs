using Branelor.CMOS.Base;
using Branelor.CMOS.FileIO;
using Branelor.CMOS.Tools;
using Branelor.DataStream;
using System;
using System.Collections.Generic;

namespace CMOS_MEA_Tools
{
    /// <summary>
    /// Provides settings for a segment wise analysis
    /// </summary>
    public class SegmentWiseAnalysisSettings : RawDataAnalysisSettings
    {
        /// <summary>
        /// The reader providing the raw data
        /// </summary>
        public Reader RawDataReader { get; set; }

        /// <summary>
        /// The stream id of the data to analyze
        /// </summary>
        /// <remarks>
        /// Must be a CMOS data stream
        /// </remarks>
        public Guid Stream { get; set; }

        /// <summary>
        /// The ROI id inside the stream of the data to analyze
        /// </summary>
        public int RoiID { get; set; }

        /// <summary>
        /// The interval in which the segment wise analysis will be performed
        /// in µs
        /// </summary>
        public long Interval { get; set; }

        /// <summary>
        /// The start percentage for the progress handler
        /// </summary>
        public int TotalProgressStartPercentage { get; set; }

        /// <summary>
        /// The stop percentage for the progress handler
        /// </summary>
        public int TotalProgressStopPercentage { get; set; }

        /// <summary>
        /// The tool cache containing the tools to process
        /// </summary>
        public Queue<CMosToolBase> Tools { get; }

        /// <summary>
        /// The ID for the data source instance
        /// </summary>
        public Guid DataSourceInstanceID { get; set; }

        /// <summary>
        /// Default constructor for setting up the data structures
        /// </summary>
        public SegmentWiseAnalysisSettings() : base()
        {
            // Tools has no setter, so callers fill this queue in place. The runner reads it once,
            // in its constructor.
            this.Tools = new Queue<CMosToolBase>();
        }

        /// <summary>
        /// Creates the runner for this class respecting
        /// the settings defined inside
        /// </summary>
        /// <returns>Returns the runner</returns>
        public override IAnalysisRunner CreateRunner()
        {
            // Each runner is built from the current values, so tools added after this call are not
            // part of that run.
            return new SegmentWiseAnalysisRunner(this);
        }
    }

    /// <summary>
    /// Settings for the raw data step, which has no tool of its own.
    /// </summary>
    internal class RawDataToolAnalysisSettings : ToolAnalysisSettings
    {
        /// <summary>
        /// The reader providing the raw data
        /// </summary>
        public Reader RawDataReader { get; }

        /// <summary>
        /// The stream id of the data to analyze
        /// </summary>
        /// <remarks>
        /// Must be a CMOS data stream
        /// </remarks>
        public Guid Stream { get; set; }

        /// <summary>
        /// The ROI id inside the stream of the data to analyze
        /// </summary>
        public int RoiID { get; set; }

        /// <summary>
        /// The MCStream frame instance containing the time stamp information
        /// </summary>
        public Frame Frame { get; set; }

        /// <summary>
        /// In µs
        /// </summary>
        public long From { get; set; }

        /// <summary>
        /// In µs
        /// </summary>
        public long To { get; set; }

        /// <summary>
        /// No tool is passed to the base class; the ID given here is used in the tool progress
        /// reports instead.
        /// </summary>
        public RawDataToolAnalysisSettings(Reader reader, Guid id) : base((CMosToolBase)null, id)
        {
            RawDataReader = reader;
        }
    }
}
