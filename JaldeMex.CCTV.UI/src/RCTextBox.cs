using System;

namespace JaldeMex.CCTV.UI
{
	/// <summary>
	/// Inline cell editor. RCLoad copies the sub-item's text into the box, and RCUnload writes the
	/// edited text back.
	/// </summary>
	internal class RCTextBox : System.Windows.Forms.TextBox, IRCEmbeddedControl
	{
		//
		//	Required Private Members
		//
		private System.ComponentModel.Container components = null;
		protected RCItem m_item;
		protected RCSubItem m_subItem;
		protected RCControlList m_Parent;

		public RCTextBox()
		{
			InitializeComponent();
		}
		
		protected override void Dispose(bool disposing)
		{
			if ( disposing && components != null )
				components.Dispose();

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(RCTextBox_KeyPress);
			this.ResumeLayout( false );
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs pe)
		{
			base.OnPaint (pe);
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus (e);
		}

		#region IRCEmbeddedControl Members

		public RCItem Item
		{
			get
			{
				return m_item;
			}
			set
			{
				m_item = value;
			}
		}

		public RCSubItem SubItem
		{
			get
			{
				return m_subItem;
			}
			set
			{
				m_subItem = value;
			}
		}

		public RCControlList ListControl
		{
			get
			{
				return m_Parent;
			}
			set
			{
				m_Parent = value;
			}
		}

		public string RCReturnText()
		{
			return this.Text;
		}

		/// <summary>
		/// subItem must not be null because its Text is read here. The border is removed and
		/// AutoSize is turned off so the list can size the box to the cell. This always returns
		/// true.
		/// </summary>
		public bool RCLoad(RCItem item, RCSubItem subItem, RCControlList listctrl)
		{
			this.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.AutoSize = false;

			m_item = item;
			m_subItem = subItem;
			m_Parent = listctrl;
			this.Text = subItem.Text;
			return true;
		}

		/// <summary>
		/// RCLoad must run first. Otherwise m_subItem is null and this throws
		/// NullReferenceException.
		/// </summary>
		public void RCUnload()
		{
			m_subItem.Text = this.Text;
		}
		#endregion

		private void RCTextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
		
		}
	}
}
