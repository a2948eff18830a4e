using System;

namespace Branelor.WebUpdate.Dialog
{
    /// <summary>
    /// The dialog that shows an update check's result and downloads installers.
    /// </summary>
    public interface IUpdateCheckDialog
    {
        /// <summary>
        /// Raised when an installer has been downloaded; the sender is the dialog.
        /// </summary>
        event EventHandler<FileDownloadFinishedEventArgs> EvtFileDownloadFinished;

        /// <summary>
        /// Closes the dialog.
        /// </summary>
        void Close();
    }
}
