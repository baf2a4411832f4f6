namespace VideoWall.Web.Quorum
{
    public partial class MPDMaster
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm MainForm;
        protected global::System.Web.UI.WebControls.Image PageHeader;
        protected global::System.Web.UI.WebControls.Panel SideMenu;
        protected global::System.Web.UI.WebControls.HyperLink Setup;
        protected global::System.Web.UI.WebControls.HyperLink Codec;
        protected global::System.Web.UI.WebControls.HyperLink Live;
        protected global::System.Web.UI.WebControls.HyperLink Status;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder SideSubMenu;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder MainContent;
    }
}
