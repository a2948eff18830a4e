/*
 * Asks for a name for an analysis settings set and rejects any name already in existingNames. The
 * OK button and the Return key both run CheckNameAndClose, which stores an accepted name in
 * AnalysisSetName and closes with DialogResult.OK. A taken name shows an error box and leaves the
 * dialog open for another try.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CMOS_MEA_Tools
{
    public partial class DlgSetBatchSettingsName : Form
    {
        readonly List<string> existingNames;
        public DlgSetBatchSettingsName(string currentName, List<string> existingNames)
        {
            StartPosition = FormStartPosition.CenterParent;
            this.existingNames = existingNames;
            InitializeComponent();
            // The current name is prefilled and selected, so typing replaces it.
            textBoxAnalysisName.Text = currentName;
            textBoxAnalysisName.SelectAll();
        }

        public string AnalysisSetName { get; set; }

        bool CheckAnalysisSetName(string name)
        {
            // Matching ignores case under invariant rules, so "Run1" is refused when "RUN1" is
            // already listed.
            return !existingNames.Contains(name, StringComparer.InvariantCultureIgnoreCase);
        }

        private void OnButtonOKClick(object sender, EventArgs e)
        {
            CheckNameAndClose();
        }

        void CheckNameAndClose()
        {
            var name = textBoxAnalysisName.Text;
            if (CheckAnalysisSetName(name))
            {
                AnalysisSetName = name;
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                MessageBox.Show("The name " + name + " is already in use!", "Name Already In Use", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void OnTextBoxAnalysisNameKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                CheckNameAndClose();
        }
    }
}
