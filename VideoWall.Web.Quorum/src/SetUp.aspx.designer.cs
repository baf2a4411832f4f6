namespace VideoWall.Web.Quorum
{
    public partial class SetUp
    {
        protected global::System.Web.UI.WebControls.Table LayoutTable;
        protected global::System.Web.UI.WebControls.DropDownList DeviceList;
        protected global::System.Web.UI.WebControls.Button DisconnectButton;
        protected global::System.Web.UI.WebControls.Image ViewImage;
    }
}
