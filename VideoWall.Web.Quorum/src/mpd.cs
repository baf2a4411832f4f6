/*
 * ASMX web service for driving the video wall. Each method forwards its arguments to one of the
 * MPDServer members Layout, Control or Ping and returns the result unchanged. Layouts can be set
 * from a grid size, from an explicit MPDLayout or by name, and read back singly or as a list.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Services;
using System.Xml.Serialization;

namespace VideoWall.Web.Quorum
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class MPD : System.Web.Services.WebService
    {
        /// <summary>
        /// Builds a new MPDLayout from the given size and passes it to the layout member.
        /// </summary>
        [WebMethod]
        public void SetLayout(System.Drawing.Size size)
        {
            MPDServer.Layout.SetLayout(new MPDLayout(size));
        }

        [WebMethod]
        public MPDLayout GetLayout()
        {
            return MPDServer.Layout.GetLayout();
        }

        /// <summary>
        /// The view index, device and persist flag are passed unchanged to Control.Connect.
        /// </summary>
        [WebMethod]
        public void Connect(int view, MPDDevice device, bool persist)
        {
            MPDServer.Control.Connect(view, device, persist);
        }

        [WebMethod]
        public MPDDevice GetCurrentDevice(int view)
        {
            return MPDServer.Layout.GetCurrentDevice(view);
        }

        [WebMethod]
        public void Disconnect(int view)
        {
            MPDServer.Control.Disconnect(view);
        }

        /// <summary>
        /// The snapshot bytes are returned as they are; SOAP carries a byte array as base64 text.
        /// </summary>
        [WebMethod]
        public byte[] GetSnapshot(int view)
        {
            return MPDServer.Layout.GetSnapshot(view);
        }

        [WebMethod]
        public void Ping()
        {
            MPDServer.Ping.Ping();
        }

        [WebMethod]
        public MPDStatus GetStatus(bool capture)
        {
            return MPDServer.Ping.GetStatus(capture);
        }

        [WebMethod]
        public void SetSpotView(int view)
        {
        }

        [WebMethod]
        public int GetSpotView()
        {
            return -1;
        }

        [WebMethod]
        public void SetLayoutExplicit(MPDLayout layout)
        {
            MPDServer.Layout.SetLayout(layout);
        }

	[WebMethod]
	public void SetLayoutByName(string name)
	{
	    MPDServer.Layout.SetLayout(name);
	}

	[WebMethod]
	public MPDLayout[] GetLayouts()
	{
	    return MPDServer.Layout.GetLayouts();
	}

    }
}
