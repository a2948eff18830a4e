/*
 * Shows the save-results dialog; its Save and Cancel buttons close it with OK or Cancel.
 */
using System.Windows.Forms;

namespace CMOS_MEA_Tools
{
    public partial class DlgSaveResults : Form
    {
        public DlgSaveResults()
        {
            InitializeComponent();
        }
    }
}
