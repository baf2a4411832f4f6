/*
 * Lets a logged-in user browse, create, copy, edit and delete user groups, and shows which devices
 * and mapset the selected group can reach. On login, or when the page becomes visible, it starts
 * asynchronous loads of devices, mapsets and the group list through the user, map and device
 * service clients. Every completion callback re-posts itself to the UI thread with BeginInvoke
 * before touching controls. Selecting, editing or copying a group first queries that one group by
 * the ID held in the row's second subitem. After an add, edit or delete, the list is queried again
 * with a row index to reselect.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using JaldeMex.CCTV;
using JaldeMex.CCTV.Client;
using JaldeMex.CCTV.UI;

using JALRINEX.DraviVexSuite.Manager.Dialogs;
using JALRINEX.DraviVexSuite.Manager.Properties;

namespace JALRINEX.DraviVexSuite.Manager.Controls
{
	public partial class GroupConfig : BasePage
	{
		public GroupConfig()
		{
			InitializeComponent();

			// The sorter is attached once here; OnGroupListColumnClick only changes its column and
			// order and then re-sorts.
			m_lvwColumnSorter = new RCListViewSorter();
			m_groupList.ListViewItemSorter = m_lvwColumnSorter;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		protected override void OnLoggedIn(EventArgs args)
		{
			// UserClient is null when not logged in, so each capability check tests for null first
			// and disables the control in that case.
			m_groupList.Enabled = (UserClient != null) && UserClient.CanQueryGroups;
			m_btnNew.Enabled = (UserClient != null) && UserClient.CanAddGroup;
			m_btnCopy.Enabled = (UserClient != null) && UserClient.CanAddGroup;
			m_btnEdit.Enabled = (UserClient != null) && UserClient.CanUpdateGroup;
			m_btnDelete.Enabled = (UserClient != null) && UserClient.CanDeleteGroup;

			// The three loads start without waiting on one another and can finish in any order.
			// GetAccessibleDevices and ShowMapset match a group against whatever devices and
			// mapsets are loaded at that moment.
			UpdateDeviceTable();
			UpdateMapsetList();
			// -1 selects no row, because OnListGroupsComplete rejects negative indexes.
			UpdateGroupTable(-1);
	
			base.OnLoggedIn(args);
		}

		public override bool IsPageVisible
		{
			get
			{
				return base.IsPageVisible;
			}
			set
			{
				base.IsPageVisible = value;
				// Reloads only when the page becomes visible with a logged-in client; hiding the
				// page leaves the controls as they are.
				if (value && (Client != null) && Client.IsLoggedIn) {
					UpdateDeviceTable();
					UpdateMapsetList();
					UpdateGroupTable(-1);
				}
			}
		}

		/// <summary>
		/// Fetched from Client's service lookup on every access and null when there is no client or
		/// it is not logged in. Callers that dereference it without a check assume a logged-in
		/// client.
		/// </summary>
		RCUserClient UserClient
		{
			get {
				if ((Client != null) && Client.IsLoggedIn) {
					return (RCUserClient)Client.GetServiceClient(typeof(IRCUserManager));
				}
				return null;
			}
		}

		RCMapClient MapClient
		{
			get {
				if ((Client != null) && Client.IsLoggedIn) {
					return (RCMapClient)Client.GetServiceClient(typeof(IRCMapService));
				}
				return null;
			}
		}

		RCDeviceClient DevClient
		{
			get {
				if ((Client != null) && Client.IsLoggedIn) {
					return (RCDeviceClient)Client.GetServiceClient(typeof(IRCDeviceManager));
				}
				return null;
			}
		}

		/// <summary>
		/// Includes every entry in the device checklist, checked or not. The foreach cast expects
		/// only DeviceListItem entries, which are the only kind OnListDeviceComplete adds.
		/// </summary>
		RCDevice[] CurrentDevices
		{
			get {
				List<RCDevice> devs = new List<RCDevice>(m_deviceList.Items.Count);
				foreach (DeviceListItem dev in m_deviceList.Items) {
					devs.Add(dev.Device);
				}
				return devs.ToArray();
			}
		}

		/// <summary>
		/// Same entries as CurrentDevices, returning only their IDs in item order.
		/// </summary>
		string[] CurrentDeviceIds
		{
			get {
				List<string> devids = new List<string>(m_deviceList.Items.Count);
				foreach (DeviceListItem dev in m_deviceList.Items) {
					devids.Add(dev.ID);
				}
				return devids.ToArray();
			}
		}

		/// <summary>
		/// The combo also holds the two resource strings that OnMapsListed inserts; the as-cast
		/// skips them, so only real mapsets are returned.
		/// </summary>
		RCMapset[] CurrentMapsets
		{
			get {
				List<RCMapset> mapsets = new List<RCMapset>(m_mapsetCombo.Items.Count);
				for (int i=0; i<m_mapsetCombo.Items.Count; i++) {
					RCMapset mapset = m_mapsetCombo.Items[i] as RCMapset;
					if (mapset != null) {
						mapsets.Add(mapset);
					}
				}
				return mapsets.ToArray();
			}
		}

		/// <summary>
		/// Same filtering as CurrentMapsets, returning only the mapset IDs.
		/// </summary>
		string[] CurrentMapsetIds
		{
			get {
				List<string> mapsets = new List<string>(m_mapsetCombo.Items.Count);
				for (int i=0; i<m_mapsetCombo.Items.Count; i++) {
					RCMapset mapset = m_mapsetCombo.Items[i] as RCMapset;
					if (mapset != null) {
						mapsets.Add(mapset.MapsetID);
					}
				}
				return mapsets.ToArray();
			}
		}
        /// <summary>
        /// Number appended to copied group names. For example, copying "Operators" twice gives
        /// "Operators 1" and then "Operators 2"; it is kept per page instance and only increases.
        /// </summary>
        private int m_nCopyLabel = 1;

		/// <summary>
		/// The add is sent only when the dialog returns OK; the list refresh happens in
		/// OnAddGroupComplete.
		/// </summary>
		void OnNewButtonClick(object sender, EventArgs e)
		{
			GroupConfigDlg dlg = new GroupConfigDlg();
			dlg.KnownDevices = this.CurrentDevices;
			dlg.KnownMapsets = this.CurrentMapsets;
			if (dlg.ShowDialog() == DialogResult.OK) {
				UserClient.BeginAddGroup(dlg.Group, new AsyncCallback(OnAddGroupComplete), null);
			}
		}

		void OnEditButtonClick(object sender, EventArgs e)
		{
			// Only the first selected row is used. Its index is passed as async state so
			// OnGetEditGrpInfoComplete can reselect the same row after the update.
			if (m_groupList.SelectedIndices.Count > 0) {
				// Need to get access to full group info
				int selected = m_groupList.SelectedIndices[0];

                // OnListGroupsComplete stores the name in subitem 0 and the group ID in subitem 1.
                string grpID = m_groupList.Items[selected].SubItems[1].Text;

                RCGroupQuery lQuery = new RCGroupQuery();
                lQuery.GroupIDs = new string[] { grpID };

                UserClient.BeginQueryGroups(lQuery, new AsyncCallback(OnGetEditGrpInfoComplete), selected);
			}
		}
        /// <summary>
        /// Fetches the full group the same way as edit; OnGetCopyGrpInfoComplete builds a new group
        /// from it.
        /// </summary>
        void OnCopyButtonClick(object sender, EventArgs e)
        {
            if (m_groupList.SelectedIndices.Count > 0)
            {
                // Need to get access to full group info
                int selected = m_groupList.SelectedIndices[0];

                string grpID = m_groupList.Items[selected].SubItems[1].Text;

                RCGroupQuery lQuery = new RCGroupQuery();
                lQuery.GroupIDs = new string[] { grpID };

                UserClient.BeginQueryGroups(lQuery, new AsyncCallback(OnGetCopyGrpInfoComplete), selected);
            }
        }

		void OnDeleteButtonClick(object sender, EventArgs e)
		{
            // Button2 (No) is the default, so pressing Enter does not delete.
            DialogResult result = MessageBox.Show(this.ParentForm, 
				Resources.GroupConfigMsgDeleteGroupConfirm, 
				Resources.GroupConfigCaptionDeleteGroup, 
				MessageBoxButtons.YesNo, 
				MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
			if (result == DialogResult.Yes) {
				DeleteSelectedGroup();
			}
		}
		
		void OnGroupListSelectedIndexChanged(object sender, EventArgs e)
		{
			// Each selection change sends a server query; the detail fields and button states are
			// updated later, in OnGetGroupInfoComplete.
			if (m_groupList.SelectedIndices.Count > 0) {
				int selected = m_groupList.SelectedIndices[0];
                string grpID = m_groupList.Items[selected].SubItems[1].Text;

                RCGroupQuery lQuery = new RCGroupQuery();
                lQuery.GroupIDs = new string[] { grpID };

                UserClient.BeginQueryGroups(lQuery, new AsyncCallback(OnGetGroupInfoComplete), null);
			} else {
				// With no row selected, the details are cleared and edit, copy and delete are
				// disabled immediately, without a query.
				m_SelectedGroup = null;
				m_ctrlGroupName.Text = "";
				m_mapsetCombo.SelectedIndex = -1;
				m_btnEdit.Enabled = false;
                m_btnCopy.Enabled = false;
                m_btnDelete.Enabled = false;
			}
		}

		void DeleteSelectedGroup()
		{
            // If no row is selected, grpID stays the empty string, and that value is passed to
            // BeginDeleteGroup.
            string grpID = "";
        	if (m_groupList.SelectedIndices.Count > 0) 
            {
				int selected = m_groupList.SelectedIndices[0];
                grpID = m_groupList.Items[selected].SubItems[1].Text;
			} 
			UserClient.BeginDeleteGroup(grpID, new AsyncCallback(OnDeleteGroupComplete), null);
		}
		
		void UpdateGroupTable(int nSelectedIndex)
		{
            if (UserClient == null || !UserClient.CanQueryGroups)
                return;

            // Layout is suspended here and resumed in OnListGroupsComplete after the rows are
            // rebuilt.
            m_groupList.SuspendLayout();

            // An empty query lists the groups. nSelectedIndex travels as async state and becomes
            // the row to select.
            UserClient.BeginQueryGroups(new RCGroupQuery(), new AsyncCallback(OnListGroupsComplete), nSelectedIndex);
		}

		void OnAddGroupComplete(IAsyncResult asyncResult)
		{
			if (this.InvokeRequired) {
				this.BeginInvoke(new AsyncCallback(OnAddGroupComplete), asyncResult);
				return;
			}

			try {
				UserClient.EndAddGroup(asyncResult);
				m_ctrlGroupName.Text = "";
				m_mapsetCombo.SelectedIndex = -1;
				// Asks for the row one past the current last one. For example, with 5 rows this
				// requests index 5, the sixth row of the refreshed list.
				UpdateGroupTable(m_groupList.Items.Count);
			} catch (Exception ex) {
				// Walks down to the innermost exception so the log shows the root failure rather
				// than its wrappers.
				for(;ex.InnerException != null;ex = ex.InnerException) { ; }
				RCLog.ERROR("GroupConfig", "Failed to add group:\n{0}", ex);
				MessageBox.Show(Resources.GroupConfigMsgAddGroupFailure, Resources.GroupConfigCaptionAddGroup, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
    
		}

		/// <summary>
		/// Only reports a failure. The list refresh after an edit is started by
		/// OnGetEditGrpInfoComplete right after sending the update, without waiting for this
		/// callback.
		/// </summary>
		void OnUpdateGroupComplete(IAsyncResult asyncResult)
		{
			if (this.InvokeRequired) {
				this.BeginInvoke(new AsyncCallback(OnUpdateGroupComplete), asyncResult);
				return;
			}

			try {
				UserClient.EndUpdateGroup(asyncResult);
            } catch (Exception ex) {
				RCLog.ERROR("GroupConfig", "Failed to UpdateGroup group:\n{0}", ex);
				MessageBox.Show(Resources.GroupConfigMsgUpdateGroupFailure, Resources.GroupConfigCaptionUpdateGroup, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		void OnDeleteGroupComplete(IAsyncResult asyncResult)
		{
			if (this.InvokeRequired) {
				this.BeginInvoke(new AsyncCallback(OnDeleteGroupComplete), asyncResult);
				return;
			}

			try {
				UserClient.EndDeleteGroup(asyncResult);
				// With 5 rows before the delete, this requests index 3, the last row of the 4 that
				// remain. With 1 row it requests -1, which selects nothing.
				UpdateGroupTable(m_groupList.Items.Count - 2); // select one before
			} catch (Exception ex) {
				for(;ex.InnerException != null;ex = ex.InnerException) { ; }
				RCLog.ERROR("GroupConfig", "Failed to delete group:\n{0}", ex);
				MessageBox.Show(Resources.GroupConfigMsgDeleteGroupFailure, Resources.GroupConfigCaptionDeleteGroup, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		void OnGetGroupInfoComplete(IAsyncResult asyncResult)
		{
			if (this.InvokeRequired) {
				this.BeginInvoke(new AsyncCallback(OnGetGroupInfoComplete), asyncResult);
				return;
			}

			RCGroup[] groups;
			try {
				groups = UserClient.EndQueryGroups(asyncResult);
                // Any count other than one goes to the catch and shows the failure message.
                if (groups.Length != 1)
                {
                    throw new InvalidOperationException("Expecting only one group to be returned from server");
                }
				// m_SelectedGroup must be set before GetAccessibleDevices and ShowMapset, which
				// both read it.
				m_SelectedGroup = groups[0];
				m_ctrlGroupName.Text = m_SelectedGroup.GroupName;
				GetAccessibleDevices();
				ShowMapset();
                // Groups holding the administration permission cannot be edited, copied or deleted
                // from this page.
                if (m_SelectedGroup.HasPermission("PelviVel.Permission.Administration"))
                {
                    m_btnEdit.Enabled = m_btnCopy.Enabled = m_btnDelete.Enabled = false;
                }
                else
                {
                    m_btnEdit.Enabled = m_btnCopy.Enabled = m_btnDelete.Enabled = true;
                }
			} catch (Exception ex) {
				for(;ex.InnerException != null;ex = ex.InnerException) { ; }
				RCLog.ERROR("GroupConfig", "Failed to get group info:\n{0}", ex);
				MessageBox.Show(Resources.GroupConfigMsgGetGroupInfoFailure, Resources.GroupConfigCaptionGetGroupInfo, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

        void OnGetEditGrpInfoComplete(IAsyncResult asyncResult)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new AsyncCallback(OnGetEditGrpInfoComplete), asyncResult);
                return;
            }

            try
            {
                RCGroup[] groups = UserClient.EndQueryGroups(asyncResult);

                if (groups.Length != 1)
                {
                    throw new InvalidOperationException("Expecting exactly one group on return from server");
                }

                m_SelectedGroup = groups[0];

                // The row index placed in async state by OnEditButtonClick.
                int selected = (int)(asyncResult.AsyncState);

                GroupConfigDlg dlg = new GroupConfigDlg(m_SelectedGroup);
                dlg.KnownDevices = this.CurrentDevices;
                dlg.KnownMapsets = this.CurrentMapsets;

                // The dialog is shown modally inside this callback, after the query has completed.
                dlg.ShowDialog();

                if (dlg.DialogResult == DialogResult.OK)
                {
                    UserClient.BeginUpdateGroup(dlg.Group, new AsyncCallback(OnUpdateGroupComplete), null);
                    // Refreshes with the same index so the edited row stays selected.
                    UpdateGroupTable(selected);
                }
            }
            catch (Exception ex)
            {
                RCLog.ERROR("GroupConfig", "Failed to UpdateGroup group:\n{0}", ex);
                MessageBox.Show(Resources.GroupConfigMsgUpdateGroupFailure, Resources.GroupConfigCaptionUpdateGroup, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        void OnGetCopyGrpInfoComplete(IAsyncResult asyncResult)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new AsyncCallback(OnGetCopyGrpInfoComplete), asyncResult);
                return;
            }

            RCGroup[] groups;
            try
            {
                groups = UserClient.EndQueryGroups(asyncResult);
                if (groups.Length != 1)
                {
                    throw new InvalidOperationException("Expecting exactly one group on return from server");
                }

                // The copy gets a fresh ID from RCGroup.GetNewID and keeps the source's privilege,
                // resource permissions and permissions. The counter advances even if the dialog is
                // cancelled.
                RCGroup NewGroup = new RCGroup(RCGroup.GetNewID(), string.Format("{0} {1}", groups[0].GroupName, m_nCopyLabel++),
                    groups[0].Privilege, groups[0].ResourceIDPermissions, groups[0].Permissions);

                GroupConfigDlg dlg = new GroupConfigDlg(NewGroup);
                dlg.KnownDevices = this.CurrentDevices;
                dlg.KnownMapsets = this.CurrentMapsets;

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    UserClient.BeginAddGroup(dlg.Group, new AsyncCallback(OnAddGroupComplete), null);
                }

            }
            catch (Exception ex)
            {
                RCLog.ERROR("GroupConfig", "Failed to Copy Group:\n{0}", ex);
                MessageBox.Show(Resources.GroupConfigMsgAddGroupFailure, Resources.GroupConfigCaptionAddGroup, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

		void OnListGroupsComplete(IAsyncResult asyncResult)
		{
			if (this.InvokeRequired) {
				this.BeginInvoke(new AsyncCallback(OnListGroupsComplete), asyncResult);
				return;
			}

			int selected = -1;

            try
            {

                RCGroup[] groups = UserClient.EndQueryGroups(asyncResult);
                // Null state, as from a query without an index, leaves selected at -1.
                if (asyncResult.AsyncState != null)
                {
                    selected = (int)asyncResult.AsyncState;
                }

                m_groupList.Items.Clear();
                foreach (RCGroup grp in groups)
                {
                    string[] subitems = new string[2];
                    subitems[0] = grp.GroupName;
                    subitems[1] = grp.GroupID;

                    // Each row carries name and ID as subitems and the RCGroup as Tag. Its "group"
                    // image key matches the key set on m_imageList.
                    ListViewItem item = new ListViewItem(subitems);
                    item.Tag = grp;
                    item.ImageKey = "group";
                    m_groupList.Items.Add(item);
                }
                m_groupList.ResumeLayout();
                // Out-of-range targets are ignored. Selecting a row raises SelectedIndexChanged,
                // which queries that group's details.
                if ((selected >= 0) && (selected < m_groupList.Items.Count))
                {
                    m_groupList.Focus();
                    m_groupList.Items[selected].Selected = true;
                }

            }
            catch (Exception lExcp)
            {
                // List failures are only logged; no message box is shown.
                RCLog.ERROR("GroupConfig", lExcp.ToString());
            }

		}

		void UpdateDeviceTable()
		{
            if (DevClient == null || !DevClient.CanQueryDevices)
            {
                return;
            }

            // Resumed at the end of OnListDeviceComplete on both the success and failure paths.
            m_deviceList.SuspendLayout();

            DevClient.BeginQueryDevices(new RCDeviceQuery(), new AsyncCallback(OnListDeviceComplete), null);
		}

		void OnListDeviceComplete(IAsyncResult asyncResult)
		{
			if (this.InvokeRequired) {
				this.BeginInvoke(new AsyncCallback(OnListDeviceComplete), asyncResult);
				return;
			}

			try {
	            RCDevice[] devices = DevClient.EndQueryDevices(asyncResult);

				m_deviceList.Items.Clear();
				// Sorting uses DeviceListItem.ToString, which is the device's full name.
				m_deviceList.Sorted = true;
				foreach (RCDevice device in devices) {
					m_deviceList.Items.Add(new DeviceListItem(device));
				}

			} catch (Exception ex) {
				for(;ex.InnerException != null;ex = ex.InnerException) { ; }
				RCLog.ERROR("GroupConfig", "Failed to List Devices:\n{0}", ex);
				MessageBox.Show(Resources.GroupConfigMsgListDeviceFailure, Resources.GroupConfigCaptionListDevices, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

            m_deviceList.ResumeLayout();
		}

		void GetAccessibleDevices()
		{
			// Used as a set of the group's resource IDs; Dictionary.Add throws on a duplicate ID,
			// which lands in OnGetGroupInfoComplete's catch.
			Dictionary<string, string> hash = new Dictionary<string, string>();
			foreach(string perm in m_SelectedGroup.ResourceIDs) {
				hash.Add(perm, null);
			}

			for (int i=0; i<m_deviceList.Items.Count; i++) {
				DeviceListItem dev = (DeviceListItem)m_deviceList.Items[i];
				// An administration group gets every device ticked, whatever its resource IDs.
				if (hash.ContainsKey(dev.ID) || m_SelectedGroup.HasPermission("PelviVel.Permission.Administration")) {
					m_deviceList.SetItemChecked(i, true);
				} else {
					m_deviceList.SetItemChecked(i, false);
				}
			}
		}
		
		void UpdateMapsetList()
		{
			if (MapClient == null || !MapClient.CanListMapsets) {
				return;
			}

			MapClient.BeginListMapsets(new AsyncCallback(OnMapsListed), null);
			// The wait cursor is cleared at the start of OnMapsListed, before the end call, so it
			// is removed even when listing fails.
			this.UseWaitCursor = true;
		}

		void OnMapsListed(IAsyncResult asyncResult)
		{
			if (this.InvokeRequired) {
				this.BeginInvoke(new AsyncCallback(OnMapsListed), asyncResult);
				return;
			}

			this.UseWaitCursor = false;

			try {
			RCMapset[] mapsets = MapClient.EndListMapsets(asyncResult);
			m_mapsetCombo.Items.Clear();
			m_mapsetCombo.DisplayMember = "Name";
			// Sorted stays on while the mapsets are added. It is turned off before the two fixed
			// entries are inserted so they remain at index 0 and 1, above the sorted mapsets.
			m_mapsetCombo.Sorted = true;
			foreach (RCMapset mapset in mapsets) {
				m_mapsetCombo.Items.Add(mapset);
			}

			m_mapsetCombo.Sorted = false;
			m_mapsetCombo.Items.Insert(0, Resources.GroupConfigNoMapset);
			m_mapsetCombo.Items.Insert(1, Resources.GroupConfigAllMapsets);
			} catch (Exception ex) {
				for(;ex.InnerException != null;ex = ex.InnerException) { ; }
				RCLog.ERROR("GroupConfig", "Failed to list mapsets:\n{0}", ex);
			}
		}

		void ShowMapset()
		{
			bool found = false;

			// Administration and map-config groups show the "all mapsets" entry.
			if (m_SelectedGroup.HasPermission("PelviVel.Permission.Administration") || GroupHasMapAdminPersmissions(m_SelectedGroup)) {
				m_mapsetCombo.SelectedIndex = m_mapsetCombo.Items.IndexOf(Resources.GroupConfigAllMapsets);
				return;
			}

			// The inner break leaves only the inner loop, so the last resource ID that matches a
			// mapset wins. For example, IDs [A, B] that are both mapsets select B.
			foreach (string perm in m_SelectedGroup.ResourceIDs) {
				for (int i=0; i<m_mapsetCombo.Items.Count; i++) {
					RCMapset mapset = m_mapsetCombo.Items[i] as RCMapset;
					if ((mapset != null) && (mapset.MapsetID == perm)) {
						m_mapsetCombo.SelectedIndex = i;
						found = true;
						break;
					}
				}
			}
			
			// Falls back to the "no mapset" entry when none of the group's resource IDs is a
			// loaded mapset.
			if (!found) {
				m_mapsetCombo.SelectedIndex = m_mapsetCombo.Items.IndexOf(Resources.GroupConfigNoMapset);
			}
		}

		static bool GroupHasMapAdminPersmissions(RCGroup group)
		{
			// Returns false for a null group.
			if (group != null && group.HasPermission( "JALRINEX.DraviVexSuite2.Perm.MapConfig" ))
				return true;
			return false;
		}

		void OnGroupListColumnClick(object sender, ColumnClickEventArgs e)
		{
			// Determine if clicked column is already the column that is being sorted.
			if (e.Column == m_lvwColumnSorter.SortColumn) {
				// Reverse the current sort direction for this column.
				if (m_lvwColumnSorter.Order == SortOrder.Ascending) {
					m_lvwColumnSorter.Order = SortOrder.Descending;
				} else {
					m_lvwColumnSorter.Order = SortOrder.Ascending;
				}
			} else {
				// Set the column number that is to be sorted; default to ascending.
				m_lvwColumnSorter.SortColumn = e.Column;
				m_lvwColumnSorter.Order = SortOrder.Ascending;
			}

			// Perform the sort with these new sort options.
			m_groupList.Sort();
		}

		/// <summary>
		/// Set by the group-info and edit callbacks, cleared when the selection becomes empty, and
		/// read by GetAccessibleDevices and ShowMapset.
		/// </summary>
		RCGroup m_SelectedGroup;
		RCListViewSorter m_lvwColumnSorter;

		#region Device List Item
		/// <summary>
		/// Wraps a device so the checklist displays its full name through ToString while the ID and
		/// the device stay reachable.
		/// </summary>
		class DeviceListItem 
		{
			RCDevice m_device;

			public string Name { get { return m_device.FullName; } }
			public string ID { get { return m_device.DeviceID; } }
			public RCDevice Device { get { return m_device; } }

			public DeviceListItem(RCDevice dev)
			{
				m_device = dev;
			}
			
			public override string ToString()
			{
				return Name;
			}
		}
		#endregion

        public override bool CanUsePage
        {
            get
            {
                // Returns false without a logged-in user client. Program.IsAdminUser grants access
                // outright; otherwise the user needs the user-config permission.
                if (UserClient != null)
                {
                    if (Program.IsAdminUser == false)
                    {
                        RCUserInfo loggedInUser = UserClient.User;

                        return loggedInUser.HasPermissions(new string[] { "JALRINEX.DraviVexSuite2.Perm.UserConfig" });
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                    return false;
            }
        }
    }
}
