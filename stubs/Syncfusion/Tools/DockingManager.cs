// Stand-in for the commercial Syncfusion WinForms library (not served by any registry here): the docking
// manager, which docks tool views into a host control side by side or as tabs, written from the callers in
// 001_CMOSMEATools only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Tools
{
    /// <summary>
    /// Where a control is docked: at a side of (or filling) its host, or as a tab beside another docked control.
    /// </summary>
    public enum DockingStyle
    {
        /// <summary>Along the top edge.</summary>
        Top,
        /// <summary>Along the bottom edge.</summary>
        Bottom,
        /// <summary>Along the left edge.</summary>
        Left,
        /// <summary>Along the right edge.</summary>
        Right,
        /// <summary>Filling the space the other panes leave.</summary>
        Fill,
        /// <summary>As a tab in the pane of the host control.</summary>
        Tabbed,
    }

    /// <summary>
    /// Where the user may drag a docked control. The stand-in offers no dragging, so these are kept only.
    /// </summary>
    [Flags]
    public enum DockAbility
    {
        /// <summary>Nowhere.</summary>
        None = 0,
        /// <summary>To the top edge.</summary>
        Top = 1,
        /// <summary>To the bottom edge.</summary>
        Bottom = 2,
        /// <summary>To the left edge.</summary>
        Left = 4,
        /// <summary>To the right edge.</summary>
        Right = 8,
        /// <summary>Into the fill area.</summary>
        Fill = 16,
        /// <summary>Into a tab group.</summary>
        TabbedDocument = 32,
        /// <summary>Anywhere.</summary>
        All = Top | Bottom | Left | Right | Fill | TabbedDocument,
    }

    /// <summary>
    /// Where the tabs of a pane with several controls are.
    /// </summary>
    public enum DockTabAlignmentStyle
    {
        /// <summary>Above the controls.</summary>
        Top,
        /// <summary>Below the controls.</summary>
        Bottom,
        /// <summary>Left of the controls.</summary>
        Left,
        /// <summary>Right of the controls.</summary>
        Right,
    }

    /// <summary>
    /// Docks controls into a host: each DockControl call with a side puts the control in a new pane
    /// at that side of the host (the first pane of a host fills it, since there is nothing else to
    /// fill it); a Tabbed call adds the control as a tab to the pane of the given docked control.
    /// A pane with one control shows it alone, a pane with several shows tabs labelled with the
    /// dock labels in DockTabFont.
    /// </summary>
    public class DockingManager : Component, ISupportInitialize
    {
        private readonly Dictionary<Control, DockInfo> infos = new Dictionary<Control, DockInfo>();
        private readonly List<DockPane> panes = new List<DockPane>();
        private DockTabAlignmentStyle dockTabAlignment = DockTabAlignmentStyle.Bottom;
        private bool showCaption = true;
        private Font dockTabFont = Control.DefaultFont;

        /// <summary>
        /// Creates a manager.
        /// </summary>
        public DockingManager()
        {
        }

        /// <summary>
        /// Creates a manager owned by <paramref name="container"/>.
        /// </summary>
        public DockingManager(IContainer container) : this()
        {
            container?.Add(this);
        }

        /// <summary>
        /// The default host: DockControl docks into it when the given host is not a docked control.
        /// Optional, since DockControl takes the host.
        /// </summary>
        public Control HostControl { get; set; }

        /// <summary>
        /// Where the tabs of panes with several controls are.
        /// </summary>
        public DockTabAlignmentStyle DockTabAlignment
        {
            get { return dockTabAlignment; }
            set
            {
                dockTabAlignment = value;
                UpdatePanes();
            }
        }

        /// <summary>
        /// Whether each pane shows a caption bar with the label of its active control.
        /// </summary>
        public bool ShowCaption
        {
            get { return showCaption; }
            set
            {
                showCaption = value;
                UpdatePanes();
            }
        }

        /// <summary>
        /// The font of the tab labels.
        /// </summary>
        public Font DockTabFont
        {
            get { return dockTabFont; }
            set
            {
                dockTabFont = value ?? Control.DefaultFont;
                UpdatePanes();
            }
        }

        /// <summary>
        /// Kept for designer code; the manager needs no initialization phase.
        /// </summary>
        void ISupportInitialize.BeginInit()
        {
        }

        /// <summary>
        /// Kept for designer code; the manager needs no initialization phase.
        /// </summary>
        void ISupportInitialize.EndInit()
        {
        }

        /// <summary>
        /// Lets <paramref name="control"/> be docked, or takes it out of its pane when false.
        /// </summary>
        public void SetEnableDocking(Control control, bool enable)
        {
            DockInfo info = GetInfo(control);
            info.EnableDocking = enable;
            if (!enable)
            {
                Detach(control, info);
            }
        }

        /// <summary>
        /// Where the user may drag <paramref name="control"/> outside its host; kept only.
        /// </summary>
        public void SetOuterDockAbility(Control control, DockAbility dockAbility)
        {
            GetInfo(control).OuterDockAbility = dockAbility;
        }

        /// <summary>
        /// Where the user may drag <paramref name="control"/> within its host; kept only.
        /// </summary>
        public void SetDockAbility(Control control, DockAbility dockAbility)
        {
            GetInfo(control).DockAbility = dockAbility;
        }

        /// <summary>
        /// The label of <paramref name="control"/> on its tab and caption.
        /// </summary>
        public void SetDockLabel(Control control, string label)
        {
            DockInfo info = GetInfo(control);
            info.Label = label;
            info.Pane?.UpdateLayout();
        }

        /// <summary>
        /// Whether the pane of <paramref name="control"/> offers a close button. Stand-in panes have
        /// none (as if always false), so the value is kept only.
        /// </summary>
        public void SetCloseButtonVisibility(Control control, bool visible)
        {
            GetInfo(control).CloseButtonVisible = visible;
        }

        /// <summary>
        /// Docks <paramref name="control"/>: with Tabbed as a tab in the pane of the docked control
        /// <paramref name="host"/>; otherwise in a new pane at that side of <paramref name="host"/>
        /// (of the docked control's container if <paramref name="host"/> is docked itself),
        /// <paramref name="size"/> pixels wide (Left/Right) or high (Top/Bottom). The first pane
        /// in a container fills it. Docking enables docking for the control.
        /// </summary>
        public void DockControl(Control control, Control host, DockingStyle style, int size)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }
            host = host ?? HostControl;
            if (host == null)
            {
                throw new ArgumentNullException(nameof(host));
            }

            DockInfo info = GetInfo(control);
            info.EnableDocking = true;
            Detach(control, info);

            DockInfo hostInfo;
            Control container = host;
            if (infos.TryGetValue(host, out hostInfo) && hostInfo.Pane != null)
            {
                if (style == DockingStyle.Tabbed)
                {
                    info.Pane = hostInfo.Pane;
                    hostInfo.Pane.Add(control);
                    return;
                }
                container = hostInfo.Pane.Parent;
            }

            DockPane pane = new DockPane(this);
            bool first = !panes.Exists(x => x.Parent == container);
            pane.Dock = first ? DockStyle.Fill : ToDockStyle(style);
            if (style == DockingStyle.Left || style == DockingStyle.Right)
            {
                pane.Width = size;
            }
            else if (style == DockingStyle.Top || style == DockingStyle.Bottom)
            {
                pane.Height = size;
            }
            panes.Add(pane);
            info.Pane = pane;
            pane.Add(control);
            container.Controls.Add(pane);
            // Docking is laid out from the back of the z-order, so filling panes go to the front
            // and take what the side panes leave.
            foreach (DockPane other in panes)
            {
                if (other.Parent == container && other.Dock == DockStyle.Fill)
                {
                    other.BringToFront();
                }
            }
        }

        /// <summary>
        /// Shows <paramref name="control"/> in its pane (selects its tab); false if it is not docked.
        /// </summary>
        public bool ActivateControl(Control control)
        {
            DockInfo info;
            if (control == null || !infos.TryGetValue(control, out info) || info.Pane == null)
            {
                return false;
            }
            info.Pane.Activate(control);
            return true;
        }

        /// <summary>
        /// The label of <paramref name="control"/>: the dock label, else its Text, else its Name.
        /// </summary>
        internal string LabelOf(Control control)
        {
            DockInfo info;
            if (infos.TryGetValue(control, out info) && info.Label != null)
            {
                return info.Label;
            }
            return string.IsNullOrEmpty(control.Text) ? control.Name : control.Text;
        }

        private DockInfo GetInfo(Control control)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }
            DockInfo info;
            if (!infos.TryGetValue(control, out info))
            {
                info = new DockInfo();
                infos.Add(control, info);
            }
            return info;
        }

        private void Detach(Control control, DockInfo info)
        {
            DockPane pane = info.Pane;
            if (pane == null)
            {
                return;
            }
            info.Pane = null;
            pane.Remove(control);
            if (pane.IsEmpty)
            {
                panes.Remove(pane);
                pane.Parent?.Controls.Remove(pane);
                pane.Dispose();
            }
        }

        private void UpdatePanes()
        {
            foreach (DockPane pane in panes)
            {
                pane.UpdateLayout();
            }
        }

        private static DockStyle ToDockStyle(DockingStyle style)
        {
            switch (style)
            {
                case DockingStyle.Top:
                    return DockStyle.Top;
                case DockingStyle.Bottom:
                    return DockStyle.Bottom;
                case DockingStyle.Left:
                    return DockStyle.Left;
                case DockingStyle.Right:
                    return DockStyle.Right;
                default:
                    return DockStyle.Fill;
            }
        }

        private static TabAlignment ToTabAlignment(DockTabAlignmentStyle style)
        {
            switch (style)
            {
                case DockTabAlignmentStyle.Top:
                    return TabAlignment.Top;
                case DockTabAlignmentStyle.Left:
                    return TabAlignment.Left;
                case DockTabAlignmentStyle.Right:
                    return TabAlignment.Right;
                default:
                    return TabAlignment.Bottom;
            }
        }

        /// <summary>
        /// What the manager knows about one control.
        /// </summary>
        private sealed class DockInfo
        {
            public string Label;
            public bool EnableDocking;
            public DockAbility DockAbility = DockAbility.All;
            public DockAbility OuterDockAbility = DockAbility.All;
            public bool CloseButtonVisible = true;
            public DockPane Pane;
        }

        /// <summary>
        /// One docked area: a caption bar and either its single control or tabs with its controls.
        /// </summary>
        private sealed class DockPane : Panel
        {
            private readonly DockingManager manager;
            private readonly List<Control> members = new List<Control>();
            private readonly Label caption;
            private TabControl tabs;
            private Control active;

            public DockPane(DockingManager manager)
            {
                this.manager = manager;
                caption = new Label();
                caption.Dock = DockStyle.Top;
                caption.Height = manager.DockTabFont.Height + 6;
                caption.TextAlign = ContentAlignment.MiddleLeft;
                caption.BackColor = SystemColors.ActiveCaption;
                caption.ForeColor = SystemColors.ActiveCaptionText;
                Controls.Add(caption);
            }

            public bool IsEmpty
            {
                get { return members.Count == 0; }
            }

            public void Add(Control control)
            {
                members.Add(control);
                if (active == null)
                {
                    active = control;
                }
                UpdateLayout();
            }

            public void Remove(Control control)
            {
                members.Remove(control);
                control.Parent?.Controls.Remove(control);
                if (active == control)
                {
                    active = members.Count > 0 ? members[0] : null;
                }
                UpdateLayout();
            }

            public void Activate(Control control)
            {
                active = control;
                if (tabs != null)
                {
                    foreach (TabPage page in tabs.TabPages)
                    {
                        if (page.Controls.Contains(control))
                        {
                            tabs.SelectedTab = page;
                        }
                    }
                }
                UpdateCaption();
            }

            /// <summary>
            /// Shows the single control alone, or all controls on tabs in their order.
            /// </summary>
            public void UpdateLayout()
            {
                SuspendLayout();
                if (members.Count <= 1)
                {
                    if (tabs != null)
                    {
                        Controls.Remove(tabs);
                        foreach (TabPage page in tabs.TabPages)
                        {
                            page.Controls.Clear();
                        }
                        tabs.Dispose();
                        tabs = null;
                    }
                    if (members.Count == 1 && members[0].Parent != this)
                    {
                        members[0].Dock = DockStyle.Fill;
                        Controls.Add(members[0]);
                        members[0].BringToFront();
                    }
                }
                else
                {
                    if (tabs == null)
                    {
                        tabs = new TabControl();
                        tabs.Dock = DockStyle.Fill;
                        tabs.DrawMode = TabDrawMode.OwnerDrawFixed;
                        tabs.SizeMode = TabSizeMode.Fixed;
                        tabs.DrawItem += OnDrawTab;
                        tabs.SelectedIndexChanged += (sender, e) =>
                        {
                            if (tabs != null && tabs.SelectedTab != null && tabs.SelectedTab.Controls.Count > 0)
                            {
                                active = tabs.SelectedTab.Controls[0];
                                UpdateCaption();
                            }
                        };
                        Controls.Add(tabs);
                        tabs.BringToFront();
                    }
                    for (int i = 0; i < members.Count; i++)
                    {
                        Control member = members[i];
                        TabPage page = i < tabs.TabPages.Count ? tabs.TabPages[i] : null;
                        if (page == null)
                        {
                            page = new TabPage();
                            tabs.TabPages.Add(page);
                        }
                        if (member.Parent != page)
                        {
                            page.Controls.Clear();
                            member.Dock = DockStyle.Fill;
                            page.Controls.Add(member);
                        }
                        page.Text = manager.LabelOf(member);
                    }
                    while (tabs.TabPages.Count > members.Count)
                    {
                        tabs.TabPages.RemoveAt(tabs.TabPages.Count - 1);
                    }
                    tabs.Alignment = ToTabAlignment(manager.DockTabAlignment);
                    tabs.ItemSize = TabItemSize();
                    if (active != null)
                    {
                        Activate(active);
                    }
                    tabs.Invalidate();
                }
                caption.Visible = manager.ShowCaption;
                caption.Font = manager.DockTabFont;
                UpdateCaption();
                ResumeLayout(true);
            }

            private void UpdateCaption()
            {
                caption.Text = active != null ? manager.LabelOf(active) : "";
            }

            /// <summary>
            /// Tabs as wide as the widest label in DockTabFont.
            /// </summary>
            private Size TabItemSize()
            {
                int width = 40;
                foreach (Control member in members)
                {
                    width = Math.Max(width, TextRenderer.MeasureText(manager.LabelOf(member), manager.DockTabFont).Width + 16);
                }
                return new Size(width, manager.DockTabFont.Height + 8);
            }

            private void OnDrawTab(object sender, DrawItemEventArgs e)
            {
                if (e.Index < 0 || e.Index >= tabs.TabPages.Count)
                {
                    return;
                }
                bool selected = e.Index == tabs.SelectedIndex;
                using (SolidBrush back = new SolidBrush(selected ? SystemColors.Window : SystemColors.Control))
                {
                    e.Graphics.FillRectangle(back, e.Bounds);
                }
                using (StringFormat format = DrawingTools.CreateFormat(StringAlignment.Center, StringAlignment.Center, StringTrimming.EllipsisCharacter, false))
                {
                    e.Graphics.DrawString(tabs.TabPages[e.Index].Text, manager.DockTabFont, SystemBrushes.ControlText, e.Bounds, format);
                }
            }
        }
    }
}
