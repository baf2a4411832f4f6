/*
 * Edits complex alarms, each built as a tree of logic gates (AND, OR, NOT, BUFFER) whose leaves
 * are device-event sources or schedules, and saves them as complex devices through the device
 * client. Selecting an alarm in the list deserialises its stored logic string into the TreeView
 * via DoLogicForestry; the gate, source and schedule buttons then add nodes under the selected
 * gate. OK validates the tree with CheckLogic, turns it back into RCLogic objects with
 * DoLogicWoodwork, serialises it, and either updates the device whose name matches m_strOrigName
 * or adds a new one. It then makes each referenced source device raise the events the tree uses. A
 * tree node's Name is the shared key for everything: a gate name, the schedule name, or
 * "deviceId;event" for a source.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Client;
using JaldeMex.CCTV.UI;
using JaldeMex.CCTV.UI.Alarms;

using JALRINEX.DraviVexSuite.Manager.Dialogs;

namespace JALRINEX.DraviVexSuite.Manager.Controls
{
    public partial class AlarmConfig : BasePage
    {
        /// <summary>
        /// Item type for the associated-camera combo box, holding either a real device or a
        /// placeholder text entry (none or deleted); the combo shows DisplayName because
        /// DisplayMember is set to it.
        /// </summary>
        private class AssocDev
        {
            public AssocDev(RCDevice dev)
            {
                m_device = dev;
                // Cameras are listed by FullName, any other device type by Name.
                if (dev.DeviceType == "PelviVel.Devices.Type.Camera")
                    m_displayName = dev.FullName;
                else
                    m_displayName = dev.Name;
            }
            /// <summary>
            /// Placeholder entry with no device, so IsDevice is false and OnOKClicked writes no
            /// associated-camera parameter for it.
            /// </summary>
            public AssocDev(string text)
            {
                m_device = null;
                m_displayName = text;
            }
            public string DisplayName
            { get { return m_displayName; } }
            public bool  IsDevice
            { get { return m_device != null; } }
            public RCDevice Device
            { get { return m_device; } }

            private string m_displayName;
            private RCDevice m_device;
        }

        /// <summary>
        /// Image indexes into m_imgListLogic; the values must match the order the images are keyed
        /// in InitializeComponent (0 AND through 5 schedule), or nodes show the wrong icons.
        /// </summary>
        private enum LogicIcon
        {
            AND = 0,
            OR = 1,
            BUFFER = 2,
            NOT = 3,
            FLASH = 4,
            SCHEDULE = 5,
        }

        /// <summary>
        /// Name of the alarm loaded from the list; OnOKClicked matches it against complex devices
        /// to decide between update and add. OnAddAlarmClicked resets it to empty so a new device
        /// is added.
        /// </summary>
        private string m_strOrigName = "";

        public AlarmConfig()
        {
            InitializeComponent();

            // Limits the source picker to event sources, cameras and triggers.
            m_alarmPicker.FilterDeviceTypes = new string[] { "PelviVel.Devices.Type.EventSource", "PelviVel.Devices.Type.Camera", "PelviVel.Devices.Type.Trigger" };
            // Gate node names are looked up from this dictionary by IsLogicGate and
            // DoLogicWoodwork, and must equal the literal cases "AND", "OR", "NOT", "BUFFER" used
            // in CheckLogic and AddAlarmLogic.
            m_dictLogicNames[RCLogicType.AND] = "AND";
            m_dictLogicNames[RCLogicType.BUFFER] = "BUFFER";
            m_dictLogicNames[RCLogicType.NOT] = "NOT";
            m_dictLogicNames[RCLogicType.OR] = "OR";

            // Schedule is kept apart from the gates because it is a leaf input; IsSpecialInput
            // tests against this dictionary.
            m_dictInputNames[RCLogicType.SCHEDULE] = "SCHEDULE";
        }

        /// <summary>
        /// Any device add, remove or update re-queries all cameras asynchronously to rebuild the
        /// combo; e is unused and is null when called from OnLoad.
        /// </summary>
        private void OnDeviceChanges(object sender, RCDevClientEventArgs e)
        {
            RCDeviceQuery query = new RCDeviceQuery();
            query.DeviceTypes = new string[] { "PelviVel.Devices.Type.Camera" };
            Program.DeviceClient.BeginQueryDevices(query, OnQueryCamerasComplete, null);
        }
        /// <summary>
        /// The completion callback can arrive off the UI thread; it then re-posts itself to the UI
        /// thread with the same asyncResult, so EndQueryDevices and all control updates run there.
        /// </summary>
        private void OnQueryCamerasComplete(IAsyncResult asyncResult)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new AsyncCallback(OnQueryCamerasComplete), asyncResult);
            }
            else
            {
                try
                {
                    RCDevice[] devices = Program.DeviceClient.EndQueryDevices(asyncResult);
                    // populate our list
                    m_comboAssocDev.BeginUpdate();
                    // Each rebuild puts the "none" placeholder at index 0, the default that
                    // SelectAssocCamera always selects first.
                    m_comboAssocDev.Items.Clear();
                    m_comboAssocDev.DisplayMember = "DisplayName";
                    m_comboAssocDev.Items.Add(new AssocDev(JALRINEX.DraviVexSuite.Manager.Properties.Resources.DeviceConfigAssocCameraNone));
                    foreach (RCDevice dev in devices)
                    {
                        m_comboAssocDev.Items.Add(new AssocDev(dev));
                    }
                    m_comboAssocDev.EndUpdate();
                    SelectAssocCamera();
                }
                catch (Exception excep)
                {
                    // Only the innermost exception is logged, and the combo is not refilled.
                    while (excep.InnerException != null)
                        excep = excep.InnerException;
                    RCLog.WARN("AlarmConfig", "Unable to query for associated cameras.\n{0}", excep);
                }
            }
        }
        /// <summary>
        /// Selects the combo entry whose device ID equals the selected alarm's AssociatedCamera
        /// parameter, leaving index 0 (none) when no alarm is selected or the parameter is empty.
        /// If the ID matches no queried camera, a "deleted" placeholder is appended and selected;
        /// for example with none plus three cameras at 0 to 3, the placeholder goes in at 4.
        /// </summary>
        private void SelectAssocCamera() 
        {
            m_comboAssocDev.SelectedIndex = 0;

            if (m_alarmList.SelectedDevices == null || m_alarmList.SelectedDevices.Length == 0 )
                return;
            RCDevice dev = m_alarmList.SelectedDevices[0];
            string devId = dev.GetStringValue ("PelviVel.Devices.Param.AssociatedCamera.String", null );
            if (devId == null || devId == string.Empty )
                return;
            int indx = -1;
            for (int i=0; i < m_comboAssocDev.Items.Count; i++)
            {
                AssocDev chk = m_comboAssocDev.Items[i] as AssocDev;
                if (chk.IsDevice && chk.Device.DeviceID == devId)
                {
                    indx = i; break;
                }
            }
            if (indx < 0)
            {
                // we have specified a device that is not reachable
                AssocDev dlt = new AssocDev(JALRINEX.DraviVexSuite.Manager.Properties.Resources.DeviceConfigAssocCameraDeleted);
                m_comboAssocDev.Sorted = false;
                // Items.Add returns the index of the new entry, which is selected directly.
                m_comboAssocDev.SelectedIndex = m_comboAssocDev.Items.Add(dlt);
                return;
            }
            // else
            m_comboAssocDev.SelectedIndex = indx;
        }


        #region IBasePage
        /// <summary>
        /// The page is usable only when the alarm client exists and the user is an administrator or
        /// holds the alarms-configuration permission.
        /// </summary>
        public override bool CanUsePage
        {
            get
            {
                if (Program.AlarmClient != null)
                {
                    if (Program.IsAdminUser)
                        return true;
                    else
                    {
                        if (Program.AlarmClient.User.HasPermissions(new string[] { "JALRINEX.DraviVexSuite2.Perm.AlarmsConfig" }))
                            return true;
                    }
                }
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Device client events are subscribed only when a client is set; the direct
        /// OnDeviceChanges call fills the camera combo at load without waiting for a change.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if (this.Client != null)
            {
                m_alarmPicker.SetClient(this.Client);
                m_alarmList.SetClient(this.Client);
                Program.DeviceClient.DeviceAdded += new RCDevClientEventHandler(OnDeviceChanges);
                Program.DeviceClient.DeviceRemoved += new RCDevClientEventHandler(OnDeviceChanges);
                Program.DeviceClient.DeviceUpdated += new RCDevClientEventHandler(OnDeviceChanges);
                OnDeviceChanges(this, null);
            }
            base.OnLoad(e);
        }

        #region Logic Widgets
        private Dictionary<RCLogicType, string> m_dictLogicNames = new Dictionary<RCLogicType,string>();
        private Dictionary<RCLogicType, string> m_dictInputNames = new Dictionary<RCLogicType, string>();

        /// <summary>
        /// Recomputes every button's Enabled state from the current selection. Sources need a
        /// picked device, at least one checked event and a selected gate; schedules need a selected
        /// gate; gates can be added when the tree is empty (the new gate becomes the root) or under
        /// a selected gate that is not BUFFER.
        /// </summary>
        private void DisplayState()
        {
            m_btnAddSource.Enabled = m_alarmPicker.SelectedDevice != null && m_devEventPicker.CheckedEvents.Length > 0 && m_logicTree.SelectedNode != null && IsLogicGate(m_logicTree.SelectedNode);
            m_btnAddSched.Enabled = m_logicTree.SelectedNode != null && IsLogicGate(m_logicTree.SelectedNode);
            m_btnAnd.Enabled = m_btnOr.Enabled = m_btnNot.Enabled = m_btnBuffer.Enabled = (m_logicTree.SelectedNode != null && IsLogicGate(m_logicTree.SelectedNode) && m_logicTree.SelectedNode.Name != m_dictLogicNames[RCLogicType.BUFFER]) || m_logicTree.Nodes.Count == 0;
            if (m_logicTree.SelectedNode != null)
            {
                // NOT and BUFFER take exactly one child in CheckLogic, so once they hold one, all
                // add buttons are switched off.
                if (m_logicTree.SelectedNode.Name == m_dictLogicNames[RCLogicType.BUFFER] || m_logicTree.SelectedNode.Name == m_dictLogicNames[RCLogicType.NOT])
                    if (m_logicTree.SelectedNode.Nodes.Count > 0)
                    {
                        m_btnAddSource.Enabled = m_btnAddSched.Enabled = false;
                        m_btnAnd.Enabled = m_btnOr.Enabled = m_btnNot.Enabled = m_btnBuffer.Enabled = false;
                    }
            }
            m_btnDeleteLogic.Enabled = m_logicTree.SelectedNode != null;
            // OK needs only a non-empty name here; the full name, location and tree checks run in
            // OnOKClicked.
            m_btnOK.Enabled = m_txtName.TextLength > 0;
        }

        /// <summary>
        /// Asks for confirmation with No as the default button, then starts an asynchronous removal
        /// and clears the editor without waiting for it to finish.
        /// </summary>
        private void OnDeleteClicked(object sender, EventArgs e)
        {
            RCDevice dev = m_alarmList.SelectedDevices[0];
            if (dev != null)
                if (MessageBox.Show(this.ParentForm, JALRINEX.DraviVexSuite.Manager.Properties.Resources.AlarmConfigMsgConfirmDeleteAlarm, JALRINEX.DraviVexSuite.Manager.Properties.Resources.AlarmConfigCaptionDeleteAlarm, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    m_alarmList.DeviceClient.BeginRemoveDevices(new string[] { dev.DeviceID }, OnDeviceRemoved, null);
                    m_logicTree.Nodes.Clear();
                    m_txtLocation.Clear();
                    m_txtName.Clear();
                    m_btnDeleteAlarm.Enabled = false;
                    m_btnEditAlarm.Enabled = false;
                }
        }

        private void OnDeviceRemoved(IAsyncResult result)
        {
            m_alarmList.DeviceClient.EndRemoveDevices(result);
        }

        /// <summary>
        /// Clears the editor and the original name so OK adds a new device, then reuses the edit
        /// handler to swap the enabled group boxes.
        /// </summary>
        private void OnAddAlarmClicked(object sender, EventArgs e)
        {
            m_logicTree.Nodes.Clear();
            m_txtLocation.Clear();
            m_txtName.Clear();
            m_strOrigName = string.Empty;

            OnEditAlarmClicked(this, e);
        }

        /// <summary>
        /// Order matters: name and optional location are validated first, then the tree, and only
        /// then is the logic built, serialised and sent; each failed check shows a message and
        /// keeps the editor open.
        /// </summary>
        private void OnOKClicked(object sender, EventArgs e)
        {
            if (JaldeMex.CCTV.RCDevice.IsValidLocationString(m_txtName.Text) == false)
            {
                MessageBox.Show(this, global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.ComplexAlarmMsgInvalidName, global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.ComplexAlarmCaptionInvalidAlarm, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if(m_txtLocation.Text != string.Empty && JaldeMex.CCTV.RCDevice.IsValidLocationString(m_txtLocation.Text) == false)
            {
                MessageBox.Show(this, global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.ComplexAlarmMsgInvalidLocation, global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.ComplexAlarmCaptionInvalidAlarm, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Check logic now, because it can fail
            if (m_logicTree.Nodes.Count == 0 || !CheckLogic(m_logicTree.Nodes[0]))
                return;

            // The cast expects the root node to be a gate, as AddAlarmLogic makes it when the tree
            // is empty.
            RCLogicOperator operation = (RCLogicOperator)DoLogicWoodwork(m_logicTree.Nodes[0]);

            List<RCParam> cp = new List<RCParam>();
            // cp[0] is always the logic parameter and cp[1] exists only when a real camera is
            // chosen; the update branch below reads them by these indexes.
            cp.Add(new RCParam("PelviVel.Devices.Param.ComplexAlarmLogic.String", operation.Serialise()));

            AssocDev chk = m_comboAssocDev.SelectedItem as AssocDev;
            if (chk != null && chk.IsDevice)
                cp.Add(new RCParam("PelviVel.Devices.Param.AssociatedCamera.String", chk.Device.DeviceID));

            // The operator tree is disposed once its serialised string is in the parameter.
            operation.Dispose();
            // Synchronous query of all devices; the first complex device whose Name equals the
            // original name is updated and the search stops.
            RCDevice[] devices = m_alarmList.DeviceClient.QueryDevices(new RCDeviceQuery());
            bool update = false;
            foreach (RCDevice dev in devices)
            {
                if (dev.DeviceType == "PelviVel.Devices.Type.ComplexDevice" && dev.Name == m_strOrigName)
                {
                    update = true;
                    // The copy keeps the existing device name and prefixes the location box, e.g.
                    // location "Site/Gate" and name "Door" give "Site/Gate/Door", or just "Door"
                    // when the location is empty. The original device goes along as async state
                    // for OnDeviceUpdated.
                    RCDevice newDev = new RCDevice(dev, (m_txtLocation.Text.Length > 0? m_txtLocation.Text + "/" : "") + dev.Name, dev.Description);
                    newDev["PelviVel.Devices.Param.ComplexAlarmLogic.String"] = cp[0];
                    if (chk != null && chk.IsDevice)
                        newDev["PelviVel.Devices.Param.AssociatedCamera.String"] = cp[1];
                    m_alarmList.DeviceClient.BeginUpdateDevice(newDev, OnDeviceUpdated, dev);
                    break;
                }
            }

            // No matching device, so a new complex device is added with the typed name, location
            // and collected parameters.
            if(!update)
                Program.DeviceClient.BeginAddComplexDevice("A6430B61F621480EB0FF9FA312262598", "ComplexAlarm", m_txtName.Text, m_txtLocation.Text, "127.0.0.1", "Notes", cp.ToArray(),OnComplexDeviceAdded, null);

            // see if we need to update our known device Events
            CheckDeviceEvents();


            // Returns to list mode: the alarm list is enabled again and the editor disabled.
            m_gbAlarms.Enabled = true;
            m_gbAlarmDetails.Enabled = false;

        }

        /// <summary>
        /// Recursively checks the gate rules: AND and OR need at least two children, NOT and BUFFER
        /// exactly one, and sources and schedules always pass. It stops at the first failure with a
        /// warning, e.g. an AND holding a single source shows the AND/OR message and returns false.
        /// </summary>
        private bool CheckLogic(TreeNode node)
        {
            switch (node.Name)
            {
                case "AND" :
                case "OR" :
                    if (node.Nodes.Count < 2)
                    {
                        MessageBox.Show(this, JALRINEX.DraviVexSuite.Manager.Properties.Resources.ComplexAlarmMsgInvalidANDorOR, JALRINEX.DraviVexSuite.Manager.Properties.Resources.ComplexAlarmCaptionInvalidAlarm, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                    else
                    {
                        foreach (TreeNode child in node.Nodes)
                        {
                            if (!CheckLogic(child))
                                return false;
                        }
                    }
                    break;
                case "NOT":
                case "BUFFER" :
                    if (node.Nodes.Count != 1)
                    {
                        MessageBox.Show(this, JALRINEX.DraviVexSuite.Manager.Properties.Resources.ComplexAlarmMsgInvalidBUFFERorNOT, JALRINEX.DraviVexSuite.Manager.Properties.Resources.ComplexAlarmCaptionInvalidAlarm, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                    else
                    {
                        foreach (TreeNode child in node.Nodes)
                        {
                            if (!CheckLogic(child))
                                return false;
                        }
                    }
                    break;
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// After the update completes, if the original device's location differs from the location
        /// box, it asks the server to move the device from its old full name to "location/name", or
        /// to just the name when the location is empty.
        /// </summary>
        private void OnDeviceUpdated(IAsyncResult result)
        {
            Program.DeviceClient.EndUpdateDevice(result);
            if (result.AsyncState is RCDevice)
            {
                RCDevice dev = result.AsyncState as RCDevice;
                if (dev.Location != null && dev.Location != m_txtLocation.Text)
                {
                    string loc = m_txtName.Text;
                    if (!string.IsNullOrEmpty(m_txtLocation.Text))
                        loc = m_txtLocation.Text + "/" + loc;
                    Program.DeviceClient.BeginUpdateLocation(dev.FullName, loc, OnLocationUpdated, null);
                }
            }
        }

        private void OnLocationUpdated (IAsyncResult result)
        {
            Program.DeviceClient.EndUpdateLocation(result);
        }

        private void OnComplexDeviceAdded(IAsyncResult result)
        {
            Program.DeviceClient.EndAddComplexDevice(result);
        }

        /// <summary>
        /// Discards the edit, clears the editor and deselects the list by setting a single empty
        /// device ID.
        /// </summary>
        private void OnCancelClicked(object sender, EventArgs e)
        {
            m_txtName.Text = "";
            m_txtLocation.Text = "";
            m_alarmPicker.SelectedDevice = null;
            m_gbAlarms.Enabled = true;
            m_gbAlarmDetails.Enabled = false;
            m_logicTree.Nodes.Clear();
            m_alarmList.SelectedDeviceIDs = new string[] { "" };
        }

        /// <summary>
        /// On a new selection, the stored logic is loaded into the tree along with name and
        /// location; when the logic parameter is null the editor is left as it was, though edit and
        /// delete are still enabled.
        /// </summary>
        private void OnSelectedAlarmsChanged(object sender, EventArgs e)
        {
            if (m_alarmList.SelectedDevices.Length == 0)
            {
                m_btnEditAlarm.Enabled = false;
                m_btnDeleteAlarm.Enabled = false;
                return;
            }
            RCDevice dev = m_alarmList.SelectedDevices[0];

            if (dev != null)
            {
                RCParam param = dev["PelviVel.Devices.Param.ComplexAlarmLogic.String"];
                if (!param.IsNull)
                {
                    // The deserialised RCLogic tree is turned into TreeNodes and then disposed;
                    // the nodes keep names, text and schedule tags.
                    RCLogic root = RCLogic.Deserialise(param.AsString);
                    m_txtName.Text = dev.Name;
                    m_txtLocation.Text = dev.Location;

                    m_logicTree.Nodes.Clear();
                    m_logicTree.Nodes.Add(DoLogicForestry(root));
                    m_logicTree.ExpandAll();
                    root.Dispose();

                    // Remembered so OK updates this device instead of adding another.
                    m_strOrigName = dev.Name;
                    SelectAssocCamera();
                }

                m_btnEditAlarm.Enabled = true;
                m_btnDeleteAlarm.Enabled = true;
            }
        }


        /// <summary>
        /// Enables the editor and disables the list, so the list selection cannot change while
        /// editing.
        /// </summary>
        private void OnEditAlarmClicked(object sender, EventArgs e)
        {
            m_gbAlarmDetails.Enabled = true;
            m_gbAlarms.Enabled = false;
        }

        /// <summary>
        /// When a device is picked, its first raisable event becomes its only event to raise, and
        /// the event picker shows all raisable events with that one checked.
        /// </summary>
        private void OnDeviceSelected(object sender, EventArgs e)
        {
            if (m_alarmPicker.SelectedDevice != null)
            {
                if (m_alarmPicker.SelectedDevice.RaisableEvents.Length > 0)
                    m_alarmPicker.SelectedDevice.EventsToRaise = new string[] { m_alarmPicker.SelectedDevice.RaisableEvents[0] };
                m_devEventPicker.SetEvents(m_alarmPicker.SelectedDevice.RaisableEvents, m_alarmPicker.SelectedDevice.EventsToRaise);
            }

            DisplayState();
        }

        /// <summary>
        /// Only the first checked event is used. The node's key is "deviceId;event" and its text is
        /// the short event name plus the device full name, shown with the flash icon under the
        /// selected gate.
        /// </summary>
        private void OnAddSourceClicked(object sender, EventArgs e)
        {
            // Logic gates are explicitly selected by the user. Widgets can only be added
            // to a Logic gate.
            if (m_logicTree.SelectedNode == null)
                m_logicTree.SelectedNode = m_logicTree.Nodes[0];

            RCDevice dev = m_alarmPicker.SelectedDevice;
            string strDev = MakeTreeSourceName(m_devEventPicker.CheckedEvents[0], dev.FullName);
            string strKey = MakeTreeDeviceKey(dev.DeviceID, m_devEventPicker.CheckedEvents[0]);
            m_logicTree.SelectedNode.Nodes.Add(strKey, strDev, (int)LogicIcon.FLASH, (int)LogicIcon.FLASH);
            m_logicTree.SelectedNode.Expand();

            DisplayState();
        }

        private void OnEventCheckedChanges(object sender, EventArgs e)
        {
            DisplayState();
        }

        /// <summary>
        /// Adds a gate node whose Name is the logic key and whose Text is the matching button
        /// caption. In an empty tree it becomes the root and is selected; otherwise it is a child
        /// of the selected gate, and the selection stays put, so later additions go to the same
        /// parent.
        /// </summary>
        private void AddAlarmLogic(string logic, LogicIcon logicIcon)
        {
            TreeNode node;

            string strHuman = "";
            switch (logic)
            {
                case "AND":
                    strHuman = m_btnAnd.Text;
                    break;
                case "OR":
                    strHuman = m_btnOr.Text;
                    break;
                case "NOT":
                    strHuman = m_btnNot.Text;
                    break;
                case "BUFFER":
                    strHuman = m_btnBuffer.Text;
                    break;
                default:
                    break;
            }
            if (m_logicTree.Nodes.Count == 0)
            {
                node = m_logicTree.Nodes.Add(logic, strHuman, (int)logicIcon, (int)logicIcon);
                m_logicTree.SelectedNode = node;
            }
            else
                node = m_logicTree.SelectedNode.Nodes.Add(logic, strHuman, (int)logicIcon, (int)logicIcon);

            m_logicTree.SelectedNode.Expand();
            // Update Btns

            DisplayState();
        }

        /// <summary>
        /// Cancelling the schedule dialog adds nothing. Otherwise a schedule spanning
        /// DateTime.MinValue to MaxValue with the chosen periods is stored in the new node's Tag,
        /// where DoLogicWoodwork reads it.
        /// </summary>
        private void OnAddSchedClicked(object sender, EventArgs e)
        {
            ScheduleDlg dlg = new ScheduleDlg();
            if (dlg.ShowDialog(this) == DialogResult.Cancel)
                    return;
            // Got a clean exit, set it all up...

            RCSchedule sched = new RCSchedule ( DateTime.MinValue, DateTime.MaxValue, dlg.Periods );

            if (m_logicTree.SelectedNode == null)
                m_logicTree.SelectedNode = m_logicTree.Nodes[0];
            TreeNode node;

            node = m_logicTree.SelectedNode.Nodes.Add(m_dictInputNames[RCLogicType.SCHEDULE], JALRINEX.DraviVexSuite.Manager.Properties.Resources.AlarmConfigSchedule, (int)LogicIcon.SCHEDULE, (int)LogicIcon.SCHEDULE);
            node.Tag = sched;
            m_logicTree.SelectedNode.Expand();
            // Update Btns
            DisplayState();
        }

        private void OnANDClicked(object sender, EventArgs e)
        {
            AddAlarmLogic(m_dictLogicNames[RCLogicType.AND], LogicIcon.AND);
        }

        private void OnORClicked(object sender, EventArgs e)
        {
            AddAlarmLogic(m_dictLogicNames[RCLogicType.OR], LogicIcon.OR);
        }

        private void OnBUFFERClicked(object sender, EventArgs e)
        {
            AddAlarmLogic(m_dictLogicNames[RCLogicType.BUFFER], LogicIcon.BUFFER);
        }

        private void OnNOTClicked(object sender, EventArgs e)
        {
            AddAlarmLogic(m_dictLogicNames[RCLogicType.NOT], LogicIcon.NOT);
        }

        /// <summary>
        /// Removes the selected node together with its whole subtree.
        /// </summary>
        private void OnDeleteLogic(object sender, EventArgs e)
        {
            if (m_logicTree.SelectedNode != null)
            {
                m_logicTree.Nodes.Remove(m_logicTree.SelectedNode);
                DisplayState();
            }

        }

        /// <summary>
        /// Source key format, split back on ';' by DoLogicWoodwork and RecurseDeviceEvents; e.g.
        /// "cam1" and "X.Y.Motion" give "cam1;X.Y.Motion".
        /// </summary>
        private string MakeTreeDeviceKey(string strID, string strEvent)
        {
            return strID + ";" + strEvent;
        }

        /// <summary>
        /// Display text is the event name after its last dot plus the localised "on" word and the
        /// device full name, e.g. "A.B.Motion" and "Site/Cam1" become "Motion", the "on" word, then
        /// "Site/Cam1". With no dot, LastIndexOf returns -1 and the whole event string is kept.
        /// </summary>
        private string MakeTreeSourceName(string strEvent, string strFullName)
        {
            // remove name space  and get Event type
            string strDev = strEvent.Substring(strEvent.LastIndexOf('.') + 1, strEvent.Length - strEvent.LastIndexOf('.') - 1);
            strDev = strDev + " " + JALRINEX.DraviVexSuite.Manager.Properties.Resources.AlarmConfigOn + " " + strFullName;

            return strDev;
        }

        /// <summary>
        /// A node is a gate when its Name is one of the gate dictionary values.
        /// </summary>
        private bool IsLogicGate(TreeNode node)
        {
            return m_dictLogicNames.ContainsValue(node.Name);
        }

        private bool IsSpecialInput(TreeNode node)
        {
            return m_dictInputNames.ContainsValue(node.Name);
        }

        private void OnLogicTreeClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            DisplayState();
        }

        /// <summary>
        /// Double-clicking a schedule node opens the dialog pre-filled with its periods; on OK the
        /// new periods are written into the same RCSchedule held in the node's Tag.
        /// </summary>
        private void OnLogicDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {

            if (e.Node.Name == m_dictInputNames[RCLogicType.SCHEDULE])
            {
                ScheduleDlg dlg = new ScheduleDlg();
                RCSchedule sched = e.Node.Tag as RCSchedule;
                if (sched != null)
                    dlg.Periods = sched.Periods;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    sched.Periods = dlg.Periods;
                    e.Node.Tag = sched;
                }
            }
        }

        private void OnAfterSelect(object sender, TreeViewEventArgs e)
        {
            DisplayState();
        }

        private void OnAlarmNameChanged(object sender, EventArgs e)
        {
            DisplayState();
        }

        #endregion

        #region XML 

        /// <summary>
        /// Recursively converts an RCLogic tree into TreeNodes. Operators get the gate key, icon
        /// and button caption, with their elements added as children; schedule elements become
        /// schedule nodes carrying the schedule in Tag. Anything else is handled as a device
        /// element keyed "deviceId;event", showing "Deleted/Deleted" as its full name when the
        /// device is not found.
        /// </summary>
        private TreeNode DoLogicForestry(RCLogic log)
        {
            TreeNode node = new TreeNode();

            if (log is RCLogicOperator)
            {
                RCLogicOperator op = log as RCLogicOperator;
                node.Name = m_dictLogicNames[op.LogicType];
                switch (op.LogicType)
                {
                    case RCLogicType.AND:
                        node.ImageIndex = node.SelectedImageIndex = (int)LogicIcon.AND;
                        node.Text = m_btnAnd.Text;
                        break;
                    case RCLogicType.OR:
                        node.ImageIndex = node.SelectedImageIndex = (int)LogicIcon.OR;
                        node.Text = m_btnOr.Text;
                        break;
                    case RCLogicType.BUFFER:
                        node.ImageIndex = node.SelectedImageIndex = (int)LogicIcon.BUFFER;
                        node.Text = m_btnBuffer.Text;
                        break;
                    case RCLogicType.NOT:
                        node.ImageIndex = node.SelectedImageIndex = (int)LogicIcon.NOT;
                        node.Text = m_btnNot.Text;
                        break;
                }
                foreach (RCLogic chLog in op.Elements)
                {
                    node.Nodes.Add(DoLogicForestry(chLog));
                }
            }
            else if (log is RCLogicScheduleElement)
            {
                RCLogicScheduleElement scheduleElement = log as RCLogicScheduleElement;
                node.Name = m_dictInputNames[RCLogicType.SCHEDULE];
                node.ImageIndex = node.SelectedImageIndex = (int)LogicIcon.SCHEDULE;
                node.Text = JALRINEX.DraviVexSuite.Manager.Properties.Resources.AlarmConfigSchedule;
                node.Tag = scheduleElement.Schedule ;
            }
            else // if log is RCLogicElement 
            {
                RCLogicElement element = log as RCLogicElement;
                node.Name = MakeTreeDeviceKey(element.DeviceID, element.Event );
                RCDevice dev = m_alarmList.DeviceClient.GetDeviceInfo(element.DeviceID);
                string strName = "Deleted/Deleted";
                if (dev != null)
                    strName = dev.FullName;
                node.Text = MakeTreeSourceName(element.Event, strName);
                node.ImageIndex = node.SelectedImageIndex = (int)LogicIcon.FLASH;
            }
            return node;
        }

        /// <summary>
        /// Inverse of DoLogicForestry. A gate node becomes an operator found by reverse lookup of
        /// its name, with each child converted recursively; a schedule node becomes a schedule
        /// element from its Tag, or null with an error log if the Tag holds no schedule. Any other
        /// node is treated as a device source.
        /// </summary>
        private RCLogic DoLogicWoodwork(TreeNode node)
        {
            if (IsLogicGate(node))
            {
                RCLogicOperator op = null;
                foreach (RCLogicType lt in m_dictLogicNames.Keys)
                {
                    if (node.Name == m_dictLogicNames[lt])
                    {
                        op = new RCLogicOperator(lt);
                        break;
                    }
                }
                if (op != null)
                {
                    foreach (TreeNode subNode in node.Nodes)
                    {
                        op.AddLogic(DoLogicWoodwork(subNode));
                    }
                }
                return op;
            }
                // Note that a node is either a Device or a SpecialInput/Variable
            else if (m_dictInputNames[RCLogicType.SCHEDULE] == node.Name)
            {
                if (node.Tag is RCSchedule)
                {
                    return new RCLogicScheduleElement(node.Tag as RCSchedule);
                }
                RCLog.ERROR("AlarmConfig", "RCLogicType.SCHEDULE tree item has no RCShedule");
                return null;
            }
                // Must be a device
                // We can have different logical elements, a transitive figures out what we need built.
            else
            {
                // bits[0] is the device ID and bits[1] the event; the custom event becomes a plain
                // RCLogicElement and every other event an RCLogicTimedElement.
                string[] bits = node.Name.Split(new char[] { ';' });
                if (bits[1] == "PelviVel.Event.CustomEvent")
                    return new RCLogicElement(bits[0], bits[1]);
                else
                    return new RCLogicTimedElement(bits[0], bits[1]);
            }
        }
        #endregion

        #region fixup device events

        /// <summary>
        /// Walks the tree and, for each source leaf whose device has events, checks whether the
        /// device already raises that event; if not, the event is appended and an asynchronous
        /// device update is sent. For example, raising ["A"] while the tree uses "B" gives
        /// ["A","B"]. Devices that are not found or have no events are skipped.
        /// </summary>
        private void RecurseDeviceEvents(TreeNode node)
        {
            if (IsLogicGate(node) == false && IsSpecialInput(node) == false)
            {
                // This is a device and event pair
                string[] bits = node.Name.Split(new char[] { ';' });
                string devId = bits[0];
                string currEvt = bits[1];

                RCDevice rdev = m_alarmList.DeviceClient.GetDeviceInfo(devId);
                bool needCopy = true;
                if (rdev != null && rdev.HasEvents)
                {
                    // see if the device knows about ths event
                    foreach (string evt in rdev.EventsToRaise)
                    {
                        if (evt == currEvt)
                        {
                            needCopy = false;
                            break;
                        }
                    }
                    if (needCopy)
                    {
                        List<string> raiseEvts = new List<string>(rdev.EventsToRaise);
                        raiseEvts.Add(currEvt);
                        rdev.EventsToRaise = raiseEvts.ToArray();
                        m_alarmList.DeviceClient.BeginUpdateDevice(rdev, CheckDeviceEventsCallback, null);
                    }
                }
            }
            foreach (TreeNode child in node.Nodes )
            {
                RecurseDeviceEvents(child);
            }
        }

        void CheckDeviceEventsCallback(IAsyncResult asyncResult)
        {
            m_alarmList.DeviceClient.EndUpdateDevice(asyncResult);
        }

        /// <summary>
        /// Starts the walk from each top-level node and runs after OK has begun saving the alarm.
        /// </summary>
        private void CheckDeviceEvents()
        {
            TreeNodeCollection nodes = m_logicTree.Nodes;
            foreach (TreeNode node in nodes)
            {
                RecurseDeviceEvents(node);
            }
        }

        #endregion

        /// <summary>
        /// Stretches the name, location, camera combo and logic tree to end 10 pixels inside the
        /// group box; e.g. a width of 500 with the name box at left 80 gives 410.
        /// </summary>
        private void OnGroupAlarmDetailsResize(object sender, EventArgs e)
        {
            m_txtName.Width = m_txtLocation.Width = m_comboAssocDev.Width = m_logicTree.Width = m_gbAlarmDetails.Width - 10 - m_txtName.Left;
        }
    }
}
