/*
 * Draws tool strips with the system renderer but skips painting their border.
 */
using System.Windows.Forms;

namespace JaldeMex.CCTV.UI
{
    public class RCCustomToolStripSystemRenderer : ToolStripSystemRenderer
    {
        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            //nothing
        }   
    }
}
