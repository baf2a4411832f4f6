/*
 * The handler signature for command events carrying RCCommandItemArgs.
 */
namespace JaldeMex.CCTV.UI
{
    public delegate void RCCommandItemHandler(object sender, RCCommandItemArgs args);
}
