/*
 * Declares the view event callback signature and the event kinds it reports: selection, menu and
 * clear.
 */
using System.Windows.Forms;

namespace VideoWall.Server
{
	//*****************************************************
	//* event delegates
	internal delegate void ViewEventDelegate(object sender , ViewEventArgs args);

	//*****************************************************
	//* ViewEvent Enumeration
	internal enum ViewEventType
	{
		Selected ,
		Menu ,
		Clear
	}
}
