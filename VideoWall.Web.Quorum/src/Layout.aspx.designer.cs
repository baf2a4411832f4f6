namespace VideoWall.Web.Quorum
{
    public partial class Layout
    {
        protected global::System.Web.UI.WebControls.Label LayoutError;
        protected global::System.Web.UI.WebControls.Table ScreenLayoutTable;
        protected global::System.Web.UI.WebControls.RadioButton AspectRatioEnabled;
        protected global::System.Web.UI.WebControls.RadioButton AspectRatioDisabled;
        protected global::System.Web.UI.WebControls.Button SaveAspect;
        protected global::System.Web.UI.WebControls.RadioButton AutoLayoutEnabled;
        protected global::System.Web.UI.WebControls.RadioButton AutoLayoutDisabled;
        protected global::System.Web.UI.WebControls.TextBox AutoLayoutTimeout;
        protected global::System.Web.UI.WebControls.Button SaveGlobal;
    }
}
