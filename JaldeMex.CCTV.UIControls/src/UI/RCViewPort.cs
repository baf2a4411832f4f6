/*
 * A panel that hosts at most one view as a docked child control and reports a single layout
 * through IRCViewPort. SetView and GetView act only on index 0. Other indexes are ignored or
 * return null. SetLayout raises LayoutChanged, and GetLayout returns the single one-up layout set
 * in the constructor.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Imaging;

using JaldeMex.CCTV;
using JaldeMex.CCTV.Layout;

namespace JaldeMex.CCTV.UI
{
    public class RCViewPort : Panel, IRCViewPort
    {
        private string m_default;
        private RCViewPortMode m_mode;

        private IRCView m_view;

        private VPLayout m_curLayout;

        public RCViewPort()
            : this("PelviVel.Views.Type.Unknown")
        {
        }

        public RCViewPort(string def)
        {
            m_default = def;
            m_mode = RCViewPortMode.Static;
            m_curLayout = new VPLayout("Single", RCLayouts.OneUp);
        }

        #region IRCViewPort interface implementation

        public string DefaultType
        {
            get { return m_default; }
        }


        public RCViewPortMode Mode
        {
            get { return m_mode; }
            set { m_mode = value; }
        }

        public IRCView[] Views
        {
            get
            {
                // This is always a one-element array, and its element is null until SetView(0,
                // ...) is called.
                return (new IRCView[] { m_view });
            }
        }

        public void SetView(int index, IRCView view)
        {
            if (index == 0)
            {
                m_view = view;


                Control debugger = m_view as Control;
                // Clearing first keeps the panel to one child, so the new view replaces any
                // earlier one.
                Controls.Clear();
                Controls.Add(debugger);

                debugger.Dock = DockStyle.Fill;
                debugger.Show();
            }
        }

        public IRCView GetView(int index)
        {
            return (index == 0 ? m_view : null);
        }

        /// <summary>
        /// Counts child controls, so it is 0 before the first SetView and 1 after it.
        /// </summary>
        public int ViewCount { get { return Controls.Count; } }
        public int ViewTotal { get { return 1; } }


        public VPLayout[] Layouts
        {
            get
            {
                return new VPLayout[] { m_curLayout };
            }
        }

        public void SetLayout(VPLayout layout)
        {
            if (LayoutChanged != null)
                LayoutChanged(this, new EventArgs());
        }

        public VPLayout GetLayout()
        {
            return m_curLayout;
        }

        public event EventHandler LayoutChanged;

        public int Spot
        {
            get { return m_curLayout.Layout.Spot; }
            set { m_curLayout.Layout.Spot = value; }
        }
        #endregion

        /// <summary>
        /// Forwards the interface's ControlRemoved to the Panel's own event, so handlers also see
        /// the removal that SetView's Clear performs.
        /// </summary>
        event ControlEventHandler IRCViewPort.ControlRemoved
        {
            add { this.ControlRemoved += value; }
            remove { this.ControlRemoved -= value; }
        }
    }
}
