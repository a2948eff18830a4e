using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Branelor.CMOS.Base;
using Branelor.DataStream;

namespace Branelor.CMOS.FileIO
{
    /// <summary>
    /// Runs one step of an analysis.
    /// </summary>
    public interface IAnalysisRunner
    {
        /// <summary>
        /// Runs the step.
        /// </summary>
        Task RunAsync();
    }

    /// <summary>
    /// Settings of one analysis step; they create the runner that carries the step out.
    /// </summary>
    public abstract class BaseAnalysisSettings
    {
        /// <summary>
        /// Gets or sets the token that cancels the step.
        /// </summary>
        public CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// Gets or sets where the progress (0-100) of a task inside a tool goes, tagged with the
        /// tool's instance ID.
        /// </summary>
        public IProgress<Tuple<Guid, int>> TaskProgressHandler { get; set; }

        /// <summary>
        /// Gets or sets where a tool's progress through the analysed range (0-100) goes, tagged
        /// with the tool's instance ID.
        /// </summary>
        public IProgress<Tuple<Guid, int>> ToolProgressHandler { get; set; }

        /// <summary>
        /// Gets or sets where the progress of the whole analysis (0-100) goes.
        /// </summary>
        public IProgress<int> TotalProgressHandler { get; set; }

        /// <summary>
        /// Creates the runner of the step from the settings as they are now.
        /// </summary>
        public abstract IAnalysisRunner CreateRunner();
    }

    /// <summary>
    /// Settings of a step over a time range of the raw data.
    /// </summary>
    public abstract class RawDataAnalysisSettings : BaseAnalysisSettings
    {
        /// <summary>
        /// Gets or sets the start of the range in µs.
        /// </summary>
        public long From { get; set; }

        /// <summary>
        /// Gets or sets the end of the range in µs.
        /// </summary>
        public long To { get; set; }

        /// <summary>
        /// Gets or sets the sample interval of the data in µs.
        /// </summary>
        public long Tick { get; set; }

        /// <summary>
        /// Gets the length of the range in µs.
        /// </summary>
        public long Duration
        {
            get { return To - From; }
        }

        /// <summary>
        /// Gets or sets the sensors to analyse.
        /// </summary>
        public Frame Frame { get; set; }
    }

    /// <summary>
    /// Settings of a step that runs one tool's processing.
    /// </summary>
    public class ToolAnalysisSettings : BaseAnalysisSettings
    {
        /// <summary>
        /// Gets the tool (null for a step that has no tool of its own).
        /// </summary>
        public CMosToolBase Tool { get; }

        /// <summary>
        /// Gets the ID the step's progress is reported under.
        /// </summary>
        public Guid ID { get; }

        /// <summary>
        /// Initializes the settings of a tool's step.
        /// </summary>
        /// <param name="tool">The tool; may be null.</param>
        /// <param name="id">The ID the progress is reported under.</param>
        public ToolAnalysisSettings(CMosToolBase tool, Guid id)
        {
            Tool = tool;
            ID = id;
        }

        /// <inheritdoc/>
        public override IAnalysisRunner CreateRunner()
        {
            return new ToolRunner(this);
        }
    }

    /// <summary>
    /// Settings of a step that runs tasks one after the other.
    /// </summary>
    public class TaskAnalysisSettings : BaseAnalysisSettings
    {
        /// <summary>
        /// Gets the tasks, in the order they run.
        /// </summary>
        public Queue<Func<Task>> Tasks { get; } = new Queue<Func<Task>>();

        /// <inheritdoc/>
        public override IAnalysisRunner CreateRunner()
        {
            return new TaskRunner(this);
        }
    }
}
