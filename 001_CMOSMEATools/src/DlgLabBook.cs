/*
 * Builds a lab book editor in code, one row at a time, each row 26 pixels below the last, so the
 * form's height follows the number of rows. The entry rows read and write LabBook properties by
 * reflection, looked up by the names in the field table. The OK handler copies the boxes back in
 * one pass. Cancel or closing the window leaves the lab book untouched. In read-only mode OK is
 * disabled and Cancel is labelled Close.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Branelor.Hdf5.FileIO;

namespace CMOS_MEA_Tools
{
    /// <summary>
    /// Shows the lab book of the open file and lets the user edit its entries. OK writes the edits
    /// into the given lab book (in memory; they are saved with the next result file). The
    /// recording duration and the source file are shown only.
    /// </summary>
    public class DlgLabBook : Form
    {
        /// <summary>
        /// Column 0 is the LabBook property name and column 1 the label shown. A new row here needs
        /// no other change, provided LabBook has a public string property of that name.
        /// </summary>
        private static readonly string[,] fields =
        {
            { "StudyID", "Study ID" }, { "StudyName", "Study name" }, { "ExperimentID", "Experiment ID" },
            { "MeaSN", "MEA serial number" }, { "MeaName", "MEA name" }, { "CellType", "Cell type" },
            { "CellAge", "Cell age" }, { "Compound", "Compound" }, { "Medium", "Medium" },
            { "Institution", "Institution" }, { "Director", "Director" }, { "Lab", "Lab" },
            { "Scientist", "Scientist" }, { "Operator", "Operator" },
        };

        private readonly LabBook labBook;
        /// <summary>
        /// Keyed by property name, so the OK handler knows which property each box writes back to.
        /// </summary>
        private readonly Dictionary<string, TextBox> textBoxes = new Dictionary<string, TextBox>();
        private readonly TextBox textBoxTags;
        private readonly TextBox textBoxNotes;

        /// <summary>
        /// Creates the dialog.
        /// </summary>
        /// <param name="labBook">The lab book to show and edit.</param>
        /// <param name="readOnly">True to show the entries without letting them be changed.</param>
        public DlgLabBook(LabBook labBook, bool readOnly)
        {
            this.labBook = labBook;

            Text = "Lab Book";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;

            int top = 12;
            for (int i = 0; i < fields.GetLength(0); i++)
            {
                string field = fields[i, 0];
                // The value is cast to string, so a property of another type fails here when the
                // dialog is built.
                textBoxes[field] = AddRow(fields[i, 1], (string)typeof(LabBook).GetProperty(field).GetValue(labBook), top, readOnly);
                top += 26;
            }
            // Tags are joined with "; ": tags A and B show as "A; B", which the OK handler splits
            // back into the same two tags.
            textBoxTags = AddRow("Tags (separated by ;)", string.Join("; ", labBook.Tags), top, readOnly);
            top += 26;
            // The duration is divided by 1e6, which shows microseconds as seconds: 2,500,000
            // becomes "2.5 s". Its box is not kept and never written back.
            AddRow("Recording duration", (labBook.RecordingDuration / 1e6).ToString("0.###") + " s", top, true);
            top += 26;
            AddRow("Source file ID", labBook.SourceFileID == Guid.Empty ? "" : labBook.SourceFileID.ToString(), top, true);
            top += 26;
            Controls.Add(new Label { Text = "Notes", Location = new Point(12, top + 3), Size = new Size(150, 20) });
            textBoxNotes = new TextBox { Text = labBook.Notes, Multiline = true, ScrollBars = ScrollBars.Vertical, ReadOnly = readOnly, Location = new Point(165, top), Size = new Size(340, 80) };
            Controls.Add(textBoxNotes);
            // This advances past the 80-pixel notes box plus 12 pixels of spacing.
            top += 92;

            // OK has no DialogResult of its own. The click handler sets one only after writing the
            // edits, which is what closes the form.
            Button buttonOK = new Button { Text = "OK", Location = new Point(349, top), Size = new Size(75, 25), Enabled = !readOnly };
            Button buttonCancel = new Button { Text = readOnly ? "Close" : "Cancel", Location = new Point(430, top), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
            buttonOK.Click += OnButtonOKClick;
            Controls.AddRange(new System.Windows.Forms.Control[] { buttonOK, buttonCancel });
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            // With the 14 table rows, top ends at 546, so the client area is 583 pixels high.
            ClientSize = new Size(517, top + 37);
        }

        private TextBox AddRow(string label, string value, int top, bool readOnly)
        {
            Controls.Add(new Label { Text = label, Location = new Point(12, top + 3), Size = new Size(150, 20) });
            // A null property shows as empty text, so after OK that property holds "" instead of
            // null.
            TextBox textBox = new TextBox { Text = value ?? "", ReadOnly = readOnly, Location = new Point(165, top), Size = new Size(340, 22) };
            Controls.Add(textBox);
            return textBox;
        }

        private void OnButtonOKClick(object sender, EventArgs e)
        {
            foreach (KeyValuePair<string, TextBox> field in textBoxes)
            {
                // Every table entry is written back, including unchanged ones.
                typeof(LabBook).GetProperty(field.Key).SetValue(labBook, field.Value.Text);
            }
            labBook.Notes = textBoxNotes.Text;
            // Parts are trimmed and empty ones dropped: " a;; b ;" gives the tags "a" and "b". The
            // tag list is replaced by a new list.
            labBook.Tags = textBoxTags.Text.Split(';').Select(t => t.Trim()).Where(t => t.Length > 0).ToList();
            DialogResult = DialogResult.OK;
        }
    }
}
