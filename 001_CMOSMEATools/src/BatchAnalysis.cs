/*
 * Tracks the state of a batch run over many recording files and reports it through events.
 * Organizer holds the file entries keyed by input path, the operating state and the settings. It
 * subscribes to each FileInfo's state event and re-raises it as EvtFileAnalysisStateChanged, so
 * listeners on the organizer see per-file changes. Control is the writing side: it sets the
 * organizer's operating state and turns finished and total file counts into a whole percentage
 * raised through EvtAnalysisProgress.
 */
using System;
using System.Collections.Generic;


namespace CMOS_MEA_Tools
{
    public class BatchAnalysis
    {
        public enum enOperatingState
        {
            Idle,
            Running,
            Disabled
        }

        /// <summary>
        /// Values are explicit. A new FileInfo starts as Excluded, and GetSelectedFiles returns
        /// only Selected entries.
        /// </summary>
        public enum enFileAnalysisState
        {
            Undefined = 0,
            InProcess = 1,
            Complete = 2,
            Incomplete = 3,
            Selected = 4,
            Excluded = 5
        }


        /// <summary>
        /// Changes the organizer's operating state and progress from outside it, using the
        /// organizer's internal setters.
        /// </summary>
        public class Control
        {
            private readonly BatchAnalysis.Organizer organizer;


            /// <summary>
            /// Last file counts stored by SetBatchAnalysisProgress and reused by
            /// SetFileAnalysisCycleProgress.
            /// </summary>
            private int progressTotalFileCount;
            private int progressFinishedFileCount;

            public Control(Organizer organizer)
            {
                this.organizer = organizer;
            }

            public void SetOperatingState(enOperatingState state)
            {
                organizer.OperatingState = state;
            }

            public void SetBatchAnalysisProgress(int totalFileCount, int finishedFileCount)
            {
                progressTotalFileCount = totalFileCount;
                progressFinishedFileCount = finishedFileCount;
                SetProgress(totalFileCount, finishedFileCount);
            }

            /// <summary>
            /// Re-reports the percentage from the counts last stored by SetBatchAnalysisProgress.
            /// </summary>
            public void SetFileAnalysisCycleProgress(int analysisCycleProgress)
            {
                SetProgress(progressTotalFileCount, progressFinishedFileCount);
            }

            private void SetProgress(int totalFileCount, int finishedFileCount)
            {
                // The multiplication is done in int before the double division. For 3 of 8 files,
                // 300 / 8.0 = 37.5, which rounds away from zero to 38.
                double perc = (100 * finishedFileCount) / (double)totalFileCount;
                organizer.SetProgress((int)Math.Round(perc, MidpointRounding.AwayFromZero));
            }
        }


        /// <summary>
        /// Organizes general batch analysis routine - in and output of analysis 
        /// </summary>
        public class Organizer
        {
            public class OperatingStateChangedEventArgs : EventArgs
            {
                public enOperatingState State
                {
                    get; private set;
                }

                public OperatingStateChangedEventArgs(enOperatingState state)
                {
                    this.State = state;
                }
            }

            private enOperatingState currentState;
            /// <summary>
            /// The setter raises EvtOperatingStateChanged on every assignment, even when the value
            /// does not change. It is internal, so only this assembly, for example Control, can
            /// change the state.
            /// </summary>
            public enOperatingState OperatingState
            {
                get
                {
                    return currentState;
                }
                internal set
                {
                    currentState = value;
                    EvtOperatingStateChanged?.Invoke(this, new OperatingStateChangedEventArgs(currentState));
                }
            }
            public event System.EventHandler<OperatingStateChangedEventArgs> EvtOperatingStateChanged;



            public BatchAnalysis.Settings Settings
            {
                get;
                set;
            }


            public class FileAnalysisStateChangedEventArgs : EventArgs
            {
                public string InputPath
                {
                    get; set;
                }
                public enFileAnalysisState AnalysisState
                {
                    get; set;
                }

                public FileAnalysisStateChangedEventArgs(string inputPath, enFileAnalysisState state)
                {
                    InputPath = inputPath;
                    AnalysisState = state;
                }
            }
            public event System.EventHandler<FileAnalysisStateChangedEventArgs> EvtFileAnalysisStateChanged;


            public class AnalysisProgressEventArgs : EventArgs
            {
                public int TotalProgress
                {
                    get; private set;
                }
                public AnalysisProgressEventArgs(int totalProgress)
                {
                    TotalProgress = totalProgress;
                }
            }

            public event System.EventHandler<AnalysisProgressEventArgs> EvtAnalysisProgress;


            /// <summary>
            /// Keys are input paths when filled by SetFileInfo; UpdateFileInfo uses the key its
            /// caller passes.
            /// </summary>
            private readonly Dictionary<string, FileInfo> fileInfo;
            public IReadOnlyDictionary<string, FileInfo> FileInfo
            {
                get
                {
                    return this.fileInfo;
                }
            }


            public Organizer()
            {
                // The constructor assigns the state through the setter, but no handler can be
                // attached yet, so no event reaches anyone.
                this.OperatingState = enOperatingState.Idle;
                this.Settings = new Settings();
                this.fileInfo = new Dictionary<string, FileInfo>();
            }

            /// <summary>
            /// Detaches the handlers of the old entries before clearing, so replaced entries stop
            /// forwarding events. New keys come from each entry's InputPath, not from the keys of
            /// the dictionary passed in, and a repeated InputPath makes Add throw.
            /// </summary>
            public void SetFileInfo(Dictionary<string, FileInfo> fileInfo)
            {
                // The FileInfo property returns the same dictionary object, so every method here
                // locks the same monitor.
                lock (this.FileInfo)
                {
                    foreach (var info in this.fileInfo.Values)
                    {
                        info.EvtAnalysisStateChanged -= OnFileInfoEvtAnalysisStateChanged;
                    }

                    this.fileInfo.Clear();

                    foreach (var info in fileInfo.Values)
                    {
                        info.EvtAnalysisStateChanged += OnFileInfoEvtAnalysisStateChanged;
                        this.fileInfo.Add(info.InputPath, info);
                    }
                }
            }


            /// <summary>
            /// Returns a new list built under the lock, so callers can iterate it without holding
            /// the lock.
            /// </summary>
            public List<FileInfo> GetSelectedFiles()
            {
                var result = new List<FileInfo>();
                lock (this.FileInfo)
                {
                    foreach (var info in this.fileInfo.Values)
                    {
                        if (info.State == enFileAnalysisState.Selected)
                        {
                            result.Add(info);
                        }
                    }
                }

                return result;
            }

            /// <summary>
            /// A name that is not present is ignored.
            /// </summary>
            public void RemoveFileInfo(string fileName)
            {
                lock (this.FileInfo)
                {
                    if (this.fileInfo.ContainsKey(fileName))
                    {
                        this.fileInfo[fileName].EvtAnalysisStateChanged -= OnFileInfoEvtAnalysisStateChanged;
                        this.fileInfo.Remove(fileName);
                    }
                }
            }

            /// <summary>
            /// The C# lock is reentrant, so the nested lock in RemoveFileInfo succeeds on the same
            /// thread. Removing first detaches the old handler and prevents a duplicate-key error
            /// from Add.
            /// </summary>
            public void UpdateFileInfo(string fileName, FileInfo info)
            {
                lock (this.FileInfo)
                {
                    RemoveFileInfo(fileName);
                    info.EvtAnalysisStateChanged += OnFileInfoEvtAnalysisStateChanged;
                    this.fileInfo.Add(fileName, info);
                }
            }

            /// <summary>
            /// Converts the internal per-file event arguments into the public ones raised by the
            /// organizer.
            /// </summary>
            private void OnFileInfoEvtAnalysisStateChanged(object sender, FileInfo.AnalysisStateChangedEventArgs e)
            {
                EvtFileAnalysisStateChanged?.Invoke(this, new FileAnalysisStateChangedEventArgs(e.InputPath, e.AnalysisState));
            }

            /// <summary>
            /// Called by Control with a percentage that is already rounded.
            /// </summary>
            internal void SetProgress(int total)
            {
                EvtAnalysisProgress?.Invoke(this, new AnalysisProgressEventArgs(total));
            }

        }

        public class FileInfo
        {
            public Guid Guid { get; set; }

            private enFileAnalysisState state;
            /// <summary>
            /// Raises EvtAnalysisStateChanged on every assignment. The organizer relays it only
            /// while the entry is registered with it.
            /// </summary>
            public enFileAnalysisState State
            {
                get
                {
                    return state;
                }
                set
                {
                    state = value;
                    EvtAnalysisStateChanged?.Invoke(this, new AnalysisStateChangedEventArgs(this.InputPath, this.State));
                }
            }
            internal event System.EventHandler<AnalysisStateChangedEventArgs> EvtAnalysisStateChanged;

            public string InputPath { get; set; }
            public string OutputPath { get; set; }

            internal FileDetails Details { get; set; }

            /// <summary>
            /// The state is set before any handler exists, so this first change reaches no one.
            /// </summary>
            public FileInfo()
            {
                this.Guid = System.Guid.Empty;
                this.State = enFileAnalysisState.Excluded;
                this.InputPath = "";
                this.OutputPath = "";
                this.Details = new FileDetails();
            }

            /// <summary>
            /// The object initializer runs after the constructor, so these values replace its
            /// defaults. State stays Excluded and OutputPath stays empty.
            /// </summary>
            public static FileInfo FromInfo(CmosFileParser.FileInfo info)
            {
                var result = new FileInfo()
                {
                    InputPath = info.FullPath,
                    Guid = info.FileGuid,
                    Details = info.RawDataFileDetails
                };

                return result;
            }

            internal class AnalysisStateChangedEventArgs : EventArgs
            {
                public string InputPath
                {
                    get; set;
                }
                public enFileAnalysisState AnalysisState
                {
                    get; set;
                }

                public AnalysisStateChangedEventArgs(string inputPath, enFileAnalysisState analysisState)
                {
                    InputPath = inputPath;
                    AnalysisState = analysisState;
                }
            }
        }


        /// <summary>
        /// All paths and the label start as empty strings, and recursive input search is on by
        /// default.
        /// </summary>
        public class Settings
        {
            public string InputPath
            {
                get;
                set;
            }

            public bool SearchInputPathRecursively
            {
                get;
                set;
            }
            public string OutputPath
            {
                get;
                set;
            }
            public string TemplatePath
            {
                get;
                set;
            }
            public string AnalysisLabel
            {
                get;
                set;
            }

            public Settings()
            {
                this.InputPath = "";
                this.SearchInputPathRecursively = true;
                this.OutputPath = "";
                this.TemplatePath = "";
                this.AnalysisLabel = "";
            }
        }

    }
}
