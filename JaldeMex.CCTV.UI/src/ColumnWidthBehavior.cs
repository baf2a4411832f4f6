/*
 * Width modes for list columns: Normal, MaintainPercent or Fill.
 */
namespace JaldeMex.CCTV.UI
{
    public enum ColumnWidthBehavior
    {
        Normal, MaintainPercent, Fill
    }
}
