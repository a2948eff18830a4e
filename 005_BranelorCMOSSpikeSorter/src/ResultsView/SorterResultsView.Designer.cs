namespace Branelor.CMOS.SpikeSorter.ResultsView
{
    partial class SorterResultsView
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SorterResultsView));
            this.groupBoxSort = new System.Windows.Forms.GroupBox();
            this.groupBoxOverview = new System.Windows.Forms.GroupBox();
            this.groupBoxUnitDetails = new System.Windows.Forms.GroupBox();
            this.splitContainerOuter = new System.Windows.Forms.SplitContainer();
            this.splitContainerInner = new System.Windows.Forms.SplitContainer();
            this.groupBoxUnitList = new System.Windows.Forms.GroupBox();
            this.toolStripUnitCollection = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonSelectAll = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonExclude = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonTag = new System.Windows.Forms.ToolStripButton();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonUpdate = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonRedundancyRemoval = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonLoad = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonSave = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonApplyChanges = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonUndo = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonRedo = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonExport = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonSettings = new System.Windows.Forms.ToolStripButton();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerOuter)).BeginInit();
            this.splitContainerOuter.Panel1.SuspendLayout();
            this.splitContainerOuter.Panel2.SuspendLayout();
            this.splitContainerOuter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerInner)).BeginInit();
            this.splitContainerInner.Panel1.SuspendLayout();
            this.splitContainerInner.Panel2.SuspendLayout();
            this.splitContainerInner.SuspendLayout();
            this.groupBoxUnitList.SuspendLayout();
            this.toolStripUnitCollection.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxSort
            // 
            this.groupBoxSort.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxSort.Location = new System.Drawing.Point(0, 0);
            this.groupBoxSort.Name = "groupBoxSort";
            this.groupBoxSort.Size = new System.Drawing.Size(314, 131);
            this.groupBoxSort.TabIndex = 0;
            this.groupBoxSort.TabStop = false;
            this.groupBoxSort.Text = "Filters and Sorting";
            // 
            // groupBoxOverview
            // 
            this.groupBoxOverview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxOverview.Location = new System.Drawing.Point(0, 0);
            this.groupBoxOverview.Name = "groupBoxOverview";
            this.groupBoxOverview.Size = new System.Drawing.Size(314, 339);
            this.groupBoxOverview.TabIndex = 1;
            this.groupBoxOverview.TabStop = false;
            this.groupBoxOverview.Text = "Chip Overview";
            // 
            // groupBoxUnitDetails
            // 
            this.groupBoxUnitDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxUnitDetails.Location = new System.Drawing.Point(129, 0);
            this.groupBoxUnitDetails.Name = "groupBoxUnitDetails";
            this.groupBoxUnitDetails.Size = new System.Drawing.Size(581, 474);
            this.groupBoxUnitDetails.TabIndex = 0;
            this.groupBoxUnitDetails.TabStop = false;
            this.groupBoxUnitDetails.Text = "Unit Details";
            // 
            // splitContainerOuter
            // 
            this.splitContainerOuter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerOuter.Location = new System.Drawing.Point(0, 31);
            this.splitContainerOuter.Name = "splitContainerOuter";
            // 
            // splitContainerOuter.Panel1
            // 
            this.splitContainerOuter.Panel1.Controls.Add(this.splitContainerInner);
            // 
            // splitContainerOuter.Panel2
            // 
            this.splitContainerOuter.Panel2.Controls.Add(this.groupBoxUnitDetails);
            this.splitContainerOuter.Panel2.Controls.Add(this.groupBoxUnitList);
            this.splitContainerOuter.Size = new System.Drawing.Size(1028, 474);
            this.splitContainerOuter.SplitterDistance = 314;
            this.splitContainerOuter.TabIndex = 1;
            // 
            // splitContainerInner
            // 
            this.splitContainerInner.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerInner.Location = new System.Drawing.Point(0, 0);
            this.splitContainerInner.Name = "splitContainerInner";
            this.splitContainerInner.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainerInner.Panel1
            // 
            this.splitContainerInner.Panel1.Controls.Add(this.groupBoxSort);
            // 
            // splitContainerInner.Panel2
            // 
            this.splitContainerInner.Panel2.Controls.Add(this.groupBoxOverview);
            this.splitContainerInner.Size = new System.Drawing.Size(314, 474);
            this.splitContainerInner.SplitterDistance = 131;
            this.splitContainerInner.TabIndex = 0;
            // 
            // groupBoxUnitList
            // 
            this.groupBoxUnitList.Controls.Add(this.toolStripUnitCollection);
            this.groupBoxUnitList.Dock = System.Windows.Forms.DockStyle.Left;
            this.groupBoxUnitList.Location = new System.Drawing.Point(0, 0);
            this.groupBoxUnitList.Name = "groupBoxUnitList";
            this.groupBoxUnitList.Size = new System.Drawing.Size(129, 474);
            this.groupBoxUnitList.TabIndex = 1;
            this.groupBoxUnitList.TabStop = false;
            this.groupBoxUnitList.Text = "Units";
            // 
            // toolStripUnitCollection
            // 
            this.toolStripUnitCollection.BackColor = System.Drawing.SystemColors.Control;
            this.toolStripUnitCollection.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.toolStripUnitCollection.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonSelectAll,
            this.toolStripButtonExclude,
            this.toolStripButtonTag});
            this.toolStripUnitCollection.Location = new System.Drawing.Point(3, 440);
            this.toolStripUnitCollection.Name = "toolStripUnitCollection";
            this.toolStripUnitCollection.Size = new System.Drawing.Size(123, 31);
            this.toolStripUnitCollection.TabIndex = 0;
            this.toolStripUnitCollection.Text = "toolStrip1";
            // 
            // toolStripButtonSelectAll
            // 
            this.toolStripButtonSelectAll.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSelectAll.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonSelectAll.Image")));
            this.toolStripButtonSelectAll.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonSelectAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSelectAll.Name = "toolStripButtonSelectAll";
            this.toolStripButtonSelectAll.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonSelectAll.Text = "Select All";
            this.toolStripButtonSelectAll.Click += new System.EventHandler(this.OnToolStripButtonSelectAllClick);
            // 
            // toolStripButtonExclude
            // 
            this.toolStripButtonExclude.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonExclude.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonExclude.Image")));
            this.toolStripButtonExclude.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonExclude.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonExclude.Name = "toolStripButtonExclude";
            this.toolStripButtonExclude.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonExclude.Text = "Delete Unit";
            this.toolStripButtonExclude.Click += new System.EventHandler(this.OnToolStripButtonExcludeClick);
            // 
            // toolStripButtonTag
            // 
            this.toolStripButtonTag.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonTag.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonTag.Image")));
            this.toolStripButtonTag.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonTag.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonTag.Name = "toolStripButtonTag";
            this.toolStripButtonTag.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonTag.Text = "Add Tag";
            this.toolStripButtonTag.Click += new System.EventHandler(this.OnToolStripButtonTagClick);
            // 
            // toolStrip2
            // 
            this.toolStrip2.BackColor = System.Drawing.SystemColors.Control;
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonUpdate,
            this.toolStripSeparator5,
            this.toolStripButtonRedundancyRemoval,
            this.toolStripSeparator2,
            this.toolStripButtonLoad,
            this.toolStripButtonSave,
            this.toolStripSeparator1,
            this.toolStripButtonApplyChanges,
            this.toolStripSeparator3,
            this.toolStripButtonUndo,
            this.toolStripButtonRedo,
            this.toolStripSeparator4,
            this.toolStripButtonExport,
            this.toolStripButtonSettings});
            this.toolStrip2.Location = new System.Drawing.Point(0, 0);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(1028, 31);
            this.toolStrip2.TabIndex = 2;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // toolStripButtonUpdate
            // 
            this.toolStripButtonUpdate.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonUpdate.Image = global::Branelor.CMOS.SpikeSorter.Properties.Resources.CMOS_MEA_Control_process;
            this.toolStripButtonUpdate.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonUpdate.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonUpdate.Name = "toolStripButtonUpdate";
            this.toolStripButtonUpdate.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonUpdate.ToolTipText = "Rerun Sorting";
            this.toolStripButtonUpdate.Click += new System.EventHandler(this.OnToolStripButtonUpdateClick);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 31);
            // 
            // toolStripButtonRedundancyRemoval
            // 
            this.toolStripButtonRedundancyRemoval.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonRedundancyRemoval.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonRedundancyRemoval.Image")));
            this.toolStripButtonRedundancyRemoval.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonRedundancyRemoval.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonRedundancyRemoval.Name = "toolStripButtonRedundancyRemoval";
            this.toolStripButtonRedundancyRemoval.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonRedundancyRemoval.Text = "Rerun Redundancy Removal";
            this.toolStripButtonRedundancyRemoval.Click += new System.EventHandler(this.OnToolStripButtonRedundancyRemovalClick);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 31);
            // 
            // toolStripButtonLoad
            // 
            this.toolStripButtonLoad.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButtonLoad.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonLoad.Image")));
            this.toolStripButtonLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonLoad.Name = "toolStripButtonLoad";
            this.toolStripButtonLoad.Size = new System.Drawing.Size(37, 28);
            this.toolStripButtonLoad.Text = "Load";
            this.toolStripButtonLoad.Visible = false;
            this.toolStripButtonLoad.Click += new System.EventHandler(this.OnToolStripButtonLoadClick);
            // 
            // toolStripButtonSave
            // 
            this.toolStripButtonSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButtonSave.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonSave.Image")));
            this.toolStripButtonSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSave.Name = "toolStripButtonSave";
            this.toolStripButtonSave.Size = new System.Drawing.Size(35, 28);
            this.toolStripButtonSave.Text = "Save";
            this.toolStripButtonSave.Visible = false;
            this.toolStripButtonSave.Click += new System.EventHandler(this.OnToolStripButtonSaveClick);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 31);
            this.toolStripSeparator1.Visible = false;
            // 
            // toolStripButtonApplyChanges
            // 
            this.toolStripButtonApplyChanges.Enabled = false;
            this.toolStripButtonApplyChanges.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonApplyChanges.Image")));
            this.toolStripButtonApplyChanges.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonApplyChanges.Name = "toolStripButtonApplyChanges";
            this.toolStripButtonApplyChanges.Size = new System.Drawing.Size(107, 28);
            this.toolStripButtonApplyChanges.Text = "Apply Changes";
            this.toolStripButtonApplyChanges.ToolTipText = "Remove deleted units and recompute unit locations \r\nand measures for the modifed " +
    "spike thresholds";
            this.toolStripButtonApplyChanges.Click += new System.EventHandler(this.OnToolStripButtonApplyChangesClick);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 31);
            // 
            // toolStripButtonUndo
            // 
            this.toolStripButtonUndo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonUndo.Enabled = false;
            this.toolStripButtonUndo.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonUndo.Image")));
            this.toolStripButtonUndo.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonUndo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonUndo.Name = "toolStripButtonUndo";
            this.toolStripButtonUndo.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonUndo.Text = "Undo";
            this.toolStripButtonUndo.ToolTipText = "Undo filter or sorting";
            this.toolStripButtonUndo.Click += new System.EventHandler(this.OnToolStripButtonUndoClick);
            // 
            // toolStripButtonRedo
            // 
            this.toolStripButtonRedo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonRedo.Enabled = false;
            this.toolStripButtonRedo.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonRedo.Image")));
            this.toolStripButtonRedo.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonRedo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonRedo.Name = "toolStripButtonRedo";
            this.toolStripButtonRedo.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonRedo.Text = "Redo";
            this.toolStripButtonRedo.ToolTipText = "Redo filter or sorting";
            this.toolStripButtonRedo.Click += new System.EventHandler(this.OnToolStripButtonRedoClick);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 31);
            // 
            // toolStripButtonExport
            // 
            this.toolStripButtonExport.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonExport.Enabled = false;
            this.toolStripButtonExport.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonExport.Image")));
            this.toolStripButtonExport.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonExport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonExport.Name = "toolStripButtonExport";
            this.toolStripButtonExport.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonExport.Text = "Export";
            this.toolStripButtonExport.ToolTipText = "Export units to ASCII or HDF5";
            this.toolStripButtonExport.Click += new System.EventHandler(this.OnToolStripButtonExportClick);
            // 
            // toolStripButtonSettings
            // 
            this.toolStripButtonSettings.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSettings.Image = global::Branelor.CMOS.SpikeSorter.Properties.Resources.CMOS_MEA_Control_settings;
            this.toolStripButtonSettings.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonSettings.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSettings.Name = "toolStripButtonSettings";
            this.toolStripButtonSettings.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonSettings.Text = "Settings";
            this.toolStripButtonSettings.ToolTipText = "Modify Spike Sorter Settings";
            this.toolStripButtonSettings.Click += new System.EventHandler(this.OnToolStripButtonSettingsClick);
            // 
            // SorterResultsView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainerOuter);
            this.Controls.Add(this.toolStrip2);
            this.Name = "SorterResultsView";
            this.Size = new System.Drawing.Size(1028, 505);
            this.splitContainerOuter.Panel1.ResumeLayout(false);
            this.splitContainerOuter.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerOuter)).EndInit();
            this.splitContainerOuter.ResumeLayout(false);
            this.splitContainerInner.Panel1.ResumeLayout(false);
            this.splitContainerInner.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerInner)).EndInit();
            this.splitContainerInner.ResumeLayout(false);
            this.groupBoxUnitList.ResumeLayout(false);
            this.groupBoxUnitList.PerformLayout();
            this.toolStripUnitCollection.ResumeLayout(false);
            this.toolStripUnitCollection.PerformLayout();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBoxOverview;
        private System.Windows.Forms.GroupBox groupBoxSort;
        private System.Windows.Forms.GroupBox groupBoxUnitDetails;
        private System.Windows.Forms.SplitContainer splitContainerOuter;
        private System.Windows.Forms.SplitContainer splitContainerInner;
        private System.Windows.Forms.GroupBox groupBoxUnitList;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton toolStripButtonSettings;
        private System.Windows.Forms.ToolStripButton toolStripButtonUpdate;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton toolStripButtonLoad;
        private System.Windows.Forms.ToolStripButton toolStripButtonSave;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton toolStripButtonApplyChanges;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton toolStripButtonUndo;
        private System.Windows.Forms.ToolStripButton toolStripButtonRedo;
        private System.Windows.Forms.ToolStrip toolStripUnitCollection;
        private System.Windows.Forms.ToolStripButton toolStripButtonSelectAll;
        private System.Windows.Forms.ToolStripButton toolStripButtonExclude;
        private System.Windows.Forms.ToolStripButton toolStripButtonTag;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton toolStripButtonExport;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripButton toolStripButtonRedundancyRemoval;
    }
}
