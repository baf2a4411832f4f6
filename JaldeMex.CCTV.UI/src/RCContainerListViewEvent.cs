/*
 * The handler signature for container list view events carrying RCContainerListViewEventArgs.
 */
namespace JaldeMex.CCTV.UI
{
    public delegate void RCContainerListViewEventHandler(object sender, RCContainerListViewEventArgs e);

}
