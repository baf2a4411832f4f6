using System;
using System.Drawing;
using System.Windows.Forms;

namespace JaldeMex.CCTV.UI
{
	/// <summary>
	/// A top-down list of controls that can stretch its items to its own width and highlight the
	/// item that holds the focus.
	/// </summary>
	public class RCFlowList : FlowLayoutPanel
	{
		private bool m_expandItems;
		private bool m_highlightList;
		private Color m_highlightColor = Color.Empty;

		public RCFlowList()
		{
			FlowDirection = FlowDirection.TopDown;
			WrapContents = false;
			AutoScroll = true;
		}

		/// <summary>
		/// Stretches every item to the list's client width.
		/// </summary>
		public bool ExpandItems
		{
			get { return m_expandItems; }
			set { m_expandItems = value; PerformLayout(); }
		}

		/// <summary>
		/// Paints the item holding the focus in HightLightColor.
		/// </summary>
		public bool HighlightList
		{
			get { return m_highlightList; }
			set { m_highlightList = value; }
		}

		public Color HightLightColor
		{
			get { return m_highlightColor; }
			set { m_highlightColor = value; }
		}

		protected override void OnControlAdded(ControlEventArgs e)
		{
			e.Control.Enter += new EventHandler(OnItemEnter);
			e.Control.Leave += new EventHandler(OnItemLeave);
			base.OnControlAdded(e);
		}

		protected override void OnControlRemoved(ControlEventArgs e)
		{
			e.Control.Enter -= new EventHandler(OnItemEnter);
			e.Control.Leave -= new EventHandler(OnItemLeave);
			base.OnControlRemoved(e);
		}

		protected override void OnLayout(LayoutEventArgs levent)
		{
			if (m_expandItems)
			{
				int width = ClientSize.Width - Padding.Horizontal;
				foreach (Control item in Controls)
					item.Width = Math.Max(0, width - item.Margin.Horizontal);
			}
			base.OnLayout(levent);
		}

		private void OnItemEnter(object sender, EventArgs e)
		{
			if (m_highlightList && !m_highlightColor.IsEmpty)
				((Control)sender).BackColor = m_highlightColor;
		}

		private void OnItemLeave(object sender, EventArgs e)
		{
			if (m_highlightList)
				((Control)sender).ResetBackColor();
		}
	}
}
