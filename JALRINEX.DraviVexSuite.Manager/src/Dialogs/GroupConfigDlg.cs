/*
 * Runs a modal dialog that edits one group's name, its resources (devices and mapsets) and its
 * permissions, and exposes the rebuilt group through the Group property. The constructor builds a
 * working group, either a fresh one or one made from a given group, and tags each permission
 * checkbox with the IDs it grants. Callers then set KnownDevices and KnownMapsets; KnownMapsets
 * has to be set before the dialog loads, because OnLoad binds the mapset combo to the list it
 * fills. While the dialog is open, clicks on devices, per-device permissions and mapsets all edit
 * one shared dictionary, m_dictResourceIDPerms, from resource ID to permission IDs. A key's
 * presence in that dictionary is what marks a resource as belonging to the group. On OK the
 * controls are validated, group-wide permissions are gathered, and a new RCGroup is built from
 * that dictionary and the permission list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using JALRINEX.DraviVexSuite.ClientUI;
using JaldeMex.CCTV;

namespace JALRINEX.DraviVexSuite.Manager.Dialogs
{
	/// <summary>
	/// Allows user to configure groups (associate groups with devices and set access permissions).
	/// </summary>
	public class GroupConfigDlg : Form
	{
		#region data structures

		/// <summary>
		/// Items to represents in the Listbox that displays which devices are known
		/// to the selected group. User shall be able to toggle between which devices are accessible.
		/// </summary>
		private class DeviceListItem
		{
            /// <summary>
            /// Every property reads through this device, so the item always shows the device's
            /// current name and ID.
            /// </summary>
            private RCDevice m_device;
            public string Name
            {
               get { return m_device.FullName; }
            }
			public string ID
			{
                get { return m_device.DeviceID; }
			}

            /// <summary>
            /// Get the containing device object for pass by reference.
            /// </summary>
            public RCDevice Device
            {
               get { return m_device; }
            }

			/// <summary>
			/// Creates a device list item.
			/// </summary>
            public DeviceListItem(RCDevice dev)
			{
                m_device = dev;
			}

			/// <summary>
			/// Generates a string representation of this item.
			/// </summary>
			public override string  ToString()
			{
				// CheckedListBox shows this text, and because m_lbDevices is sorted, the items are
				// ordered by device name.
				return Name;
			}
		}

		#endregion

		#region fields

		/// <summary>
		/// Cleared while ShowAccessibleDevices copies check marks from the group, so that
		/// OnDeviceListItemCheck and AutoCheckItem do not spread those programmatic checks to
		/// linked PTZ units or cameras.
		/// </summary>
		private bool m_allowAutoCheck = true;

		/// <summary>
		/// Index of the placeholder entry that InitKnownMaps puts first in m_mapsetList and keeps
		/// first when it sorts.
		/// </summary>
		private const int MAPSET_NONE_SELECTED = 0;

		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox m_comboMapsets;
		private System.Windows.Forms.CheckedListBox m_lbDevices;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button m_btnGroupCancel;
		private System.Windows.Forms.TextBox m_ctrlGroupName;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button m_btnOK;
		private System.Windows.Forms.ErrorProvider errorProvider;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.CheckedListBox m_lbPerms;
		private System.Windows.Forms.SplitContainer splitContainer1;
        private CheckBox m_cbCloseApp;
        private CheckBox m_cbSysSettings;
        private CheckBox m_cbAuditTrail;
        private CheckBox m_cbRecSchedule;
        private CheckBox m_cbAlarmConfig;
        private CheckBox m_cbDeviceConfig;
        private CheckBox m_cbUserConfig;
        private CheckBox m_cbBackupExport;
        private CheckBox m_cbCloseAlarms;
        private CheckBox m_cbAckAlarms;
        private GroupBox m_gbConfigPerms;
        private GroupBox m_gbGeneralPerms;
        private CheckBox m_cbSuperviseViewing;
        private CheckBox m_cbViewSupervised;
        private CheckBox m_cbMapConfig;
        private CheckBox m_cbDeleteRecordings;
		/// <summary>
		/// Working group; OnOKButtonClick replaces it with the rebuilt group, and Group returns
		/// whichever is current.
		/// </summary>
		private RCGroup m_group;
        /// <summary>
        /// True only for a dialog built without a group; UpdateDevices clears it after granting all
        /// device permissions once, so setting KnownDevices again does not grant them again.
        /// </summary>
        private bool m_fNewGroup;

        /// <summary>
        /// Placeholder entry followed by the known mapsets sorted by name; this is the combo's data
        /// source.
        /// </summary>
        private List<RCMapset> m_mapsetList = new List<RCMapset>();
        /// <summary>
        /// Holds the mapset picked in the combo, if any; MapSetApplySelection uses it when map
        /// configuration is not granted.
        /// </summary>
        private List<RCMapset> m_selectedMapSet = new List<RCMapset>();

        private string[] m_selectedDevices = new string[]{};
        /// <summary>
        /// Rebuilt from scratch by GetSelectedPermissions on every OK click.
        /// </summary>
        private List<string> m_selectedPermissions = new List<string>();
        /// <summary>
        /// Array copied by the KnownDevices setter; it feeds the device list and the grants of
        /// every device that GetSelectedPermissions adds.
        /// </summary>
        private RCDevice[] m_knownDevices = new RCDevice[]{};
        /// <summary>
        /// Resource ID to per-resource permission IDs. A device or mapset belongs to the group when
        /// its ID is a key; for a camera, the value lists permissions such as playback.
        /// </summary>
        private Dictionary<string, string[]> m_dictResourceIDPerms;
        /// <summary>
        /// Permission ID to display text for m_lbPerms; GetPermissionSymbolName searches the values
        /// to map back, so each text must be unique.
        /// </summary>
        private Dictionary<string, string> m_dictFriendlyPermissionNames = new Dictionary<string, string>();

        // The rapid permission IDs required for a normal group, that will perform all functions except admin tasks.
        string[] FixedPermissions = new string[] 
        {
         "PelviVel.Permission.CanGetServiceParams",
         "PelviVel.Permission.CanLeaseResources",
         "PelviVel.Devices.Permission.CanQueryDevices",
         "PelviVel.Devices.Permission.CanGetDeviceInfo",
         "PelviVel.Devices.Permission.CanQueryRecordings",
         "PelviVel.Devices.Permission.CanQueryRecordingTags",
         "PelviVel.Devices.Permission.CanCreatePlaybacks",
         "PelviVel.Devices.Permission.CanSpotRecord",
         "PelviVel.Users.Permission.CanModifyPassword",
         "PelviVel.Users.Permission.CanQueryUsers",
         "PelviVel.Users.Permission.CanModifyUserData",
         "PelviVel.Users.Permission.CanQueryGroups",
         "PelviVel.Audit.Permission.CanGetProfiles",
         "PelviVel.Alarms.Permission.CanPollAlarms",
         "PelviVel.Mapping.Permission.CanUseMaps"
        };
        #endregion
		#region initialization

		/// <summary>
		/// Creates a group configuration dialog.
		/// </summary>
        public GroupConfigDlg() : this(null)
        {
		}

		/// <summary>
		/// Creates a group configuration dialog, assigning values based on an existing group.
		/// </summary>
        public GroupConfigDlg(RCGroup group)
		{
            ///
            /// Required for Windows Form Designer support
            ///
            InitializeComponent();
            Icon = Properties.Resources.icon_group;

            // Without a group, a new one is made with a single-space name (OnLoad treats this as
            // blank), privilege value 5000, no resources, and the first Tag ID of every checkbox,
            // so ShowPermissions ticks them all.
            if (group == null)
            {
                m_fNewGroup = true;
                m_group = new RCGroup(" ", 5000, new string [] {}, new string[] {
                                "PelviVel.Alarms.Permission.CanAcknowledgeAlarms",
                                "PelviVel.Alarms.Permission.CanCloseAlarms",
                                "PelviVel.Devices.Permission.CanExportRecordings",
                                "PelviVel.Devices.Permission.CanDeleteRecordings",
                                "PelviVel.Users.Permission.CanSuperviseViewing",
                                "PelviVel.Users.Permission.CanViewWithSupervision",
                                "JALRINEX.DraviVexSuite2.Perm.UserConfig",
                                "JALRINEX.DraviVexSuite2.Perm.DeviceConfig",
                                "JALRINEX.DraviVexSuite2.Perm.AlarmsConfig",
                                "JALRINEX.DraviVexSuite2.Perm.RecordScheduling",
                                "JALRINEX.DraviVexSuite2.Perm.AuditTrail",
                                "JALRINEX.DraviVexSuite2.Perm.SystemConfig",
                                "JALRINEX.DraviVexSuite2.Perm.MapConfig",
                                "JALRINEX.DraviVexSuite2.Perm.CloseApp"
                                });
            }
            else
            {
                // Edits go to a new RCGroup built from the given group, with the same name and
                // privilege.
                m_group = new RCGroup(group, group.GroupName, group.Privilege); 
           }

            // Every device check, per-device permission change and mapset update edits this
            // dictionary, and OnOKButtonClick passes it into the rebuilt group.
            m_dictResourceIDPerms = m_group.ResourceIDPermissions;

            // Populate our dictionary with the ways our app displays permission names
            m_dictFriendlyPermissionNames.Add("PelviVel.Devices.Permission.CanCreatePlaybacks", Properties.Resources.GroupConfigLabelPlayback);
            // Together with the entry above, these are exactly the three camera permissions that
            // GetPossiblePerms returns, so each item that m_lbPerms lists for a camera maps
            // cleanly between ID and text in both directions.
            m_dictFriendlyPermissionNames.Add("PelviVel.Devices.Permission.CanExportRecordings", Properties.Resources.GroupConfigLabelExport);
            m_dictFriendlyPermissionNames.Add("PelviVel.Devices.Permission.CanSpotRecord", Properties.Resources.GroupConfigLabelSpotRecord);

            // Each checkbox Tag lists the permission IDs that box grants, and ShowPermissions
            // matches each box's first ID. Several IDs repeat across the configuration boxes
            // (CanModifyGroupData appears in four), which is why GetSelectedPermissions merges
            // those Tags without repeats.
            m_cbAckAlarms.Tag = new string[]{"PelviVel.Alarms.Permission.CanAcknowledgeAlarms"};
            m_cbCloseAlarms.Tag = new string[] { "PelviVel.Alarms.Permission.CanCloseAlarms" };
            m_cbBackupExport.Tag = new string[] { "PelviVel.Devices.Permission.CanExportRecordings" };
            m_cbSuperviseViewing.Tag = new string[] { "PelviVel.Users.Permission.CanSuperviseViewing" };
            m_cbViewSupervised.Tag = new string[] { "PelviVel.Users.Permission.CanViewWithSupervision" };
            m_cbDeleteRecordings.Tag = new string[] { "PelviVel.Devices.Permission.CanDeleteRecordings" };
            m_cbUserConfig.Tag = new string[] { "JALRINEX.DraviVexSuite2.Perm.UserConfig", "PelviVel.Users.Permission.CanModifyGroupData" };
            m_cbDeviceConfig.Tag = new string[] { "JALRINEX.DraviVexSuite2.Perm.DeviceConfig", "PelviVel.Devices.Permission.CanAddDevice", "PelviVel.Devices.Permission.CanRemoveDevices", "PelviVel.Devices.Permission.CanUpdateDevice", "PelviVel.Users.Permission.CanModifyGroupData" };
            m_cbAlarmConfig.Tag = new string[] { "JALRINEX.DraviVexSuite2.Perm.AlarmsConfig" };
            m_cbRecSchedule.Tag = new string[] { "JALRINEX.DraviVexSuite2.Perm.RecordScheduling", "PelviVel.Devices.Permission.CanScheduleRecord" };
            m_cbAuditTrail.Tag = new string[] { "JALRINEX.DraviVexSuite2.Perm.AuditTrail", "PelviVel.Audit.Permission.CanQueryEntries", "PelviVel.Audit.Permission.CanGetAuditableEvents", "PelviVel.Audit.Permission.CanSetProfiles", "PelviVel.Audit.Permission.CanGetQueryCount" };
            m_cbSysSettings.Tag = new string[] { "JALRINEX.DraviVexSuite2.Perm.SystemConfig", "PelviVel.Devices.Permission.CanAddDevice", "PelviVel.Devices.Permission.CanRemoveDevices", "PelviVel.Devices.Permission.CanUpdateDevice", "PelviVel.Users.Permission.CanModifyGroupData"};
            m_cbMapConfig.Tag = new string[] { "JALRINEX.DraviVexSuite2.Perm.MapConfig", "PelviVel.Mapping.Permission.CanDeleteMapset", "PelviVel.Mapping.Permission.CanDownloadMap", "PelviVel.Mapping.Permission.CanUpdateMapset", "PelviVel.Mapping.Permission.CanUploadMap", "PelviVel.Users.Permission.CanModifyGroupData" };
            m_cbCloseApp.Tag = new string[] {"JALRINEX.DraviVexSuite2.Perm.CloseApp"};
		}

        #endregion
        /// <summary>
        /// The OK button's DialogResult is OK, so the form closes after this handler unless it sets
        /// DialogResult back to None. On success, GetSelectedPermissions runs first because it also
        /// adds resources to m_dictResourceIDPerms, and the group is then rebuilt keeping its ID
        /// and privilege.
        /// </summary>
        private void OnOKButtonClick(object sender, EventArgs e)
        {
            if (ValidateControls())
            {
                GetSelectedPermissions();
                m_group = new RCGroup(m_group.GroupID, m_ctrlGroupName.Text, m_group.Privilege, m_dictResourceIDPerms, m_selectedPermissions.ToArray());
            }
            else
            {
                // Keeps the dialog open so the user can correct the input flagged by
                // errorProvider.
                DialogResult = DialogResult.None;
            }
        }

        /// <summary>
        /// Performs data validation on our controls.
        /// </summary>
        private bool ValidateControls()
        {
            // Force focus changes (if any) to trigger validation events
			foreach (Control controlItem in this.Controls)
			{
				// Set focus to the control
				controlItem.Focus();
				// Perform control validation

                if (this.Validate() == false)
				{
					// Focusing each top-level control in turn moves focus off the previous one so
					// its Validating handler can run; the first handler that cancels ends the loop
					// and leaves focus on the failing input.
					return false;
				}
			}

			// Every Validate call succeeded.
			return true;
        }

		/// <summary>
		/// Presents to the user a list of devices with indication of which ones
		/// the the selected group knows about.
		/// </summary>
        private void ShowAccessibleDevices()
        {
            List<string> accessList = new List<string>(m_lbDevices.Items.Count);

            // With auto-check off, ItemCheck events raised here still add or remove dictionary
            // keys in OnDeviceListItemCheck, but do not spread to associated devices.
            m_allowAutoCheck = false;

            // Scan the list of devices
            for (int i = 0; i < m_lbDevices.Items.Count; i++)
            {
                // Get the device associated with list item
                DeviceListItem item = (DeviceListItem)m_lbDevices.Items[i];

                // Check to see if our group access
                if (m_group.HasResource(item.ID))
                {
                    accessList.Add(item.ID);

                    // The group holds this device, so it is shown checked; the ItemCheck handler
                    // ensures its dictionary key exists.
                    m_lbDevices.SetItemChecked(i, true);
                }
                else
                {
                    // The group lacks this device; any ItemCheck raised here takes the handler's
                    // unchecked branch, which removes the key.
                    m_lbDevices.SetItemChecked(i, false);
                }
            }

            // Restored only after every item is set, so later user clicks link cameras, outputs
            // and PTZ units again.
            m_allowAutoCheck = true;

            // Done with list
            m_lbDevices.Enabled = true;
            // Pairs with the SuspendLayout in UpdateDevices, which ends by calling this method.
            m_lbDevices.ResumeLayout();
        }

        /// <summary>
        /// Displays permissions associated with this group.
        /// </summary>
        private void ShowPermissions()
        {
            // Scan list of permissions known to this group
            foreach (string perm in m_group.Permissions)
            {
                // Only the first Tag ID of each box is recognised; fixed and secondary IDs fall
                // through to default. Boxes are only ever ticked here and never cleared.
                switch (perm)
                {
                    case "PelviVel.Alarms.Permission.CanAcknowledgeAlarms":
                        m_cbAckAlarms.Checked = true;
                        break;
                    case "PelviVel.Alarms.Permission.CanCloseAlarms":
                        m_cbCloseAlarms.Checked = true;
                        break;
                    case "PelviVel.Devices.Permission.CanExportRecordings":
                        m_cbBackupExport.Checked = true;
                        break;
                    case "PelviVel.Devices.Permission.CanDeleteRecordings":
                        m_cbDeleteRecordings.Checked = true;
                        break;
                    case "PelviVel.Users.Permission.CanSuperviseViewing":
                        m_cbSuperviseViewing.Checked = true;
                        break;
                    case "PelviVel.Users.Permission.CanViewWithSupervision":
                        m_cbViewSupervised.Checked = true;
                        break;
                    case "JALRINEX.DraviVexSuite2.Perm.UserConfig":
                        m_cbUserConfig.Checked = true;
                        break;
                    case "JALRINEX.DraviVexSuite2.Perm.DeviceConfig":
                        m_cbDeviceConfig.Checked = true;
                        break;
                    case "JALRINEX.DraviVexSuite2.Perm.AlarmsConfig":
                        m_cbAlarmConfig.Checked = true;
                        break;
                    case "JALRINEX.DraviVexSuite2.Perm.RecordScheduling":
                        m_cbRecSchedule.Checked = true;
                        break;
                    case "JALRINEX.DraviVexSuite2.Perm.AuditTrail":
                        m_cbAuditTrail.Checked = true;
                        break;
                    case "JALRINEX.DraviVexSuite2.Perm.SystemConfig":
                        m_cbSysSettings.Checked = true;
                        break;
                    case "JALRINEX.DraviVexSuite2.Perm.MapConfig":
                        m_cbMapConfig.Checked = true;
                        break;
                    case "JALRINEX.DraviVexSuite2.Perm.CloseApp":
                        m_cbCloseApp.Checked = true;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Rebuilds the group-wide permission list in this order: the fixed list, the Tags of
        /// ticked general boxes, then the Tags of ticked configuration boxes merged without
        /// repeats, and finally mapset resources. For example, ticking both UserConfig and
        /// DeviceConfig yields CanModifyGroupData once.
        /// </summary>
        private void GetSelectedPermissions()
        {
            // Clearing first means unticked boxes drop their permissions, so nothing from an
            // earlier OK attempt carries over.
            m_selectedPermissions.Clear();
            m_selectedPermissions.AddRange(FixedPermissions);
            
            // Add Simple permissions
            foreach (CheckBox cb in m_gbGeneralPerms.Controls)
            {
                // Each control in both group boxes is cast to CheckBox, so those boxes must hold
                // only checkboxes. General Tags overlap neither each other nor FixedPermissions,
                // so AddRange can add them without a duplicate check.
                if (cb.Checked)
                {
                    m_selectedPermissions.AddRange(cb.Tag as string[]);
                }
            }

            // Add more complex permissions
            foreach (CheckBox cb in m_gbConfigPerms.Controls)
            {
                if (cb.Checked)
                {
                    foreach (string perm in cb.Tag as string[])
                    {
                        // Configuration Tags share IDs, so each one is added only once.
                        if (!m_selectedPermissions.Contains(perm))
                        {
                            m_selectedPermissions.Add(perm);
                        }
                    }

                    // This is a special case -- by adding these permissions, we grant 
                    // general admin rights to users or configure all devices.
                    // because of this admin rights, it is EXTREMELY IMPORTANT that devices 
                    // are associated with this group.  Therefore, we'll add all known devices
                    // to this group, if they're not already associated with the group.
                    if (cb == m_cbUserConfig || cb == m_cbDeviceConfig)
                    {
                        // Covers every known device, including those left unchecked in the list.
                        // New keys get an empty permission array; existing keys keep their
                        // per-device permissions.
                        foreach (RCDevice device in m_knownDevices)
                        {
                            if (!m_dictResourceIDPerms.ContainsKey(device.DeviceID))
                            {
                                m_dictResourceIDPerms.Add(device.DeviceID, new string[] { });
                            }
                        }
                    }

                    // More special cases, this time for System Settings
                    // Add each client and server to the group -- just like devices, we need to add
                    // each client and server to the group unless there is nothing to have permissions for.
                    if (cb == m_cbSysSettings)
                    {
                        foreach (RCDevice device in m_knownDevices)
                        {
                            // System settings add only devices whose type is client or server.
                            if (device.DeviceType == "PelviVel.Devices.Type.Client" || device.DeviceType == "PelviVel.Devices.Type.Server")
                            {
                                if (!m_dictResourceIDPerms.ContainsKey(device.DeviceID))
                                {
                                    m_dictResourceIDPerms.Add(device.DeviceID, new string[] { });
                                }
                            }
                        }
                    }
                }
            }

            // Update ResourceIDPermissions to add/remove mapsets		
            if (HasMapAdminPermissions(m_selectedPermissions))
            {
                // Map configuration grants every known mapset as a resource.
                MapSetApplySelection(true);
            }
            else
            {
                // Without map configuration, only the combo's mapset, if any, is granted.
                MapSetApplySelection(false);
            }
        }

        /// <summary>
        /// Returns false for null or empty input; only the MapConfig ID, which comes from
        /// m_cbMapConfig's Tag, counts.
        /// </summary>
        private static bool HasMapAdminPermissions(List<string> permissions)
        {
            if (permissions == null || permissions.Count == 0)
            {
                return false;
            }
            if (permissions.Contains("JALRINEX.DraviVexSuite2.Perm.MapConfig"))
            {
                return true;
            }
            return false;
        }
        
        // Get a list of MapsetIDs from Mapset objects.
        private static string[] MapSetIDsFromMapSets(RCMapset[] mapSets)
        {
            // Returns an empty array for null or empty input, and skips the placeholder by
            // comparing its ID with the resource string InitKnownMaps gave it.
            List<string> mapsetIdsList = new List<string>();
            if (mapSets != null && mapSets.Length > 0)
            {
                foreach (RCMapset mapset in mapSets)
                {
                    if (mapset.MapsetID != Properties.Resources.GroupConfigNoMapset)
                    {
                        mapsetIdsList.Add(mapset.MapsetID);
                    }
                }
            }
            return mapsetIdsList.ToArray();
        }

        #region Properties

        public RCDevice[] KnownDevices
        {
            set
            {
                // value must not be null; Clone copies the array but not the devices, and the list
                // is then rebuilt from the copy.
                m_knownDevices = value.Clone() as RCDevice[];
                // This will repopulate our device list
                UpdateDevices();
            }
        }

        /// <summary>
        /// Sets the list of mapsets known to this user
        /// </summary>
        public RCMapset[] KnownMapsets
        {
            set
            {
                // Must be set before the dialog loads, because OnLoad binds the combo to the list
                // this rebuilds.
                InitKnownMaps(value);
            }
        }

		/// <summary>
		/// Retrieves the configured group.
		/// </summary>
		public RCGroup Group
		{
			// After OK, the group rebuilt from the edits; otherwise, the working group made by the
			// constructor.
			get { return m_group; }
		}
        #endregion

        /// <summary>
        /// Grants each listed device all the permissions possible for its type.
        /// </summary>
        public void GiveAllPermissions()
        {
            // Only devices that are not yet keys get an entry: cameras get their three possible
            // permissions and other types get an empty array. Existing entries are left unchanged.
            foreach (DeviceListItem item in m_lbDevices.Items)
            {
                if (!m_dictResourceIDPerms.ContainsKey(item.ID))
                {
                    m_dictResourceIDPerms.Add(item.ID, GetPossiblePerms(item.Device.DeviceType));
                }
            }
        }

        /// <summary>
        /// Updates the list of devices.
        /// </summary>
        private void UpdateDevices()
        {
            // Suspended here and resumed at the end of ShowAccessibleDevices; the list stays
            // disabled until that method enables it again.
            m_lbDevices.SuspendLayout();
            // Clear the list of items and disable list box
            m_lbDevices.Enabled = false;
            // Clearing before adding ensures that setting KnownDevices again replaces the list
            // instead of adding to it.
            m_lbDevices.Items.Clear();

            // Add items to the list
            foreach (RCDevice device in m_knownDevices)
            {
                // The list is sorted, so items land in name order, not array order.
                m_lbDevices.Items.Add(new DeviceListItem(device));
            }

            // Give the user all permissions on the devices we're assigned, to give him everything to do with those devices.
            if (m_fNewGroup)
            {
                // A new group gets full per-device permissions for every listed device before the
                // check marks are synced.
                GiveAllPermissions();
                m_fNewGroup = false;
            }
            // Show the list of devices accessible by the selected group
            ShowAccessibleDevices();
        }

        #region event handlers

        /// <summary>
        /// Displays the group's name, devices, mapset and permissions.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // The single-space name from the parameterless construction leaves the box empty, so
            // GroupNameValidating rejects it until the user types a name.
            if (m_group.GroupName != " ")
            {
                m_ctrlGroupName.Text = m_group.GroupName;
            }
            // Replaces the add image set in InitializeComponent, for new and existing groups
            // alike.
            m_btnOK.Image = Properties.Resources.group_edit;
            // Populate devices
            ShowAccessibleDevices();

            // Adapt to our mapping permissions.
            MapSetSelectionInit(true);
            // Must follow MapSetSelectionInit, which sets the DataSource and ValueMember that
            // SelectedValue needs to select the group's single mapset.
            MapSetSelectionSet(true, m_group);

            // Populate permissions
            ShowPermissions();
            base.OnLoad(e);
        }
		/// <summary>
		/// Validates group name.
		/// </summary>
		private void GroupNameValidating(object sender, CancelEventArgs e)
		{
			// An empty string passed to SetError clears any earlier error icon on the name box.
			string err = "";

			// Only a completely empty box fails; text made only of spaces passes.
			if (m_ctrlGroupName.Text == String.Empty)
			{
				err = Properties.Resources.GroupConfigMsgEnterGroupName;
				e.Cancel = true;
			}

			errorProvider.SetError(m_ctrlGroupName, err);
		}


		/// <summary>
		/// Makes sure a mapset is selected.
		/// </summary>
		private void ParamsComboValidating(object sender, CancelEventArgs e)
		{
			string err = "";

			// Only the no-selection index -1 fails; the placeholder at index 0 counts as a choice.
			if (m_comboMapsets.SelectedIndex == -1)
			{
				err = Properties.Resources.GroupConfigMsgSelectMapset;
				e.Cancel = true;
			}

			errorProvider.SetError(m_comboMapsets, err);
		}

		/// <summary>
		/// Makes sure at least one device is selected.
		/// </summary>
		private void OnDeviceListValidating(object sender, CancelEventArgs e)
		{
			string err = "";

			// At least one device must stay checked for the group.
			if (m_lbDevices.CheckedItems.Count < 1)
			{
				err = Properties.Resources.GroupConfigMsgSelectDevice;
				e.Cancel = true;
			}

			errorProvider.SetError(m_lbDevices, err);
		}

        /// <summary>
        /// Updates the list of device permissions based on the checkmark state.
        /// </summary>
        private void OnDeviceListItemCheck(object sender, ItemCheckEventArgs e)
        {

            // When the user checks or unchecks a box in the list, our dictionary is updated in response.
            DeviceListItem currItem = (DeviceListItem)m_lbDevices.Items[e.Index];
            // ItemCheck fires before the check state changes, so e.NewValue, not the list, gives
            // the coming state. Checking adds an empty-permission key if missing; unchecking
            // removes the key together with that device's permissions.
            RCDevice currDevice = currItem.Device;

            if (e.NewValue == CheckState.Checked)
            {
                if (!m_dictResourceIDPerms.ContainsKey(currItem.ID))
                {
                    m_dictResourceIDPerms.Add(currItem.ID, new string[]{});
                }

            }
            else if (m_dictResourceIDPerms.ContainsKey(currItem.ID))
            {
                m_dictResourceIDPerms.Remove(currItem.ID);
            }

            // Refresh the permissions list when the changed device is the selected one.
            if (m_lbDevices.SelectedIndex == e.Index)
            {
                // The permission pane follows the selected item, so it is refreshed only when that
                // is the item being changed.
                UpdateResourcePermissionsList(e.NewValue);
            }

            // if we're setting values automatically, don't autocheck.
            if (!m_allowAutoCheck)
            {
                // Key changes above still happen during programmatic syncs; only the linking below
                // is skipped.
                return;
            }

            // Cameras and outputs have associations, and therefore are special when it comes to linking up permissions.
            if (currDevice.DeviceType.Equals("PelviVel.Devices.Type.Camera"))
            {
                // Link the camera permissions by providing rights to the PTZ interface.
                RCParam pPtzUnit = currDevice["PelviVel.Devices.Param.AssociatedPtzUnit.String"];
                if (pPtzUnit != null)
                {
                    // Checking a camera sets the same state on its PTZ unit's item. AutoCheckItem
                    // raises ItemCheck for that item, so this handler runs again for it.
                    AutoCheckItem(pPtzUnit.AsString, e.NewValue);
                }
            }
            else if (currDevice.DeviceType.Equals("PelviVel.Devices.Type.Output"))
            {
                RCParam pAssoc = currDevice["PelviVel.Devices.Param.AssociatedCamera.String"];
                if (pAssoc != null)
                {
                    // Checking an output sets its camera's item, which in turn re-enters this
                    // handler and can reach that camera's PTZ unit. For example, output, then
                    // camera, then PTZ unit.
                    AutoCheckItem(pAssoc.AsString, e.NewValue);
                }
            }
        }

        /// <summary>
        /// Rebuilds m_lbPerms for the selected device, not the changed one. Checked lists the
        /// device type's possible permissions, ticking those stored under its key; any other state
        /// clears and disables the pane.
        /// </summary>
        private void UpdateResourcePermissionsList(CheckState checkState)
        {
            // Update the list of permissions contingent on the state of the checkmarks
            DeviceListItem dev = (DeviceListItem)m_lbDevices.SelectedItem;
            if (dev == null)
            {
                return;
            }

            RCDevice currDevice = dev.Device;

            if (checkState == CheckState.Checked)
            {
                // Figure out how many available permissions there are.
                string[] symPerms = GetPossiblePerms(currDevice.DeviceType);

                // Enable it and refresh
                m_lbPerms.Items.Clear();

                // m_lbPerms is sorted, so the index of each item is taken from what Add returns,
                // not from the loop count.
                int i;
                foreach (string p in symPerms)
                {
                    i = m_lbPerms.Items.Add(GetFriendlyPermissionName(p));
                    // The key exists here because OnDeviceListItemCheck adds it before calling
                    // this method with Checked.
                    foreach (string q in m_dictResourceIDPerms[dev.ID])
                    {
                        if (q == p)
                        {
                            m_lbPerms.SetItemChecked(i, true);
                        }
                   }
                }
                 
                if (currDevice.DeviceType == "PelviVel.Devices.Type.Camera" && currDevice["PelviVel.Devices.Param.AssociatedPtzUnit.String"] != null)
                {
                        // The PTZ entry is not a stored permission; it is ticked when the camera's
                        // PTZ unit is itself a resource of the group.
                        i = m_lbPerms.Items.Add("PTZ");
                        if (m_dictResourceIDPerms.ContainsKey(currDevice["PelviVel.Devices.Param.AssociatedPtzUnit.String"].AsString))
                        {
                            m_lbPerms.SetItemChecked(i, true);
                        }
                }

                    // After the Clear above no item is selected, so the ItemCheck events raised by
                    // SetItemChecked return early in OnDevicePermissionChecked.
                    m_lbPerms.Enabled = true;
            }
            else
            {
                // Disable the list.
                m_lbPerms.Enabled = false;
                m_lbPerms.Items.Clear();
           }
        }   
        #region helper methods

        private void OnDeviceListItemSelected(object sender, EventArgs e)
        {
            // Shows the pane for the newly selected device according to that device's current
            // check state.
            UpdateResourcePermissionsList(m_lbDevices.GetItemCheckState(m_lbDevices.SelectedIndex));
        }

        private void OnDevicePermissionChecked(object sender, ItemCheckEventArgs e)
        {
            // No selection means the list is being filled in code, not clicked, so there is
            // nothing to record.
            if (m_lbPerms.SelectedItem == null)
            {
                return;
            }

            DeviceListItem dev = (DeviceListItem)m_lbDevices.SelectedItem;
            RCDevice currDevice = dev.Device;
            List<string> perms = new List<string>();

            try
            {
                // Copies the stored permissions so one can be added or removed; a missing key gets
                // an empty entry.
                perms = new List<string>(m_dictResourceIDPerms[dev.ID]);
            }
            // In the case of no existing permission, create a permission.
            catch (KeyNotFoundException)
            {
                m_dictResourceIDPerms.Add(dev.ID, new string[]{});
            }

            // Cameras and outputs have associations, and therefore are special when it comes to linking up permissions.
            if (((string)m_lbPerms.SelectedItem) == "PTZ" && (currDevice["PelviVel.Devices.Param.AssociatedPtzUnit.String"] != null))
            {
                // Ticking PTZ checks or unchecks the PTZ unit in the device list, so the camera's
                // own permissions are written back unchanged.
                AutoCheckItem(currDevice["PelviVel.Devices.Param.AssociatedPtzUnit.String"].AsString, e.NewValue);
            }
            else
            {
                // Update our group permissions
                if (e.NewValue == CheckState.Checked)
                {
                    // Maps the display text back to its permission ID before it is stored.
                    perms.Add(GetPermissionSymbolName((string)m_lbPerms.SelectedItem));
                }
                else
                {
                    perms.Remove(GetPermissionSymbolName((string)m_lbPerms.SelectedItem));
                }
            }
            // Stores the edited permissions back under the device's key as an array.
            m_dictResourceIDPerms[dev.ID] = perms.ToArray();
        }

        private string GetFriendlyPermissionName(string perm)
        {
            try
            {
                // Falls back to the raw ID when no display text is registered.
                return m_dictFriendlyPermissionNames[perm];
            }
            catch (KeyNotFoundException)
            {
                return perm;
            }
        }

        private string GetPermissionSymbolName(string perm)
        {
            foreach (KeyValuePair<string, string> pair in m_dictFriendlyPermissionNames)
            {
                if (pair.Value == perm)
                {
                    return pair.Key;
                }
            }
            // Returns string.Empty when the text matches no registered display text.
            return string.Empty;
        }

        private string[] GetPossiblePerms(string p)
        {
            // Only cameras have per-device permissions; every other type gets an empty array.
            switch (p)
            {
                case "PelviVel.Devices.Type.Camera":
                    return new string[]{ "PelviVel.Devices.Permission.CanCreatePlaybacks", "PelviVel.Devices.Permission.CanExportRecordings", "PelviVel.Devices.Permission.CanSpotRecord" };
                default:
                    return new string[]{ };
            }
        }

        /// <summary>
        /// Finds the first list item with the given ID and sets its state, which raises ItemCheck
        /// and re-enters OnDeviceListItemCheck. Does nothing when the ID is not listed or
        /// auto-check is off.
        /// </summary>
        private void AutoCheckItem(string deviceId, CheckState checkedState)
        {
            // We don't want auto checking going on if we're checking/unchecking for some other reason, like syncing
            // our checked items with the rest of the app.
            if (!m_allowAutoCheck)
            {
                return;
            }

            for (int i = 0; i < m_lbDevices.Items.Count; i++)
            {
                DeviceListItem item = (DeviceListItem)m_lbDevices.Items[i];
                if (deviceId == item.ID)
                {
                    m_lbDevices.SetItemCheckState(i, checkedState);
                    break;
                }
            }

        }

        private void OnMapsetSelected(object sender, EventArgs e)
        {
            // Wired to SelectionChangeCommitted, so it runs only on a user's choice. Choosing the
            // placeholder yields an empty array and clears the selection.
            RCMapset[] selectedSets = DeriveSelectedMapsets();
            if (selectedSets != null && selectedSets.Length != 0)
            {
                m_selectedMapSet.Clear();
                m_selectedMapSet.AddRange(selectedSets);
            }
            else
            {
                m_selectedMapSet.Clear();
            }
        }


        /// <summary>
        /// Remove each resource.
        /// </summary>
        private void RemoveResources(string[] resourceIDs)
        {
            // Returns early on null or empty input or an empty dictionary.
            if (resourceIDs == null || resourceIDs.Length == 0 || m_dictResourceIDPerms == null || m_dictResourceIDPerms.Count == 0)
            {
                return;
            }
            foreach (string resourceID in resourceIDs)
            {
                foreach (string key in m_dictResourceIDPerms.Keys)
                {
                    if (resourceID == key)
                    {
                        // Breaking right after Remove is required: changing the dictionary while
                        // its Keys are enumerated would make the next step throw. Keys are unique,
                        // so each ID matches at most once.
                        m_dictResourceIDPerms.Remove(key);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Add each resource.
        /// </summary>
        private void AddResources(string[] resourceIDs)
        {
            // Returns early on null or empty input; IDs already present keep their values.
            if (resourceIDs == null || resourceIDs.Length == 0 || m_dictResourceIDPerms == null)
            {
                return;
            }
            foreach (string resourceID in resourceIDs)
            {
                if (!m_dictResourceIDPerms.ContainsKey(resourceID))
                {
                    // A mapset resource stores its own ID as its only permission entry.
                    m_dictResourceIDPerms.Add(resourceID, new string[]{resourceID});
                }
            }
        }

        #endregion

        #endregion
        #region misc methods

        /// <summary>
        /// Releases unmanaged resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer components container, which owns errorProvider.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// Ticking map configuration resets the combo to the placeholder and disables it, since
        /// every mapset is granted. Unticking restores the group's assigned mapset and enables the
        /// combo again.
        /// </summary>
        private void OnMapConfigCheckedChanged(object sender, EventArgs e)
        {
            if (m_cbMapConfig.Checked)
            {
                MapSetSelectionClear(false);
            }
            else
            {
                MapSetSelectionSet(true, m_group);
            }
        }

        /// <summary>
        /// Returns the known mapsets the group holds as resources, in m_mapsetList order.
        /// </summary>
        private RCMapset[] DeriveAssignedMapsets(RCGroup group)
        {
            List<RCMapset> assignedMaps = new List<RCMapset>();
            foreach (RCMapset map in m_mapsetList)
            {
                if (group.HasResource(map.MapsetID))
                {
                    assignedMaps.Add(map);
                }
            }
            return assignedMaps.ToArray();
        }

        private RCMapset[] DeriveSelectedMapsets()
        {
            List<RCMapset> selectedMaps = new List<RCMapset>();
            
            // The placeholder means no mapset, so an empty array is returned; otherwise a
            // one-element array holds the chosen mapset.
            if (m_comboMapsets.SelectedIndex == MAPSET_NONE_SELECTED)
            {
                return selectedMaps.ToArray();
            }

            RCMapset map = (RCMapset)m_comboMapsets.SelectedItem;
            selectedMaps.Add(map);
            return selectedMaps.ToArray();
        }

        private void InitKnownMaps(RCMapset[] knownMapsets)
        {
            m_mapsetList.Clear();
            // The placeholder uses the same resource text as its ID and name, which is how
            // MapSetIDsFromMapSets recognises it.
            RCMapset m_RCMapsetNone = new RCMapset(Properties.Resources.GroupConfigNoMapset, Properties.Resources.GroupConfigNoMapset, Properties.Resources.GroupConfigNoMapset, new RCMapObject[] { });
            m_mapsetList.Add(m_RCMapsetNone);

            // knownMapsets must not be null; Clone copies the array before its mapsets are added.
            RCMapset[] mapsetListTemp = knownMapsets.Clone() as RCMapset[];
            if (mapsetListTemp != null && mapsetListTemp.Length != 0)
            {
                m_mapsetList.AddRange(mapsetListTemp);
                RCMapsetNameComparer mapsetNameComparer = new RCMapsetNameComparer();
                // Sorting from index 1 keeps the placeholder at MAPSET_NONE_SELECTED; with four
                // known mapsets, indexes 1 to 4 are sorted.
                m_mapsetList.Sort(1, m_mapsetList.Count - 1, mapsetNameComparer);
            }

        }

        /// <summary>
        /// Sorts alphabetically by name
        /// </summary>
        private class RCMapsetNameComparer : IComparer<RCMapset>
        {
           public int Compare(RCMapset mapA, RCMapset mapB)
           {
              // Culture-sensitive comparison of mapset names, so the order matches the user's
              // locale.
              return mapA.Name.CompareTo(mapB.Name); 
           }
        }

        #region selection helper methods

        private void MapSetSelectionEnable(bool enable)
        {
            // Enables or disables the combo only; the selection is left as it is.
            m_comboMapsets.Enabled = enable;
        }

        /// <summary>
        /// Selects the placeholder and then sets whether the combo is enabled.
        /// </summary>
        private void MapSetSelectionClear(bool enable)
        {
            // Clear selection
            m_comboMapsets.SelectedIndex = MAPSET_NONE_SELECTED;
            // Is combo-box enabled/disabled?
            MapSetSelectionEnable(enable);
        }

        /// <summary>
        /// Requires m_mapsetList to hold at least the placeholder, which InitKnownMaps adds, since
        /// index 0 is selected below.
        /// </summary>
        private void MapSetSelectionInit(bool enable)
        {
            // Initialize combo box with mapset name(s)
            m_comboMapsets.DataSource = m_mapsetList;
            // Use data values, not the UI sorted values
            m_comboMapsets.Sorted = false;
            // display and value members
            m_comboMapsets.DisplayMember = "Name";
            // ValueMember lets MapSetSelectionSet select a mapset by its ID through SelectedValue.
            m_comboMapsets.ValueMember = "MapsetID";
            // None selected
            m_comboMapsets.SelectedIndex = MAPSET_NONE_SELECTED;
            // Is combo-box enabled/disabled?
            MapSetSelectionEnable(enable);
        }

        /// <summary>
        /// Apply the known mapset selections.
        /// </summary>
        private void MapSetApplySelection(bool all)
        {
            // Remove resource IDs from ResourceIdPermissions
            RemoveResources(MapSetIDsFromMapSets(m_mapsetList.ToArray()));
            // First removes every known mapset ID, then adds back either all of them or only the
            // selected one. For example, with mapsets A and B held and C chosen without map
            // configuration, A and B are removed and C is added as C→[C]. Mapset keys that are not
            // in m_mapsetList stay.
            if (all)
            {
                // Add Resource IDs if need be to IDPermissions
                AddResources(MapSetIDsFromMapSets(m_mapsetList.ToArray()));
                
            }
            else if (m_selectedMapSet != null && m_selectedMapSet.Count != 0)
            {
                // Add Resource IDs if need be to IDPermissions
                AddResources(MapSetIDsFromMapSets(m_selectedMapSet.ToArray()));
                
            }
        }

        private void MapSetSelectionSet(bool enable, RCGroup group)
        {
            // A count above 1 means at least one real mapset besides the placeholder.
            if (group != null && m_mapsetList != null && m_mapsetList.Count > 1)
            {
                // Derive selected caption names
                RCMapset[] maps = DeriveAssignedMapsets(group);
                // Do we have a selection of only one mapset?
                if (maps != null && maps.Length != 0)
                {
                    // The combo can show only one mapset, so a group holding several shows the
                    // placeholder and records no selection.
                    if (maps.Length > 1)
                    {
                        m_selectedMapSet.Clear();
                        m_comboMapsets.SelectedIndex = MAPSET_NONE_SELECTED;
                    }
                    else
                    {
                        // Select the assigned mapset.
                        m_comboMapsets.SelectedValue = maps[0].MapsetID;

                        // Records the assigned mapset so MapSetApplySelection keeps it when OK is
                        // clicked without map configuration.
                        m_selectedMapSet.AddRange(maps);
                    }
                }
                else
                {
                    // The group holds none of the known mapsets.
                    m_comboMapsets.SelectedIndex = MAPSET_NONE_SELECTED;
                    m_selectedMapSet.Clear();
                }
            }
            else
            {
                m_comboMapsets.SelectedIndex = MAPSET_NONE_SELECTED;
            }
            // Is combo-box enabled/disabled?
            MapSetSelectionEnable(enable);
        }

        #endregion

        #region Auto generated windows form code

        /// <summary>
        /// Creates the controls and wires the Validating handlers for the name box, combo and
        /// device list, both ItemCheck handlers, device selection, mapset choice and the OK click.
        /// Which checkboxes are added to each group box decides how GetSelectedPermissions merges
        /// their Tags.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GroupConfigDlg));
            this.label3 = new System.Windows.Forms.Label();
            this.m_comboMapsets = new System.Windows.Forms.ComboBox();
            this.m_lbDevices = new System.Windows.Forms.CheckedListBox();
            this.label2 = new System.Windows.Forms.Label();
            this.m_btnGroupCancel = new System.Windows.Forms.Button();
            this.m_btnOK = new System.Windows.Forms.Button();
            this.m_ctrlGroupName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.label4 = new System.Windows.Forms.Label();
            this.m_lbPerms = new System.Windows.Forms.CheckedListBox();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.m_cbAckAlarms = new System.Windows.Forms.CheckBox();
            this.m_cbCloseAlarms = new System.Windows.Forms.CheckBox();
            this.m_cbBackupExport = new System.Windows.Forms.CheckBox();
            this.m_cbUserConfig = new System.Windows.Forms.CheckBox();
            this.m_cbDeviceConfig = new System.Windows.Forms.CheckBox();
            this.m_cbAlarmConfig = new System.Windows.Forms.CheckBox();
            this.m_cbRecSchedule = new System.Windows.Forms.CheckBox();
            this.m_cbAuditTrail = new System.Windows.Forms.CheckBox();
            this.m_cbSysSettings = new System.Windows.Forms.CheckBox();
            this.m_cbCloseApp = new System.Windows.Forms.CheckBox();
            this.m_gbConfigPerms = new System.Windows.Forms.GroupBox();
            this.m_cbMapConfig = new System.Windows.Forms.CheckBox();
            this.m_gbGeneralPerms = new System.Windows.Forms.GroupBox();
            this.m_cbDeleteRecordings = new System.Windows.Forms.CheckBox();
            this.m_cbSuperviseViewing = new System.Windows.Forms.CheckBox();
            this.m_cbViewSupervised = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.m_gbConfigPerms.SuspendLayout();
            this.m_gbGeneralPerms.SuspendLayout();
            this.SuspendLayout();
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.CausesValidation = false;
            this.label3.Name = "label3";
            // 
            // m_comboMapsets
            // 
            this.m_comboMapsets.CausesValidation = false;
            this.m_comboMapsets.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.m_comboMapsets, "m_comboMapsets");
            this.m_comboMapsets.Name = "m_comboMapsets";
            this.m_comboMapsets.Sorted = false;
            this.m_comboMapsets.Validating += new System.ComponentModel.CancelEventHandler(this.ParamsComboValidating);
            this.m_comboMapsets.SelectionChangeCommitted += new System.EventHandler(this.OnMapsetSelected);
            // 
            // m_lbDevices
            // 
            this.m_lbDevices.CausesValidation = false;
            resources.ApplyResources(this.m_lbDevices, "m_lbDevices");
            this.m_lbDevices.Name = "m_lbDevices";
            this.m_lbDevices.Sorted = true;
            this.m_lbDevices.Validating += new System.ComponentModel.CancelEventHandler(this.OnDeviceListValidating);
            this.m_lbDevices.SelectedIndexChanged += new System.EventHandler(this.OnDeviceListItemSelected);
            this.m_lbDevices.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.OnDeviceListItemCheck);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.CausesValidation = false;
            this.label2.Name = "label2";
            // 
            // m_btnGroupCancel
            // 
            resources.ApplyResources(this.m_btnGroupCancel, "m_btnGroupCancel");
            this.m_btnGroupCancel.CausesValidation = false;
            this.m_btnGroupCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btnGroupCancel.Name = "m_btnGroupCancel";
            // 
            // m_btnOK
            // 
            resources.ApplyResources(this.m_btnOK, "m_btnOK");
            this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_btnOK.Image = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.group_add;
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.Click += new System.EventHandler(this.OnOKButtonClick);
            // 
            // m_ctrlGroupName
            // 
            resources.ApplyResources(this.m_ctrlGroupName, "m_ctrlGroupName");
            this.m_ctrlGroupName.Name = "m_ctrlGroupName";
            this.m_ctrlGroupName.Validating += new System.ComponentModel.CancelEventHandler(this.GroupNameValidating);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.CausesValidation = false;
            this.label1.Name = "label1";
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // m_lbPerms
            // 
            this.m_lbPerms.CausesValidation = false;
            this.m_lbPerms.CheckOnClick = true;
            resources.ApplyResources(this.m_lbPerms, "m_lbPerms");
            this.m_lbPerms.Name = "m_lbPerms";
            this.m_lbPerms.Sorted = true;
            this.m_lbPerms.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.OnDevicePermissionChecked);
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.m_lbDevices);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.m_lbPerms);
            // 
            // m_cbAckAlarms
            // 
            resources.ApplyResources(this.m_cbAckAlarms, "m_cbAckAlarms");
            this.m_cbAckAlarms.Name = "m_cbAckAlarms";
            this.m_cbAckAlarms.UseVisualStyleBackColor = true;
            // 
            // m_cbCloseAlarms
            // 
            resources.ApplyResources(this.m_cbCloseAlarms, "m_cbCloseAlarms");
            this.m_cbCloseAlarms.Name = "m_cbCloseAlarms";
            this.m_cbCloseAlarms.UseVisualStyleBackColor = true;
            // 
            // m_cbBackupExport
            // 
            resources.ApplyResources(this.m_cbBackupExport, "m_cbBackupExport");
            this.m_cbBackupExport.Name = "m_cbBackupExport";
            this.m_cbBackupExport.UseVisualStyleBackColor = true;
            // 
            // m_cbUserConfig
            // 
            resources.ApplyResources(this.m_cbUserConfig, "m_cbUserConfig");
            this.m_cbUserConfig.Name = "m_cbUserConfig";
            this.m_cbUserConfig.UseVisualStyleBackColor = true;
            // 
            // m_cbDeviceConfig
            // 
            resources.ApplyResources(this.m_cbDeviceConfig, "m_cbDeviceConfig");
            this.m_cbDeviceConfig.Name = "m_cbDeviceConfig";
            this.m_cbDeviceConfig.UseVisualStyleBackColor = true;
            // 
            // m_cbAlarmConfig
            // 
            resources.ApplyResources(this.m_cbAlarmConfig, "m_cbAlarmConfig");
            this.m_cbAlarmConfig.Name = "m_cbAlarmConfig";
            this.m_cbAlarmConfig.UseVisualStyleBackColor = true;
            // 
            // m_cbRecSchedule
            // 
            resources.ApplyResources(this.m_cbRecSchedule, "m_cbRecSchedule");
            this.m_cbRecSchedule.Name = "m_cbRecSchedule";
            this.m_cbRecSchedule.UseVisualStyleBackColor = true;
            // 
            // m_cbAuditTrail
            // 
            resources.ApplyResources(this.m_cbAuditTrail, "m_cbAuditTrail");
            this.m_cbAuditTrail.Name = "m_cbAuditTrail";
            this.m_cbAuditTrail.UseVisualStyleBackColor = true;
            // 
            // m_cbSysSettings
            // 
            resources.ApplyResources(this.m_cbSysSettings, "m_cbSysSettings");
            this.m_cbSysSettings.Name = "m_cbSysSettings";
            this.m_cbSysSettings.UseVisualStyleBackColor = true;
            // 
            // m_cbCloseApp
            // 
            resources.ApplyResources(this.m_cbCloseApp, "m_cbCloseApp");
            this.m_cbCloseApp.Name = "m_cbCloseApp";
            this.m_cbCloseApp.UseVisualStyleBackColor = true;
            // 
            // m_gbConfigPerms
            // 
            this.m_gbConfigPerms.Controls.Add(this.m_cbMapConfig);
            this.m_gbConfigPerms.Controls.Add(this.m_cbAuditTrail);
            this.m_gbConfigPerms.Controls.Add(this.m_cbUserConfig);
            this.m_gbConfigPerms.Controls.Add(this.m_cbSysSettings);
            this.m_gbConfigPerms.Controls.Add(this.m_cbDeviceConfig);
            this.m_gbConfigPerms.Controls.Add(this.m_cbAlarmConfig);
            this.m_gbConfigPerms.Controls.Add(this.m_cbRecSchedule);
            resources.ApplyResources(this.m_gbConfigPerms, "m_gbConfigPerms");
            this.m_gbConfigPerms.Name = "m_gbConfigPerms";
            this.m_gbConfigPerms.TabStop = false;
            // 
            // m_cbMapConfig
            // 
            resources.ApplyResources(this.m_cbMapConfig, "m_cbMapConfig");
            this.m_cbMapConfig.Name = "m_cbMapConfig";
            this.m_cbMapConfig.UseVisualStyleBackColor = true;
            // 
            // m_gbGeneralPerms
            // 
            this.m_gbGeneralPerms.Controls.Add(this.m_cbDeleteRecordings);
            this.m_gbGeneralPerms.Controls.Add(this.m_cbSuperviseViewing);
            this.m_gbGeneralPerms.Controls.Add(this.m_cbViewSupervised);
            this.m_gbGeneralPerms.Controls.Add(this.m_cbAckAlarms);
            this.m_gbGeneralPerms.Controls.Add(this.m_cbCloseApp);
            this.m_gbGeneralPerms.Controls.Add(this.m_cbCloseAlarms);
            this.m_gbGeneralPerms.Controls.Add(this.m_cbBackupExport);
            resources.ApplyResources(this.m_gbGeneralPerms, "m_gbGeneralPerms");
            this.m_gbGeneralPerms.Name = "m_gbGeneralPerms";
            this.m_gbGeneralPerms.TabStop = false;
            // 
            // m_cbDeleteRecordings
            // 
            resources.ApplyResources(this.m_cbDeleteRecordings, "m_cbDeleteRecordings");
            this.m_cbDeleteRecordings.Name = "m_cbDeleteRecordings";
            this.m_cbDeleteRecordings.UseVisualStyleBackColor = true;
            // 
            // m_cbSuperviseViewing
            // 
            resources.ApplyResources(this.m_cbSuperviseViewing, "m_cbSuperviseViewing");
            this.m_cbSuperviseViewing.Name = "m_cbSuperviseViewing";
            this.m_cbSuperviseViewing.UseVisualStyleBackColor = true;
            // 
            // m_cbViewSupervised
            // 
            resources.ApplyResources(this.m_cbViewSupervised, "m_cbViewSupervised");
            this.m_cbViewSupervised.Name = "m_cbViewSupervised";
            this.m_cbViewSupervised.UseVisualStyleBackColor = true;
            // 
            // GroupConfigDlg
            // 
            this.AcceptButton = this.m_btnOK;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.FromArgb(((byte)(173)), ((byte)(183)), ((byte)(194)));
            this.CancelButton = this.m_btnGroupCancel;
            this.Controls.Add(this.m_gbConfigPerms);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.m_comboMapsets);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.m_btnGroupCancel);
            this.Controls.Add(this.m_btnOK);
            this.Controls.Add(this.m_ctrlGroupName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_gbGeneralPerms);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GroupConfigDlg";
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.m_gbConfigPerms.ResumeLayout(false);
            this.m_gbConfigPerms.PerformLayout();
            this.m_gbGeneralPerms.ResumeLayout(false);
            this.m_gbGeneralPerms.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
