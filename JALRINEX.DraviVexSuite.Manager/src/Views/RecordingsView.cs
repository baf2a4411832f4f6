using JALRINEX.DraviVexSuite.Manager.Controls;
using JaldeMex.CCTV.UI;

namespace JALRINEX.DraviVexSuite.Manager.Views
{
    /// <summary>
    /// The recordings page as a view the main window docks.
    /// </summary>
    public class RecordingsView : RecordManage
    {
        private const string VIEW_TYPE = "PelviVel.Views.Type.Custom.Recordings";

        public static void Register()
        {
            RCViewController.GetInstance().RegisterViewType(VIEW_TYPE, typeof(RecordingsView), true);
        }

        public override string ViewType
        {
            get { return VIEW_TYPE; }
        }
    }
}
