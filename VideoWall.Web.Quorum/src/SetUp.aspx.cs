/*
 * Page for working with the monitors of the current layout. Each load reads the selected monitor
 * index from session, draws the layout as clickable monitor buttons with that monitor marked, and
 * fills the device list on the first load only. A monitor click stores the new index in session.
 * Choosing a device connects it to that monitor, and the disconnect, spot and unspot handlers
 * reload the page with a redirect.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;

namespace VideoWall.Web.Quorum
{
    public partial class SetUp : BasePage
    {
        /// <summary>
        /// Session key that carries the selected monitor index between requests.
        /// </summary>
        private const string CURRENT_DEVICE = "selectedmonitor";
        private Dictionary<ImageButton, int> m_monitors = new Dictionary<ImageButton, int>();
        private LayoutPattern m_pattern;
        /// <summary>
        /// Stays 0 when the session holds no value.
        /// </summary>
        private int m_currentMonitor;

        private void SetupView(int index, TableCell cell)
        {
           
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Get the current view
            object savedVal = Session[CURRENT_DEVICE];
            if (savedVal != null)
            {
                m_currentMonitor = (int)savedVal;
            }

            // Create a new layout pattern based on our current layout
            m_pattern = new LayoutPattern("Res.ashx?Name=WebWallNormal", "Res.ashx?Name=WebWallSelected", 400, 300);
            // Rebuilt on every request before events run, so a postback click on a monitor button
            // can reach OnMonitorClick.
            m_pattern.PopulateTable(LayoutTable, CurrentLayout, m_currentMonitor, OnMonitorClick);

            if (IsPostBack == false)
            {
                // A blank first entry is the initial selection, so picking any real device changes
                // the selection.
                DeviceList.Items.Add("");
                foreach (MPDDevice dev in MPDServer.Devices.ListDevices())
                {
                    ListItem item = new ListItem(dev.Name, dev.DeviceID);
                    DeviceList.Items.Add(item);
                }
            }   
        }

        private void OnMonitorClick(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            ImageButton button = sender as ImageButton;
            if (button != null)
            {
                m_currentMonitor = m_pattern.SelectMonitor(button);
                Session[CURRENT_DEVICE] = m_currentMonitor;
            }
            else
            {
                // Not stored in session, so the next request falls back to the saved index.
                m_currentMonitor = -1;
            }
        }

        private int SelectedView
        {
            get { return this.m_currentMonitor; }
        }

        protected void OnDisconnect(object sender, EventArgs e)
        {
            try
            {
                MPDServer.Control.Disconnect(this.SelectedView);
            }
            catch
            {
                // Ignore
            }
            Response.Redirect(Request.Url.ToString());
        }

        protected void OnDeviceChanged(object sender, EventArgs e)
        {
            // With false the response is not ended, so the connect below still runs and the
            // redirect is sent afterwards.
            Response.Redirect(Request.Url.ToString(), false);
            // Ok, find the device related to the selected item and try to connect to the thing
            MPDDevice device = MPDServer.Devices.GetDeviceFromID(DeviceList.SelectedValue);
            if (device.IsValid == false) return;
            try
            {
                MPDServer.Control.Connect(SelectedView, device, true);
            }
            catch
            {
                // Ignore for the moment....
            }
        }

        protected void OnSpotClick(object sender, EventArgs e)
        {
            Response.Redirect(Request.Url.ToString(), false);
        }

        protected void OnUnspotClick(object sender, EventArgs e)
        {
            Response.Redirect(Request.Url.ToString(), false);
        }
    }
}
