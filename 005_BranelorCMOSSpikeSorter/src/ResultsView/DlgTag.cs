/*
 * Small prompt for a tag. The drop-down lists the given tags with suggest-and-append autocomplete
 * but still accepts typed text. OK, or Enter in the drop-down, stores that text in SelectedTag and
 * closes with DialogResult.OK; Cancel closes with DialogResult.Cancel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.CMOS.SpikeSorter.ResultsView
{
    public class DlgTag : Form
    {
        readonly List<string> tagList;

        private System.ComponentModel.IContainer components;
        private ComboBox comboBoxTags;
        private Button buttonCancel;
        private Button buttonOK;

        public string SelectedTag { get; set; }

        #region Construction

        public DlgTag(List<string> tagList)
        {
            this.tagList = tagList;

            InitializeComponent();
            comboBoxTags.Items.AddRange(tagList.ToArray());
            comboBoxTags.AutoCompleteSource = AutoCompleteSource.ListItems;
            comboBoxTags.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
        }

        #endregion

        private void OnButtonOKClick(object sender, EventArgs e)
        {
            AcceptTagAndClose();
        }

        private void AcceptTagAndClose()
        {
            // The text is taken as typed, so it need not be one of the listed tags and may be
            // empty.
            SelectedTag = comboBoxTags.Text;
            this.DialogResult = DialogResult.OK;
            Close();
        }

        private void OnButtonCancelClick(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Enter is caught on key release and takes the same path as the OK button.
        /// </summary>
        private void OnComboBoxTagsKeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                AcceptTagAndClose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// StartPosition is Manual, so the caller must set the location before showing the dialog.
        /// There is no control box, so the title bar offers no close button.
        /// </summary>
        private void InitializeComponent()
        {
            this.comboBoxTags = new ComboBox();
            this.buttonCancel = new Button();
            this.buttonOK = new Button();
            this.SuspendLayout();
            //
            // comboBoxTags
            //
            this.comboBoxTags.FormattingEnabled = true;
            this.comboBoxTags.Location = new Point(12, 16);
            this.comboBoxTags.Name = "comboBoxTags";
            this.comboBoxTags.Size = new Size(157, 21);
            this.comboBoxTags.TabIndex = 0;
            this.comboBoxTags.KeyUp += new KeyEventHandler(this.OnComboBoxTagsKeyUp);
            //
            // buttonCancel
            //
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(94, 43);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.OnButtonCancelClick);
            //
            // buttonOK
            //
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(12, 43);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.OnButtonOKClick);
            //
            // DlgTag
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(181, 75);
            this.ControlBox = false;
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.comboBoxTags);
            this.Name = "DlgTag";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Add Tag";
            this.ResumeLayout(false);
        }
    }
}
