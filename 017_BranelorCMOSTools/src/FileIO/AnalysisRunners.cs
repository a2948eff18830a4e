using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Branelor.CMOS.FileIO
{
    /// <summary>
    /// Runs a tool's processing as an analysis step.
    /// </summary>
    public class ToolRunner : IAnalysisRunner
    {
        /// <summary>
        /// Gets the settings of the step.
        /// </summary>
        protected ToolAnalysisSettings ToolSettings { get; }

        /// <summary>
        /// Initializes the runner of a tool's step.
        /// </summary>
        public ToolRunner(ToolAnalysisSettings settings)
        {
            ToolSettings = settings;
        }

        /// <summary>
        /// Runs the step as a whole (100 % of the range when done).
        /// </summary>
        public Task RunAsync()
        {
            return ProcessAsync(100);
        }

        /// <summary>
        /// Runs the tool's processing unless the step is cancelled or has no tool, then reports
        /// <paramref name="percentDone"/> to the tool progress handler. The tool's own progress
        /// goes to the task progress handler.
        /// </summary>
        /// <param name="percentDone">How much of the analysed range is done after this run.</param>
        public virtual async Task ProcessAsync(int percentDone)
        {
            if (ToolSettings.Tool == null || ToolSettings.CancellationToken.IsCancellationRequested)
            {
                return;
            }
            await ToolSettings.Tool.ProcessAsync(ToolSettings.CancellationToken, new Progress<int>(ReportProgress));
            ToolSettings.ToolProgressHandler?.Report(new Tuple<Guid, int>(ToolSettings.ID, percentDone));
        }

        /// <summary>
        /// Reports the progress of the running tool to the task progress handler.
        /// </summary>
        protected void ReportProgress(int progress)
        {
            ToolSettings.TaskProgressHandler?.Report(new Tuple<Guid, int>(ToolSettings.ID, progress));
        }
    }

    /// <summary>
    /// Runs the tasks of a step one after the other, stopping at a cancellation.
    /// </summary>
    internal class TaskRunner : IAnalysisRunner
    {
        private readonly TaskAnalysisSettings settings;
        private readonly List<Func<Task>> tasks;

        public TaskRunner(TaskAnalysisSettings settings)
        {
            this.settings = settings;
            tasks = settings.Tasks.ToList();
        }

        public async Task RunAsync()
        {
            foreach (var task in tasks)
            {
                if (settings.CancellationToken.IsCancellationRequested)
                {
                    return;
                }
                await task();
            }
        }
    }

    /// <summary>
    /// Runs the steps of an analysis one after the other.
    /// </summary>
    internal class SequenceRunner : IAnalysisRunner
    {
        private readonly List<Tuple<BaseAnalysisSettings, IAnalysisRunner>> steps;

        public SequenceRunner(IEnumerable<BaseAnalysisSettings> settings)
        {
            steps = settings.Select(s => Tuple.Create(s, s.CreateRunner())).ToList();
        }

        public async Task RunAsync()
        {
            foreach (var step in steps)
            {
                if (step.Item1.CancellationToken.IsCancellationRequested)
                {
                    return;
                }
                await step.Item2.RunAsync();
            }
        }
    }

    /// <summary>
    /// Creates the runner of an analysis.
    /// </summary>
    public static class AnalysisRunnerFactory
    {
        /// <summary>
        /// Creates a runner that runs the steps in list order; each step's runner is created now
        /// from its settings. A step whose token is cancelled ends the run.
        /// </summary>
        public static IAnalysisRunner CreateAnalysisRunner(List<BaseAnalysisSettings> settings)
        {
            return new SequenceRunner(settings);
        }
    }
}
