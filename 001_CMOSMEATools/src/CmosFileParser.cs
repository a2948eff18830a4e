/*
 * Scans folders for recording files and opens each one with the CMOS reader to read its identity,
 * timing, chip and processing-stage metadata into FileInfo records. ScanForFiles builds a
 * dictionary keyed by file GUID across subfolders, keeping the first record seen for each GUID.
 * ScanForFilesIteratively yields records lazily and gives unreadable files a placeholder record.
 * Both scans rely on GetInfoFromFile, which uses IsRawDataFile and ContainsDataSource to classify
 * a file and closes the reader in a finally block whenever it is open. CheckRawDataLinkGuid
 * separately confirms that the file at a path carries an expected instance GUID.
 */
using Branelor.CMOS.FileIO;
using Branelor.CMOS.Filter;
using Branelor.CMOS.NetworkExplorer;
using Branelor.CMOS.SpikeSorter;
using Branelor.CMOS.SpikeExplorer;
using Branelor.Hdf5.FileIO;
using Reader = Branelor.CMOS.FileIO.Reader;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace CMOS_MEA_Tools
{
    public class CmosFileParser
    {
        /// <summary>
        /// This nested class hides System.IO.FileInfo inside CmosFileParser, which is why the file
        /// size below is read through the fully qualified name.
        /// </summary>
        public class FileInfo
        {
            public string FileName { get; set; }
            public string FullPath { get; set; }
            public string Directory { get; set; }
            public Guid FileGuid { get; set; }
            public FileDetails RawDataFileDetails { get; set; }
            public bool HasRawData { get; set; }

            public enum enFileType
            {
                ResultFile = 0,
                RawDataFile = 1
            }

            public enFileType FileType { get; set; }

            public bool HasFilter { get; set; }
            public bool HasSpikes { get; set; }
            public bool HasSTAs { get; set; }
            public bool HasUnits { get; set; }
            public DateTime DateTime { get; set; }
            public string SoftwareVersion { get; set; }
            public LabBook LabBook { get; set; }
            public string RawDataLinkLocation { get; set; }
            public Guid RawDataGuid { get; set; }
            /// <summary>
            /// The constructor sets an empty FileName, so a new record reports false until
            /// GetInfoFromFile fills it in. Placeholder records from ScanForFilesIteratively have
            /// RawDataFileDetails set to null, so check for null before reading this property on
            /// them.
            /// </summary>
            public bool FileStructureAnalyzed
            {
                get
                {
                    return !string.IsNullOrEmpty(RawDataFileDetails.FileName);
                }
            }

            internal FileMeta FileMeta { get; set; }

            public FileInfo()
            {
                RawDataFileDetails = new FileDetails();
            }
        }


        /// <summary>
        /// Only files directly in each folder match the pattern, and subfolders are reached by
        /// recursion, with local files added before subfolder results. Files that return null are
        /// skipped. Any exception ends the scan of that folder and returns what was collected so
        /// far; because each recursive call has its own catch, one failing subfolder does not
        /// discard the parent's results.
        /// </summary>
        internal async Task<Dictionary<Guid, FileInfo>> ScanForFiles(string fileExtension, string folder, bool recursive, CancellationToken cancelToken)
        {
            var files = new Dictionary<Guid, FileInfo>();

            try
            {
                if (Directory.Exists(folder))
                {
                    // The extension is passed without a dot, so "h5" gives the pattern "*.h5".
                    var localFiles = Directory.GetFiles(folder, "*." + fileExtension);

                    foreach (var file in localFiles)
                    {
                        // Cancellation is checked only between files, so a file that is already
                        // being read finishes first.
                        if (cancelToken.IsCancellationRequested)
                            break;

                        var fileInfo = await GetInfoFromFile(file).ConfigureAwait(false);
                        if (fileInfo != null)
                        {
                            if (!files.ContainsKey(fileInfo.FileGuid))
                                files.Add(fileInfo.FileGuid, fileInfo);
                        }

                    }

                    if (recursive)
                    {
                        if (!cancelToken.IsCancellationRequested)
                        {
                            var subDirs = Directory.GetDirectories(folder);

                            foreach (var subDir in subDirs)
                            {
                                var subDirFiles = await ScanForFiles(fileExtension, subDir, true, cancelToken).ConfigureAwait(false);

                                foreach (var subDirFile in subDirFiles)
                                {
                                    if (!files.ContainsKey(subDirFile.Key))
                                        files.Add(subDirFile.Key, subDirFile.Value);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error accessing directory: " + e.Message);
            }

            return files;
        }

        /// <summary>
        /// Lazy counterpart of ScanForFiles: records come out as each file is read and duplicate
        /// GUIDs are not removed. A failure listing files ends this folder quietly, but an
        /// exception from GetDirectories reaches the caller's enumeration.
        /// </summary>
        internal IEnumerable<FileInfo> ScanForFilesIteratively(string fileExtension, string folder, bool recursive, CancellationToken cancelToken)
        {
            if (Directory.Exists(folder))
            {
                string[] localFiles;
                try
                {
                    localFiles = Directory.GetFiles(folder, "*." + fileExtension);
                }
                catch (Exception)
                {
                    yield break;
                }

                foreach (var file in localFiles)
                {
                    if (cancelToken.IsCancellationRequested)
                        break;
                    
                    // Task.Run wraps the async read so this synchronous iterator can block on it
                    // with the cancel token. Wait(cancelToken) only stops the waiting; the read
                    // itself keeps running in the background.
                    var task = Task.Run(()=>{return GetInfoFromFile(file); });
                    try
                    {
                        task.Wait(cancelToken);
                    }
                    catch (OperationCanceledException)
                    {
                        yield break;
                    }
                    if (task.Result != null)
                        yield return task.Result;
                    else
                    {
                        // Unreadable files still produce a record carrying only the path, so
                        // callers can list them.
                        yield return new FileInfo()
                        {
                            FullPath = file,
                            RawDataFileDetails = null
                        };
                    }
                }

                if (recursive)
                {
                    if (!cancelToken.IsCancellationRequested)
                    {
                        var subDirs = Directory.GetDirectories(folder);

                        foreach (var subDir in subDirs)
                        {
                            var subDirFiles = ScanForFilesIteratively(fileExtension, subDir, true, cancelToken);

                            foreach (var subDirFile in subDirFiles)
                            {
                                yield return subDirFile;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This attribute lets the catch below also receive corrupted-state exceptions such as
        /// access violations on .NET Framework.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        internal async Task<FileInfo> GetInfoFromFile(string fileName)
        {
            var reader = new Reader();
            try
            {
                var result = new FileInfo();
                    // Both the OpenFile result and IsFileOpen must be true; otherwise the method
                    // falls through and returns null.
                    bool check = await reader.OpenFile(fileName, false).ConfigureAwait(false) && reader.IsFileOpen;
                    if (check)
                    {
                        result.FullPath = fileName;
                        result.Directory = Path.GetDirectoryName(fileName);
                        result.FileName = Path.GetFileName(fileName);
                        result.FileGuid = reader.FileMeta.FileID.InstanceID;

                        result.DateTime = reader.FileMeta.Meta.Date;
                        result.HasFilter = ContainsDataSource(reader, FilterTool.TypeID);
                        result.HasSpikes = ContainsDataSource(reader, SpikeExplorerTool.TypeID);
                        result.HasSTAs = ContainsDataSource(reader, NetworkExplorerTool.TypeID);
                        result.HasUnits = ContainsDataSource(reader, SpikeSorterTool.TypeID);
                        result.HasRawData = reader.FileMeta.Acquisition.SensorData.Count > 0;
                        result.FileType = IsRawDataFile(reader, fileName) ? FileInfo.enFileType.RawDataFile : FileInfo.enFileType.ResultFile;
                        result.FileMeta = reader.FileMeta.Meta;
                        // A result file points to its source recording through the lab book, while
                        // a raw data file is its own source.
                        result.RawDataGuid = result.FileType == FileInfo.enFileType.ResultFile ? reader.FileMeta.LabBook.SourceFileID : result.FileGuid;

                        result.RawDataFileDetails.DateTime = reader.FileMeta.Meta.Date;
                        result.RawDataFileDetails.Duration = reader.FileMeta.LabBook.RecordingDuration;
                        result.RawDataFileDetails.FileName = Path.GetFileName(fileName);
                        result.RawDataFileDetails.FileSize = new System.IO.FileInfo(fileName).Length;
                        result.RawDataFileDetails.ChipSerial = reader.FileMeta.LabBook.MeaSN;
                        result.RawDataFileDetails.ChipInfo = reader.FileMeta.LabBook.MeaName;
                        result.RawDataFileDetails.HasEventData = reader.FileMeta.Acquisition.EventData.Count > 0;
                        result.RawDataFileDetails.SoftwareVersion = reader.FileMeta.Meta.ProgramVersion;

                        result.SoftwareVersion = reader.FileMeta.Meta.ProgramVersion;
                        result.LabBook = reader.FileMeta.LabBook;

                        // Only result files store a link location; raw data files link to
                        // themselves.
                        if (result.FileType == FileInfo.enFileType.ResultFile)
                        {
                            result.RawDataLinkLocation = reader.GetRawDataLinkLocation();
                        }
                    
                        return result;
                    }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                // The finally block also runs after the return above, so the reader is closed
                // before the caller receives the result.
                if (reader.IsFileOpen)
                    reader.CloseFile();
            }
            return null;
        }

        /// <summary>
        /// A file counts as raw data only if it has sensor data and its raw-data link resolves to
        /// its own path. For example, a link "D:\rec\a.h5" read from "d:\rec\A.h5" matches after
        /// full-path expansion and a case-insensitive compare. A relative link is resolved against
        /// the process working directory.
        /// </summary>
        private bool IsRawDataFile(Reader reader, string path)
        {
            if (reader.FileMeta.Acquisition.SensorData.Count == 0)
                return false;
            string linkLocation = reader.GetRawDataLinkLocation();
            if (String.IsNullOrEmpty(linkLocation))
                return false;

            return (String.Compare(Path.GetFullPath(linkLocation).TrimEnd('\\'), Path.GetFullPath(path).TrimEnd('\\'), StringComparison.InvariantCultureIgnoreCase) == 0);
        }

        /// <summary>
        /// Returns true if any custom data entry has an "ID.TypeID" attribute equal to the tool's
        /// type GUID. Entries without that attribute never match.
        /// </summary>
        private bool ContainsDataSource(Reader reader, Guid typeId)
        {
            var filter =
                reader.FileMeta.CustomData.Values
                    .Any(x => x.Attributes.Exists("ID.TypeID") &&
                              IsCorrectGuid(x.Attributes["ID.TypeID"].Value, typeId));
            return filter;
        }

        private bool IsCorrectGuid(object attribute, Guid expected)
        {
            // Non-string or malformed attribute values give false instead of throwing.
            string gidString = attribute as string;
            Guid gid;
            return (gidString != null && Guid.TryParse(gidString, out gid) && gid == expected);
        }

        /// <summary>
        /// Returns false when the file is missing, cannot be opened, or has a different instance
        /// GUID. Exceptions from OpenFile are not caught here and reach the caller.
        /// </summary>
        public static async Task<bool> CheckRawDataLinkGuid(string fileName, Guid expected)
        {
            if (!File.Exists(fileName))
                return false;

            var reader = new Reader();
            try
            {
                if (!await reader.OpenFile(fileName, false))
                    return false;

                return reader.FileMeta.FileID.InstanceID == expected;
            }
            finally
            {
                if (reader.IsFileOpen)
                    reader.CloseFile();
            }
        }
    }
}
