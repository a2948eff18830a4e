/*
 * A removable tag chip: the constructor shows the tag text in a label and sizes the control to fit
 * it. Clicking the control or its label shows or hides the hidden delete button. Clicking that
 * button raises EvtDeleteTag with the label text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.CMOS.SpikeSorter.ResultsView
{
    public class TagControl : UserControl
    {
        public class TagDeleteEventArgs : EventArgs
        {
            public TagDeleteEventArgs(string tag)
            {
                this.Tag = tag;
            }

            public string Tag { get; set; }
        }

        private IContainer components;
        private Label tagLabel;
        private Button buttonDelete;

        public event EventHandler<TagDeleteEventArgs> EvtDeleteTag;

        public TagControl(string tag)
        {
            this.InitializeComponent();
            this.tagLabel.Text = tag;
            // Sets the Control.Tag object to the same string, which is separate from
            // TagDeleteEventArgs.Tag.
            this.Tag = tag;

            using (Graphics g = this.CreateGraphics())
            {
                SizeF stringSize = g.MeasureString(tag, this.tagLabel.Font);
                // The 10 extra pixels cover the 5-pixel Padding on each side, so a tag measuring
                // 40.3 pixels gives a Width of 50.
                this.Width = (int) (stringSize.Width + 10);
            }
        }

        private void OnButtonDeleteClick(object sender, EventArgs e)
        {
            // Reports the label text, which is the tag string passed to the constructor.
            this.EvtDeleteTag?.Invoke(this, new TagDeleteEventArgs(this.tagLabel.Text));
        }

        private void OnTagControlClick(object sender, EventArgs e)
        {
            this.buttonDelete.Visible = !this.buttonDelete.Visible;
        }

        private void OnTagLabelClick(object sender, EventArgs e)
        {
            this.buttonDelete.Visible = !this.buttonDelete.Visible;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(TagControl));
            this.tagLabel = new Label();
            this.buttonDelete = new Button();
            this.SuspendLayout();
            // 
            // tagLabel
            // 
            this.tagLabel.AutoSize = true;
            this.tagLabel.BackColor = Color.Transparent;
            this.tagLabel.Dock = DockStyle.Fill;
            this.tagLabel.Location = new Point(5, 5);
            this.tagLabel.Name = "tagLabel";
            this.tagLabel.Size = new Size(35, 13);
            this.tagLabel.TabIndex = 0;
            this.tagLabel.Text = "label1";
            this.tagLabel.Click += new EventHandler(this.OnTagLabelClick);
            // 
            // buttonDelete
            // 
            this.buttonDelete.BackgroundImage = (Image)resources.GetObject("buttonDelete.BackgroundImage");
            this.buttonDelete.BackgroundImageLayout = ImageLayout.Stretch;
            this.buttonDelete.Dock = DockStyle.Right;
            this.buttonDelete.FlatStyle = FlatStyle.Flat;
            this.buttonDelete.Location = new Point(32, 5);
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Size = new Size(12, 12);
            this.buttonDelete.TabIndex = 1;
            this.buttonDelete.Text = "x";
            this.buttonDelete.UseVisualStyleBackColor = true;
            this.buttonDelete.Visible = false;
            this.buttonDelete.Click += new EventHandler(this.OnButtonDeleteClick);
            // 
            // TagControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Control;
            this.Controls.Add(this.buttonDelete);
            this.Controls.Add(this.tagLabel);
            this.Name = "TagControl";
            this.Padding = new Padding(5);
            this.Size = new Size(49, 22);
            this.Click += new EventHandler(this.OnTagControlClick);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
