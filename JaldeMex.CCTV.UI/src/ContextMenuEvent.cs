using System;
using System.Windows.Forms;

namespace JaldeMex.CCTV.UI
{
	/// <summary>
	/// Delegate for item's context menu event.
	/// </summary>
	public delegate void ContextMenuEventHandler(object sender, MouseEventArgs e);
}
