/*
 * Settings dialog that edits a MovieProperty in place. The movie type and compression lists come
 * from MovieRecorderDlgIni, and each control's handler writes its change straight back to the
 * property. Start stays disabled until a save path is picked and returns DialogResult.OK. Cancel
 * returns DialogResult.Cancel, and changes already written to the property stay.
 */
namespace IxvoVex
{
  using System;
  using System.ComponentModel;
  using System.Drawing;
  using System.Windows.Forms;
  using IxvoVex.Properties;
  using Branelor.Tools;

  public class MovieRecorderDlg : Form
  {
    private MovieProperty property;

    private IContainer components = null;
    private Label label1;
    private ComboBox comboBoxMovieType;
    private Label label2;
    private Label label3;
    private Button buttonCancel;
    private NumericUpDownUnit numericUpDownFrameRate;
    private ComboBox comboBoxCompression;
    private Label label4;
    private TextBox textBoxFileName;
    private Button buttonFileOpenDlg;
    private Button buttonStart;

    public MovieRecorderDlg(string label, MovieProperty property)
    {
      this.property = property;

      // The controls must exist before Initialize fills and selects them.
      this.InitializeComponent();

      this.Initialize();

      // The caller's label comes before the designer title, separated by two spaces.
      this.Text = label + "  " + this.Text;
    }

    private void Initialize()
    {
      for (int i = 0; i < MovieRecorderDlgIni.MovieType.Count; i++)
      {
        this.comboBoxMovieType.Items.Add(MovieRecorderDlgIni.MovieType[i]);
      }

      // The selection is set before the handler is attached, so loading writes nothing back. A
      // value missing from the list gives index -1, meaning no selection.
      this.comboBoxMovieType.SelectedIndex = this.comboBoxMovieType.FindStringExact(this.property.MovieType.ToString());
      this.comboBoxMovieType.SelectedIndexChanged += this.OnComboBoxMovieType_SelectedIndexChanged;

      for (int i = 0; i < MovieRecorderDlgIni.MovieCompression.Count; i++)
      {
        this.comboBoxCompression.Items.Add(MovieRecorderDlgIni.MovieCompression[i]);
      }

      this.comboBoxCompression.SelectedIndex = this.comboBoxCompression.FindStringExact(this.property.Compression.ToString());
      this.comboBoxCompression.SelectedIndexChanged += this.OnComboBoxCompression_SelectedIndexChanged;

      this.buttonStart.Enabled = false;

      this.numericUpDownFrameRate.Minimum = 3;
      this.numericUpDownFrameRate.Unit = "Frames/s";
      // The ValueChanged handler is already attached, so this writes the same FrameRate back. A
      // FrameRate below 3 or above Maximum makes the setter throw.
      this.numericUpDownFrameRate.Value = this.property.FrameRate;
    }

    private void OnComboBoxCompression_SelectedIndexChanged(object sender, EventArgs e)
    {
      // The items are enum values, so the cast unboxes the selection directly.
      this.property.Compression = (enMovieCompression)((ComboBox)sender).SelectedItem;
    }

    private void OnComboBoxMovieType_SelectedIndexChanged(object sender, EventArgs e)
    {
      this.property.MovieType = (enMovieType)((ComboBox)sender).SelectedItem;
    }

    private void OnNumericUpDownFrameRateValueChanged(object sender, EventArgs e)
    {
      this.property.FrameRate = (int)this.numericUpDownFrameRate.Value;
    }

    private void OnButtonFileOpenDlg(object sender, EventArgs e)
    {

      SaveFileDialog sfd = new SaveFileDialog();

      sfd.Filter = "AVI files (*.avi)|*.avi";

      if (sfd.ShowDialog() == DialogResult.OK)
      {
        // Only the shortened text fits the box; the property keeps the full path.
        this.textBoxFileName.Text = StringTools.ShortenPathname(sfd.FileName, this.textBoxFileName.Width);
        this.property.FileName = sfd.FileName;
        this.buttonStart.Enabled = true;
      }
      else
      {
        // Cancelling the save dialog clears any earlier choice and disables Start again.
        this.textBoxFileName.Text = "";
        this.property.FileName = "";
        this.buttonStart.Enabled = false;
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (this.components != null))
      {
        this.components.Dispose();
      }

      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.label1 = new Label();
      this.comboBoxMovieType = new ComboBox();
      this.label2 = new Label();
      this.label3 = new Label();
      this.buttonCancel = new Button();
      this.numericUpDownFrameRate = new NumericUpDownUnit();
      this.comboBoxCompression = new ComboBox();
      this.label4 = new Label();
      this.textBoxFileName = new TextBox();
      this.buttonFileOpenDlg = new Button();
      this.buttonStart = new Button();
      ((ISupportInitialize)this.numericUpDownFrameRate).BeginInit();
      this.SuspendLayout();

      this.label1.AutoSize = true;
      this.label1.Location = new Point(25, 20);
      this.label1.Name = "label1";
      this.label1.Size = new Size(63, 13);
      this.label1.TabIndex = 0;
      this.label1.Text = "Movie Type";

      this.comboBoxMovieType.DropDownStyle = ComboBoxStyle.DropDownList;
      this.comboBoxMovieType.FlatStyle = FlatStyle.Flat;
      this.comboBoxMovieType.FormattingEnabled = true;
      this.comboBoxMovieType.Location = new Point(131, 17);
      this.comboBoxMovieType.Name = "comboBoxMovieType";
      this.comboBoxMovieType.Size = new Size(141, 21);
      this.comboBoxMovieType.TabIndex = 1;

      this.label2.AutoSize = true;
      this.label2.Location = new Point(25, 50);
      this.label2.Name = "label2";
      this.label2.Size = new Size(62, 13);
      this.label2.TabIndex = 2;
      this.label2.Text = "Frame Rate";

      this.label3.AutoSize = true;
      this.label3.Location = new Point(25, 80);
      this.label3.Name = "label3";
      this.label3.Size = new Size(67, 13);
      this.label3.TabIndex = 3;
      this.label3.Text = "Compression";

      this.buttonCancel.DialogResult = DialogResult.Cancel;
      this.buttonCancel.Location = new Point(165, 158);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new Size(75, 23);
      this.buttonCancel.TabIndex = 4;
      this.buttonCancel.Text = "Cancel";
      this.buttonCancel.UseVisualStyleBackColor = true;

      this.numericUpDownFrameRate.Location = new Point(131, 49);
      this.numericUpDownFrameRate.Name = "numericUpDownFrameRate";
      this.numericUpDownFrameRate.Size = new Size(141, 20);
      this.numericUpDownFrameRate.TabIndex = 5;
      this.numericUpDownFrameRate.Unit = null;
      this.numericUpDownFrameRate.Minimum = 3; // before the handler, so raising Value to 3 does not overwrite the property's FrameRate
      this.numericUpDownFrameRate.ValueChanged += new EventHandler(this.OnNumericUpDownFrameRateValueChanged);

      this.comboBoxCompression.DropDownStyle = ComboBoxStyle.DropDownList;
      this.comboBoxCompression.FlatStyle = FlatStyle.Flat;
      this.comboBoxCompression.FormattingEnabled = true;
      this.comboBoxCompression.Location = new Point(131, 78);
      this.comboBoxCompression.Name = "comboBoxCompression";
      this.comboBoxCompression.Size = new Size(141, 21);
      this.comboBoxCompression.TabIndex = 6;

      this.label4.AutoSize = true;
      this.label4.Location = new Point(25, 110);
      this.label4.Name = "label4";
      this.label4.Size = new Size(54, 13);
      this.label4.TabIndex = 7;
      this.label4.Text = "File Name";

      this.textBoxFileName.Location = new Point(131, 110);
      this.textBoxFileName.Name = "textBoxFileName";
      this.textBoxFileName.ReadOnly = true;
      this.textBoxFileName.Size = new Size(141, 20);
      this.textBoxFileName.TabIndex = 8;

      this.buttonFileOpenDlg.BackgroundImage = Properties.Resources.ToolBarSave;
      this.buttonFileOpenDlg.BackgroundImageLayout = ImageLayout.Center;
      this.buttonFileOpenDlg.FlatStyle = FlatStyle.Flat;
      this.buttonFileOpenDlg.Location = new Point(289, 109);
      this.buttonFileOpenDlg.Name = "buttonFileOpenDlg";
      this.buttonFileOpenDlg.Size = new Size(23, 23);
      this.buttonFileOpenDlg.TabIndex = 9;
      this.buttonFileOpenDlg.UseVisualStyleBackColor = true;
      this.buttonFileOpenDlg.Click += new EventHandler(this.OnButtonFileOpenDlg);

      this.buttonStart.DialogResult = DialogResult.OK;
      this.buttonStart.Location = new Point(84, 158);
      this.buttonStart.Name = "buttonStart";
      this.buttonStart.Size = new Size(75, 23);
      this.buttonStart.TabIndex = 10;
      this.buttonStart.Text = "Start";
      this.buttonStart.UseVisualStyleBackColor = true;

      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size(324, 202);
      this.ControlBox = false;
      this.Controls.Add(this.buttonStart);
      this.Controls.Add(this.buttonFileOpenDlg);
      this.Controls.Add(this.textBoxFileName);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.comboBoxCompression);
      this.Controls.Add(this.numericUpDownFrameRate);
      this.Controls.Add(this.buttonCancel);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.comboBoxMovieType);
      this.Controls.Add(this.label1);
      this.Name = "MovieRecorderDlg";
      this.StartPosition = FormStartPosition.Manual;
      this.Text = "Movie Recorder";
      ((ISupportInitialize)this.numericUpDownFrameRate).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
