/*
 * User control that lays out description, author and version labels, which LibView fills in.
 */
using System.Windows.Forms;

namespace Branelor.CMOS.Filter
{
    public partial class FilterInfo : UserControl
    {
        public FilterInfo()
        {
            InitializeComponent();
        }
    }
}
