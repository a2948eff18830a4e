using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Branelor.WebUpdate.Dialog;

namespace Branelor.WebUpdate
{
    /// <summary>
    /// Checks the update server for versions newer than the running one, and shows them in a
    /// dialog from which the newest version's installer can be downloaded.
    /// </summary>
    public class WebUpdate
    {
        private readonly WebUpdateSettings settings;
        private readonly Version currentVersion;
        private readonly bool userInitiated;

        /// <summary>
        /// Raised when the dialog has downloaded an installer; the sender is the dialog
        /// (<see cref="IUpdateCheckDialog"/>), which the handler may close.
        /// </summary>
        public event EventHandler<FileDownloadFinishedEventArgs> EvtDownloadFinished;

        /// <summary>
        /// Creates the check.
        /// </summary>
        /// <param name="settings">Server and dialog settings.</param>
        /// <param name="currentVersion">The running version, e.g. "1.0.0.0".</param>
        /// <param name="userInitiated">True when the user asked for the check (the dialog is then
        /// titled as a check), false for the automatic check at start (titled as an announcement).</param>
        public WebUpdate(WebUpdateSettings settings, string currentVersion, bool userInitiated)
        {
            this.settings = settings;
            this.currentVersion = Version.Parse(currentVersion);
            this.userInitiated = userInitiated;
        }

        /// <summary>
        /// Asks the update server for its version document.
        /// </summary>
        /// <exception cref="WebException">The server did not answer (in time) or refused.</exception>
        /// <exception cref="FormatException">The answer is no version document.</exception>
        public async Task<UpdateInfo> CheckForUpdate()
        {
            Uri uri = settings.VersionDocumentUri;
            string document = await Task.Run(() =>
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                request.Timeout = settings.Timeout;
                request.ReadWriteTimeout = settings.Timeout;
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            });
            return UpdateInfo.Parse(document, uri, currentVersion);
        }

        /// <summary>
        /// Shows the dialog modally; it checks for updates while it is open and shows the result,
        /// or why the server could not be asked.
        /// </summary>
        public void ShowDialogAndCheck()
        {
            using (DlgUpdateCheck dlg = CreateDialog())
            {
                dlg.Shown += async (sender, e) =>
                {
                    try
                    {
                        dlg.ShowResult(await CheckForUpdate());
                    }
                    catch (Exception ex)
                    {
                        dlg.ShowError("The update server at " + settings.ServerAddress + " could not be asked: " + ex.Message);
                    }
                };
                dlg.ShowDialog();
            }
        }

        /// <summary>
        /// Shows the result of an earlier check (with <see cref="WebUpdateSettings.enDialogStyle.WhenUpdateAvailable"/>
        /// only if it found a newer version).
        /// </summary>
        /// <param name="updateInfo">The result of <see cref="CheckForUpdate"/>.</param>
        /// <param name="modal">True to wait until the dialog is closed; false to show it and return.</param>
        /// <returns>True if an installer was downloaded while the (modal) dialog was open.</returns>
        public bool ShowDialogWithCheckResult(UpdateInfo updateInfo, bool modal)
        {
            if (settings.DialogStyle == WebUpdateSettings.enDialogStyle.WhenUpdateAvailable && !updateInfo.HasNewerVersion())
            {
                return false;
            }
            DlgUpdateCheck dlg = CreateDialog();
            dlg.ShowResult(updateInfo);
            if (!modal)
            {
                dlg.FormClosed += (sender, e) => dlg.Dispose();
                dlg.Show();
                return false;
            }
            using (dlg)
            {
                dlg.ShowDialog();
                return dlg.DownloadFinished;
            }
        }

        private DlgUpdateCheck CreateDialog()
        {
            DlgUpdateCheck dlg = new DlgUpdateCheck(settings.Software.ToString(), currentVersion, userInitiated ? "Check for Update" : "Software Update Available");
            dlg.EvtFileDownloadFinished += (sender, e) => EvtDownloadFinished?.Invoke(sender, e);
            return dlg;
        }
    }
}
