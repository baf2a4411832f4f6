using System;
using System.Windows.Forms;

namespace JaldeMex.CCTV.UI
{

	/// <summary>
	/// Delegate for header's context menu event.
	/// </summary>
	public delegate void HeaderMenuEventHandler(object sender, MouseEventArgs e);

}
