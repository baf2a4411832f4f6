/*
 * HTTP handler that passes the whole request context to the current brand, which answers with its
 * web icon when the query string has Type=Icon and with its web image otherwise.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace VideoWall.Web.Quorum
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class Res : IHttpHandler
    {
        public static Galvoza.Branding.Brand Brand
        {
            get { return Galvoza.Branding.BrandingManager.GetManager().CurrentBrand; }
        }

        public void ProcessRequest(HttpContext context)
        {
            string type = context.Request.QueryString["Type"];
            // Exact, case-sensitive match: "icon" or a missing Type falls through to the image.
            if (type == "Icon")
            {
                 Brand.GetWebIcon(context);
                 return;
            }

            Brand.GetWebImage(context);
        }

        public bool IsReusable
        {
            get
            {
                return true;
            }
        }
    }
}
