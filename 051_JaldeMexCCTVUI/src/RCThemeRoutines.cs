using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace JaldeMex.CCTV.UI
{
	/// <summary>
	/// Uxtheme.dll routines
	/// These functions are used to APPEARANCE Render the Dotnet
	/// Controls with XP Look
	/// </summary>
    internal sealed class RCThemeRoutines
	{
		// UXTHEME.DLL Wrapper
		// 
		[DllImport ("uxtheme.dll")] 
		public static extern int IsThemeActive();

		[DllImport ("uxtheme.dll")] 
		public static extern IntPtr OpenThemeData(IntPtr hWnd, [MarshalAs(UnmanagedType.LPTStr)] string classList);

		[DllImport ("uxtheme.dll")] 
		public static extern void CloseThemeData(IntPtr hTheme);

		[DllImport ("uxtheme.dll")] 
		public static extern void DrawThemeBackground(IntPtr hTheme, IntPtr hDC, Int32 partId, Int32 stateId, ref RECT rect, ref RECT clipRect);

		[DllImport ("uxtheme.dll")] 
		public static extern void DrawThemeEdge(IntPtr hTheme, IntPtr hDC, Int32 partId, Int32 stateId, ref RECT destRect, UInt32 edge, UInt32 flags, ref RECT contentRect);

		[DllImport ("uxtheme.dll")] 
		public static extern void DrawThemeIcon(IntPtr hTheme, IntPtr hDC, Int32 partId, Int32 stateId, ref RECT rect, IntPtr hIml, Int32 imageIndex);

		[DllImport ("uxtheme.dll")] 
		public static extern void DrawThemeText(IntPtr hTheme, IntPtr hDC, Int32 partId, Int32 stateId, [MarshalAs(UnmanagedType.LPTStr)] string text, Int32 charCount, UInt32 textFlags, UInt32 textFlags2, ref RECT rect);

		[DllImport ("uxtheme.dll")] 
		public static extern void DrawThemeParentBackground(IntPtr hWnd, IntPtr hDC, ref RECT rect);

		[DllImport ("uxtheme.dll")] 
		public static extern void SetWindowTheme(IntPtr hWnd, string subAppName, string subIdList);
	}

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

    /// <summary>
    /// Uses the default string comparer, so keys are case-sensitive. Add with an existing key
    /// throws ArgumentException.
    /// </summary>
    internal sealed class ListViewItemTable : Dictionary<string, System.Windows.Forms.ListViewItem>
    { }
}
