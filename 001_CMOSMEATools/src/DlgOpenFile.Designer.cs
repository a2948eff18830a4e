namespace CMOS_MEA_Tools
{
    partial class DlgOpenFile
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DlgOpenFile));
            this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.gridGroupingControlFiles = new Syncfusion.Windows.Forms.Grid.Grouping.GridGroupingControl();
            this.panel2 = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.groupBoxStudy = new System.Windows.Forms.GroupBox();
            this.textBoxCompound = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.textBoxMedium = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.textBoxCellAge = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.textBoxCellType = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.textBoxStudyName = new System.Windows.Forms.TextBox();
            this.textBoxExperimentID = new System.Windows.Forms.TextBox();
            this.textBoxMeaID = new System.Windows.Forms.TextBox();
            this.textBoxStudyID = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.groupBoxGeneral = new System.Windows.Forms.GroupBox();
            this.textBoxDirector = new System.Windows.Forms.TextBox();
            this.textBoxLab = new System.Windows.Forms.TextBox();
            this.textBoxScientist = new System.Windows.Forms.TextBox();
            this.textBoxOperator = new System.Windows.Forms.TextBox();
            this.textBoxInstitution = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBoxTags = new System.Windows.Forms.GroupBox();
            this.textBoxNotes = new System.Windows.Forms.TextBox();
            this.labelNotes = new System.Windows.Forms.Label();
            this.labelTags = new System.Windows.Forms.Label();
            this.textBoxTags = new System.Windows.Forms.TextBox();
            this.tableLayoutPanelInputFolder = new System.Windows.Forms.TableLayoutPanel();
            this.buttonSetInputFolder = new System.Windows.Forms.Button();
            this.labelInputLabel = new System.Windows.Forms.Label();
            this.labelInputFolder = new System.Windows.Forms.Label();
            this.flowLayoutPanelInputFolderControl = new System.Windows.Forms.FlowLayoutPanel();
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.checkBoxRecursive = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.labelRawDataLinkLocation = new System.Windows.Forms.Label();
            this.labelRawData = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.buttonOpenFile = new System.Windows.Forms.Button();
            this.panel4 = new System.Windows.Forms.Panel();
            this.buttonSelectRawDataFile = new System.Windows.Forms.Button();
            this.buttonRefreshRawDataFile = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.tableLayoutPanelMain.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridGroupingControlFiles)).BeginInit();
            this.panel2.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.groupBoxStudy.SuspendLayout();
            this.groupBoxGeneral.SuspendLayout();
            this.groupBoxTags.SuspendLayout();
            this.tableLayoutPanelInputFolder.SuspendLayout();
            this.flowLayoutPanelInputFolderControl.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel4.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanelMain
            // 
            this.tableLayoutPanelMain.ColumnCount = 1;
            this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelMain.Controls.Add(this.panel1, 0, 1);
            this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelInputFolder, 0, 0);
            this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanel2, 0, 2);
            this.tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
            this.tableLayoutPanelMain.RowCount = 3;
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanelMain.Size = new System.Drawing.Size(941, 643);
            this.tableLayoutPanelMain.TabIndex = 22;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.Control;
            this.panel1.Controls.Add(this.splitContainer);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(3, 53);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(935, 537);
            this.panel1.TabIndex = 21;
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.Location = new System.Drawing.Point(0, 0);
            this.splitContainer.Name = "splitContainer";
            this.splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer.Panel1.Controls.Add(this.gridGroupingControlFiles);
            this.splitContainer.Panel2.Controls.Add(this.panel2);
            this.splitContainer.Size = new System.Drawing.Size(935, 537);
            this.splitContainer.SplitterDistance = 257;
            this.splitContainer.TabIndex = 4;
            // 
            // gridGroupingControlFiles
            // 
            this.gridGroupingControlFiles.BackColor = System.Drawing.SystemColors.Window;
            this.gridGroupingControlFiles.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridGroupingControlFiles.Location = new System.Drawing.Point(0, 0);
            this.gridGroupingControlFiles.Name = "gridGroupingControlFiles";
            this.gridGroupingControlFiles.ShowCurrentCellBorderBehavior = Syncfusion.Windows.Forms.Grid.GridShowCurrentCellBorder.GrayWhenLostFocus;
            this.gridGroupingControlFiles.Size = new System.Drawing.Size(935, 257);
            this.gridGroupingControlFiles.TabIndex = 4;
            this.gridGroupingControlFiles.Text = "List of files";
            this.gridGroupingControlFiles.UseRightToLeftCompatibleTextBox = true;
            this.gridGroupingControlFiles.VersionInfo = "15.4460.0.17";
            this.gridGroupingControlFiles.SizeChanged += new System.EventHandler(this.OnGridGroupingControlFilesSizeChanged);
            // 
            // panel2
            // 
            this.panel2.AutoScroll = true;
            this.panel2.Controls.Add(this.tableLayoutPanel1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(935, 276);
            this.panel2.TabIndex = 0;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel1.Controls.Add(this.groupBoxStudy, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.groupBoxGeneral, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.groupBoxTags, 2, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 258F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(935, 258);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // groupBoxStudy
            // 
            this.groupBoxStudy.Controls.Add(this.textBoxCompound);
            this.groupBoxStudy.Controls.Add(this.label12);
            this.groupBoxStudy.Controls.Add(this.textBoxMedium);
            this.groupBoxStudy.Controls.Add(this.label11);
            this.groupBoxStudy.Controls.Add(this.textBoxCellAge);
            this.groupBoxStudy.Controls.Add(this.label8);
            this.groupBoxStudy.Controls.Add(this.textBoxCellType);
            this.groupBoxStudy.Controls.Add(this.label13);
            this.groupBoxStudy.Controls.Add(this.textBoxStudyName);
            this.groupBoxStudy.Controls.Add(this.textBoxExperimentID);
            this.groupBoxStudy.Controls.Add(this.textBoxMeaID);
            this.groupBoxStudy.Controls.Add(this.textBoxStudyID);
            this.groupBoxStudy.Controls.Add(this.label6);
            this.groupBoxStudy.Controls.Add(this.label7);
            this.groupBoxStudy.Controls.Add(this.label9);
            this.groupBoxStudy.Controls.Add(this.label10);
            this.groupBoxStudy.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxStudy.Location = new System.Drawing.Point(3, 3);
            this.groupBoxStudy.Name = "groupBoxStudy";
            this.groupBoxStudy.Size = new System.Drawing.Size(305, 252);
            this.groupBoxStudy.TabIndex = 0;
            this.groupBoxStudy.TabStop = false;
            this.groupBoxStudy.Text = "Study";
            // 
            // textBoxCompound
            // 
            this.textBoxCompound.Enabled = false;
            this.textBoxCompound.Location = new System.Drawing.Point(96, 204);
            this.textBoxCompound.Name = "textBoxCompound";
            this.textBoxCompound.Size = new System.Drawing.Size(197, 20);
            this.textBoxCompound.TabIndex = 39;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(20, 207);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(58, 13);
            this.label12.TabIndex = 48;
            this.label12.Text = "Compound";
            // 
            // textBoxMedium
            // 
            this.textBoxMedium.Enabled = false;
            this.textBoxMedium.Location = new System.Drawing.Point(96, 230);
            this.textBoxMedium.Name = "textBoxMedium";
            this.textBoxMedium.Size = new System.Drawing.Size(197, 20);
            this.textBoxMedium.TabIndex = 40;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(34, 233);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(44, 13);
            this.label11.TabIndex = 47;
            this.label11.Text = "Medium";
            // 
            // textBoxCellAge
            // 
            this.textBoxCellAge.Enabled = false;
            this.textBoxCellAge.Location = new System.Drawing.Point(96, 178);
            this.textBoxCellAge.Name = "textBoxCellAge";
            this.textBoxCellAge.Size = new System.Drawing.Size(197, 20);
            this.textBoxCellAge.TabIndex = 38;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(52, 181);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(26, 13);
            this.label8.TabIndex = 46;
            this.label8.Text = "Age";
            // 
            // textBoxCellType
            // 
            this.textBoxCellType.Enabled = false;
            this.textBoxCellType.Location = new System.Drawing.Point(96, 152);
            this.textBoxCellType.Name = "textBoxCellType";
            this.textBoxCellType.Size = new System.Drawing.Size(197, 20);
            this.textBoxCellType.TabIndex = 37;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(27, 155);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(51, 13);
            this.label13.TabIndex = 45;
            this.label13.Text = "Cell Type";
            // 
            // textBoxStudyName
            // 
            this.textBoxStudyName.Enabled = false;
            this.textBoxStudyName.Location = new System.Drawing.Point(96, 48);
            this.textBoxStudyName.Name = "textBoxStudyName";
            this.textBoxStudyName.Size = new System.Drawing.Size(197, 20);
            this.textBoxStudyName.TabIndex = 34;
            // 
            // textBoxExperimentID
            // 
            this.textBoxExperimentID.Enabled = false;
            this.textBoxExperimentID.Location = new System.Drawing.Point(96, 100);
            this.textBoxExperimentID.Name = "textBoxExperimentID";
            this.textBoxExperimentID.Size = new System.Drawing.Size(197, 20);
            this.textBoxExperimentID.TabIndex = 35;
            // 
            // textBoxMeaID
            // 
            this.textBoxMeaID.Enabled = false;
            this.textBoxMeaID.Location = new System.Drawing.Point(96, 126);
            this.textBoxMeaID.Name = "textBoxMeaID";
            this.textBoxMeaID.Size = new System.Drawing.Size(197, 20);
            this.textBoxMeaID.TabIndex = 36;
            // 
            // textBoxStudyID
            // 
            this.textBoxStudyID.Enabled = false;
            this.textBoxStudyID.Location = new System.Drawing.Point(96, 22);
            this.textBoxStudyID.Name = "textBoxStudyID";
            this.textBoxStudyID.Size = new System.Drawing.Size(197, 20);
            this.textBoxStudyID.TabIndex = 33;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(34, 129);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(44, 13);
            this.label6.TabIndex = 44;
            this.label6.Text = "MEA ID";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(5, 103);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(73, 13);
            this.label7.TabIndex = 43;
            this.label7.Text = "Experiment ID";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(13, 51);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(65, 13);
            this.label9.TabIndex = 42;
            this.label9.Text = "Study Name";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(30, 25);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(48, 13);
            this.label10.TabIndex = 41;
            this.label10.Text = "Study ID";
            // 
            // groupBoxGeneral
            // 
            this.groupBoxGeneral.Controls.Add(this.textBoxDirector);
            this.groupBoxGeneral.Controls.Add(this.textBoxLab);
            this.groupBoxGeneral.Controls.Add(this.textBoxScientist);
            this.groupBoxGeneral.Controls.Add(this.textBoxOperator);
            this.groupBoxGeneral.Controls.Add(this.textBoxInstitution);
            this.groupBoxGeneral.Controls.Add(this.label5);
            this.groupBoxGeneral.Controls.Add(this.label4);
            this.groupBoxGeneral.Controls.Add(this.label3);
            this.groupBoxGeneral.Controls.Add(this.label2);
            this.groupBoxGeneral.Controls.Add(this.label1);
            this.groupBoxGeneral.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxGeneral.Location = new System.Drawing.Point(314, 3);
            this.groupBoxGeneral.Name = "groupBoxGeneral";
            this.groupBoxGeneral.Size = new System.Drawing.Size(305, 252);
            this.groupBoxGeneral.TabIndex = 1;
            this.groupBoxGeneral.TabStop = false;
            this.groupBoxGeneral.Text = "General";
            // 
            // textBoxDirector
            // 
            this.textBoxDirector.Enabled = false;
            this.textBoxDirector.Location = new System.Drawing.Point(79, 48);
            this.textBoxDirector.Name = "textBoxDirector";
            this.textBoxDirector.Size = new System.Drawing.Size(214, 20);
            this.textBoxDirector.TabIndex = 9;
            // 
            // textBoxLab
            // 
            this.textBoxLab.Enabled = false;
            this.textBoxLab.Location = new System.Drawing.Point(79, 74);
            this.textBoxLab.Name = "textBoxLab";
            this.textBoxLab.Size = new System.Drawing.Size(214, 20);
            this.textBoxLab.TabIndex = 11;
            // 
            // textBoxScientist
            // 
            this.textBoxScientist.Enabled = false;
            this.textBoxScientist.Location = new System.Drawing.Point(79, 100);
            this.textBoxScientist.Name = "textBoxScientist";
            this.textBoxScientist.Size = new System.Drawing.Size(214, 20);
            this.textBoxScientist.TabIndex = 13;
            // 
            // textBoxOperator
            // 
            this.textBoxOperator.Enabled = false;
            this.textBoxOperator.Location = new System.Drawing.Point(79, 126);
            this.textBoxOperator.Name = "textBoxOperator";
            this.textBoxOperator.Size = new System.Drawing.Size(214, 20);
            this.textBoxOperator.TabIndex = 15;
            // 
            // textBoxInstitution
            // 
            this.textBoxInstitution.Enabled = false;
            this.textBoxInstitution.Location = new System.Drawing.Point(79, 22);
            this.textBoxInstitution.Name = "textBoxInstitution";
            this.textBoxInstitution.Size = new System.Drawing.Size(214, 20);
            this.textBoxInstitution.TabIndex = 7;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 129);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(48, 13);
            this.label5.TabIndex = 14;
            this.label5.Text = "Operator";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(13, 103);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(47, 13);
            this.label4.TabIndex = 12;
            this.label4.Text = "Scientist";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(35, 77);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(25, 13);
            this.label3.TabIndex = 10;
            this.label3.Text = "Lab";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(16, 51);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(44, 13);
            this.label2.TabIndex = 8;
            this.label2.Text = "Director";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 25);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(52, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "Institution";
            // 
            // groupBoxTags
            // 
            this.groupBoxTags.Controls.Add(this.textBoxNotes);
            this.groupBoxTags.Controls.Add(this.labelNotes);
            this.groupBoxTags.Controls.Add(this.labelTags);
            this.groupBoxTags.Controls.Add(this.textBoxTags);
            this.groupBoxTags.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxTags.Location = new System.Drawing.Point(625, 3);
            this.groupBoxTags.Name = "groupBoxTags";
            this.groupBoxTags.Size = new System.Drawing.Size(307, 252);
            this.groupBoxTags.TabIndex = 2;
            this.groupBoxTags.TabStop = false;
            this.groupBoxTags.Text = "Tags and Notes";
            // 
            // textBoxNotes
            // 
            this.textBoxNotes.Enabled = false;
            this.textBoxNotes.Location = new System.Drawing.Point(0, 157);
            this.textBoxNotes.Multiline = true;
            this.textBoxNotes.Name = "textBoxNotes";
            this.textBoxNotes.Size = new System.Drawing.Size(308, 120);
            this.textBoxNotes.TabIndex = 5;
            // 
            // labelNotes
            // 
            this.labelNotes.AutoSize = true;
            this.labelNotes.Location = new System.Drawing.Point(0, 142);
            this.labelNotes.Name = "labelNotes";
            this.labelNotes.Size = new System.Drawing.Size(35, 13);
            this.labelNotes.TabIndex = 6;
            this.labelNotes.Text = "Notes";
            // 
            // labelTags
            // 
            this.labelTags.AutoSize = true;
            this.labelTags.Location = new System.Drawing.Point(2, 25);
            this.labelTags.Name = "labelTags";
            this.labelTags.Size = new System.Drawing.Size(31, 13);
            this.labelTags.TabIndex = 3;
            this.labelTags.Text = "Tags";
            // 
            // textBoxTags
            // 
            this.textBoxTags.Enabled = false;
            this.textBoxTags.Location = new System.Drawing.Point(0, 40);
            this.textBoxTags.Multiline = true;
            this.textBoxTags.Name = "textBoxTags";
            this.textBoxTags.Size = new System.Drawing.Size(308, 80);
            this.textBoxTags.TabIndex = 4;
            // 
            // tableLayoutPanelInputFolder
            // 
            this.tableLayoutPanelInputFolder.ColumnCount = 4;
            this.tableLayoutPanelInputFolder.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 116F));
            this.tableLayoutPanelInputFolder.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanelInputFolder.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelInputFolder.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 169F));
            this.tableLayoutPanelInputFolder.Controls.Add(this.buttonSetInputFolder, 1, 0);
            this.tableLayoutPanelInputFolder.Controls.Add(this.labelInputLabel, 0, 0);
            this.tableLayoutPanelInputFolder.Controls.Add(this.labelInputFolder, 2, 0);
            this.tableLayoutPanelInputFolder.Controls.Add(this.flowLayoutPanelInputFolderControl, 3, 0);
            this.tableLayoutPanelInputFolder.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelInputFolder.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanelInputFolder.Name = "tableLayoutPanelInputFolder";
            this.tableLayoutPanelInputFolder.RowCount = 1;
            this.tableLayoutPanelInputFolder.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelInputFolder.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 44F));
            this.tableLayoutPanelInputFolder.Size = new System.Drawing.Size(935, 44);
            this.tableLayoutPanelInputFolder.TabIndex = 25;
            // 
            // buttonSetInputFolder
            // 
            this.buttonSetInputFolder.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonSetInputFolder.Image = global::CMOS_MEA_Tools.Properties.Resources.CMOS_MEA_Control_open_file;
            this.buttonSetInputFolder.Location = new System.Drawing.Point(119, 4);
            this.buttonSetInputFolder.Name = "buttonSetInputFolder";
            this.buttonSetInputFolder.Size = new System.Drawing.Size(35, 35);
            this.buttonSetInputFolder.TabIndex = 9;
            this.toolTip1.SetToolTip(this.buttonSetInputFolder, "Set Input Folder");
            this.buttonSetInputFolder.UseVisualStyleBackColor = true;
            this.buttonSetInputFolder.Click += new System.EventHandler(this.OnButtonSetInputFolderClick);
            // 
            // labelInputLabel
            // 
            this.labelInputLabel.AutoSize = true;
            this.labelInputLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelInputLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelInputLabel.Location = new System.Drawing.Point(3, 0);
            this.labelInputLabel.Name = "labelInputLabel";
            this.labelInputLabel.Size = new System.Drawing.Size(110, 44);
            this.labelInputLabel.TabIndex = 5;
            this.labelInputLabel.Text = "Input Path:";
            this.labelInputLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelInputFolder
            // 
            this.labelInputFolder.BackColor = System.Drawing.SystemColors.Control;
            this.labelInputFolder.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelInputFolder.Location = new System.Drawing.Point(169, 0);
            this.labelInputFolder.Name = "labelInputFolder";
            this.labelInputFolder.Size = new System.Drawing.Size(594, 44);
            this.labelInputFolder.TabIndex = 11;
            this.labelInputFolder.Text = "C:/";
            this.labelInputFolder.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // flowLayoutPanelInputFolderControl
            // 
            this.flowLayoutPanelInputFolderControl.Controls.Add(this.buttonRefresh);
            this.flowLayoutPanelInputFolderControl.Controls.Add(this.checkBoxRecursive);
            this.flowLayoutPanelInputFolderControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanelInputFolderControl.Location = new System.Drawing.Point(769, 3);
            this.flowLayoutPanelInputFolderControl.Name = "flowLayoutPanelInputFolderControl";
            this.flowLayoutPanelInputFolderControl.Size = new System.Drawing.Size(163, 38);
            this.flowLayoutPanelInputFolderControl.TabIndex = 12;
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.Image = global::CMOS_MEA_Tools.Properties.Resources.CMOS_MEA_Control_refresh;
            this.buttonRefresh.Location = new System.Drawing.Point(3, 3);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(35, 35);
            this.buttonRefresh.TabIndex = 10;
            this.toolTip1.SetToolTip(this.buttonRefresh, "Refresh File List");
            this.buttonRefresh.UseVisualStyleBackColor = true;
            this.buttonRefresh.Click += new System.EventHandler(this.OnButtonRefreshClick);
            // 
            // checkBoxRecursive
            // 
            this.checkBoxRecursive.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.checkBoxRecursive.AutoSize = true;
            this.checkBoxRecursive.Checked = true;
            this.checkBoxRecursive.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxRecursive.Location = new System.Drawing.Point(44, 12);
            this.checkBoxRecursive.Name = "checkBoxRecursive";
            this.checkBoxRecursive.Size = new System.Drawing.Size(113, 17);
            this.checkBoxRecursive.TabIndex = 7;
            this.checkBoxRecursive.Text = "Search recursively";
            this.toolTip1.SetToolTip(this.checkBoxRecursive, "Search Directories Recursively");
            this.checkBoxRecursive.UseVisualStyleBackColor = true;
            this.checkBoxRecursive.CheckedChanged += new System.EventHandler(this.OnCheckBoxRecursiveCheckedChanged);
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 4;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 15.75108F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 84.24892F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 120F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 135F));
            this.tableLayoutPanel2.Controls.Add(this.labelRawDataLinkLocation, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.labelRawData, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.panel3, 3, 0);
            this.tableLayoutPanel2.Controls.Add(this.panel4, 2, 0);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(3, 596);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(935, 44);
            this.tableLayoutPanel2.TabIndex = 26;
            // 
            // labelRawDataLinkLocation
            // 
            this.labelRawDataLinkLocation.BackColor = System.Drawing.SystemColors.Control;
            this.labelRawDataLinkLocation.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelRawDataLinkLocation.Location = new System.Drawing.Point(110, 0);
            this.labelRawDataLinkLocation.Name = "labelRawDataLinkLocation";
            this.labelRawDataLinkLocation.Size = new System.Drawing.Size(566, 44);
            this.labelRawDataLinkLocation.TabIndex = 32;
            this.labelRawDataLinkLocation.Text = "C:/";
            this.labelRawDataLinkLocation.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelRawData
            // 
            this.labelRawData.AutoSize = true;
            this.labelRawData.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelRawData.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelRawData.Location = new System.Drawing.Point(3, 0);
            this.labelRawData.Name = "labelRawData";
            this.labelRawData.Size = new System.Drawing.Size(101, 44);
            this.labelRawData.TabIndex = 31;
            this.labelRawData.Text = "Raw Data File:";
            this.labelRawData.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.buttonOpenFile);
            this.panel3.Location = new System.Drawing.Point(802, 3);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(116, 38);
            this.panel3.TabIndex = 30;
            // 
            // buttonOpenFile
            // 
            this.buttonOpenFile.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonOpenFile.Image = global::CMOS_MEA_Tools.Properties.Resources.CMOS_MEA_Control_accept;
            this.buttonOpenFile.Location = new System.Drawing.Point(41, 2);
            this.buttonOpenFile.Name = "buttonOpenFile";
            this.buttonOpenFile.Size = new System.Drawing.Size(35, 35);
            this.buttonOpenFile.TabIndex = 30;
            this.toolTip1.SetToolTip(this.buttonOpenFile, "Open File");
            this.buttonOpenFile.UseVisualStyleBackColor = true;
            this.buttonOpenFile.Click += new System.EventHandler(this.OnButtonOpenFileClick);
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.buttonSelectRawDataFile);
            this.panel4.Controls.Add(this.buttonRefreshRawDataFile);
            this.panel4.Location = new System.Drawing.Point(682, 3);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(114, 38);
            this.panel4.TabIndex = 33;
            // 
            // buttonSelectRawDataFile
            // 
            this.buttonSelectRawDataFile.Image = global::CMOS_MEA_Tools.Properties.Resources.CMOS_MEA_Control_open_file;
            this.buttonSelectRawDataFile.Location = new System.Drawing.Point(19, 3);
            this.buttonSelectRawDataFile.Name = "buttonSelectRawDataFile";
            this.buttonSelectRawDataFile.Size = new System.Drawing.Size(35, 35);
            this.buttonSelectRawDataFile.TabIndex = 11;
            this.toolTip1.SetToolTip(this.buttonSelectRawDataFile, "Select Corresponding Raw Data File");
            this.buttonSelectRawDataFile.UseVisualStyleBackColor = true;
            this.buttonSelectRawDataFile.Visible = false;
            this.buttonSelectRawDataFile.Click += new System.EventHandler(this.OnButtonSelectRawDataFileClick);
            // 
            // buttonRefreshRawDataFile
            // 
            this.buttonRefreshRawDataFile.Image = global::CMOS_MEA_Tools.Properties.Resources.CMOS_MEA_Control_refresh;
            this.buttonRefreshRawDataFile.Location = new System.Drawing.Point(60, 2);
            this.buttonRefreshRawDataFile.Name = "buttonRefreshRawDataFile";
            this.buttonRefreshRawDataFile.Size = new System.Drawing.Size(35, 35);
            this.buttonRefreshRawDataFile.TabIndex = 12;
            this.toolTip1.SetToolTip(this.buttonRefreshRawDataFile, "Retry Check for Raw Data File");
            this.buttonRefreshRawDataFile.UseVisualStyleBackColor = true;
            this.buttonRefreshRawDataFile.Visible = false;
            this.buttonRefreshRawDataFile.Click += new System.EventHandler(this.OnButtonRefreshRawDataFileClick);
            // 
            // DlgOpenFile
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(941, 643);
            this.Controls.Add(this.tableLayoutPanelMain);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgOpenFile";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "DlgOpenFile";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.OnDlgOpenFileFormClosed);
            this.Shown += new System.EventHandler(this.OnDlgOpenFileLoad);
            this.tableLayoutPanelMain.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridGroupingControlFiles)).EndInit();
            this.panel2.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.groupBoxStudy.ResumeLayout(false);
            this.groupBoxStudy.PerformLayout();
            this.groupBoxGeneral.ResumeLayout(false);
            this.groupBoxGeneral.PerformLayout();
            this.groupBoxTags.ResumeLayout(false);
            this.groupBoxTags.PerformLayout();
            this.tableLayoutPanelInputFolder.ResumeLayout(false);
            this.tableLayoutPanelInputFolder.PerformLayout();
            this.flowLayoutPanelInputFolderControl.ResumeLayout(false);
            this.flowLayoutPanelInputFolderControl.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelMain;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelInputFolder;
        private System.Windows.Forms.Label labelInputLabel;
        private System.Windows.Forms.Label labelInputFolder;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelInputFolderControl;
        private System.Windows.Forms.Button buttonSetInputFolder;
        private System.Windows.Forms.Button buttonRefresh;
        private System.Windows.Forms.CheckBox checkBoxRecursive;
        private System.Windows.Forms.SplitContainer splitContainer;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.GroupBox groupBoxStudy;
        private System.Windows.Forms.TextBox textBoxCompound;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.TextBox textBoxMedium;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox textBoxCellAge;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox textBoxCellType;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TextBox textBoxStudyName;
        private System.Windows.Forms.TextBox textBoxExperimentID;
        private System.Windows.Forms.TextBox textBoxMeaID;
        private System.Windows.Forms.TextBox textBoxStudyID;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.GroupBox groupBoxGeneral;
        private System.Windows.Forms.TextBox textBoxDirector;
        private System.Windows.Forms.TextBox textBoxLab;
        private System.Windows.Forms.TextBox textBoxScientist;
        private System.Windows.Forms.TextBox textBoxOperator;
        private System.Windows.Forms.TextBox textBoxInstitution;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBoxTags;
        private System.Windows.Forms.TextBox textBoxNotes;
        private System.Windows.Forms.Label labelNotes;
        private System.Windows.Forms.Label labelTags;
        private System.Windows.Forms.TextBox textBoxTags;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Button buttonOpenFile;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label labelRawData;
        private System.Windows.Forms.Label labelRawDataLinkLocation;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Button buttonSelectRawDataFile;
        private System.Windows.Forms.Button buttonRefreshRawDataFile;
        private Syncfusion.Windows.Forms.Grid.Grouping.GridGroupingControl gridGroupingControlFiles;
    }
}
