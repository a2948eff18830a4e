using System;

namespace Branelor.WebUpdate
{
    /// <summary>
    /// Arguments of the event raised when an update's installer has been downloaded.
    /// </summary>
    public class FileDownloadFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments.
        /// </summary>
        /// <param name="fileName">Full path of the downloaded file.</param>
        public FileDownloadFinishedEventArgs(string fileName)
        {
            FileName = fileName;
        }

        /// <summary>
        /// Full path of the downloaded file.
        /// </summary>
        public string FileName { get; }
    }
}
