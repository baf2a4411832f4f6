/*
 * Status page with two tables rebuilt on every load: application version information and the
 * installed system modules. For the event-driven and Vidos modules it adds an Enabled/Disabled
 * radio pair, where only the Enabled radio carries the module name as its ID, followed by a Save
 * button. but_Save walks every module the server reports, looks up a radio by that module's name,
 * and starts or stops the module to match it. Each module row is built in its own try, so a
 * failing lookup hides that row without stopping the page.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace VideoWall.Web.Quorum
{
    public partial class Status : Page
    {
        /// <summary>
        /// Builds a two-cell body row: the label first, then the value.
        /// </summary>
        private TableRow createInfoRow(string name, string value)
        {
            TableRow trow = new TableRow();
            trow.TableSection = TableRowSection.TableBody;

            TableCell cell;
            cell = new TableCell();
            cell.Text = name;
            trow.Cells.Add(cell);
            cell = new TableCell();
            cell.Text = value;
            trow.Cells.Add(cell);

            return trow;
        }

        private List<TableRow> createInfoTable()
        {
            List<TableRow> rows = new List<TableRow>();

            // construct the header row
            TableRow header = new TableRow();
            // A Table needs header rows before body rows, and that holds here because the header
            // is added to the list first.
            header.TableSection = TableRowSection.TableHeader;
            header.ID = "InformationTableHeaderRow";
            TableCell headerCell = new TableCell();
            headerCell.Text = "Application Information:";
            header.Cells.Add(headerCell);
            // An empty second cell keeps the header two columns wide, like the info rows.
            header.Cells.Add(new TableCell());
            rows.Add(header);

            // construct the version number row
            TableRow info = createInfoRow("Version:", global::AssemblyVersion.VersionString);
            rows.Add(info);

            // construct the version number date
            info = createInfoRow("Version Date:", global::AssemblyVersion.VersionDate.ToString());
            rows.Add(info);

            return rows;
        }

        /// <summary>
        /// Appends rather than replaces; dynamically added table rows are not kept in view state,
        /// so rows added in one request are gone on the next.
        /// </summary>
        private void GetVerionsTable()
        {
            List<TableRow> rows = createInfoTable();
            foreach (TableRow r in rows)
            {
                InformationTable.Rows.Add(r);
            }
        }

        /// <summary>
        /// Both tables are built here on each request, postbacks included, so the Save button
        /// exists when its click event is raised after Load.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            GetVerionsTable();   
            DisplayModules();
        }

        private void DisplayModules()
        {
            // first clear out any old data that we may have accidentally added
            SystemModules.Rows.Clear();

            /////// Add the 'Installed System Modules' row
            TableRow row;
            TableCell cell = new TableCell();
            cell.Text = "Installed System Modules";
            cell.ColumnSpan = 2;
            row = new TableRow();
            row.Cells.Add(cell);
            SystemModules.Rows.Add(row);

            ///////// add the 'Ixdalin Video Motion Event Module' row
            try
            {
                row = new TableRow();
                // An exception from the lookup skips this row, while an empty Name still adds an
                // empty row.
                if (String.IsNullOrEmpty(MPDServer.EventDrivenSupport.Name) == false)
                {
                    // Name
                    cell = new TableCell();
                    cell.Text = "Ixdalin Video Motion Event Module";
                    row.Cells.Add(cell);
                    // Make awesome radio buttons
                    cell = new TableCell();
                    RadioButton radio = new RadioButton();
                    // The shared group name lets the browser keep only one of the pair checked.
                    radio.GroupName = MPDServer.EventDrivenSupport.Name;
                    // This ID is what but_Save finds with FindControl, so the Enabled radio's
                    // state alone decides whether the module is started or stopped.
                    radio.ID = MPDServer.EventDrivenSupport.Name;
                    radio.Text = "Enabled";
                    radio.Checked = (MPDServer.EventDrivenSupport.Started == true);
                    cell.Controls.Add(radio);
                    RadioButton radio2 = new RadioButton();
                    radio2.GroupName = MPDServer.EventDrivenSupport.Name;
                    radio2.Text = "Disabled";
                    radio2.Checked = (MPDServer.EventDrivenSupport.Started != true);
                    cell.Controls.Add(radio2);
                    row.Cells.Add(cell);
                    row.Cells.Add(cell);
                }
                SystemModules.Rows.Add(row);
            }
            catch { }

            ///////// add the 'Vidos Emulation' row
            try
            {
                row = new TableRow();
                if (String.IsNullOrEmpty(MPDServer.Vidos.Name) == false)
                {
                    // Name
                    cell = new TableCell();
                    cell.Text = "VIDOS Video Wall Emulation Module";
                    row.Cells.Add(cell);
                    // Make awesome radio buttons
                    cell = new TableCell();
                    RadioButton radio = new RadioButton();
                    radio.GroupName = MPDServer.Vidos.Name;
                    radio.ID = MPDServer.Vidos.Name;
                    radio.Text = "Enabled";
                    radio.Checked = (MPDServer.Vidos.Started == true);
                    radio.CheckedChanged += new EventHandler(but_Click);
                    cell.Controls.Add(radio);
                    RadioButton radio2 = new RadioButton();
                    radio2.GroupName = MPDServer.Vidos.Name;
                    radio2.Text = "Disabled";
                    radio2.Checked = (MPDServer.Vidos.Started != true);
                    cell.Controls.Add(radio2);
                    row.Cells.Add(cell);
                }
                // The Save row is built inside this same try, so it appears only if the
                // MPDServer.Vidos lookup above does not throw.
                SystemModules.Rows.Add(row);
                row = new TableRow();
                cell = new TableCell();
                cell.ColumnSpan = 2;
                Button but = new Button();
                but.Text = "Save";
                // Wired again on each request; the click is matched because the button is
                // recreated in the same order and so gets the same generated ID.
                but.Click += new EventHandler(but_Save);
                cell.Controls.Add(but);
                row.Cells.Add(cell);
                SystemModules.Rows.Add(row);
            }
            catch { }
        }

        private void but_Click(object sender, EventArgs e)
        {
        }

        // Ok, based on which button is pressed down, enable and disable the various modules
        private void but_Save(object sender, EventArgs e)
        {
            // when you get here, run thru all of the modules and see what each one should be:
            try
            {
                // sender is the Save button, and its parent is the cell that holds it.
                Control btn = sender as Control;
                IMPDModule[] modules = ServerWrapper.Instance.GetModules();
                foreach (IMPDModule m in modules)
                {
                    // FindControl on a cell searches the cell's naming container, so radios in
                    // other rows can be found by module name; modules with no matching radio are
                    // left as they are.
                    Control ctrl = btn.Parent.FindControl(m.Name);
                    RadioButton rbtn = ctrl as RadioButton;
                    if (rbtn != null)
                    {
                        // An exception from any Start or Stop is swallowed by the outer catch and
                        // ends the loop, leaving the remaining modules unchanged.
                        if (rbtn.Checked)
                        {
                            m.Start();
                        }
                        else
                        {
                            m.Stop();
                        }
                    }
                }
            }
            catch { }
        }
    }
}
