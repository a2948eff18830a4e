using System;
using System.Threading;
using System.Threading.Tasks;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.Base
{
    /// <summary>
    /// Base of every tool. A tool has a state the program follows through <see cref="EvtState"/>,
    /// runs its <see cref="Process"/> step through <see cref="ProcessAsync"/> and asks the program
    /// for data, progress display and exports through its events.
    /// </summary>
    public abstract class CMosToolBase
    {
        /// <summary>
        /// The states of a tool.
        /// </summary>
        public enum enState
        {
            /// <summary>Ready for commands.</summary>
            Idle,
            /// <summary>Setting itself up; the view is locked.</summary>
            Initializing,
            /// <summary>Running <see cref="Process"/> (set by <see cref="ProcessAsync"/>).</summary>
            Busy,
            /// <summary>Waiting for the data it asked for with <see cref="NotifyPredecessorDataRequired"/>.</summary>
            BusyPredecessor,
            /// <summary>Locked by the program while another tool is busy (<see cref="EnableUI"/>).</summary>
            Disabled,
            /// <summary>Working on a job of its own, started from its view.</summary>
            ProcessData,
            /// <summary>Playing a movie.</summary>
            PlayMovie,
            /// <summary>Ready to play a movie.</summary>
            ReadyPlay,
            /// <summary>Preparation done; the view stays locked.</summary>
            PreparingCompleted
        }

        /// <summary>
        /// Arguments of <see cref="EvtState"/>.
        /// </summary>
        public class StateEventArgs : EventArgs
        {
            /// <summary>
            /// The tool.
            /// </summary>
            public Identifier ID { get; private set; }

            /// <summary>
            /// Its new state.
            /// </summary>
            public enState State { get; private set; }

            /// <summary>
            /// Constructor.
            /// </summary>
            public StateEventArgs(Identifier id, enState state)
            {
                ID = id;
                State = state;
            }
        }

        /// <summary>
        /// Arguments of <see cref="EvtProgress"/>.
        /// </summary>
        public class ProgressEventArgs : EventArgs
        {
            /// <summary>
            /// The tool.
            /// </summary>
            public Identifier ID { get; private set; }

            /// <summary>
            /// Progress in percent.
            /// </summary>
            public int Progress { get; private set; }

            /// <summary>
            /// Constructor.
            /// </summary>
            public ProgressEventArgs(Identifier id, int progress)
            {
                ID = id;
                Progress = progress;
            }
        }

        /// <summary>
        /// Arguments of <see cref="EvtPredecessorDataRequired"/>.
        /// </summary>
        public class PredecessorDataRequiredEventArgs : EventArgs
        {
            /// <summary>
            /// The tool asking.
            /// </summary>
            public Identifier ID { get; private set; }

            /// <summary>
            /// Cancels the run that provides the data; the receiver disposes it when done.
            /// </summary>
            public CancellationTokenSource CancellationTokenSource { get; private set; }

            /// <summary>
            /// Constructor.
            /// </summary>
            public PredecessorDataRequiredEventArgs(Identifier id, CancellationTokenSource cancellationTokenSource)
            {
                ID = id;
                CancellationTokenSource = cancellationTokenSource;
            }
        }

        /// <summary>
        /// Arguments of <see cref="EvtExport"/>.
        /// </summary>
        public class ExportEventArgs : EventArgs
        {
            /// <summary>
            /// The tool.
            /// </summary>
            public Identifier ID { get; private set; }

            /// <summary>
            /// The format asked for.
            /// </summary>
            public SettingsToolBase.enExportFormat Format { get; private set; }

            /// <summary>
            /// Constructor.
            /// </summary>
            public ExportEventArgs(Identifier id, SettingsToolBase.enExportFormat format)
            {
                ID = id;
                Format = format;
            }
        }

        /// <summary>
        /// Raised on every state change.
        /// </summary>
        public event Action<StateEventArgs> EvtState;

        /// <summary>
        /// Raised with the progress of a run.
        /// </summary>
        public event Action<ProgressEventArgs> EvtProgress;

        /// <summary>
        /// Raised when the tool needs its input data (re)computed before it can run.
        /// </summary>
        public event Action<PredecessorDataRequiredEventArgs> EvtPredecessorDataRequired;

        /// <summary>
        /// Raised when the user asks the tool to export; the program asks for the file and writes it.
        /// </summary>
        public event Action<ExportEventArgs> EvtExport;

        private enProcessingMode processingMode;
        private bool rawDataAvailable;

        /// <summary>
        /// Identifies the tool.
        /// </summary>
        public Identifier ID { get; private set; }

        /// <summary>
        /// The current state.
        /// </summary>
        public enState State { get; private set; }

        /// <summary>
        /// Whether the tool is switched on.
        /// </summary>
        public abstract bool On { get; set; }

        /// <summary>
        /// The processing mode; setting it calls <see cref="OnModeChanged"/>.
        /// </summary>
        public enProcessingMode ProcessingMode
        {
            get { return processingMode; }
            set
            {
                processingMode = value;
                OnModeChanged(value);
            }
        }

        /// <summary>
        /// Whether raw data can be read; setting it calls <see cref="OnRawDataAvailable"/>.
        /// </summary>
        public bool RawDataAvailable
        {
            get { return rawDataAvailable; }
            set
            {
                rawDataAvailable = value;
                OnRawDataAvailable(value);
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="id">Identifies the tool.</param>
        protected CMosToolBase(Identifier id)
        {
            ID = id;
            State = enState.Idle;
        }

        /// <summary>
        /// Called after a data file was opened.
        /// </summary>
        public virtual void HandleOpenFile()
        {
        }

        /// <summary>
        /// Runs <see cref="Process"/> on a worker thread: the state is Busy while it runs and Idle
        /// afterwards (also after an exception, which is passed on). Every progress report goes to
        /// <paramref name="progress"/> and to <see cref="EvtProgress"/>, which is raised on the
        /// caller's synchronization context if it has one.
        /// </summary>
        public async Task ProcessAsync(CancellationToken cancellationToken, IProgress<int> progress)
        {
            var reporter = new ProgressReporter(this, progress, SynchronizationContext.Current);
            SetState(enState.Busy);
            try
            {
                await Task.Run(() => Process(cancellationToken, reporter));
            }
            finally
            {
                SetState(enState.Idle);
            }
        }

        /// <summary>
        /// Unlocks (true) or locks (false) the tool while another tool is busy: an idle tool becomes
        /// Disabled, a disabled one Idle again. A tool at work keeps its state.
        /// </summary>
        public virtual void EnableUI(bool enable)
        {
            if (enable && State == enState.Disabled)
            {
                SetState(enState.Idle);
            }
            else if (!enable && State == enState.Idle)
            {
                SetState(enState.Disabled);
            }
        }

        /// <summary>
        /// Stores the state, calls <see cref="OnSetState"/> and raises <see cref="EvtState"/>.
        /// </summary>
        protected void SetState(enState state)
        {
            State = state;
            OnSetState();
            EvtState?.Invoke(new StateEventArgs(ID, state));
        }

        /// <summary>
        /// Sets the state BusyPredecessor and asks the program for the input data.
        /// </summary>
        /// <param name="cancellationTokenSource">Cancels the run that provides the data.</param>
        protected void NotifyPredecessorDataRequired(CancellationTokenSource cancellationTokenSource)
        {
            SetState(enState.BusyPredecessor);
            EvtPredecessorDataRequired?.Invoke(new PredecessorDataRequiredEventArgs(ID, cancellationTokenSource));
        }

        /// <summary>
        /// Asks the program to export the tool's results in the given format.
        /// </summary>
        protected void NotifyExport(SettingsToolBase.enExportFormat format)
        {
            EvtExport?.Invoke(new ExportEventArgs(ID, format));
        }

        /// <summary>
        /// Raises <see cref="EvtProgress"/>.
        /// </summary>
        protected void NotifyProgress(int progress)
        {
            EvtProgress?.Invoke(new ProgressEventArgs(ID, progress));
        }

        /// <summary>
        /// Called after the state has changed; the tool shows it in its view.
        /// </summary>
        protected abstract void OnSetState();

        /// <summary>
        /// Called after the processing mode has changed.
        /// </summary>
        protected abstract void OnModeChanged(enProcessingMode mode);

        /// <summary>
        /// Called after the raw data availability has changed.
        /// </summary>
        protected abstract void OnRawDataAvailable(bool available);

        /// <summary>
        /// The tool's processing step on the data in its input buffers; runs on a worker thread.
        /// </summary>
        protected abstract void Process(CancellationToken cancellationToken, IProgress<int> progress);

        /// <summary>
        /// Passes progress reports on to the caller's handler and to <see cref="EvtProgress"/>.
        /// </summary>
        private class ProgressReporter : IProgress<int>
        {
            private readonly CMosToolBase tool;
            private readonly IProgress<int> inner;
            private readonly SynchronizationContext context;

            public ProgressReporter(CMosToolBase tool, IProgress<int> inner, SynchronizationContext context)
            {
                this.tool = tool;
                this.inner = inner;
                this.context = context;
            }

            public void Report(int value)
            {
                inner?.Report(value);
                if (context != null)
                {
                    context.Post(_ => tool.NotifyProgress(value), null);
                }
                else
                {
                    tool.NotifyProgress(value);
                }
            }
        }
    }
}
