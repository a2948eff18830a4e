namespace Branelor.CMOS.SpikeSorter.RoiView
{
    partial class RoiProcessingControl
    {
        /// <summary> 
        /// Designer variable used to manage the components on this user control.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();

                this.activeAnimation?.Dispose();
                this.activeOrFinished?.Dispose();
                this.finishedEdges?.Dispose();
                this.overlayBitmapLayer?.Dispose();
                this.selectedRoiLayer?.Dispose();
                this.unitLayer?.Dispose();
                this.animationTimer?.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for user control.
        /// </summary>
        private void InitializeComponent()
        {
            this.pictureBoxRois = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxRois)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBoxRois
            // 
            this.pictureBoxRois.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pictureBoxRois.Location = new System.Drawing.Point(0, 0);
            this.pictureBoxRois.Name = "pictureBoxRois";
            this.pictureBoxRois.Size = new System.Drawing.Size(150, 150);
            this.pictureBoxRois.TabIndex = 0;
            this.pictureBoxRois.TabStop = false;
            this.pictureBoxRois.MouseClick += new System.Windows.Forms.MouseEventHandler(this.OnPictureBoxRoisMouseClick);
            // 
            // RoiProcessingControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pictureBoxRois);
            this.Name = "RoiProcessingControl";
            this.SizeChanged += new System.EventHandler(this.OnRoiProcessingControlSizeChanged);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxRois)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.PictureBox pictureBoxRois;
    }
}
