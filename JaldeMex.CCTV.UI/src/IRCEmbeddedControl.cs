/*
 * The contract for controls embedded in RCControlList cells: they are bound to an item, subitem
 * and list, and they supply text.
 */
namespace JaldeMex.CCTV.UI
{
	using System;
	using System.Windows.Forms;

    public interface IRCEmbeddedControl
    {
        RCItem Item { get; set; }
        RCSubItem SubItem { get; set; }
        RCControlList ListControl { get; set; }

        String RCReturnText();
		System.Boolean RCLoad(RCItem item, RCSubItem subItem, RCControlList listctrl);
		void RCUnload();
    }
}
