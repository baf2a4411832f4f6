using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;


namespace JaldeMex.CCTV.Layout {
    /// <summary>
    /// Lays out child controls in the regions of an RCLayout, one control per region (slot); a
    /// slot may be empty. While the layout's Spot names a filled slot, that control covers the
    /// whole panel.
    /// </summary>
    public class RCLayoutPanel : UserControl {
        private RCLayout m_layout;
        private Control[] m_slots = new Control[0];
        private Comparison<Control> m_comparison;

        /// <summary>
        /// Raised after a new ControlLayout has been applied.
        /// </summary>
        public event EventHandler LayoutChanged;

        ///////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Setting a layout keeps the present controls, packed into the first slots in the order
        /// of Comparison when one is set (equal controls keep their order). Controls left over
        /// when the new layout has fewer slots are removed from the panel.
        /// </summary>
        public RCLayout ControlLayout {
            get { return m_layout; }
            set {
                List<Control> kept = new List<Control>();
                foreach (Control c in m_slots) {
                    if (c != null)
                        kept.Add(c);
                }

                if (m_comparison != null)
                    kept = kept.OrderBy(c => c, Comparer<Control>.Create(m_comparison)).ToList();

                m_layout = value;
                m_slots = new Control[value == null ? 0 : value.Count];

                for (int i = 0; i < kept.Count; i++) {
                    if (i < m_slots.Length)
                        m_slots[i] = kept[i];
                    else
                        Controls.Remove(kept[i]);
                }

                UpdateLayout();

                if (LayoutChanged != null)
                    LayoutChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Orders the kept controls when the layout changes; null keeps the slot order.
        /// </summary>
        public Comparison<Control> Comparison {
            get { return m_comparison; }
            set { m_comparison = value; }
        }

        /// <summary>
        /// The number of slots in the current layout, 0 without one.
        /// </summary>
        public int Count {
            get { return m_slots.Length; }
        }

        /// <summary>
        /// The control in a slot, or null for an empty slot.
        /// </summary>
        public Control ControlAt(int index) {
            return m_slots[index];
        }

        /// <summary>
        /// Puts a control into a slot. With replace the slot's control is removed from the
        /// panel; otherwise the controls from the slot on move down one slot and the control
        /// pushed out of the last slot is removed. A control moved from another slot leaves
        /// that slot empty.
        /// </summary>
        public void Insert(Control control, int index, bool replace) {
            int old = Array.IndexOf(m_slots, control);
            if (old >= 0)
                m_slots[old] = null;

            if (replace) {
                if (m_slots[index] != null)
                    Controls.Remove(m_slots[index]);
            }
            else {
                Control last = m_slots[m_slots.Length - 1];
                if (last != null)
                    Controls.Remove(last);

                for (int i = m_slots.Length - 1; i > index; i--)
                    m_slots[i] = m_slots[i - 1];
            }

            m_slots[index] = control;
            if (!Controls.Contains(control))
                Controls.Add(control);

            UpdateLayout();
        }

        /// <summary>
        /// Removes the slot's control from the panel and leaves the slot empty.
        /// </summary>
        public void RemoveAt(int index) {
            Control c = m_slots[index];
            if (c != null) {
                Controls.Remove(c);
                UpdateLayout();
            }
        }

        /// <summary>
        /// Sizes every control to its region, scaled from layout units to the client area.
        /// </summary>
        public void UpdateLayout() {
            if (m_layout == null)
                return;

            Rectangle area = ClientRectangle;
            int spot = m_layout.Spot;
            bool spotted = (spot >= 0 && spot < m_slots.Length && m_slots[spot] != null);

            for (int i = 0; i < m_slots.Length; i++) {
                Control c = m_slots[i];
                if (c == null)
                    continue;

                if (spotted && i == spot) {
                    c.Bounds = area;
                    c.BringToFront();
                }
                else {
                    Rectangle r = m_layout.Regions[i];
                    c.Bounds = Rectangle.FromLTRB(
                        area.Left + r.Left * area.Width / m_layout.Width,
                        area.Top + r.Top * area.Height / m_layout.Height,
                        area.Left + r.Right * area.Width / m_layout.Width,
                        area.Top + r.Bottom * area.Height / m_layout.Height);
                }
            }
        }

        ///////////////////////////////////////////////////////////////////////

        /// <summary>
        /// A control taken out of the panel by any means leaves its slot empty.
        /// </summary>
        protected override void OnControlRemoved(ControlEventArgs e) {
            int i = Array.IndexOf(m_slots, e.Control);
            if (i >= 0)
                m_slots[i] = null;

            base.OnControlRemoved(e);
        }

        protected override void OnLayout(LayoutEventArgs e) {
            base.OnLayout(e);
            UpdateLayout();
        }
    }
}
