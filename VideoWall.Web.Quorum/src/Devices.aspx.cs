/*
 * Lists the devices known to MPDServer, each with a delete link, and lets the user add a device by
 * choosing a platform from PlatStore and filling in controls generated from that platform's
 * parameters. Page_Load rebuilds the device table on every request. On postbacks it also rebuilds
 * the parameter rows for the platform held in session, so the dynamic controls and their handlers
 * exist before click and selection events run. Generated rows sit between param_insertion_row and
 * add_device_row in maintable, and each parameter's Tag points at its input control.
 * OnAddDeviceClick reads the values through those Tags, turns selected commands into MPDParam
 * values and adds the device.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Diagnostics;

namespace VideoWall.Web.Quorum
{
    public partial class Devices : BasePage
    {
        /// <summary>
        /// Held in session so each postback can rebuild the same parameter controls; null until a
        /// platform has been chosen.
        /// </summary>
        private PlatformInfo SelectedPlatform
        {
            get { return Session["SelectedPlatform"] as PlatformInfo; }
            set { Session["SelectedPlatform"] = value; }
        }

        /// <summary>
        /// Creates and stores an empty list on first read, so the getter returns a list whenever
        /// the session slot was empty.
        /// </summary>
        List<TableRow> InputParamRows
        {
            get
            {
                object rows = Session["InputParamRows"];
                if (null == rows)
                {
                    Session["InputParamRows"] = rows = new List<TableRow>(); ;
                }
                return rows as List<TableRow>;
            }

            set { Session["InputParamRows"] = value; }
        }

        /// <summary>
        /// Row IDs use this prefix plus the parameter's index in the platform's full parameter
        /// array; InputParam control IDs use the same index.
        /// </summary>
        const string INPUT_ROW_NAME = "InputParamRow";
        const string INPUT_PARAM_CTRL_NAME = "InputParam";
        /// <summary>
        /// Placeholder first item of the platform dropdown; selecting it is treated as choosing no
        /// platform.
        /// </summary>
        const string SELECT_PLATFORM = "Select Platform to add...";


        /// <summary>
        /// Maps a CheckBox to "true" or "false" and a TextBox to its text; any other control, or
        /// null, yields null.
        /// </summary>
        private string GetInputValue(Control inCtrl)
        {
            string returnStr = null;

            if (inCtrl is CheckBox)
            {
                CheckBox chkBox = inCtrl as CheckBox;

                if (chkBox.Checked)
                    returnStr = "true";
                else
                    returnStr = "false";
            }
            else if (inCtrl is TextBox)
            {
                TextBox txtBox = inCtrl as TextBox;
                returnStr = txtBox.Text;
            }
            else
            {
                returnStr = null;
            }

            return returnStr;
        }

        /// <summary>
        /// Skips row 0 and returns one value per later row, looking in each row's second cell for
        /// the control named InputParam plus the row's list position; for three rows it returns two
        /// values taken from rows 1 and 2. Returns null when there are no rows.
        /// </summary>
        private string[] GetParamValues()
        {
            List<TableRow> inpParamRows = InputParamRows;
            string[] paramValues = null;


            if (inpParamRows.Count > 0)
            {
                paramValues = new string[inpParamRows.Count - 1];

                for (int i = 1; i < inpParamRows.Count; i++)
                {
                    TableCell cell = inpParamRows[i].Cells[1];
                    Control inputCtrl = cell.FindControl(INPUT_PARAM_CTRL_NAME + i);
                    paramValues[i - 1] = GetInputValue(inputCtrl);
                }
            }

            return paramValues;
        }


        /// <summary>
        /// Method containing Page_Load event for the website.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on every request and outside the try, so the delete buttons and their Command
            // handlers exist when a postback event fires, and any exception it throws is not
            // caught here.
            GetTable();
            try
            {

                if (!this.Page.IsPostBack)
                {
                    ErrorLabel.Text = "";

                    // populate the list of platforms in the platform selection droplist.
                    PlatformStore ps = PlatStore;
                    string[] platformList = ps.GetPlatforms();

                    PlatformList.Items.Clear();
                    // Added first so it occupies index 0 and starts out selected.
                    PlatformList.Items.Add(SELECT_PLATFORM);
                    foreach (string platform in platformList)
                    {
                        PlatformList.Items.Add(platform);
                    }

                    //show platform droplist
                    platform_row.Visible = true;
                }
                else
                {
                    // The rows are built anew for each request, so their controls belong to this page.
                    UpdateParamTableAndDisplay(SelectedPlatform);
                }
            }
            catch (PlatformStoreException err)
            {
                // PlatformStoreException.ToString returns only the message, so the label shows
                // plain text without a stack trace.
                ErrorLabel.Text = err.ToString();
            }
        }

        /// <summary>
        /// Builds one row per parameter whose type is not Fixed, in array order, passing the array
        /// index as the row number; for [TextBox, Fixed, CheckBox] the rows get suffixes 0 and 2.
        /// An empty array gives an empty list.
        /// </summary>
        private List<TableRow> ConstructParamTable(PlatformParam[] arrayOfParams)
        {
            List<TableRow> returnList = new List<TableRow>();

            int numberOfParams = arrayOfParams.Length;
            if (numberOfParams > 0)
            {
                for (int index = 0; index < numberOfParams; index++)
                {
                    if (arrayOfParams[index].ParamType != ParamType.Fixed)
                    {
                        returnList.Add(CreateParamRow(arrayOfParams[index], index));
                    }
                }
            }

            return returnList;
        }

        /// <summary>
        /// A null platform yields an empty row list, which clears any parameter rows on display.
        /// </summary>
        private void UpdateParamTableAndDisplay(PlatformInfo platform)
        {
            List<TableRow> paramRows = new List<TableRow>();
            if (null != platform)
            {
                paramRows = ConstructParamTable(platform.GetParamArray());
            }

            // Replacing the session list each time keeps rows created in an earlier request from
            // being re-added.
            InputParamRows =  paramRows;
           UpdateParamDisplay();
        }

        /// <summary>
        /// Clearing before inserting keeps rows from piling up when this runs both in Page_Load and
        /// in a selection handler during one postback.
        /// </summary>
        private void UpdateParamDisplay()
        {
            ClearParamsFromTable();
            AddToDisplayTable(InputParamRows);
            // Shown even when the platform has no editable parameters.
            add_device_row.Visible = true;
        }
        /// <summary>
        /// Copies the list into an array and delegates to the array overload.
        /// </summary>
        private void AddToDisplayTable(List<TableRow> inputRowsList)
        {
            TableRow[] inputRows = new TableRow[inputRowsList.Count];
            inputRowsList.CopyTo(inputRows);
            AddToDisplayTable(inputRows);
        }

        private void AddToDisplayTable(TableRow[] inputRows)
        {
            if (inputRows.Length > 0)
            {
                // Rows go directly after param_insertion_row, and the index advances per row to
                // keep their order; with that row at index 1, three rows land at 2, 3 and 4.
                int insertionIndex = maintable.Rows.GetRowIndex(param_insertion_row) + 1;

                foreach (TableRow row in inputRows)
                {
                    maintable.Rows.AddAt(insertionIndex++, row);
                }
            }
        }

        /// <summary>
        /// Removes every row strictly between param_insertion_row and add_device_row.
        /// </summary>
        private void ClearParamsFromTable()
        {
            //get the insertion point
            int insertionIndex = maintable.Rows.GetRowIndex(param_insertion_row);

            // wipe out all the rows
            int removeLimit = maintable.Rows.GetRowIndex(add_device_row);
            for (int i = insertionIndex + 1; i < removeLimit; i++)
            {
                // Removes at the same position each time because each removal shifts later rows
                // up; with the insertion row at 1 and add_device_row at 4, the loop runs twice and
                // removes the rows at 2 and 3.
                maintable.Rows.RemoveAt(insertionIndex + 1);
            }
        }

        private TableRow CreateParamRow(PlatformParam prm, int rowNum)
        {
            return new TableRow
                {
                    TableSection = TableRowSection.TableBody,
                    ID = INPUT_ROW_NAME + rowNum,
                    Cells = 
                        {
                            CreateParamNameCell(prm.DisplayName),
                            CreateParamValueCell(prm,rowNum)
                        }
                };
        }


        private TableCell CreateParamNameCell(string paramName)
        {
            TableCell returnObj = new TableCell();
            Label label = new Label();
            label.Text = paramName;
            returnObj.Controls.Add(label);
            return returnObj;
        }

        /// <summary>
        /// TextBox and IPAddress parameters both get a TextBox, and CheckBox parameters get a
        /// CheckBox; other types give an empty cell and leave Tag unchanged.
        /// </summary>
        private TableCell CreateParamValueCell(PlatformParam prm, int index)
        {
            TableCell returnObj = new TableCell();

            switch (prm.ParamType)
            {
                case ParamType.TextBox:
                case ParamType.IPAddress:
                    TextBox txtBox = new TextBox();
                    txtBox.ID = INPUT_PARAM_CTRL_NAME + index;
                    txtBox.EnableViewState = true;
                    returnObj.Controls.Add(txtBox);
                    // Tag ties the parameter to its control, so OnAddDeviceClick can read the
                    // value through the parameter instead of searching the table.
                    prm.Tag = txtBox;
                    break;

                case ParamType.CheckBox:
                    CheckBox cBox = new CheckBox();
                    cBox.ID = INPUT_PARAM_CTRL_NAME + index;
                    cBox.EnableViewState = true;
                    returnObj.Controls.Add(cBox);
                    prm.Tag = cBox;
                    break;
            }

            return returnObj;
        }


        private bool ValidateIPAddress(string addr)
        {
            // Split the string into ipaddr and port number
            string[] IPPort = new string[2];
            IPPort = addr.Split(':');

            bool isValid = false;

            string Pattern = @"^([1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])(\.([0-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])){3}$";
            System.Configuration.RegexStringValidator validator = new System.Configuration.RegexStringValidator(Pattern);

            //test the IP address
            if (String.IsNullOrEmpty(IPPort[0]) == true)
            {
                isValid = false;
            }
            else
            {
                try
                {
                    // RegexStringValidator signals a mismatch by throwing, and the catch turns
                    // that into false.
                    validator.Validate(IPPort[0]);
                    isValid = true;
                }
                catch
                {
                    isValid = false;
                }
            }

            return isValid;
        }

        private void GetTable()
        {
            // Rebuilt from scratch on each call: a header row, then one row per device returned by
            // ListDevices.
            DeviceTable.Rows.Clear();

            TableRow header = new TableRow();
            header.TableSection = TableRowSection.TableHeader;

            TableCell cell = new TableCell();
            cell.Text = "Device";
            header.Cells.Add(cell);
            header.Cells.Add(cell);

            cell = new TableCell();
            cell.Text = "Action";
            header.Cells.Add(cell);

            DeviceTable.Rows.Add(header);

            foreach (MPDDevice dev in MPDServer.Devices.ListDevices())
            {
                TableRow row = new TableRow();
                row.TableSection = TableRowSection.TableBody;

                cell = new TableCell();
                cell.CssClass = "device_column";

                Label label;

                label = new Label();
                // Names, targets and descriptions are HTML-encoded because Label text is rendered
                // as markup; the line-break literals are the only raw HTML.
                label.Text = HttpUtility.HtmlEncode(dev.Name);
                label.CssClass = "device_name";
                cell.Controls.Add(label);

                Literal linebreak;

                linebreak = new Literal();
                linebreak.Text = "<br />";
                cell.Controls.Add(linebreak);

                label = new Label();
                label.Text = HttpUtility.HtmlEncode(dev.Target);
                label.CssClass = "device_target";
                cell.Controls.Add(label);

                linebreak = new Literal();
                linebreak.Text = "<br />";
                cell.Controls.Add(linebreak);


                string devDesc = dev.Description;
                try
                {
                    // Fix for empty device description.
                    // localpc config portal saves a xml format string in Description attribute.
                    // unpack the description from xml.
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, external DTDs or entities referenced in the description
                    // are not fetched during parsing.
                    doc.XmlResolver = null;
                    doc.LoadXml(devDesc);
                    // Takes the text of the description element under the first node; a parse
                    // failure or a missing element throws, and the raw description is kept.
                    XmlNode root = doc.FirstChild;
                    XmlElement desc = root["description"];
                    devDesc = desc.InnerText;
                }
                catch
                {
                    // The notice is printed only when a debugger is attached; otherwise the
                    // fallback is silent.
                    if(Debugger.IsAttached)
                        Console.WriteLine("Description does not contain XML formatting");
                }

                label = new Label();
                label.Text = HttpUtility.HtmlEncode(devDesc);
                label.CssClass = "device_desc";
                cell.Controls.Add(label);
                row.Cells.Add(cell);

                LinkButton deleteBtn = new LinkButton();
                // The device ID travels as the command argument and reaches RemoveDevice through
                // OnDeleteCommand.
                deleteBtn.CommandArgument = dev.DeviceID;
                deleteBtn.CommandName = "Delete";
                deleteBtn.CssClass = "delete_link";
                deleteBtn.Command += new CommandEventHandler(OnDeleteCommand);
                deleteBtn.Text = "Delete";
                cell = new TableCell();
                cell.CssClass = "action_column";
                cell.Controls.Add(deleteBtn);
                row.Cells.Add(cell);
                DeviceTable.Rows.Add(row);
            }
        }

        protected void PlatformList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The placeholder text means no platform; any other item is looked up by its text in
            // PlatStore.
            if (PlatformList.SelectedItem.Text != SELECT_PLATFORM)
            {
                SelectedPlatform = PlatStore.GetPlatform(PlatformList.SelectedItem.Text);
                // On this postback Page_Load has already inserted rows for the previously stored
                // platform; this call clears them before inserting rows for the new one.
                UpdateParamTableAndDisplay(SelectedPlatform);

                add_device_row.Visible = true;
                param_insertion_row.Visible = true;
            }
            else
            {
                // Only the displayed rows are removed; the session's selected platform and row
                // list stay as they were.
                ClearParamsFromTable();
                add_device_row.Visible = false;
                param_insertion_row.Visible = false;
            }
        }

        private void OnDeleteCommand(object sender, CommandEventArgs e)
        {
            try
            {
                MPDServer.Devices.RemoveDevice(e.CommandArgument as string);
                // Redirecting to the same URL reloads the page with a fresh device list and keeps
                // a browser refresh from repeating the delete.
                Response.Redirect(Request.Url.ToString());
            }
            catch (Exception Err)
            {
                // Any failure during removal is shown as the exception's message.
                ErrorLabel.Text = Err.Message;
            }
        }

        /// <summary>
        /// Walks every parameter of the session's platform, input parameters before device
        /// parameters, and stops at the first one that fails Validate, putting its display name in
        /// the error label. A null SelectedPlatform throws, and the general catch shows the
        /// message.
        /// </summary>
        protected void OnAddDeviceClick(object sender, EventArgs e)
        {
            try
            {
                List<MPDParam> prms = new List<MPDParam>();

                //get the params from the input values.
                foreach (PlatformParam param in SelectedPlatform.GetParamArray())
                {
                    //set the inputValues with the info from the page.
                    if (param.Tag is Control)
                    {
                        // Tag points at the control rebuilt in this request's Page_Load, and
                        // posted values are loaded into such controls before click events run, so
                        // this reads what the user entered; parameters without a control keep
                        // their stored Value.
                        param.Value = GetInputValue(param.Tag as Control);
                    }

                    if (!param.Validate())
                    {
                        ErrorLabel.Text = "Invalid Parameter : " + param.DisplayName;
                        ErrorLabel.Visible = true;
                        return;
                    }

                    // continue moves on to the next parameter, which skips an empty username,
                    // password or event period; break only leaves the switch. Commands not listed
                    // add nothing.
                    switch (param.Command)
                    {
                        case "Username":
                            if (String.IsNullOrEmpty(param.Value))
                                continue;
                            prms.Add(new MPDParam("username", param.Value, "string"));
                            break;

                        case "Password":
                            if (String.IsNullOrEmpty(param.Value))
                                continue;
                            prms.Add(new MPDParam("password", param.Value, "string"));
                            break;

                        case "EventEnabled":
                            if (String.IsNullOrEmpty(param.Value))
                                continue;

                            // The entered value is in seconds and is sent in milliseconds: "5"
                            // becomes "5000". Non-numeric text makes int.Parse throw, and the
                            // general catch shows its message.
                            int eventEnabledInSeconds = int.Parse(param.Value);
                            int eventEnabledInMiliSecs = eventEnabledInSeconds * 1000;
                            prms.Add(new MPDParam("EventEnabled", eventEnabledInMiliSecs.ToString(), "string"));
                            break;

                        case "ConfigFormat":
                            string urlString = String.Format(param.Value, SelectedPlatform.GetParamValue("Address"));
                            prms.Add(new MPDParam("ConfigUrl", urlString, "string"));
                            break;
                            
                        default:
                            break;
                    }
                }

                // Name and Description are looked up by display name and give an empty string when
                // no parameter has that name; GetTargetString throws PlatformInfoException when
                // the format and inputs don't match, and the general catch reports it.
                MPDServer.Devices.AddDevice(new MPDDevice(SelectedPlatform.GetParamValue("Name"),
                    SelectedPlatform.GetParamValue("Description"), SelectedPlatform.GetTargetString(), "VideoWall Config Portal", prms.ToArray()));
                // Passing false lets the response finish normally instead of ending it with a
                // thread abort inside this try.
                Response.Redirect(Request.Url.ToString(), false);
            }
            catch (PlatformStoreException Err)
            {
                ErrorLabel.Text = Err.ToString();
                ErrorLabel.Visible = true;
            }
            catch (Exception Err)
            {
                ErrorLabel.Text = Err.Message;
                ErrorLabel.Visible = true;
            }
        }
    }
}
