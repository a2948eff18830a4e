namespace Branelor.CMOS.SpikeExplorer
{
	partial class WaveformPlot
	{
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Releases the resources used by the control.
		/// </summary>
		/// <param name="disposing">If true, resources are disposed.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// WaveformPlot
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "WaveformPlot";
			this.Size = new System.Drawing.Size(391, 348);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
