namespace Branelor.CMOS.SpikeSorter.ResultsView
{
  partial class SortFilterControl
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
      this.comboBoxFilter = new System.Windows.Forms.ComboBox();
      this.label1 = new System.Windows.Forms.Label();
      this.buttonCrop = new System.Windows.Forms.Button();
      this.labelDash = new System.Windows.Forms.Label();
      this.labelMax = new System.Windows.Forms.Label();
      this.textBoxMax = new System.Windows.Forms.TextBox();
      this.labelMin = new System.Windows.Forms.Label();
      this.textBoxMin = new System.Windows.Forms.TextBox();
      this.labelAllowedRange = new System.Windows.Forms.Label();
      this.checkBoxSortDirection = new System.Windows.Forms.CheckBox();
      this.comboBoxSortParameters = new System.Windows.Forms.ComboBox();
      this.labelSort = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // comboBoxFilter
      // 
      this.comboBoxFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxFilter.FormattingEnabled = true;
      this.comboBoxFilter.Location = new System.Drawing.Point(91, 3);
      this.comboBoxFilter.Name = "comboBoxFilter";
      this.comboBoxFilter.Size = new System.Drawing.Size(121, 21);
      this.comboBoxFilter.TabIndex = 23;
      this.comboBoxFilter.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxFilterSelectedIndexChanged);
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(53, 6);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(32, 13);
      this.label1.TabIndex = 22;
      this.label1.Text = "Filter:";
      // 
      // buttonCrop
      // 
      this.buttonCrop.Location = new System.Drawing.Point(238, 70);
      this.buttonCrop.Name = "buttonCrop";
      this.buttonCrop.Size = new System.Drawing.Size(75, 23);
      this.buttonCrop.TabIndex = 21;
      this.buttonCrop.Text = "Remove";
      this.buttonCrop.UseVisualStyleBackColor = true;
      this.buttonCrop.Click += new System.EventHandler(this.OnButtonCropClick);
      // 
      // labelDash
      // 
      this.labelDash.AutoSize = true;
      this.labelDash.Location = new System.Drawing.Point(146, 75);
      this.labelDash.Name = "labelDash";
      this.labelDash.Size = new System.Drawing.Size(10, 13);
      this.labelDash.TabIndex = 20;
      this.labelDash.Text = "-";
      // 
      // labelMax
      // 
      this.labelMax.AutoSize = true;
      this.labelMax.Location = new System.Drawing.Point(173, 95);
      this.labelMax.Name = "labelMax";
      this.labelMax.Size = new System.Drawing.Size(27, 13);
      this.labelMax.TabIndex = 19;
      this.labelMax.Text = "Max";
      // 
      // textBoxMax
      // 
      this.textBoxMax.Location = new System.Drawing.Point(160, 72);
      this.textBoxMax.Name = "textBoxMax";
      this.textBoxMax.Size = new System.Drawing.Size(52, 20);
      this.textBoxMax.TabIndex = 18;
      // 
      // labelMin
      // 
      this.labelMin.AutoSize = true;
      this.labelMin.Location = new System.Drawing.Point(104, 95);
      this.labelMin.Name = "labelMin";
      this.labelMin.Size = new System.Drawing.Size(24, 13);
      this.labelMin.TabIndex = 17;
      this.labelMin.Text = "Min";
      // 
      // textBoxMin
      // 
      this.textBoxMin.Location = new System.Drawing.Point(91, 72);
      this.textBoxMin.Name = "textBoxMin";
      this.textBoxMin.Size = new System.Drawing.Size(52, 20);
      this.textBoxMin.TabIndex = 16;
      // 
      // labelAllowedRange
      // 
      this.labelAllowedRange.AutoSize = true;
      this.labelAllowedRange.Location = new System.Drawing.Point(3, 75);
      this.labelAllowedRange.Name = "labelAllowedRange";
      this.labelAllowedRange.Size = new System.Drawing.Size(82, 13);
      this.labelAllowedRange.TabIndex = 15;
      this.labelAllowedRange.Text = "Allowed Range:";
      // 
      // checkBoxSortDirection
      // 
      this.checkBoxSortDirection.AutoSize = true;
      this.checkBoxSortDirection.Location = new System.Drawing.Point(238, 38);
      this.checkBoxSortDirection.Name = "checkBoxSortDirection";
      this.checkBoxSortDirection.Size = new System.Drawing.Size(83, 17);
      this.checkBoxSortDirection.TabIndex = 14;
      this.checkBoxSortDirection.Text = "Descending";
      this.checkBoxSortDirection.UseVisualStyleBackColor = true;
      this.checkBoxSortDirection.CheckedChanged += new System.EventHandler(this.OnCheckBoxSortDirectionCheckedChanged);
      // 
      // comboBoxSortParameters
      // 
      this.comboBoxSortParameters.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxSortParameters.FormattingEnabled = true;
      this.comboBoxSortParameters.Location = new System.Drawing.Point(91, 36);
      this.comboBoxSortParameters.Name = "comboBoxSortParameters";
      this.comboBoxSortParameters.Size = new System.Drawing.Size(121, 21);
      this.comboBoxSortParameters.TabIndex = 13;
      this.comboBoxSortParameters.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxSortParametersSelectedIndexChanged);
      // 
      // labelSort
      // 
      this.labelSort.AutoSize = true;
      this.labelSort.Location = new System.Drawing.Point(41, 39);
      this.labelSort.Name = "labelSort";
      this.labelSort.Size = new System.Drawing.Size(44, 13);
      this.labelSort.TabIndex = 12;
      this.labelSort.Text = "Sort By:";
      // 
      // SortFilterControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.comboBoxFilter);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.buttonCrop);
      this.Controls.Add(this.labelDash);
      this.Controls.Add(this.labelMax);
      this.Controls.Add(this.textBoxMax);
      this.Controls.Add(this.labelMin);
      this.Controls.Add(this.textBoxMin);
      this.Controls.Add(this.labelAllowedRange);
      this.Controls.Add(this.checkBoxSortDirection);
      this.Controls.Add(this.comboBoxSortParameters);
      this.Controls.Add(this.labelSort);
      this.Name = "SortFilterControl";
      this.Size = new System.Drawing.Size(326, 116);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    private System.Windows.Forms.ComboBox comboBoxFilter;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Button buttonCrop;
    private System.Windows.Forms.Label labelDash;
    private System.Windows.Forms.Label labelMax;
    private System.Windows.Forms.TextBox textBoxMax;
    private System.Windows.Forms.Label labelMin;
    private System.Windows.Forms.TextBox textBoxMin;
    private System.Windows.Forms.Label labelAllowedRange;
    private System.Windows.Forms.CheckBox checkBoxSortDirection;
    private System.Windows.Forms.ComboBox comboBoxSortParameters;
    private System.Windows.Forms.Label labelSort;
  }
}
