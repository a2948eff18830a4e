using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.CMOS.SummaryTool
{
    /// <summary>
    /// This class shows the graphical user interface (GUI) for the choosen control
    /// element. It is only a wrapper and encapsulates the corresponding content.
    /// </summary>
    public class DlgSettingsSummaryTool : Form
    {
        /// <summary />
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Create an instance of the form.
        /// </summary>
        /// <param name="settings">Collection of settings. This settings are just displayed.
        /// Changes on the settings object collection will automatically effect the display.
        /// </param>
        public DlgSettingsSummaryTool(SettingsSummaryToolCollection settings)
        {
            InitializeComponent();
            // Passing true shows the Close button, whose OK DialogResult closes this dialog.
            ControlSettingsSummaryTool dlgSettings = new ControlSettingsSummaryTool(settings, true);
            Controls.Add(dlgSettings);
            // Fill makes the control track the form's client area, which matches the control's own
            // 338x247 size.
            dlgSettings.Dock = DockStyle.Fill;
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
            var Resources = new System.ComponentModel.ComponentResourceManager(typeof(DlgSettingsSummaryTool));
            this.SuspendLayout();

            // 
            // DlgSettingsSummaryTool
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(338, 247);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon) (Resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgSettingsSummaryTool";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Summary Tool Settings";
            this.ResumeLayout(false);
        }
    }
}
