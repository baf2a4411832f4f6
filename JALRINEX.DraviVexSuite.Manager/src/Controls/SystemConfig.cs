/*
 * Lets a user browse server and client devices in a tree, view each device's parameters as
 * controls, add or edit client devices, delete clients, copy server settings onto a client and
 * reset the whole system. One State value, changed through SetState, decides which buttons, the
 * tree and the parameter list are enabled; most handlers move through SetState before and after
 * their work so the layout matches what is going on. Selecting a device fills m_flDevParams with
 * one control per parameter through MakeParamControl, and OnApply reads those controls back into a
 * device, sends it with UpdateDevice and reloads three system settings into MainForm. m_devServer,
 * loaded once in the constructor, supplies the settings list for adding settings and is the device
 * that reset keeps.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Data;
using System.Text;
using System.Windows.Forms;

using JaldeMex.CCTV;
using JaldeMex.CCTV.UI;

using JALRINEX.DraviVexSuite.Manager.Dialogs;
using JaldeMex.CCTV.Client;
using JALRINEX.DraviVexSuite.Manager.Properties;



namespace JALRINEX.DraviVexSuite.Manager.Controls
{
    public partial class SystemConfig : BasePage
    {
        /// <summary>
        /// Default and Selected are browsing modes; AddDevice and EditDevice lock the tree and
        /// unlock the parameter list; DeleteDevice and ServerComms lock both, plus every button,
        /// while a confirmation or a server update is in progress.
        /// </summary>
        private enum State { Default, Selected, AddDevice, EditDevice, DeleteDevice, ServerComms };

        /// <summary>
        /// Server device queried at construction; OnAddSettingClick offers its parameters and
        /// OnResetClick resets and re-sends it. It stays null in the designer or when nobody is
        /// logged in.
        /// </summary>
        protected RCDevice m_devServer;
        /// <summary>
        /// Written only by SetState; OnApply and OnCancelClick branch on it to decide what to save
        /// or discard.
        /// </summary>
        private State m_state;

        /// <summary>
        /// Reads and writes the tree's own selection, so assigning null here also clears what the
        /// tree shows as selected.
        /// </summary>
        private RCDevice SelectedDevice 
        {
            get
            {
                return m_devTree.SelectedDevice;
            }

            set
            {
                m_devTree.SelectedDevice = value;
            }
        }

        private bool CanEdit
        {
            get
            {
                // Needs a selection and update rights on the device client; UpdateUserButtons also
                // uses this to enable Add Client.
                return SelectedDevice != null && Program.DeviceClient.CanUpdateDevice;
            }
        }

        private bool CanDelete
        {
            get 
            { 
                // A device can be removed only if it is selected, is not the server type, has a
                // null or empty ContainerID, and the device client grants remove rights.
                return SelectedDevice != null 
                    && SelectedDevice.DeviceType != "PelviVel.Devices.Type.Server" 
                    && string.IsNullOrEmpty(SelectedDevice.ContainerID) 
                    && Program.DeviceClient.CanRemoveDevices;
            }
        }

        private bool CanAddSetting
        {
            get 
            {
                // Only a selected client-type device can take extra settings copied from the
                // server.
                return SelectedDevice != null && SelectedDevice.DeviceType == "PelviVel.Devices.Type.Client";
            }
        }

        public SystemConfig()
        {
            InitializeComponent();

            // Takes the first server-type device the query returns.
            if (!IsInDesign && Program.Client.IsLoggedIn)
            {
                m_devServer = Program.DeviceClient.QueryDevices(new RCDeviceQuery() { DeviceTypes = new string[] { "PelviVel.Devices.Type.Server" } })[0];
            }
        }

        public override bool CanUsePage
        {
            get
            {
                // With no Client the page is unavailable; otherwise admins, or users holding the
                // system configuration permission, may use it.
                if (Client != null)
                {
                    return (Program.IsAdminUser || Client.User.HasPermissions("JALRINEX.DraviVexSuite2.Perm.SystemConfig"));
                }
                return false;
            }
        }
        #region Event Handlers
        
        // Event Handler for the ApplyClick Event
        private void OnApply(object sender, EventArgs e)
        {
            // In EditDevice this selected device receives the edited parameters in place;
            // AddDevice replaces it with a newly built device.
            RCDevice device = SelectedDevice;
            switch (m_state)
            {
                case State.AddDevice:
                    {
                        string deviceName = "";
                        try
                        {
                            // A temporary client only gathers the entered parameters; the device
                            // actually sent is built from it further down.
                            RCDevice newclient = new RCDevice("PelviVel.Devices.Type.Client", "", "Temp Client", "");

                            foreach (RCDevParamConfigCtrl ctrl in m_flDevParams .Controls)
                            {
                                // Any blank string parameter stops Apply before the state changes,
                                // so the page stays in AddDevice with the entered values; for
                                // example a blank network address is rejected.
                                if (ctrl.Param.Type == "String" && ctrl.Param.AsString == "")
                                {
                                    MessageBox.Show(Resources.SysConfigMsgChangeSettingFail, Resources.SysConfigCaptionChangeSetting, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return;
                                }
                                newclient[ctrl.Param.FullName] = ctrl.Param;
                            }

                            // ServerComms disables every button, the tree and the list while the
                            // device is built and sent.
                            SetState(State.ServerComms); //ignore events till updated

                            // The display name comes from a resource format filled with the
                            // entered network address, while the entered device name becomes the
                            // constructor's second argument.
                            deviceName = string.Format(Resources.SysConfigClientDeviceName, 
                                newclient["PelviVel.Devices.Param.NetworkAddress.String"].AsString);
                            device = new RCDevice(newclient, // now we have the client with the correct params
                                newclient["PelviVel.Devices.Param.DeviceName.String"].AsString, deviceName);

                            // The DeviceName value has already been passed to the constructor, so
                            // the parameter itself is dropped before sending.
                            device.RemoveParam("PelviVel.Devices.Param.DeviceName.String"); // not required for the device table
                        }
                        catch (Exception ex)
                        {
                            // un-wrap the exception 
                            while (ex.InnerException != null)
                            {
                                ex = ex.InnerException;
                            }

                            JaldeMex.CCTV.Client.RCLog.ERROR("SystemConfig", "Failed to Change Parameter while Adding device:\n{0}", ex);
                            MessageBox.Show(Resources.SysConfigMsgChangeSettingFail, Resources.SysConfigCaptionChangeSetting, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            // Returning to AddDevice re-enables the list and Apply so the user can
                            // correct the values and try again.
                            SetState(State.AddDevice);
                            return;
                        }
                        break;
                    }

                // Parameters are copied one by one; on the first failure the ones already copied
                // stay on the local device object, but UpdateDevice is not reached, so nothing is
                // sent.
                case State.EditDevice:
                    {
                        SetState(State.ServerComms); //ignore events till updated

                        foreach (RCDevParamConfigCtrl ctrl in m_flDevParams.Controls)
                        {
                            try
                            {
                                device[ctrl.Param.FullName] = ctrl.Param;
                            }
                            catch (Exception ex)
                            {
                                // un-wrap the exception 
                                while (ex.InnerException != null)
                                {
                                    ex = ex.InnerException;
                                }

                                JaldeMex.CCTV.Client.RCLog.ERROR("SystemConfig", "Failed to Change Parameter while Editing device:\n{0}", ex);
                                MessageBox.Show(Resources.SysConfigMsgChangeSettingFail, Resources.SysConfigCaptionChangeSetting, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                SetState(State.EditDevice);
                                return;
                            }
                        }
                        break;
                    }
            }
            

            // Non-admins add the device to the first group returned for their own user ID, before
            // the device itself is updated.
            if (!Program.IsAdminUser) // non-admin users put the device in to their own group
            {
                RCGroupQuery gquery = new RCGroupQuery();
                gquery.UserID = Program.UserClient.User.UserID;
                RCGroup group = Program.UserClient.QueryGroups(gquery)[0];

                Program.UserClient.AddResourcesToGroup(new string[] { device.DeviceID }, group.GroupID);
            }

            // Sends the new or edited device; afterwards the code walks up ParentForm until a form
            // named MainForm and reloads inactivity timeout, aspect ratio and CPU limit settings
            // into it.
            Program.DeviceClient.UpdateDevice(device);

            // get the MainForm and update its settings
            Form mainForm = ParentForm;
            while(mainForm.Name != "MainForm") mainForm = mainForm.ParentForm;
            ((MainForm)mainForm).InactivityTimeout = SystemSettings.GetSystemSetting(Program.DeviceClient, "JALRINEX.DraviVexSuite2.Param.InactivityTimeout.Integer").AsDouble;
            ((MainForm)mainForm).ControlAspect = SystemSettings.GetSystemSetting(Program.DeviceClient, "JALRINEX.DraviVexSuite2.Param.KeepAspectRatio.Bool").AsBoolean;
            ((MainForm)mainForm).MaxCPUUtilisation = (float)SystemSettings.GetSystemSetting(Program.DeviceClient, "JALRINEX.DraviVexSuite2.Param.MaxCPUUsage.Integer").AsDouble;

            // Clearing the selection also empties the parameter list, so the page returns to an
            // empty browsing view.
            DevSelectedClear();
            SetState(State.Default);
        }

        private void OnCancelClick(object sender, EventArgs e)
        {
            // Only edit and add modes have anything to discard; edited values exist only in the
            // controls until OnApply copies them, so clearing the controls drops them.
            switch (m_state)
            {
                case State.EditDevice:
                    {
                        DevSelectedClear();
                        SetState(State.Default);
                        break;
                    }

                case State.AddDevice:
                    {                        
                        DevSelectedClear();
                        SetState(State.Default);
                        break;
                    }

                default:
                    {
                        break;
                    }
            }
            
        }

        // Event Handler for the Load Event
        private void OnLoad(object sender, EventArgs e)
        {
            // Puts the buttons, tree and list into the browsing layout.
            SetState(State.Default);
        }
        #endregion

        #region DeviceTree Selection

        // Event Handler for th DataTree
        private void OnTreeDeviceSelected(object sender, EventArgs e)
        {
            // Old controls are removed first so the previous device's parameters never mix with
            // the new ones.
            m_flDevParams.Controls.Clear();

            // Only server and client devices show a parameter list; any other type leaves it empty
            // and returns to Default.
            switch (SelectedDevice.DeviceType)
            {
                case "PelviVel.Devices.Type.Server":
                case "PelviVel.Devices.Type.Client":
                    {
                        // Selected keeps the list disabled, so the parameters shown are read-only
                        // until Edit is pressed.
                        SetState(State.Selected);
                        // Get the device properties
                        foreach (RCParam p in SelectedDevice)
                        {
                            RCDevParamConfigCtrl ctrl = MakeParamControl(p);
                            m_flDevParams.Controls.Add(ctrl);
                        }

                        break;
                    }
                default:
                    {                        
                        SetState(State.Default);
                        break;
                    }
            }
        }

        /// <summary>
        /// The root has no parameters, so the list is emptied and browsing mode restored.
        /// </summary>
        private void OnTreeRootSelected(object sender, EventArgs e)
        {
            SetState(State.Default);
            m_flDevParams.Controls.Clear();
        }
        #endregion

        #region Server Settings

        /// <summary>
        /// Shows two empty string parameters, name and network address; OnApply refuses to save
        /// while either is blank.
        /// </summary>
        private void OnAddClientClick(object sender, EventArgs e)
        {
            SetState(State.AddDevice);
            RCParam param = new RCParam("PelviVel.Devices.Param.DeviceName.String", "");
            RCParam param2 = new RCParam("PelviVel.Devices.Param.NetworkAddress.String", "");
            m_flDevParams.Controls.Clear();
            m_flDevParams.Controls.Add(MakeParamControl(param));
            m_flDevParams.Controls.Add(MakeParamControl(param2));
        }

        private RCDevParamConfigCtrl MakeParamControl(RCParam p)
        {
            // A resource string keyed by the parameter's FriendlyName becomes the label; with no
            // resource, the FriendlyName itself is shown.
            string text = Resources.ResourceManager.GetString(p.FriendlyName);  //see if we have a "friendly name" for the param
            if (string.IsNullOrEmpty(text))
            {
                text = p.FriendlyName; // no local resource.
            }

            // OnApply later reads the parameter back through the control's Param property.
            RCDevConfParam gparam = new RCDevConfParam("NODEVICE", text, 0, false, p, null);
            return new RCDevParamConfigCtrl(gparam);
        }

        /// <summary>
        /// The selected device's controls are already in the list; this only unlocks them and locks
        /// the tree.
        /// </summary>
        private void OnEditClick(object sender, EventArgs e)
        {
            SetState(State.EditDevice);
        }


        private void OnDeleteClick(object sender, EventArgs e)
        {
            // DeleteDevice locks the page while the confirmation is open; the page returns to
            // Default whether or not the user confirms.
            SetState(State.DeleteDevice);
            // The confirmation text shows the device name and its network address parameter.
            string message = string.Format(Resources.SysConfigMsgDeleteSettings, SelectedDevice.Name, SelectedDevice["PelviVel.Devices.Param.NetworkAddress.String"].AsString);

            if (MessageBox.Show(this, message, Resources.SysConfigCaptionDeleteClient, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                Program.DeviceClient.RemoveDevices(new string[] { SelectedDevice.DeviceID });
                // The removed device's parameters and selection are cleared so they are not left
                // on screen.
                DevSelectedClear();
            }
            SetState(State.Default);
        }

        private void OnAddSettingClick(object sender, EventArgs e)
        {
            // Every server parameter is listed by FriendlyName; the dictionary maps the chosen
            // name back to its parameter, and with duplicate names the later parameter wins.
            Dialogs.ClientSettingDlg dlg = new Dialogs.ClientSettingDlg();

            Dictionary<string, RCParam> SettingsBlacklist = new Dictionary<string,RCParam>();
            
            foreach(RCParam param in m_devServer)
            {
                SettingsBlacklist[param.FriendlyName] = param;
                dlg.Settings.Items.Add(param.FriendlyName);
            }

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                string name = dlg.Settings.SelectedItem as string;
                // The chosen setting joins the list, so OnApply copies it onto the device along
                // with the other controls.
                m_flDevParams.Controls.Add(MakeParamControl(SettingsBlacklist[name]));
            }
        }
        #endregion
        #region Tree


        private void OnTreeLoad(object sender, System.EventArgs e)
        {
            // The tree gets a client only when one exists, but the type filter is set in every
            // case.
            if (Program.Client != null)
            {
                m_devTree.SetClient(Program.Client);
            }

            // Filter the types of devices it can display
            m_devTree.FilterDeviceTypes = new string[] 
            {
                "PelviVel.Devices.Type.Server", "PelviVel.Devices.Type.Client"
            };            
        }
        #endregion
        private void OnResetClick(object sender, EventArgs e)
        {
            // DeleteDevice locks the page during the confirmation and the reset that follows.
            SetState(State.DeleteDevice);

            if (MessageBox.Show(this, Resources.SysConfigMsgConfirmReset,
                Resources.SysConfigCaptionResetSystem, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // reset the server's system settings and update the current configuration.
                SystemSettings.SetSystemSettings(m_devServer, true);
                // After SystemSettings.SetSystemSettings(m_devServer, true) resets the server's
                // settings, the server device is sent back so the reset takes effect.
                Program.DeviceClient.UpdateDevice(m_devServer);
                
                // get the user list, keep ourselves, remove the rest
                DevSelectedClear();

                // Every user except the one currently logged in is deleted.
                RCUser[] users = Program.UserClient.QueryUsers(new RCUserQuery());
                foreach (RCUser user in users)
                {
                    if (user.UserID != Program.UserClient.User.UserID)
                    {                        
                        Program.UserClient.DeleteUser(user.UserID);
                    }
                }

                // remove all but the admin group
                RCGroup[] groups = Program.UserClient.QueryGroups(new RCGroupQuery());
                // Groups not flagged as admin groups are deleted.
                foreach (RCGroup group in groups)
                {
                    if (!group.IsAdminGroup)
                    {
                        Program.UserClient.DeleteGroup(group.GroupID);
                    }
                }

                // remove all devices but the Server
                RCDevice[] devices = Program.DeviceClient.QueryDevices(new RCDeviceQuery());
                // All device IDs except the server's are gathered and removed in one call, which
                // is skipped when there are none.
                List<string> devList = new List<string>();
                foreach (RCDevice dev in devices)
                {
                    if (dev.DeviceID != m_devServer.DeviceID)
                    {
                        devList.Add(dev.DeviceID);
                    }
                }

                if (devList.Count > 0)
                {
                    Program.DeviceClient.RemoveDevices(devList.ToArray());
                }

                // clear mapset information
                RCMapClient mapClient = (RCMapClient)Program.Client.GetServiceClient(typeof(IRCMapService));
                // Mapsets are listed and deleted through the map service client.
                RCMapset[] mapsets = mapClient.ListMapsets();

                foreach (RCMapset mapset in mapsets)
                {
                    mapClient.DeleteMapset(mapset.MapsetID);
                }
            }
            // The page returns to Default whether the reset ran or was declined.
            SetState(State.Default);
        }

        private void OnAboutClick(object sender, EventArgs e)
        {
            AboutDlg dlg = new AboutDlg();
            dlg.ShowDialog();
        }

        private void OnImportExportClick(object sender, EventArgs e)
        {
            // The dialog is given this page's flat button look and background colour.
            RCImportExportDialog dlg = new RCImportExportDialog(Program.Client);

            // This is the button's own FlatAppearance object, so setting BorderSize here also
            // changes m_btnImportExport itself.
            FlatButtonAppearance app =  m_btnImportExport.FlatAppearance;
            app.BorderSize = 1;
            app.MouseDownBackColor = Color.FromArgb(64, 64, 64);
            app.MouseOverBackColor = Color.DarkGray;
            // A bold copy of the button's font is passed to the dialog's buttons.
            Font standardfont = new Font(m_btnImportExport.Font, FontStyle.Bold);
            dlg.SetButtonStyle(FlatStyle.Flat, app, standardfont, m_btnImportExport.BackColor);
            dlg.SetFormStyle(BackColor);
            dlg.ShowDialog();
        }

        private void DevSelectedClear()
        {
            // The tree's Enabled value is saved and restored, so this call leaves the tree as
            // enabled or disabled as it found it.
            bool enabled = m_devTree.Enabled;
            m_devTree.Enabled = false;

            SelectedDevice = null;

            m_devTree.Enabled = enabled;
            m_flDevParams.Controls.Clear();

        }

        private void DeviceTreeEnabled(bool enable)
        {
            m_devTree.Enabled = enable;
            
        }

        private void DevConfigEnabled(bool enabled)
        {
            m_flDevParams.Enabled = enabled;
        }

        /// <summary>
        /// Buttons are updated before panels; the button rules read CanEdit, CanDelete and
        /// CanAddSetting, so SetState must run after a selection change for them to be current.
        /// </summary>
        private void SetState(State s)
        {
            m_state = s;
            UpdateUserButtons(s);
            UpdateControlState(s);

        }

        private void UpdateUserButtons(State state)
        {
            switch (state)
            {
                case State.Default:
                    // Default and Selected give the same buttons; Reset additionally needs the
                    // Administration permission.
                    m_btnAddClient.Enabled = CanEdit;
                    m_btnEdit.Enabled = CanEdit;
                    m_btnDelete.Enabled = CanDelete;

                    m_btnAddSetting.Enabled = false;
                    m_btnCancel.Enabled = false;
                    m_btnApply.Enabled = false;

                    m_btnReset.Enabled = Program.UserClient.User.HasPermissions(new string[] { "PelviVel.Permission.Administration" });
                    break;

                case State.Selected:
                    m_btnAddClient.Enabled = CanEdit;
                    m_btnEdit.Enabled = CanEdit;
                    m_btnDelete.Enabled = CanDelete;

                    m_btnAddSetting.Enabled = false;
                    m_btnCancel.Enabled = false;
                    m_btnApply.Enabled = false;

                    m_btnReset.Enabled = Program.UserClient.User.HasPermissions(new string[] { "PelviVel.Permission.Administration" });
                    break;

                case State.AddDevice:
                case State.EditDevice:
                    m_btnAddClient.Enabled = false;
                    m_btnEdit.Enabled = false;
                    m_btnDelete.Enabled = false;

                    // Depends on the tree selection, which Add Client does not clear, so in
                    // AddDevice it reflects whichever device is still selected.
                    m_btnAddSetting.Enabled = CanAddSetting;
                    m_btnCancel.Enabled = true;
                    m_btnApply.Enabled = true;

                    m_btnReset.Enabled = false;
                    break;

                case State.DeleteDevice:
                case State.ServerComms:
                    m_btnAddClient.Enabled = false;
                    m_btnEdit.Enabled = false;
                    m_btnDelete.Enabled = false;

                    m_btnAddSetting.Enabled = false;
                    m_btnCancel.Enabled = false;
                    m_btnApply.Enabled = false;

                    m_btnReset.Enabled = false;
                    
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// The tree is usable only while browsing, and the parameter list only while adding or
        /// editing.
        /// </summary>
        private void UpdateControlState(State state)
        {
            switch (state)
            {
                case State.Default:
                case State.Selected:                    
                    DeviceTreeEnabled(true);
                    DevConfigEnabled(false);
                    break;

                case State.AddDevice:                    
                    DeviceTreeEnabled(false);
                    DevConfigEnabled(true);                    
                    break;

                case State.EditDevice:                    
                    DeviceTreeEnabled(false);
                    DevConfigEnabled(true);                    
                    break;

                case State.DeleteDevice:
                case State.ServerComms:                    
                    DeviceTreeEnabled(false);
                    DevConfigEnabled(false);                    
                    break;

                default:
                    break;
            }
        }     
    }
}
