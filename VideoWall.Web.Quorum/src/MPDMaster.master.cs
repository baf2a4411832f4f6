using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web;
using System.Web.Security;
using System.Web.UI.HtmlControls;

namespace VideoWall.Web.Quorum
{
    public partial class MPDMaster : MasterPage
    {
        public HtmlForm PageForm
        {
            get { return this.MainForm; }
        }

        protected void Page_Init(object sender, EventArgs e)
        {
            // The master's ID is fixed, which keeps the client IDs generated for controls nested
            // under it predictable. Set before the posted data is matched to the controls by
            // those IDs (Mono keeps a naming table that a later change of ID leaves stale).
            this.ID = "id_";
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // make sure everything is correct....
            foreach (Control ctrl in SideMenu.Controls)
            {
                if (ctrl is HyperLink)
                {
                    HyperLink link = ctrl as HyperLink;
                    // The menu link whose text matches the page title, ignoring case and
                    // surrounding spaces, is marked selected and made non-clickable. This
                    // comparison must run before the brand suffix is appended to Page.Title below,
                    // or nothing would match.
                    if (link.Text.Trim().ToLower() == Page.Title.Trim().ToLower())
                    {
                        link.Attributes["OnClick"] = "return false;";
                        link.CssClass = "selected";
                    }
                    else
                    {
                        link.CssClass = "unselected";
                    }
                }

            }

            // Select the image based on it's type...
            string type = MPDServer.Settings.GetValue("ProductType", "wall");
            // A ProductType other than "wall" or "display" leaves both the title and the header
            // image unchanged.
            switch (type.ToLowerInvariant())
            {
                case "wall":
                    Page.Title += " | " + Galvoza.Branding.BrandingManager.GetManager().CurrentBrand.GetString("WallAppName");
                    PageHeader.ImageUrl = "Res.ashx?Name=WebWallHeader";
                    break;
                case "display":
                    Page.Title += " | " + Galvoza.Branding.BrandingManager.GetManager().CurrentBrand.GetString("DisplayAppName");
                    PageHeader.ImageUrl = "Res.ashx?Name=WebDisplayHeader";
                    break;
            }
         }
    }
}
