/*
 * Ways a control can be resized to fit its height, width or both.
 */
namespace JaldeMex.CCTV.UI
{
    public enum ControlResizeBehavior
    {
        None,
        HeightFit,
        HeightFitMaintainRatio,
        WidthFit,
        WidthFitMaintainRatio,
        BothFit
    }
}
