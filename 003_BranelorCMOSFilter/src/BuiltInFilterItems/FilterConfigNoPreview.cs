/*
 * Configuration control for filters that have no preview. The filtered panel holds a fixed "No
 * preview available" label, and UpdatePreview only moves the call onto the control's thread and
 * then returns without drawing anything.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using BranelorFilterLib;

namespace Branelor.CMOS.Filter.BuiltInFilterItems
{
    public class FilterConfigNoPreview : FilterConfig
    {
        private delegate void DelegateUpdatePreview(IFilter filter);

        private System.ComponentModel.IContainer components;

        public FilterConfigNoPreview(IFilterItemMeta meta, List<Parameter> parameters)
            : base(meta, parameters)
        {
            // The base constructor has already built the layout; this only creates the container
            // released in Dispose.
            InitializeComponent();
            pFiltered.Controls.Add(new Label { Text = "No preview available", Margin = new Padding(5), Dock = DockStyle.Fill });
        }

        public override void UpdatePreview(IFilter filter)
        {
            // WinForms controls must be touched on the thread that created them, so calls from
            // other threads are marshalled there first.
            if (InvokeRequired)
            {
                Invoke(new DelegateUpdatePreview(UpdatePreview), filter);
                return;
            }
        }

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
            components = new System.ComponentModel.Container();
        }
    }
}
