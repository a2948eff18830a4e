/*
 * Base control for configuring one filter. It shows the filter name as a title, lays out one row
 * per parameter in the settings table, and raises EvtParameterChanged whenever any parameter
 * reports a change. Subclasses fill the raw and filtered preview panels and override
 * UpdatePreview, which does nothing here. The preview area starts visible, and the button toggles
 * it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BranelorFilterLib;

namespace Branelor.CMOS.Filter.BuiltInFilterItems
{
    public partial class FilterConfig : UserControl
    {
        public event Action EvtParameterChanged;

        protected void OnParameterChanged()
        {
            // With no subscribers the event is null, so invoking it without this check would
            // throw.
            if (EvtParameterChanged != null)
            {
                EvtParameterChanged();
            }
        }
        protected FilterConfig(IFilterItemMeta meta, List<Parameter> parameters)
        {
            InitializeComponent();
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            BackColor = System.Drawing.Color.Transparent;
            lbTitle.Text = meta.Name;

            // The table gets one row per parameter. The label goes in column 0 and the parameter's
            // own editor in column 1.
            tlParameters.RowCount = parameters.Count;
            var tooltip = new ToolTip();
            var count = 0;
            foreach (var parameter in parameters)
            {
                // Any parameter change is forwarded through OnParameterChanged to
                // EvtParameterChanged, so listeners see one event regardless of which parameter
                // changed.
                parameter.ParameterChanged += OnParameterChanged;
                var label = new Label() {Text = parameter.Name, Dock = DockStyle.Fill, Margin = new Padding(3)};
                var descriptionControl = new TextBox() {Multiline = true, Dock = DockStyle.Fill, Text = parameter.Description, BackColor = tlParameters.BackColor, BorderStyle = BorderStyle.None};
                // Docking left keeps the editor at its own width instead of stretching it over the
                // cell.
                parameter.Control.Dock = DockStyle.Left;
                tooltip.SetToolTip(label, parameter.Description);
                tooltip.SetToolTip(parameter.Control, parameter.Description);
                tlParameters.Controls.Add(label, 0, count);
                tlParameters.Controls.Add(parameter.Control, 1, count);
                // Rows switch to AutoSize so editors taller than the designer's fixed 20-pixel
                // rows are not clipped.
                tlParameters.RowStyles[count].SizeType = SizeType.AutoSize;
                count++;
            }

            tlPreview.Visible = true;
        }

        public virtual void UpdatePreview(IFilter filter)
        {
             
           
        }


        private void btShowPreview_Click(object sender, EventArgs e)
        {
            tlPreview.Visible = !tlPreview.Visible;
        }
    }
}
