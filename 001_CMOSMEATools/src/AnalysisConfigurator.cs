/*
 * Builds ordered lists of analysis steps for one recording. There are two kinds of step:
 * segment-wise passes, which run the raw data through a queue of tools, and task steps, which hold
 * queued async delegates. Every segment pass comes from CreateBasicSegmentWiseAnalysis. It copies
 * the shared cancellation token, progress handlers, reader, interval and data source ID, and puts
 * FilterTool at the head of the tool queue. So all tool properties and RawDataReader must be
 * assigned before any Create method is called. Start and stop percentages divide the total
 * progress range between passes.
 */
using Branelor.CMOS.FileIO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Branelor.CMOS.Base;
using Branelor.CMOS.Tools;

namespace CMOS_MEA_Tools
{
    /// <summary>
    /// Holds the tool instances and shared run context, and turns them into step lists on request.
    /// </summary>
    class AnalysisConfigurator
    {
        public Branelor.CMOS.SummaryTool.SummaryTool SummaryTool
        {
            get;
            set;
        }
        public Branelor.CMOS.Filter.FilterTool FilterTool
        {
            get;
            set;
        }
        public Branelor.CMOS.RawDataExplorer.RawDataExplorerTool RawDataExplorerTool
        {
            get;
            set;
        }
        public Branelor.CMOS.SpikeExplorer.SpikeExplorerTool SpikeExplorerTool
        {
            get;
            set;
        }
        public Branelor.CMOS.NetworkExplorer.NetworkExplorerTool NetworkExplorerTool
        {
            get;
            set;
        }
        public Branelor.CMOS.SpikeSorter.SpikeSorterTool SpikeSorterTool
        {
            get;
            set;
        }
        /// <summary>
        /// Read by every segment pass for the recording duration and the sample tick, so it must be
        /// non-null before building any list.
        /// </summary>
        public Reader RawDataReader
        {
            get;
            set;
        }
        public bool Batch
        {
            get;
            set;
        }
        public CancellationToken CancellationToken
        {
            get;
            set;
        }
        public IProgress<int> TotalProgressHandler
        {
            get;
            set;
        }
        public IProgress<Tuple<Guid, int>> ToolProgressHandler
        {
            get;
            set;
        }
        public IProgress<Tuple<Guid, int>> TaskProgressHandler
        {
            get;
            set;
        }
        public Guid DataSourceInstanceID
        {
            get;
            set;
        }
        /// <summary>
        /// Copied into each segment pass; CreateLoadExploreDataList replaces it with the window
        /// length.
        /// </summary>
        public long Interval
        {
            get;
            set;
        }


        /// <summary>
        /// Makes one filter-only pass over the range from–to, covering 0–100% of total progress.
        /// Each enabled analysis tool then gets its own task step that calls its ProcessAsync,
        /// instead of being queued into the pass.
        /// </summary>
        public List<BaseAnalysisSettings> CreateSegmentProcessingList(long from, long to)
        {
            var result = new List<BaseAnalysisSettings>();

            var segmentWiseAnalysis = CreateBasicSegmentWiseAnalysis(startPerc: 0, stopPerc: 100);
            segmentWiseAnalysis.From = from;
            segmentWiseAnalysis.To = to;
            result.Add(segmentWiseAnalysis);


            if (SpikeExplorerTool.On)
            {
                // Tags the tool's plain int progress with its instance ID before passing it to the
                // shared TaskProgressHandler, so a listener can tell which tool reported.
                IProgress<int> progressHandler = new Progress<int>(progress =>
                {
                    TaskProgressHandler?.Report(new Tuple<Guid, int>(SpikeExplorerTool.ID.InstanceID, progress));
                }
                );
                var taskAnalysis = new TaskAnalysisSettings();
                // The lambda reads the CancellationToken property when it runs, not when it is
                // queued, so a later assignment to the property reaches this task.
                taskAnalysis.Tasks.Enqueue(() => SpikeExplorerTool.ProcessAsync(CancellationToken, progressHandler));
                result.Add(taskAnalysis);

                //in case of new analysis => extract activity peaks
                if (this.SpikeExplorerTool.Settings.SpikeExplorer.FindPeakActivity)
                {
                    // Peak extraction is queued as a method group in a separate step after the
                    // processing step.
                    var peakAnalysis = new TaskAnalysisSettings();
                    peakAnalysis.Tasks.Enqueue(SpikeExplorerTool.ExtractActivityPeaksAsync);
                    result.Add(peakAnalysis);
                }
            }

            if (SpikeSorterTool.On)
            {
                IProgress<int> progressHandler = new Progress<int>(progress =>
                {
                    TaskProgressHandler?.Report(new Tuple<Guid, int>(SpikeSorterTool.ID.InstanceID, progress));
                }
                );
                var taskAnalysisSorter = new TaskAnalysisSettings();
                taskAnalysisSorter.Tasks.Enqueue(() => SpikeSorterTool.ProcessAsync(CancellationToken, progressHandler));
                result.Add(taskAnalysisSorter);

                // ROI merging is a separate step placed after the sorter's processing step.
                var mergeAnalysis = new TaskAnalysisSettings();
                mergeAnalysis.Tasks.Enqueue(SpikeSorterTool.MergeRois);
                result.Add(mergeAnalysis);
            }

            if (NetworkExplorerTool.On)
            {
                IProgress<int> progressHandler = new Progress<int>(progress =>
                {
                    TaskProgressHandler?.Report(new Tuple<Guid, int>(NetworkExplorerTool.ID.InstanceID, progress));
                }
                );
                var task = new TaskAnalysisSettings();
                task.Tasks.Enqueue(() => NetworkExplorerTool.ProcessAsync(CancellationToken, progressHandler));
                // Footprint extraction sits in the same task step as ProcessAsync, queued after
                // it.
                task.Tasks.Enqueue(() => NetworkExplorerTool.ExtractFootprintsAsync());
                result.Add(task);
            }

            return result;
        }



        /// <summary>
        /// With both SpikeExplorer and NetworkExplorer on, the first pass reports 0–50% and the
        /// network pass 50–100%. With only SpikeExplorer on, the first pass covers 0–100%.
        /// </summary>
        public List<BaseAnalysisSettings> CreateFileProcessingList()
        {
            var result = new List<BaseAnalysisSettings>();

            if (SpikeExplorerTool.On)
            {
                var analysis = CreateBasicSegmentWiseAnalysis(startPerc: 0, stopPerc: NetworkExplorerTool.On ? 50 : 100);
                // SummaryTool is added only in batch mode when it is active for batch runs. It is
                // queued after the filter and ahead of the explorer.
                if (this.Batch && this.SummaryTool.ActiveInBatchMode) { analysis.Tools.Enqueue(SummaryTool); }
                analysis.Tools.Enqueue(SpikeExplorerTool);
                // This uses the sorter's settings flag SpikeSorter.On, which is checked separately
                // from SpikeSorterTool.On further down.
                AddToolIfActive(analysis, SpikeSorterTool, SpikeSorterTool.Settings.SpikeSorter.On);

                result.Add(analysis);

                //in case of new analysis => extract activity peaks
                if (this.SpikeExplorerTool.Settings.SpikeExplorer.FindPeakActivity)
                {
                    var peakAnalysis = new TaskAnalysisSettings();
                    peakAnalysis.Tasks.Enqueue(SpikeExplorerTool.ExtractActivityPeaksAsync);
                    result.Add(peakAnalysis);
                }
            }
            else //run sorter first
            {
                // With SpikeExplorer off, the pass holds the filter, the optional summary and the
                // optional sorter, and spans the full 0–100%.
                var analysis = CreateBasicSegmentWiseAnalysis(startPerc: 0, stopPerc: 100);
                if (this.Batch && this.SummaryTool.ActiveInBatchMode) { analysis.Tools.Enqueue(SummaryTool); }
                AddToolIfActive(analysis, SpikeSorterTool, SpikeSorterTool.Settings.SpikeSorter.On);
                result.Add(analysis);
            }

            if (SpikeSorterTool.On)
            {
                // Queued in this order: ROIs are merged, a data source update is requested, then
                // sorting runs. The sorting step reports through the untagged ToolProgressHandler.
                var mergeAnalysis = new TaskAnalysisSettings();
                mergeAnalysis.Tasks.Enqueue(SpikeSorterTool.MergeRois);
                mergeAnalysis.Tasks.Enqueue(SpikeSorterTool.RequestDataSourceUpdate);
                mergeAnalysis.Tasks.Enqueue(() => SpikeSorterTool.RunSpikeSorting(CancellationToken, ToolProgressHandler));
                result.Add(mergeAnalysis);
            }

            if (NetworkExplorerTool.On)
            {
                // NetworkExplorer gets its own second pass from 50 to 100%, followed by footprint
                // extraction.
                var analysis = CreateBasicSegmentWiseAnalysis(startPerc: 50, stopPerc: 100);
                analysis.Tools.Enqueue(NetworkExplorerTool);
                result.Add(analysis);

                var task = new TaskAnalysisSettings();
                task.Tasks.Enqueue(() => NetworkExplorerTool.ExtractFootprintsAsync());
                result.Add(task);
            }

            return result;
        }

        /// <summary>
        /// One full-length pass holding only the filter and SummaryTool.
        /// </summary>
        public List<BaseAnalysisSettings> CreateSummaryProcessingList()
        {
            var result = new List<BaseAnalysisSettings>();

            var analysis = CreateBasicSegmentWiseAnalysis(startPerc: 0, stopPerc: 100);
            analysis.Tools.Enqueue(SummaryTool);
            result.Add(analysis);

            return result;
        }

        /// <summary>
        /// A range-limited pass with the filter and NetworkExplorer, then footprint extraction.
        /// Progress spans 0–100%.
        /// </summary>
        public List<BaseAnalysisSettings> CreateStaAnalysisFile(long from, long to)
        {
            var result = new List<BaseAnalysisSettings>();

            var analysis = CreateBasicSegmentWiseAnalysis(startPerc: 0, stopPerc: 100);
            analysis.From = from;
            analysis.To = to;
            analysis.Tools.Enqueue(NetworkExplorerTool);
            result.Add(analysis);

            var task = new TaskAnalysisSettings();
            task.Tasks.Enqueue(() => NetworkExplorerTool.ExtractFootprintsAsync());
            result.Add(task);

            return result;
        }

        /// <summary>
        /// Interval is set to the window length instead of the configured value, so from 1000 and
        /// to 3000 give 2000. If RawDataExplorerTool is off, the pass holds only the filter.
        /// </summary>
        public List<BaseAnalysisSettings> CreateLoadExploreDataList(long from, long to)
        {
            var result = new List<BaseAnalysisSettings>();
            var analysis = CreateBasicSegmentWiseAnalysis(startPerc: 50, stopPerc: 100);
            analysis.From = from;
            analysis.To = to;
            analysis.Interval = to - from;
            AddToolIfActive(analysis, RawDataExplorerTool, RawDataExplorerTool.On);
            result.Add(analysis);

            return result;
        }



        /// <summary>
        /// Reports through TaskProgressHandler tagged with SpikeExplorerTool's instance ID,
        /// whatever the caller.
        /// </summary>
        protected void ReportProgress(int progress)
        {
            TaskProgressHandler?.Report(new Tuple<Guid, int>(SpikeExplorerTool.ID.InstanceID, progress));
        }

        private void AddToolIfActive(SegmentWiseAnalysisSettings analysisSettings, CMosToolBase tool, bool active)
        {
            if (active)
            {
                analysisSettings.Tools.Enqueue(tool);
            }
        }

        /// <summary>
        /// By default a pass spans 0 to the recording duration, and callers overwrite From/To
        /// afterwards. Queueing FilterTool here keeps it ahead of every tool the callers add.
        /// </summary>
        private SegmentWiseAnalysisSettings CreateBasicSegmentWiseAnalysis(int startPerc, int stopPerc)
        {
            var result = new SegmentWiseAnalysisSettings();
            result.CancellationToken = CancellationToken;
            result.ToolProgressHandler = ToolProgressHandler;
            result.TotalProgressHandler = TotalProgressHandler;
            result.TaskProgressHandler = TaskProgressHandler;
            result.RawDataReader = RawDataReader;
            result.From = 0;
            result.To = RawDataReader.FileMeta.LabBook.RecordingDuration;
            result.Tick = RawDataReader.OutSensorData.Tick;
            result.Interval = Interval;
            result.DataSourceInstanceID = DataSourceInstanceID;
            result.TotalProgressStartPercentage = startPerc;
            result.TotalProgressStopPercentage = stopPerc;

            result.Tools.Enqueue(FilterTool);

            return result;
        }

    }





}
