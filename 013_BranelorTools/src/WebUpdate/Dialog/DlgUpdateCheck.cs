using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;

namespace Branelor.WebUpdate.Dialog
{
    /// <summary>
    /// Shows the running version and the result of an update check (the newer versions with their
    /// update levels and release notes, that the program is up to date, or an error), and downloads
    /// the newest version's installer into the temporary folder.
    /// </summary>
    public class DlgUpdateCheck : Form, IUpdateCheckDialog
    {
        private readonly Label labelStatus;
        private readonly TextBox textBoxNotes;
        private readonly Button buttonDownload;
        private readonly ProgressBar progressBar;
        private VersionInfo newestVersion;

        /// <inheritdoc/>
        public event EventHandler<FileDownloadFinishedEventArgs> EvtFileDownloadFinished;

        /// <summary>
        /// True once an installer has been downloaded.
        /// </summary>
        public bool DownloadFinished { get; private set; }

        /// <summary>
        /// Creates the dialog; it shows "Checking for updates ..." until a result is set.
        /// </summary>
        /// <param name="software">Name of the program.</param>
        /// <param name="currentVersion">The running version.</param>
        /// <param name="title">Window title.</param>
        public DlgUpdateCheck(string software, Version currentVersion, string title)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(460, 280);

            Label labelVersion = new Label { Text = software + ", installed version " + currentVersion, Location = new Point(12, 12), Size = new Size(436, 20) };
            labelStatus = new Label { Text = "Checking for updates ...", Location = new Point(12, 36), Size = new Size(436, 36) };
            textBoxNotes = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Location = new Point(12, 76), Size = new Size(436, 130) };
            progressBar = new ProgressBar { Location = new Point(12, 214), Size = new Size(436, 16), Visible = false };
            buttonDownload = new Button { Text = "Download", Location = new Point(292, 243), Size = new Size(75, 25), Enabled = false };
            Button buttonClose = new Button { Text = "Close", Location = new Point(373, 243), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
            buttonDownload.Click += OnButtonDownloadClick;
            Controls.AddRange(new Control[] { labelVersion, labelStatus, textBoxNotes, progressBar, buttonDownload, buttonClose });
            CancelButton = buttonClose;
        }

        /// <summary>
        /// Shows the result of a check; the newest version can then be downloaded.
        /// </summary>
        public void ShowResult(UpdateInfo updateInfo)
        {
            newestVersion = updateInfo.NewestVersion;
            if (newestVersion == null)
            {
                labelStatus.Text = "The installed version is up to date.";
                textBoxNotes.Text = "";
                buttonDownload.Enabled = false;
                return;
            }
            labelStatus.Text = "Version " + newestVersion.Version + " is available (update level: " + updateInfo.GetHighestUpdateLevel() + ").";
            textBoxNotes.Text = string.Join(Environment.NewLine + Environment.NewLine, updateInfo.NewerVersions.AsEnumerable().Reverse()
                .Select(v => "Version " + v.Version + " (" + v.UpdateLevel + ")" + Environment.NewLine + v.ReleaseNotes));
            buttonDownload.Enabled = newestVersion.DownloadUri != null;
        }

        /// <summary>
        /// Shows why the check failed.
        /// </summary>
        public void ShowError(string message)
        {
            labelStatus.Text = message;
            buttonDownload.Enabled = false;
        }

        private async void OnButtonDownloadClick(object sender, EventArgs e)
        {
            string fileName = Path.Combine(Path.GetTempPath(), Path.GetFileName(newestVersion.DownloadUri.LocalPath));
            buttonDownload.Enabled = false;
            progressBar.Visible = true;
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadProgressChanged += (s, args) => progressBar.Value = args.ProgressPercentage;
                    await client.DownloadFileTaskAsync(newestVersion.DownloadUri, fileName);
                }
            }
            catch (Exception ex)
            {
                progressBar.Visible = false;
                ShowError("The download failed: " + ex.Message);
                buttonDownload.Enabled = true;
                return;
            }
            progressBar.Visible = false;
            labelStatus.Text = "Downloaded " + fileName;
            DownloadFinished = true;
            // The handler may close the dialog.
            EvtFileDownloadFinished?.Invoke(this, new FileDownloadFinishedEventArgs(fileName));
        }
    }
}
