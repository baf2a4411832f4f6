/*
 * Page that shows every layout the server offers, lets the user pick one, and saves layout
 * options. Page_Load runs GetLayouts on each request. GetLayouts queries all layouts and the
 * current one, fills the option controls on the first load only, and rebuilds a grid of clickable
 * tiles with the current layout highlighted. Clicking a tile raises OnSetLayout, which sends that
 * layout to the server and reloads the page. The two Save handlers write settings through
 * MPDServer.Settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Web.UI.WebControls;

namespace VideoWall.Web.Quorum
{
    public partial class Layout : BasePage
    {
        /// <summary>
        /// Holds the pattern built for each tile during this request, in the order the tiles are
        /// shown.
        /// </summary>
        private List<LayoutPattern> m_patterns = new List<LayoutPattern>();

        private void GetLayouts()
        {
            string iconName = "Res.ashx?Name=WallBackground";
            MPDLayout[] layouts = null;
            MPDLayout layout = null;
            try
            {
                // Query the data
                layouts = MPDServer.Layout.GetLayouts();
                // Generate HTML to contain all of it
                
                // First -- query for the current layout
                layout = MPDServer.Layout.GetLayout();
            }
            catch (Exception err)
            {
                // Shown on the page, which has no layouts to draw then.
                LayoutError.Text = err.Message;
                return;
            }

            // On a postback the posted values stay, for the Save buttons to read.
            if (!IsPostBack)
            {
                // Get the "Keep aspect status"
                AspectRatioEnabled.Checked = layout.KeepAspect;
                AspectRatioDisabled.Checked = !layout.KeepAspect;

                // Get the global layout options
                IMPDSystem setting = MPDServer.Settings;
                // bool.Parse accepts "True" or "False" in any letter case, which is the form
                // OnSaveGlobal stores through bool.ToString().
                bool autoLayout = bool.Parse(setting.GetValue("AutomaticLayout", "false"));
                AutoLayoutEnabled.Checked = autoLayout;
                AutoLayoutDisabled.Checked = !autoLayout;

                // Defaults to 60 when unset; the text is shown as stored and is written back as
                // typed by OnSaveGlobal.
                string strTimeout = setting.GetValue("LayoutChangeTimeout", "60");
                AutoLayoutTimeout.Text = strTimeout;
            }

            // Go for it...
            ScreenLayoutTable.Rows.Clear();
            ScreenLayoutTable.BorderWidth = 0;
            ScreenLayoutTable.CellPadding = 0;
            ScreenLayoutTable.CellSpacing = 12;
            int index = 0;
            TableRow row = null;
            TableCell cell = null;
            Table child = null;
            foreach (MPDLayout wall in layouts)
            {
                // A new row starts every four tiles: indexes 0, 4 and 8 open rows, so six layouts
                // give a row of four and a row of two.
                if (index % 4 == 0)
                {
                    row = new TableRow();
                    ScreenLayoutTable.Rows.Add(row);
                }
                cell = new TableCell();
                child = new Table();
                child.BorderWidth = 0;
                child.CellPadding = 5;
                child.CellSpacing = 0;
                // The current layout is found by comparing serialised text; the matching tile gets
                // the selected icon and a gray background.
                if (wall.Serialise() == layout.Serialise())
                {
                    iconName = "Res.ashx?Name=WebWallSelected";
                    child.BackColor = Color.Gray;
                }
                else
                {
                    iconName = "Res.ashx?Name=WebWallNormal";
                }

                LayoutPattern pat = new LayoutPattern(iconName, iconName, 140, 105);
                // -1 goes where SetUp passes its selected monitor index, and OnSetLayout becomes
                // the tile's click handler.
                pat.PopulateTable(child, wall, -1, OnSetLayout);

                // add it to the table
                cell.Controls.Add(child);
                row.Cells.Add(cell);

                // keep count
                index++;

                // Keep track of these buggers
                m_patterns.Add(pat);
            }
        }
        
        private void SetLayout(int width, int height)
        {
            Response.Redirect(Request.Url.ToString());
        }

        /// <summary>
        /// Runs on every request, postbacks included, so the dynamically built tile buttons exist
        /// again when ASP.NET raises their click events after Load.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            GetLayouts();
        }

        protected void OnSetLayout(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            try
            {
                ImageButton button = sender as ImageButton;
                if (button != null)
                {
                    // The clicked button's CommandArgument is parsed back into a layout; any
                    // failure here or in SetLayout is ignored.
                    MPDLayout layout = new MPDLayout(button.CommandArgument);
                    AspectRatioEnabled.Checked = layout.KeepAspect;
                    MPDServer.Layout.SetLayout(layout);
                }
            }
            catch
            {
                // ignore
            }
            // Redirecting to the same URL turns the postback into a fresh GET, so GetLayouts runs
            // with IsPostBack false and reloads the options from the new state.
            Response.Redirect(Request.Url.ToString());
        }

        protected void OnAspectSave(object sender, EventArgs e)
        {
            IMPDSystem system = MPDServer.Settings;
            MPDLayout cur = null;

            // First -- query for the current layout
            try
            {
                cur = MPDServer.Layout.GetLayout();
            }
            catch (Exception err)
            {
                LayoutError.Text = err.Message;
                return;
            }

            // The setting is stored per layout name.
            string keepAspect = "ControlLayoutAspectRatio:" + cur.Name;
            // For a layout named "Quad" the key is "ControlLayoutAspectRatio:Quad" and the value
            // is "True" or "False".
            system.SetValue(keepAspect, AspectRatioEnabled.Checked.ToString());
        }

        protected void OnSaveGlobal(object sender, EventArgs e)
        {
            IMPDSystem system = MPDServer.Settings;
            system.SetValue("AutomaticLayout", AutoLayoutEnabled.Checked.ToString());
            system.SetValue("LayoutChangeTimeout", AutoLayoutTimeout.Text);
        }
    }
}
