/*
 * The handler signature for cancelable container list view events.
 */
using System.Windows.Forms;

namespace JaldeMex.CCTV.UI
{
    public delegate void RCContainerListViewCancelEventHandler(object sender, RCContainerListViewCancelEventArgs e);

}
