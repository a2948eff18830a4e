/*
 * Runs a time-segmented analysis over the raw data from From to To, one Interval-wide window at a
 * time. For each window it first has the raw-data runner load the window's sensor data, then runs
 * every tool runner in queue order, so all tools run after that window is loaded. Cancellation and
 * the progress handlers come from the analysis settings and are shared by all runners.
 * Cancellation is checked once at the start of each window.
 */
using Branelor.CMOS.Base;
using Branelor.CMOS.FileIO;
using Branelor.CMOS.Tools;
using Branelor.DataStream;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CMOS_MEA_Tools
{
    /// <summary>
    /// Provides means to perform a segment wise analysis
    /// </summary>
    public class SegmentWiseAnalysisRunner : IAnalysisRunner
    {
        private readonly SegmentWiseAnalysisSettings settings;
        private Queue<ToolRunner> toolRunners;
        private RawDataToolRunner rawDataToolRunner;

        /// <summary>
        /// Constructor for initialization with adequate settings
        /// </summary>
        /// <param name="settings">The settings for the analysis</param>
        public SegmentWiseAnalysisRunner(SegmentWiseAnalysisSettings settings)
        {
            this.settings = settings;
            // The raw-data runner is built before the tool runners. RunAsync always calls it first
            // in each window.
            MakeRawDataToolRunner();
            MakeToolRunners();
        }

        private void MakeToolRunners()
        {
            toolRunners = new Queue<ToolRunner>();
            // Each tool gets its own runner, keyed by the tool's InstanceID, but all runners share
            // one cancellation token and one set of progress handlers.
            foreach (var tool in this.settings.Tools)
            {
                var runner = new ToolRunner(new ToolAnalysisSettings(tool,
                                                                     tool.ID.InstanceID)
                {
                    CancellationToken = this.settings.CancellationToken,
                    TaskProgressHandler = this.settings.TaskProgressHandler,
                    ToolProgressHandler = this.settings.ToolProgressHandler
                });
                toolRunners.Enqueue(runner);
            }
        }

        private void MakeRawDataToolRunner()
        {
            var raw = new RawDataToolAnalysisSettings(settings.RawDataReader, settings.DataSourceInstanceID)
            {
                Stream = settings.Stream,
                RoiID = settings.RoiID,
                Frame = settings.Frame,
                From = settings.From,
                To = settings.To,
                CancellationToken = this.settings.CancellationToken,
                TaskProgressHandler = this.settings.TaskProgressHandler,
                ToolProgressHandler = this.settings.ToolProgressHandler
            };
            rawDataToolRunner = new RawDataToolRunner(raw);
        }

        /// <summary>
        /// Runs the analysis
        /// </summary>
        /// <returns>Returns a task</returns>
        public async Task RunAsync()
        {
            // Interval must be positive, or the loop below never advances.
            long duration = settings.To - settings.From;

            for (long time = settings.From; time < settings.To; time += settings.Interval)
            {
                int totalPercentDone = TotalPercentDone(time);
                // Per-window progress is the end of the window over the whole duration. For
                // example, with From 0, To 100000 and Interval 10000, the first window reports 10.
                int loopPercentDone = (int)(100.0 * (time + settings.Interval) / duration);
                settings.TotalProgressHandler?.Report(totalPercentDone);
                if (settings.CancellationToken.IsCancellationRequested)
                {
                    // Cancel the analysis
                    break;
                }

                // Execute looper
                rawDataToolRunner.Settings.From = time;
                // The last window is clipped to To. For example, From 0, To 25000 and Interval
                // 10000 give the windows 0–10000, 10000–20000 and 20000–25000.
                rawDataToolRunner.Settings.To = Math.Min(time + settings.Interval,
                                                         settings.To);
                await rawDataToolRunner.ProcessAsync(loopPercentDone);
                // Execute the tool runners
                foreach (var tool in toolRunners)
                {
                    // Enumerating the queue does not dequeue, so the same runners are reused for
                    // every window.
                    await tool.ProcessAsync(loopPercentDone);
                }
            }
        }
        /// <summary>
        /// Calculates the total percentage done
        /// </summary>
        /// <param name="currentTime">In µs</param>
        /// <returns>The percentage between range</returns>
        private int TotalPercentDone(long currentTime)
        {
            // The step is the width of the range. For example, with start 0 and stop 50, at
            // 30000 µs of a 100000 µs Duration the result is 0 + 30000*50/100000 = 15.
            return settings.TotalProgressStartPercentage + (int)(currentTime *
                       (settings.TotalProgressStopPercentage - settings.TotalProgressStartPercentage) /
                       settings.Duration);
        }
    }

    /// <summary>
    /// A tool runner whose task is to load a time window of sensor data rather than run a tool.
    /// </summary>
    internal class RawDataToolRunner : ToolRunner
    {
        /// <summary>
        /// The settings are kept so the segment loop can move the From/To window before each
        /// ProcessAsync call.
        /// </summary>
        public RawDataToolAnalysisSettings Settings { get; }

        public RawDataToolRunner(RawDataToolAnalysisSettings settings) : base(settings)
        {
            this.Settings = settings;
        }

        /// <inheritdoc/>
        public override async Task ProcessAsync(int percentDone)
        {
            var cancellationToken = Settings.CancellationToken;
            // If cancellation was requested, nothing is loaded and no progress is reported.
            if (!cancellationToken.IsCancellationRequested)
            {
                var progress = new Progress<int>(ReportProgress);
                await Settings.RawDataReader.LoadSelectedSensorDataAsync(
                    Settings.From, Settings.To, Settings.CancellationToken);
                // Progress is reported under this runner's ID with the percentage passed in by the
                // segment loop.
                Settings.ToolProgressHandler?.Report(new Tuple<Guid, int>(Settings.ID ,percentDone));
            }
        }
    }
}
