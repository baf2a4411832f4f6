namespace VideoWall.Web.Quorum
{
    public partial class Status
    {
        protected global::System.Web.UI.WebControls.Table InformationTable;
        protected global::System.Web.UI.WebControls.Table SystemModules;
    }
}
