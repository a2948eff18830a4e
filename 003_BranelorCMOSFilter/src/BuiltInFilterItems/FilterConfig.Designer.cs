namespace Branelor.CMOS.Filter.BuiltInFilterItems
{
    partial class FilterConfig
    {
        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.lbTitle = new System.Windows.Forms.Label();
            this.tlParameters = new System.Windows.Forms.TableLayoutPanel();
            this.gbSettings = new System.Windows.Forms.GroupBox();
            this.gbPreview = new System.Windows.Forms.GroupBox();
            this.btShowPreview = new System.Windows.Forms.Button();
            this.tlPreview = new System.Windows.Forms.TableLayoutPanel();
            this.pFiltered = new System.Windows.Forms.Panel();
            this.pRaw = new System.Windows.Forms.Panel();
            this.lbRaw = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.gbSettings.SuspendLayout();
            this.gbPreview.SuspendLayout();
            this.tlPreview.SuspendLayout();
            this.SuspendLayout();
            // 
            // lbTitle
            // 
            this.lbTitle.AutoSize = true;
            this.lbTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbTitle.Location = new System.Drawing.Point(5, 5);
            this.lbTitle.Margin = new System.Windows.Forms.Padding(0);
            this.lbTitle.Name = "lbTitle";
            this.lbTitle.Size = new System.Drawing.Size(51, 20);
            this.lbTitle.TabIndex = 6;
            this.lbTitle.Text = "Name";
            // 
            // tlParameters
            // 
            this.tlParameters.AutoScroll = true;
            this.tlParameters.AutoSize = true;
            this.tlParameters.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tlParameters.BackColor = System.Drawing.SystemColors.Window;
            this.tlParameters.ColumnCount = 3;
            this.tlParameters.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlParameters.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlParameters.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlParameters.Dock = System.Windows.Forms.DockStyle.Top;
            this.tlParameters.Location = new System.Drawing.Point(5, 18);
            this.tlParameters.MinimumSize = new System.Drawing.Size(20, 20);
            this.tlParameters.Name = "tlParameters";
            this.tlParameters.RowCount = 1;
            this.tlParameters.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlParameters.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tlParameters.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tlParameters.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tlParameters.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tlParameters.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tlParameters.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tlParameters.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tlParameters.Size = new System.Drawing.Size(284, 20);
            this.tlParameters.TabIndex = 8;
            // 
            // gbSettings
            // 
            this.gbSettings.AutoSize = true;
            this.gbSettings.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.gbSettings.Controls.Add(this.tlParameters);
            this.gbSettings.Dock = System.Windows.Forms.DockStyle.Top;
            this.gbSettings.Location = new System.Drawing.Point(5, 25);
            this.gbSettings.Margin = new System.Windows.Forms.Padding(5);
            this.gbSettings.Name = "gbSettings";
            this.gbSettings.Padding = new System.Windows.Forms.Padding(5);
            this.gbSettings.Size = new System.Drawing.Size(294, 43);
            this.gbSettings.TabIndex = 7;
            this.gbSettings.TabStop = false;
            this.gbSettings.Text = "Settings";
            // 
            // gbPreview
            // 
            this.gbPreview.AutoSize = true;
            this.gbPreview.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.gbPreview.Controls.Add(this.btShowPreview);
            this.gbPreview.Controls.Add(this.tlPreview);
            this.gbPreview.Dock = System.Windows.Forms.DockStyle.Top;
            this.gbPreview.Location = new System.Drawing.Point(5, 68);
            this.gbPreview.Margin = new System.Windows.Forms.Padding(5);
            this.gbPreview.Name = "gbPreview";
            this.gbPreview.Padding = new System.Windows.Forms.Padding(5);
            this.gbPreview.Size = new System.Drawing.Size(294, 164);
            this.gbPreview.TabIndex = 8;
            this.gbPreview.TabStop = false;
            this.gbPreview.Text = "Preview";
            // 
            // btShowPreview
            // 
            this.btShowPreview.Dock = System.Windows.Forms.DockStyle.Top;
            this.btShowPreview.FlatAppearance.BorderSize = 0;
            this.btShowPreview.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btShowPreview.Location = new System.Drawing.Point(5, 137);
            this.btShowPreview.Name = "btShowPreview";
            this.btShowPreview.Size = new System.Drawing.Size(284, 22);
            this.btShowPreview.TabIndex = 3;
            this.btShowPreview.Text = "...";
            this.btShowPreview.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btShowPreview.UseVisualStyleBackColor = true;
            this.btShowPreview.Click += new System.EventHandler(this.btShowPreview_Click);
            // 
            // tlPreview
            // 
            this.tlPreview.AutoSize = true;
            this.tlPreview.ColumnCount = 2;
            this.tlPreview.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlPreview.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlPreview.Controls.Add(this.pFiltered, 1, 1);
            this.tlPreview.Controls.Add(this.pRaw, 0, 1);
            this.tlPreview.Controls.Add(this.lbRaw, 0, 0);
            this.tlPreview.Controls.Add(this.label5, 1, 0);
            this.tlPreview.Dock = System.Windows.Forms.DockStyle.Top;
            this.tlPreview.Location = new System.Drawing.Point(5, 18);
            this.tlPreview.Name = "tlPreview";
            this.tlPreview.RowCount = 2;
            this.tlPreview.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlPreview.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlPreview.Size = new System.Drawing.Size(284, 119);
            this.tlPreview.TabIndex = 0;
            // 
            // pFiltered
            // 
            this.pFiltered.AutoSize = true;
            this.pFiltered.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pFiltered.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pFiltered.Location = new System.Drawing.Point(145, 16);
            this.pFiltered.MinimumSize = new System.Drawing.Size(100, 100);
            this.pFiltered.Name = "pFiltered";
            this.pFiltered.Size = new System.Drawing.Size(136, 100);
            this.pFiltered.TabIndex = 0;
            // 
            // pRaw
            // 
            this.pRaw.AutoSize = true;
            this.pRaw.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pRaw.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pRaw.Location = new System.Drawing.Point(3, 16);
            this.pRaw.MinimumSize = new System.Drawing.Size(100, 100);
            this.pRaw.Name = "pRaw";
            this.pRaw.Size = new System.Drawing.Size(136, 100);
            this.pRaw.TabIndex = 1;
            // 
            // lbRaw
            // 
            this.lbRaw.AutoSize = true;
            this.lbRaw.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbRaw.Location = new System.Drawing.Point(3, 0);
            this.lbRaw.Name = "lbRaw";
            this.lbRaw.Size = new System.Drawing.Size(136, 13);
            this.lbRaw.TabIndex = 2;
            this.lbRaw.Text = "Raw";
            this.lbRaw.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label5.Location = new System.Drawing.Point(145, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(136, 13);
            this.label5.TabIndex = 3;
            this.label5.Text = "Filtered";
            this.label5.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // FilterConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.gbPreview);
            this.Controls.Add(this.gbSettings);
            this.Controls.Add(this.lbTitle);
            this.Name = "FilterConfig";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.Size = new System.Drawing.Size(304, 257);
            this.gbSettings.ResumeLayout(false);
            this.gbSettings.PerformLayout();
            this.gbPreview.ResumeLayout(false);
            this.gbPreview.PerformLayout();
            this.tlPreview.ResumeLayout(false);
            this.tlPreview.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Label lbTitle;
        protected System.Windows.Forms.TableLayoutPanel tlParameters;
        private System.Windows.Forms.GroupBox gbSettings;
        private System.Windows.Forms.GroupBox gbPreview;
        protected System.Windows.Forms.Panel pFiltered;
        private System.Windows.Forms.Button btShowPreview;
        private System.Windows.Forms.TableLayoutPanel tlPreview;
        protected System.Windows.Forms.Panel pRaw;
        private System.Windows.Forms.Label lbRaw;
        private System.Windows.Forms.Label label5;
    }
}
