/*
 * Hosts views as child controls of a layout panel and switches among a fixed set of named layouts
 * supplied at construction. SetLayout looks up the stored layout by name and assigns its layout to
 * the panel's ControlLayout. Spot reads and writes the spot of the current layout, then relays the
 * panel. In Static mode, SetView and SetLayout do nothing.
 */
using System.Windows.Forms;
using System.Collections.Generic;

using JaldeMex.CCTV.Layout;

namespace JaldeMex.CCTV.UI
{
    public class RCMultiViewPort : RCLayoutPanel, IRCViewPort
	{
		private string m_default;

		private RCViewPortMode m_mode;

		private VPLayout m_curLayout;
		/// <summary>
		/// Keyed by VPLayout.Name. Dictionary.Add makes the constructor throw if two layouts share
		/// a name.
		/// </summary>
		private Dictionary<string, VPLayout> m_layouts = new Dictionary<string, VPLayout>();

		public RCMultiViewPort(string def, VPLayout[] layouts)
		{
			m_default = def;

			m_mode = RCViewPortMode.Dynamic;

			foreach (VPLayout vp in layouts)
			{
				m_layouts.Add(vp.Name, vp);
			}
		}

		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad(e);
		}

		#region IRCViewPort Members
		public string DefaultType
		{
			get
			{
				return m_default;
			}
		}

		/// <summary>
		/// ViewCount counts the child controls present, while ViewTotal and Views use the panel's
		/// Count.
		/// </summary>
		public int ViewCount
		{
			get
			{
				return Controls.Count;
			}
		}

		public int ViewTotal
		{
			get
			{
				return Count;
			}
		}

		public IRCView[] Views
		{
			get
			{
				IRCView[] ret = new IRCView[Count];
				for (int i = 0; i < Count; ++i)
				{
					// A slot whose control is not an IRCView comes back as null.
					ret[i] = ControlAt(i) as IRCView;
				}

				return ret;
			}
		}

		public VPLayout[] Layouts
		{
			get
			{
				VPLayout[] layouts = new VPLayout[m_layouts.Count];
				m_layouts.Values.CopyTo(layouts, 0);

				return layouts;
			}
		}

		public void SetView(int index, IRCView view)
		{
			// A view that is not a Control is ignored, as is any call in Static mode.
			if (m_mode != RCViewPortMode.Static && view is Control)
			{
				SuspendLayout();
				Control ctrl = view as Control;
				Insert(ctrl, index, true);
				ctrl.Dock = DockStyle.None;
				ResumeLayout();
			}
		}

		public IRCView GetView(int index)
		{
			return ControlAt(index) as IRCView;
		}

		public void SetLayout(VPLayout layout)
		{
			if (m_mode != RCViewPortMode.Static && m_layouts.ContainsKey(layout.Name))
			{
				// The stored instance is used rather than the argument, so the reference check
				// below skips reassignment when the same name is set again.
				VPLayout l = m_layouts[layout.Name];

				if (m_curLayout != l)
				{
					m_curLayout = l;
					ControlLayout = m_curLayout.Layout;
				}
			}
		}

		public VPLayout GetLayout()
		{
			return m_curLayout;
		}

		public RCViewPortMode Mode
		{
			get
			{
				return m_mode;
			}
			set
			{
				m_mode = value;
			}
		}

		public int Spot
		{
			get
			{
				// Spot needs a current layout; m_curLayout stays unset until SetLayout first
				// succeeds.
				return m_curLayout.Layout.Spot;
			}
			set
			{
				m_curLayout.Layout.Spot = value;
				UpdateLayout();
			}
		}

		event ControlEventHandler IRCViewPort.ControlRemoved
		{
			add
			{
				this.ControlRemoved += value;
			}
			remove
			{
				this.ControlRemoved -= value;
			}
		}

		event System.EventHandler IRCViewPort.LayoutChanged
		{
			add
			{
				base.LayoutChanged += value;
			}
			remove
			{
				base.LayoutChanged -= value;
			}
		}

		#endregion
	}
}
