using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace CMOS_MEA_Tools
{
    /// <summary>
    /// Modal busy indicator shown while a folder is scanned: a text, a running bar and a Cancel
    /// button that cancels the scan through the caller's token source. The scanning code closes it
    /// with <see cref="Close(DialogResult)"/> when it is done.
    /// </summary>
    public class DlgBusy : Form
    {
        private readonly CancellationTokenSource cancellationTokenSource;
        private bool inModalLoop;
        private bool disposeRequested;

        /// <summary>
        /// True from the moment the dialog is shown until it is closed.
        /// </summary>
        public bool IsShowing { get; private set; }

        /// <summary>
        /// Creates the dialog.
        /// </summary>
        /// <param name="caption">Window title.</param>
        /// <param name="text">What the program is busy with.</param>
        /// <param name="cancellationTokenSource">Cancelled by the Cancel button (may be null).</param>
        public DlgBusy(string caption, string text, CancellationTokenSource cancellationTokenSource)
        {
            this.cancellationTokenSource = cancellationTokenSource;

            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ControlBox = false;
            ClientSize = new Size(420, 190);

            Label label = new Label { Text = text, Location = new Point(12, 12), Size = new Size(396, 110) };
            ProgressBar bar = new ProgressBar { Style = ProgressBarStyle.Marquee, Location = new Point(12, 126), Size = new Size(396, 18) };
            Button buttonCancel = new Button { Text = "Cancel", Location = new Point(333, 155), Size = new Size(75, 25) };
            buttonCancel.Click += OnButtonCancelClick;
            Controls.AddRange(new System.Windows.Forms.Control[] { label, bar, buttonCancel });
            CancelButton = buttonCancel;
        }

        /// <summary>
        /// Shows the dialog modally until it is closed. A dispose requested while it is open
        /// (the scanning code closes and disposes it at once) takes effect when it has closed,
        /// since disposing a dialog in its modal loop would keep that loop from ending under Mono.
        /// </summary>
        public new DialogResult ShowDialog()
        {
            inModalLoop = true;
            try
            {
                return base.ShowDialog();
            }
            finally
            {
                inModalLoop = false;
                if (disposeRequested)
                {
                    Dispose();
                }
            }
        }

        /// <summary>
        /// Closes the dialog with the given result.
        /// </summary>
        public void Close(DialogResult result)
        {
            DialogResult = result;
            Close();
        }

        /// <summary>
        /// Marks the dialog as showing.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            IsShowing = true;
            base.OnLoad(e);
        }

        /// <summary>
        /// Closes the dialog if a dispose was requested before it was shown.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (disposeRequested)
            {
                Close();
            }
        }

        /// <summary>
        /// Marks the dialog as no longer showing.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            IsShowing = false;
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Disposes the dialog; while it is in its modal loop, closes it and disposes it once the
        /// loop has ended.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && inModalLoop)
            {
                disposeRequested = true;
                if (IsShowing)
                {
                    Close();
                }
                return;
            }
            base.Dispose(disposing);
        }

        private void OnButtonCancelClick(object sender, EventArgs e)
        {
            cancellationTokenSource?.Cancel();
            Close(DialogResult.Cancel);
        }
    }
}
