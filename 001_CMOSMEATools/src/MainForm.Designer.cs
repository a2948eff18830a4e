namespace CMOS_MEA_Tools
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.MenuStrip menuStrip;

        private System.Windows.Forms.ToolStripMenuItem menuStripFile;
        private System.Windows.Forms.ToolStripMenuItem menuStripFileOpenRawDataFile;
        private System.Windows.Forms.ToolStrip toolStripMainForm;
        private System.Windows.Forms.SplitContainer splitControlData;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem menuStripFileExit;
        private System.Windows.Forms.ToolStripButton toolStripButtonOpenRawDataFile;
        private System.Windows.Forms.ToolStripMenuItem menuStripAnalyze;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemStartStopFileProcess;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem menuHelp;
        private System.Windows.Forms.ToolStripMenuItem menuHelpAbout;
        private System.Windows.Forms.ToolStripButton toolStripButtonSaveResults;
        private System.Windows.Forms.ToolStripMenuItem menuStripFileSaveResultFile;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton toolStripButtonLoadResults;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripMenuItem menuStripFileLoadResultFile;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel statusStripLabelFileName;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemStartStopSegmentProcess;
        private System.Windows.Forms.ToolStripButton toolStripButtonStartStopProcessSegment;
        private System.Windows.Forms.ToolStripButton toolStripButtonStartStopProcessFile;
        private System.Windows.Forms.ToolStripProgressBar statusStripProgressBar;
        private System.Windows.Forms.ToolStripStatusLabel statusStripLabelProgress;
        private System.Windows.Forms.Timer timerProgressBarBlinking;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemBatchAnalysis;
        private System.Windows.Forms.ToolStripButton toolStripButtonStartStopBatchAnalysis;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem toolStripSettings;
        private System.Windows.Forms.ToolStripMenuItem toolStripApplicationSettings;
        private System.Windows.Forms.ToolStripMenuItem menuHelpCheckForUpdate;
        private System.Windows.Forms.ToolStripStatusLabel statusStripSpacerProgress;
        private System.Windows.Forms.ToolStripMenuItem toolStripSettingsLabbook;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripMenuItem toolStripSettingsLoadTemplate;
        private System.Windows.Forms.ToolStripMenuItem toolStripSettingsSaveTemplate;
        private System.Windows.Forms.ToolStripMenuItem menuHelpOnlineHelp;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.menuStripFile = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStripFileOpenRawDataFile = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.menuStripFileSaveResultFile = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStripFileLoadResultFile = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.menuStripFileExit = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStripAnalyze = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemStartStopSegmentProcess = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemStartStopFileProcess = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemBatchAnalysis = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripApplicationSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSettingsLabbook = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSettingsLoadTemplate = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSettingsSaveTemplate = new System.Windows.Forms.ToolStripMenuItem();
            this.menuHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.menuHelpOnlineHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.menuHelpCheckForUpdate = new System.Windows.Forms.ToolStripMenuItem();
            this.menuHelpAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMainForm = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonOpenRawDataFile = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonLoadResults = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonSaveResults = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonStartStopProcessSegment = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonStartStopProcessFile = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonStartStopBatchAnalysis = new System.Windows.Forms.ToolStripButton();
            this.splitControlData = new System.Windows.Forms.SplitContainer();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.statusStripLabelFileName = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusStripSpacerProgress = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusStripProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.statusStripLabelProgress = new System.Windows.Forms.ToolStripStatusLabel();
            this.timerProgressBarBlinking = new System.Windows.Forms.Timer(this.components);
            this.menuStrip.SuspendLayout();
            this.toolStripMainForm.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitControlData)).BeginInit();
            this.splitControlData.SuspendLayout();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuStripFile,
            this.menuStripAnalyze,
            this.toolStripSettings,
            this.menuHelp});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new System.Drawing.Size(948, 24);
            this.menuStrip.TabIndex = 0;
            this.menuStrip.Text = "menuStrip1";
            // 
            // menuStripFile
            // 
            this.menuStripFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuStripFileOpenRawDataFile,
            this.toolStripSeparator1,
            this.menuStripFileSaveResultFile,
            this.menuStripFileLoadResultFile,
            this.toolStripSeparator2,
            this.menuStripFileExit});
            this.menuStripFile.Name = "menuStripFile";
            this.menuStripFile.Size = new System.Drawing.Size(37, 20);
            this.menuStripFile.Text = "File";
            // 
            // menuStripFileOpenRawDataFile
            // 
            this.menuStripFileOpenRawDataFile.Name = "menuStripFileOpenRawDataFile";
            this.menuStripFileOpenRawDataFile.Size = new System.Drawing.Size(176, 22);
            this.menuStripFileOpenRawDataFile.Text = "Open Raw Data File";
            this.menuStripFileOpenRawDataFile.Click += new System.EventHandler(this.OnMenuStripFileOpenRawDataFile);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(173, 6);
            // 
            // menuStripFileSaveResultFile
            // 
            this.menuStripFileSaveResultFile.Name = "menuStripFileSaveResultFile";
            this.menuStripFileSaveResultFile.Size = new System.Drawing.Size(176, 22);
            this.menuStripFileSaveResultFile.Text = "Save Result File";
            this.menuStripFileSaveResultFile.Click += new System.EventHandler(this.OnMenuStripFileSaveResultFile);
            // 
            // menuStripFileLoadResultFile
            // 
            this.menuStripFileLoadResultFile.Name = "menuStripFileLoadResultFile";
            this.menuStripFileLoadResultFile.Size = new System.Drawing.Size(176, 22);
            this.menuStripFileLoadResultFile.Text = "Load Result File";
            this.menuStripFileLoadResultFile.Click += new System.EventHandler(this.OnMenuStripFileLoadResultFile);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(173, 6);
            // 
            // menuStripFileExit
            // 
            this.menuStripFileExit.Name = "menuStripFileExit";
            this.menuStripFileExit.Size = new System.Drawing.Size(176, 22);
            this.menuStripFileExit.Text = "Exit";
            this.menuStripFileExit.Click += new System.EventHandler(this.OnMenuStripFileExit);
            // 
            // menuStripAnalyze
            // 
            this.menuStripAnalyze.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemStartStopSegmentProcess,
            this.toolStripMenuItemStartStopFileProcess,
            this.toolStripMenuItemBatchAnalysis});
            this.menuStripAnalyze.Name = "menuStripAnalyze";
            this.menuStripAnalyze.Size = new System.Drawing.Size(60, 20);
            this.menuStripAnalyze.Text = "Analyze";
            // 
            // toolStripMenuItemStartStopSegmentProcess
            // 
            this.toolStripMenuItemStartStopSegmentProcess.Image = global::CMOS_MEA_Tools.Properties.Resources.CMOS_MEA_Control_load_selected_data;
            this.toolStripMenuItemStartStopSegmentProcess.Name = "toolStripMenuItemStartStopSegmentProcess";
            this.toolStripMenuItemStartStopSegmentProcess.Size = new System.Drawing.Size(164, 22);
            this.toolStripMenuItemStartStopSegmentProcess.Text = "Process Segment";
            this.toolStripMenuItemStartStopSegmentProcess.ToolTipText = "Process Segment as selected in Summary Tool";
            this.toolStripMenuItemStartStopSegmentProcess.Click += new System.EventHandler(this.OnToolStripMenuItemProcessSegmentClick);
            // 
            // toolStripMenuItemStartStopFileProcess
            // 
            this.toolStripMenuItemStartStopFileProcess.Image = global::CMOS_MEA_Tools.Properties.Resources.CMOS_MEA_Control_play_24;
            this.toolStripMenuItemStartStopFileProcess.Name = "toolStripMenuItemStartStopFileProcess";
            this.toolStripMenuItemStartStopFileProcess.Size = new System.Drawing.Size(164, 22);
            this.toolStripMenuItemStartStopFileProcess.Text = "Process File";
            this.toolStripMenuItemStartStopFileProcess.ToolTipText = "Process complete File";
            this.toolStripMenuItemStartStopFileProcess.Click += new System.EventHandler(this.OnToolStripMenuItemProcessFileClick);
            // 
            // toolStripMenuItemBatchAnalysis
            // 
            this.toolStripMenuItemBatchAnalysis.Image = global::CMOS_MEA_Tools.Properties.Resources.CMOS_MEA_Control_doubleplay;
            this.toolStripMenuItemBatchAnalysis.Name = "toolStripMenuItemBatchAnalysis";
            this.toolStripMenuItemBatchAnalysis.Size = new System.Drawing.Size(164, 22);
            this.toolStripMenuItemBatchAnalysis.Text = "Batch Analysis";
            this.toolStripMenuItemBatchAnalysis.ToolTipText = "Analyze multiple Files";
            this.toolStripMenuItemBatchAnalysis.Click += new System.EventHandler(this.OnToolStripMenuItemBatchAnalysisClick);
            // 
            // toolStripSettings
            // 
            this.toolStripSettings.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripApplicationSettings,
            this.toolStripSettingsLabbook,
            this.toolStripSeparator6,
            this.toolStripSettingsLoadTemplate,
            this.toolStripSettingsSaveTemplate});
            this.toolStripSettings.Name = "toolStripSettings";
            this.toolStripSettings.Size = new System.Drawing.Size(61, 20);
            this.toolStripSettings.Text = "Settings";
            // 
            // toolStripApplicationSettings
            // 
            this.toolStripApplicationSettings.Name = "toolStripApplicationSettings";
            this.toolStripApplicationSettings.Size = new System.Drawing.Size(180, 22);
            this.toolStripApplicationSettings.Text = "Application Settings";
            this.toolStripApplicationSettings.Click += new System.EventHandler(this.OnToolStripApplicationSettingsClick);
            // 
            // toolStripSettingsLabbook
            // 
            this.toolStripSettingsLabbook.Enabled = false;
            this.toolStripSettingsLabbook.Name = "toolStripSettingsLabbook";
            this.toolStripSettingsLabbook.Size = new System.Drawing.Size(180, 22);
            this.toolStripSettingsLabbook.Text = "Labbook";
            this.toolStripSettingsLabbook.Click += new System.EventHandler(this.OnToolStripSettingsLabbookClick);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(177, 6);
            // 
            // toolStripSettingsLoadTemplate
            // 
            this.toolStripSettingsLoadTemplate.Enabled = false;
            this.toolStripSettingsLoadTemplate.Name = "toolStripSettingsLoadTemplate";
            this.toolStripSettingsLoadTemplate.Size = new System.Drawing.Size(180, 22);
            this.toolStripSettingsLoadTemplate.Text = "Load Template";
            this.toolStripSettingsLoadTemplate.Click += new System.EventHandler(this.OnToolStripLoadTemplateClick);
            // 
            // toolStripSettingsSaveTemplate
            // 
            this.toolStripSettingsSaveTemplate.Enabled = false;
            this.toolStripSettingsSaveTemplate.Name = "toolStripSettingsSaveTemplate";
            this.toolStripSettingsSaveTemplate.Size = new System.Drawing.Size(180, 22);
            this.toolStripSettingsSaveTemplate.Text = "Save Template";
            this.toolStripSettingsSaveTemplate.Click += new System.EventHandler(this.OnToolStripSaveTemplateClick);
            // 
            // menuHelp
            // 
            this.menuHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuHelpOnlineHelp,
            this.menuHelpCheckForUpdate,
            this.menuHelpAbout});
            this.menuHelp.Name = "menuHelp";
            this.menuHelp.Size = new System.Drawing.Size(44, 20);
            this.menuHelp.Text = "Help";
            // 
            // menuHelpOnlineHelp
            // 
            this.menuHelpOnlineHelp.Name = "menuHelpOnlineHelp";
            this.menuHelpOnlineHelp.Size = new System.Drawing.Size(168, 22);
            this.menuHelpOnlineHelp.Text = "Online Help";
            this.menuHelpOnlineHelp.Click += new System.EventHandler(this.OnMenuHelpOnlineHelp);
            // 
            // menuHelpCheckForUpdate
            // 
            this.menuHelpCheckForUpdate.Name = "menuHelpCheckForUpdate";
            this.menuHelpCheckForUpdate.Size = new System.Drawing.Size(168, 22);
            this.menuHelpCheckForUpdate.Text = "Check For Update";
            this.menuHelpCheckForUpdate.Click += new System.EventHandler(this.OnMenuHelpCheckForUpdate);
            // 
            // menuHelpAbout
            // 
            this.menuHelpAbout.Name = "menuHelpAbout";
            this.menuHelpAbout.Size = new System.Drawing.Size(168, 22);
            this.menuHelpAbout.Text = "About";
            this.menuHelpAbout.Click += new System.EventHandler(this.OnMenuHelpAbout);
            // 
            // toolStripMainForm
            // 
            this.toolStripMainForm.BackColor = System.Drawing.SystemColors.Control;
            this.toolStripMainForm.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonOpenRawDataFile,
            this.toolStripSeparator3,
            this.toolStripButtonLoadResults,
            this.toolStripButtonSaveResults,
            this.toolStripSeparator5,
            this.toolStripButtonStartStopProcessSegment,
            this.toolStripButtonStartStopProcessFile,
            this.toolStripSeparator4,
            this.toolStripButtonStartStopBatchAnalysis});
            this.toolStripMainForm.Location = new System.Drawing.Point(0, 24);
            this.toolStripMainForm.Name = "toolStripMainForm";
            this.toolStripMainForm.Size = new System.Drawing.Size(948, 31);
            this.toolStripMainForm.TabIndex = 1;
            this.toolStripMainForm.Text = "toolStrip1";
            // 
            // toolStripButtonOpenRawDataFile
            // 
            this.toolStripButtonOpenRawDataFile.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonOpenRawDataFile.Image = global::CMOS_MEA_Tools.Properties.Resources.CMOS_MEA_Control_load;
            this.toolStripButtonOpenRawDataFile.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonOpenRawDataFile.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonOpenRawDataFile.Name = "toolStripButtonOpenRawDataFile";
            this.toolStripButtonOpenRawDataFile.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonOpenRawDataFile.Text = "toolStripButton1";
            this.toolStripButtonOpenRawDataFile.ToolTipText = "Open Raw Data File";
            this.toolStripButtonOpenRawDataFile.Click += new System.EventHandler(this.OnToolStripButtonOpenRawDataFileClick);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 31);
            // 
            // toolStripButtonLoadResults
            // 
            this.toolStripButtonLoadResults.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonLoadResults.Image = global::CMOS_MEA_Tools.Properties.Resources.CMOS_MEA_Control_open_file;
            this.toolStripButtonLoadResults.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonLoadResults.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonLoadResults.Name = "toolStripButtonLoadResults";
            this.toolStripButtonLoadResults.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonLoadResults.Text = "toolStripButton1";
            this.toolStripButtonLoadResults.ToolTipText = "Load Results";
            this.toolStripButtonLoadResults.Click += new System.EventHandler(this.OnToolStripButtonLoadResults);
            // 
            // toolStripButtonSaveResults
            // 
            this.toolStripButtonSaveResults.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSaveResults.Image = global::CMOS_MEA_Tools.Properties.Resources.CMOS_MEA_Control_save;
            this.toolStripButtonSaveResults.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonSaveResults.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSaveResults.Name = "toolStripButtonSaveResults";
            this.toolStripButtonSaveResults.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonSaveResults.Text = "toolStripButton1";
            this.toolStripButtonSaveResults.ToolTipText = "Save Results";
            this.toolStripButtonSaveResults.Click += new System.EventHandler(this.OnToolStripButtonSaveResults);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 31);
            // 
            // toolStripButtonStartStopProcessSegment
            // 
            this.toolStripButtonStartStopProcessSegment.Image = global::CMOS_MEA_Tools.Properties.Resources.CMOS_MEA_Control_load_selected_data;
            this.toolStripButtonStartStopProcessSegment.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonStartStopProcessSegment.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonStartStopProcessSegment.Name = "toolStripButtonStartStopProcessSegment";
            this.toolStripButtonStartStopProcessSegment.Size = new System.Drawing.Size(73, 28);
            this.toolStripButtonStartStopProcessSegment.Text = "Explore";
            this.toolStripButtonStartStopProcessSegment.ToolTipText = "Explore Data Segments";
            this.toolStripButtonStartStopProcessSegment.Click += new System.EventHandler(this.OnToolStripButtonStartStopProcessSegmentClick);
            // 
            // toolStripButtonStartStopProcessFile
            // 
            this.toolStripButtonStartStopProcessFile.Image = global::CMOS_MEA_Tools.Properties.Resources.CMOS_MEA_Control_play_24;
            this.toolStripButtonStartStopProcessFile.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonStartStopProcessFile.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonStartStopProcessFile.Name = "toolStripButtonStartStopProcessFile";
            this.toolStripButtonStartStopProcessFile.Size = new System.Drawing.Size(96, 28);
            this.toolStripButtonStartStopProcessFile.Text = "Process File";
            this.toolStripButtonStartStopProcessFile.ToolTipText = "Process complete File";
            this.toolStripButtonStartStopProcessFile.Click += new System.EventHandler(this.OnToolStripButtonStartStopProcessFileClick);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 31);
            // 
            // toolStripButtonStartStopBatchAnalysis
            // 
            this.toolStripButtonStartStopBatchAnalysis.Image = global::CMOS_MEA_Tools.Properties.Resources.CMOS_MEA_Control_doubleplay;
            this.toolStripButtonStartStopBatchAnalysis.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonStartStopBatchAnalysis.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonStartStopBatchAnalysis.Name = "toolStripButtonStartStopBatchAnalysis";
            this.toolStripButtonStartStopBatchAnalysis.Size = new System.Drawing.Size(111, 28);
            this.toolStripButtonStartStopBatchAnalysis.Text = "Batch Analysis";
            this.toolStripButtonStartStopBatchAnalysis.ToolTipText = "Analyze multiple Files";
            this.toolStripButtonStartStopBatchAnalysis.Click += new System.EventHandler(this.OnToolStripButtonStartStopBatchAnalysisClick);
            // 
            // splitControlData
            // 
            this.splitControlData.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splitControlData.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitControlData.Location = new System.Drawing.Point(0, 55);
            this.splitControlData.Name = "splitControlData";
            this.splitControlData.Size = new System.Drawing.Size(948, 494);
            this.splitControlData.SplitterDistance = 198;
            this.splitControlData.TabIndex = 2;
            // 
            // statusStrip
            // 
            this.statusStrip.BackColor = System.Drawing.SystemColors.Control;
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusStripLabelFileName,
            this.statusStripSpacerProgress,
            this.statusStripProgressBar,
            this.statusStripLabelProgress});
            this.statusStrip.Location = new System.Drawing.Point(0, 549);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(948, 22);
            this.statusStrip.TabIndex = 3;
            this.statusStrip.Text = "statusStrip1";
            // 
            // statusStripLabelFileName
            // 
            this.statusStripLabelFileName.Name = "statusStripLabelFileName";
            this.statusStripLabelFileName.Size = new System.Drawing.Size(96, 17);
            this.statusStripLabelFileName.Text = "No Raw Data File";
            // 
            // statusStripSpacerProgress
            // 
            this.statusStripSpacerProgress.Name = "statusStripSpacerProgress";
            this.statusStripSpacerProgress.Size = new System.Drawing.Size(10, 17);
            this.statusStripSpacerProgress.Text = "|";
            this.statusStripSpacerProgress.Visible = false;
            // 
            // statusStripProgressBar
            // 
            this.statusStripProgressBar.Name = "statusStripProgressBar";
            this.statusStripProgressBar.Size = new System.Drawing.Size(150, 16);
            this.statusStripProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.statusStripProgressBar.Visible = false;
            // 
            // statusStripLabelProgress
            // 
            this.statusStripLabelProgress.Name = "statusStripLabelProgress";
            this.statusStripLabelProgress.Size = new System.Drawing.Size(83, 17);
            this.statusStripLabelProgress.Text = "Loading File ...";
            this.statusStripLabelProgress.Visible = false;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(948, 571);
            this.Controls.Add(this.splitControlData);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.toolStripMainForm);
            this.Controls.Add(this.menuStrip);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip;
            this.Name = "MainForm";
            this.Text = "CMOS-MEA-Tools";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.OnMainFormFormClosed);
            this.Load += new System.EventHandler(this.OnMainFormLoad);
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.toolStripMainForm.ResumeLayout(false);
            this.toolStripMainForm.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitControlData)).EndInit();
            this.splitControlData.ResumeLayout(false);
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
