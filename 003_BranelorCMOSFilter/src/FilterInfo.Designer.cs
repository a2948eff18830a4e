namespace Branelor.CMOS.Filter
{
    partial class FilterInfo
    {
        private System.ComponentModel.IContainer components = null;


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
            this.tlInfo = new System.Windows.Forms.TableLayoutPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.lbDescription = new System.Windows.Forms.Label();
            this.lbAuthor = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.lbVersion = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.tlInfo.SuspendLayout();
            this.SuspendLayout();
            // 
            // tlInfo
            // 
            this.tlInfo.ColumnCount = 2;
            this.tlInfo.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlInfo.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlInfo.Controls.Add(this.label1, 0, 0);
            this.tlInfo.Controls.Add(this.label2, 0, 1);
            this.tlInfo.Controls.Add(this.label3, 0, 2);
            this.tlInfo.Controls.Add(this.lbDescription, 1, 0);
            this.tlInfo.Controls.Add(this.lbAuthor, 1, 1);
            this.tlInfo.Controls.Add(this.lbVersion, 1, 2);
            this.tlInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlInfo.Location = new System.Drawing.Point(0, 0);
            this.tlInfo.Margin = new System.Windows.Forms.Padding(0);
            this.tlInfo.Name = "tlInfo";
            this.tlInfo.Padding = new System.Windows.Forms.Padding(5);
            this.tlInfo.RowCount = 3;
            this.tlInfo.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlInfo.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlInfo.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlInfo.Size = new System.Drawing.Size(150, 150);
            this.tlInfo.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Location = new System.Drawing.Point(8, 5);
            this.label1.Name = "label1";
            this.label1.Padding = new System.Windows.Forms.Padding(0, 0, 0, 3);
            this.label1.Size = new System.Drawing.Size(60, 29);
            this.label1.TabIndex = 0;
            this.label1.Text = "Description";
            // 
            // lbDescription
            // 
            this.lbDescription.AutoSize = true;
            this.lbDescription.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbDescription.Location = new System.Drawing.Point(74, 5);
            this.lbDescription.Name = "lbDescription";
            this.lbDescription.Padding = new System.Windows.Forms.Padding(0, 0, 0, 3);
            this.lbDescription.Size = new System.Drawing.Size(68, 29);
            this.lbDescription.TabIndex = 3;
            this.lbDescription.Text = "DescriptionText";
            // 
            // lbAuthor
            // 
            this.lbAuthor.AutoSize = true;
            this.lbAuthor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbAuthor.Location = new System.Drawing.Point(74, 34);
            this.lbAuthor.Name = "lbAuthor";
            this.lbAuthor.Padding = new System.Windows.Forms.Padding(0, 0, 0, 3);
            this.lbAuthor.Size = new System.Drawing.Size(68, 16);
            this.lbAuthor.TabIndex = 4;
            this.lbAuthor.Text = "AuthorText";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label2.Location = new System.Drawing.Point(8, 34);
            this.label2.Name = "label2";
            this.label2.Padding = new System.Windows.Forms.Padding(0, 0, 0, 3);
            this.label2.Size = new System.Drawing.Size(60, 16);
            this.label2.TabIndex = 1;
            this.label2.Text = "Author";
            // 
            // lbVersion
            // 
            this.lbVersion.AutoSize = true;
            this.lbVersion.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbVersion.Location = new System.Drawing.Point(74, 50);
            this.lbVersion.Name = "lbVersion";
            this.lbVersion.Padding = new System.Windows.Forms.Padding(0, 0, 0, 3);
            this.lbVersion.Size = new System.Drawing.Size(68, 95);
            this.lbVersion.TabIndex = 5;
            this.lbVersion.Text = "VersionText";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label3.Location = new System.Drawing.Point(8, 50);
            this.label3.Name = "label3";
            this.label3.Padding = new System.Windows.Forms.Padding(0, 0, 0, 3);
            this.label3.Size = new System.Drawing.Size(60, 95);
            this.label3.TabIndex = 2;
            this.label3.Text = "Version";
            // 
            // FilterInfo
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.tlInfo);
            this.Name = "FilterInfo";
            this.tlInfo.ResumeLayout(false);
            this.tlInfo.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.TableLayoutPanel tlInfo;
        private System.Windows.Forms.Label label1;
        public System.Windows.Forms.Label lbDescription;
        public System.Windows.Forms.Label lbAuthor;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        public System.Windows.Forms.Label lbVersion;
    }
}
