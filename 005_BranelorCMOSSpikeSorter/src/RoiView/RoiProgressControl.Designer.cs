using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.CMOS.SpikeSorter.RoiView
{
    partial class RoiProgressControl
    {
        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.tableLayoutPanel3 = new TableLayoutPanel();
            this.labelSensors = new Label();
            this.pictureBoxRoiColor = new PictureBox();
            this.panel1 = new Panel();
            this.labelRoi = new Label();
            this.tableLayoutPanel4 = new TableLayoutPanel();
            this.labelClient = new Label();
            this.labelClientName = new Label();
            this.labelInProgress = new Label();
            this.labelAction = new Label();
            this.labelElapsed = new Label();
            this.labelTime = new Label();
            this.panel2 = new Panel();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            ((ISupportInitialize)(this.pictureBoxRoiColor)).BeginInit();
            this.panel1.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.76963F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 66.23037F));
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel4, 1, 0);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.Size = new Size(380, 59);
            this.tableLayoutPanel1.TabIndex = 0;
            this.tableLayoutPanel1.Click += new System.EventHandler(this.OnControlClick);
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 1;
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel3, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.panel1, 0, 0);
            this.tableLayoutPanel2.Dock = DockStyle.Fill;
            this.tableLayoutPanel2.Location = new Point(3, 3);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 2;
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 51.72414F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 48.27586F));
            this.tableLayoutPanel2.Size = new Size(122, 53);
            this.tableLayoutPanel2.TabIndex = 0;
            this.tableLayoutPanel2.Click += new System.EventHandler(this.OnControlClick);
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.ColumnCount = 2;
            this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 78.44827F));
            this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 21.55172F));
            this.tableLayoutPanel3.Controls.Add(this.labelSensors, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.pictureBoxRoiColor, 1, 0);
            this.tableLayoutPanel3.Dock = DockStyle.Fill;
            this.tableLayoutPanel3.Location = new Point(3, 30);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 1;
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel3.Size = new Size(116, 20);
            this.tableLayoutPanel3.TabIndex = 1;
            this.tableLayoutPanel3.Click += new System.EventHandler(this.OnControlClick);
            // 
            // labelSensors
            // 
            this.labelSensors.Anchor = AnchorStyles.None;
            this.labelSensors.AutoSize = true;
            this.labelSensors.Location = new Point(18, 3);
            this.labelSensors.Name = "labelSensors";
            this.labelSensors.Size = new Size(54, 13);
            this.labelSensors.TabIndex = 0;
            this.labelSensors.Text = "n Sensors";
            this.labelSensors.Click += new System.EventHandler(this.OnControlClick);
            // 
            // pictureBoxRoiColor
            // 
            this.pictureBoxRoiColor.BorderStyle = BorderStyle.FixedSingle;
            this.pictureBoxRoiColor.Dock = DockStyle.Fill;
            this.pictureBoxRoiColor.Location = new Point(94, 3);
            this.pictureBoxRoiColor.Name = "pictureBoxRoiColor";
            this.pictureBoxRoiColor.Size = new Size(19, 14);
            this.pictureBoxRoiColor.TabIndex = 1;
            this.pictureBoxRoiColor.TabStop = false;
            this.pictureBoxRoiColor.Click += new System.EventHandler(this.OnControlClick);
            // 
            // panel1
            // 
            this.panel1.BorderStyle = BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.labelRoi);
            this.panel1.Dock = DockStyle.Fill;
            this.panel1.Location = new Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(116, 21);
            this.panel1.TabIndex = 2;
            this.panel1.Click += new System.EventHandler(this.OnControlClick);
            // 
            // labelRoi
            // 
            this.labelRoi.Anchor = AnchorStyles.None;
            this.labelRoi.AutoSize = true;
            this.labelRoi.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labelRoi.Location = new Point(34, 1);
            this.labelRoi.Name = "labelRoi";
            this.labelRoi.Size = new Size(47, 16);
            this.labelRoi.TabIndex = 1;
            this.labelRoi.Text = "ROI X";
            this.labelRoi.TextAlign = ContentAlignment.MiddleCenter;
            this.labelRoi.Click += new System.EventHandler(this.OnControlClick);
            // 
            // tableLayoutPanel4
            // 
            this.tableLayoutPanel4.ColumnCount = 2;
            this.tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 34.0081F));
            this.tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 65.99191F));
            this.tableLayoutPanel4.Controls.Add(this.labelClient, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.labelClientName, 1, 0);
            this.tableLayoutPanel4.Controls.Add(this.labelInProgress, 0, 1);
            this.tableLayoutPanel4.Controls.Add(this.labelAction, 1, 1);
            this.tableLayoutPanel4.Controls.Add(this.labelElapsed, 0, 2);
            this.tableLayoutPanel4.Controls.Add(this.labelTime, 1, 2);
            this.tableLayoutPanel4.Dock = DockStyle.Fill;
            this.tableLayoutPanel4.Location = new Point(131, 3);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            this.tableLayoutPanel4.RowCount = 3;
            this.tableLayoutPanel4.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33333F));
            this.tableLayoutPanel4.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33333F));
            this.tableLayoutPanel4.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33333F));
            this.tableLayoutPanel4.Size = new Size(246, 53);
            this.tableLayoutPanel4.TabIndex = 1;
            this.tableLayoutPanel4.Click += new System.EventHandler(this.OnControlClick);
            // 
            // labelClient
            // 
            this.labelClient.Anchor = AnchorStyles.Right;
            this.labelClient.AutoSize = true;
            this.labelClient.Location = new Point(44, 2);
            this.labelClient.Name = "labelClient";
            this.labelClient.Size = new Size(36, 13);
            this.labelClient.TabIndex = 0;
            this.labelClient.Text = "Client:";
            this.labelClient.Click += new System.EventHandler(this.OnControlClick);
            // 
            // labelClientName
            // 
            this.labelClientName.Anchor = AnchorStyles.None;
            this.labelClientName.AutoSize = true;
            this.labelClientName.Location = new Point(138, 2);
            this.labelClientName.Name = "labelClientName";
            this.labelClientName.Size = new Size(53, 13);
            this.labelClientName.TabIndex = 1;
            this.labelClientName.Text = "Localhost";
            this.labelClientName.Click += new System.EventHandler(this.OnControlClick);
            // 
            // labelInProgress
            // 
            this.labelInProgress.Anchor = AnchorStyles.Right;
            this.labelInProgress.AutoSize = true;
            this.labelInProgress.Location = new Point(17, 19);
            this.labelInProgress.Name = "labelInProgress";
            this.labelInProgress.Size = new Size(63, 13);
            this.labelInProgress.TabIndex = 2;
            this.labelInProgress.Text = "In Progress:";
            this.labelInProgress.Click += new System.EventHandler(this.OnControlClick);
            // 
            // labelAction
            // 
            this.labelAction.Anchor = AnchorStyles.None;
            this.labelAction.AutoSize = true;
            this.labelAction.Location = new Point(127, 19);
            this.labelAction.Name = "labelAction";
            this.labelAction.Size = new Size(74, 13);
            this.labelAction.TabIndex = 3;
            this.labelAction.Text = "Current Action";
            this.labelAction.Click += new System.EventHandler(this.OnControlClick);
            // 
            // labelElapsed
            // 
            this.labelElapsed.Anchor = AnchorStyles.Right;
            this.labelElapsed.AutoSize = true;
            this.labelElapsed.Location = new Point(6, 37);
            this.labelElapsed.Name = "labelElapsed";
            this.labelElapsed.Size = new Size(74, 13);
            this.labelElapsed.TabIndex = 4;
            this.labelElapsed.Text = "Elapsed Time:";
            this.labelElapsed.Click += new System.EventHandler(this.OnControlClick);
            // 
            // labelTime
            // 
            this.labelTime.Anchor = AnchorStyles.None;
            this.labelTime.AutoSize = true;
            this.labelTime.Location = new Point(142, 37);
            this.labelTime.Name = "labelTime";
            this.labelTime.Size = new Size(45, 13);
            this.labelTime.TabIndex = 5;
            this.labelTime.Text = "12345 s";
            this.labelTime.Click += new System.EventHandler(this.OnControlClick);
            // 
            // panel2
            // 
            this.panel2.BackColor = Color.White;
            this.panel2.BorderStyle = BorderStyle.FixedSingle;
            this.panel2.Controls.Add(this.tableLayoutPanel1);
            this.panel2.Dock = DockStyle.Fill;
            this.panel2.Location = new Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(382, 61);
            this.panel2.TabIndex = 1;
            this.panel2.Click += new System.EventHandler(this.OnControlClick);
            // 
            // RoiProgressControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Transparent;
            this.Controls.Add(this.panel2);
            this.Name = "RoiProgressControl";
            this.Padding = new Padding(0, 0, 0, 5);
            this.Size = new Size(382, 66);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            ((ISupportInitialize)(this.pictureBoxRoiColor)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.tableLayoutPanel4.ResumeLayout(false);
            this.tableLayoutPanel4.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;
        private TableLayoutPanel tableLayoutPanel3;
        private Label labelSensors;
        private PictureBox pictureBoxRoiColor;
        private TableLayoutPanel tableLayoutPanel4;
        private Label labelClient;
        private Label labelClientName;
        private Label labelInProgress;
        private Label labelAction;
        private Label labelElapsed;
        private Label labelTime;
        private Panel panel1;
        private Label labelRoi;
        private Panel panel2;
    }
}
