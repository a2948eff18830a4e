using System.Drawing;
using System.Windows.Forms;

namespace Branelor.CMOS.NetworkExplorer
{
    /// <summary>
    /// Settings dialog of the Network Explorer. It only hosts a <see cref="ControlSettingsNetworkExplorer"/>
    /// (averaging, footprint and video pages), which writes every change straight into the settings.
    /// </summary>
    public class DlgSettingsNetworkExplorer : Form
    {
        /// <summary />
        private System.ComponentModel.IContainer components;

        private Button buttonOk;

        /// <summary>
        /// Create an instance of the form.
        /// </summary>
        /// <param name="settings">Collection of settings shown and edited by the dialog.</param>
        public DlgSettingsNetworkExplorer(SettingsNetworkExplorerCollection settings)
        {
            InitializeComponent();
            ControlSettingsNetworkExplorer controlSettings = new ControlSettingsNetworkExplorer(settings, false);
            Controls.Add(controlSettings);
            controlSettings.Dock = DockStyle.Fill;
            controlSettings.BringToFront();
        }

        /// <summary>
        /// Free resources.
        /// </summary>
        /// <param name="disposing">true: dispose resources
        ///   false: do not dispose resources</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initialize all child elements
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonOk = new Button();
            this.SuspendLayout();
            // 
            // buttonOk
            // 
            this.buttonOk.DialogResult = DialogResult.OK;
            this.buttonOk.Dock = DockStyle.Bottom;
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new Size(309, 26);
            this.buttonOk.Text = "OK";
            // 
            // DlgSettingsNetworkExplorer
            // 
            this.AcceptButton = this.buttonOk;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(309, 359);
            this.Controls.Add(this.buttonOk);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgSettingsNetworkExplorer";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Network Explorer Settings";
            this.ResumeLayout(false);
        }
    }
}
