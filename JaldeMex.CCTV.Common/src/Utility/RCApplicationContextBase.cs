using System.Windows.Forms;

namespace JaldeMex.CCTV.Utility
{
    /// <summary>
    /// Base of the application contexts that run the suite's programs.
    /// </summary>
    public class RCApplicationContextBase : ApplicationContext
    {
    }
}
