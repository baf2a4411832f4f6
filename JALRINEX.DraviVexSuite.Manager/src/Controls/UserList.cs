using System;
using System.Collections.Generic;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Client;
using JaldeMex.CCTV.UI;

namespace JALRINEX.DraviVexSuite.Manager.Controls {
	public partial class UserList : RCUserControl {


		#region Constants

		private const string EventSelectedUsersChanged = "EventSelectedUsersChanged";

		#endregion

		#region Events

		public event EventHandler SelectedUsersChanged {
			add { AddHandler(EventSelectedUsersChanged, value); }
			remove { RemoveHandler(EventSelectedUsersChanged, value); }
		}

		#endregion

		#region private Fields

		private RCListViewSorter m_lvwColumnSorter;

		#endregion

		#region public Properteis

		/// <summary>
		/// Gets the selceted users in the user list
		/// </summary>
		public RCUser[] SelectedUsers {
			get {
				RCUser[] users = new RCUser[m_listView.SelectedItems.Count];
				int index = 0;
				foreach(System.Windows.Forms.ListViewItem item in m_listView.SelectedItems) {
					users[index++] = item.Tag as RCUser;
				}
				return users;
			}
			set {
				m_listView.SelectedItems.Clear();
				foreach(RCUser user in value) {
					// Items are keyed by UserID (set as the item's Name), so each user passed in
					// must already be listed.
					m_listView.Items[user.UserID].Selected = true;
				}
			}
		}

		/// <summary>
		/// Gets the selcted groups in the user list
		/// </summary>
		public RCGroup[] SelectedGroups {
			get {
				RCGroup[] groups = new RCGroup[m_listView.SelectedItems.Count];
				int index = 0;
				foreach(System.Windows.Forms.ListViewItem item in m_listView.SelectedItems) {
					// Group lookup relies on every item having a group; the array has the same
					// order and length as SelectedUsers, one group per selected item.
					groups[index++] = item.Group.Tag as RCGroup;
				}
				return groups;
			}
		}

		#endregion

		#region Constructors

		public UserList() {
			InitializeComponent();

			// Create the column sorter
			m_lvwColumnSorter = new RCListViewSorter();
			// The sorter must be attached before Sort() is called from the column click handler.
			m_listView.ListViewItemSorter = m_lvwColumnSorter;

		}

		#endregion

		#region Methods

		/// <summary>
		/// Adds a list view group based on RCGroup
		/// </summary>
		private void AddListGroup(RCGroup group) {
			System.Windows.Forms.ListViewGroup currentGroupItem = new System.Windows.Forms.ListViewGroup(group.GroupID, group.GroupName);
			currentGroupItem.Tag = group;
			m_listView.Groups.Add(currentGroupItem);
		}

		/// <summary>
		/// Adds a list view item based on RCUser
		/// </summary>
		private void AddListUser(RCUser user,string groupID) {
			System.Windows.Forms.ListViewItem currentUserItem = new System.Windows.Forms.ListViewItem();
			currentUserItem.Text = user.Username;
			currentUserItem.Name = user.UserID;
			currentUserItem.Tag = user;
			currentUserItem.Group = m_listView.Groups[groupID];
			currentUserItem.ImageKey = "user";
			m_listView.Items.Add(currentUserItem);
		}

		/// <summary>
		/// Missing IDs are ignored, so deletions for users never shown here are harmless.
		/// </summary>
		private void RemoveListUser(string userID) {
			while (m_listView.Items.ContainsKey(userID)) {
				m_listView.Items[userID].Remove();
			}
		}

		/// <summary>
		/// Updates the list user with the specified info
		/// </summary>
		private void UpdateListUser(RCUser user) {
			// Only updates name, text and tag; group membership is left to a full refresh.
			if (m_listView.Items.ContainsKey(user.UserID)) {
				System.Windows.Forms.ListViewItem userItem = m_listView.Items[user.UserID];
				userItem.Name = user.UserID;
				userItem.Text = user.Username;
				userItem.Tag = user;
			}
		}

		/// <summary>
		/// Refreshes all users/groups
		/// </summary>
		public void RefreshUsers() {
			if (!IsInDesign) {
				if (IsLoggedIn) {
					// Get all groups for the user
					m_listView.Enabled = false;
					m_listView.Items.Clear();
					m_listView.Groups.Clear();
					// Items and groups are cleared before the request so that reloads triggered by
					// several server events do not stack duplicates, though callbacks from an
					// earlier refresh can still add to the new list.
					BeginGetGroups(new AsyncCallback(OnGetGroupsComplete), null);
				}
			}
		}

		/// <summary>
		/// Callback from getting groups from server to display
		/// </summary>
		private void OnGetGroupsComplete(IAsyncResult asyncResult) {
			RCGroup[] groups = EndGetGroups(asyncResult);
			foreach(RCGroup group in groups) {
				AddListGroup(group);
				// The group ID travels as the async state so the members callback knows which
				// ListViewGroup to fill; the groups are added first so the members callback can
				// find them by key.
				BeginGetGroupMembers(group.GroupID, new AsyncCallback(OnGetGroupMembersComplete), group.GroupID);
			}
		}

		/// <summary>
		/// Callback from getting group members to display in list
		/// </summary>
		private void OnGetGroupMembersComplete(IAsyncResult asyncResult) {
			try {
				string groupID = asyncResult.AsyncState as string;
				RCUser[] users = EndGetGroupMembers(asyncResult);
				foreach(RCUser user in users) {
					// Update or Add member
					if (m_listView.Items.ContainsKey(user.UserID)) {
						System.Windows.Forms.ListViewItem currUserItem = m_listView.Items[user.UserID];
						// If group is not set then set the group.
						if (currUserItem.Group == null) {
							currUserItem.Group = m_listView.Groups[groupID];
						}
						// When the user already has an item in a different group, a second item is
						// added under this group; the Items key then resolves to the first match,
						// so a user in several groups appears once per group.
						if (currUserItem.Group.Name == groupID) {
							UpdateListUser(user);
						} else {
							AddListUser(user, groupID);
						}
					} else {
						AddListUser(user, groupID);
					}
				}
			} catch (Exception ex) {
				while (ex.InnerException != null) {
					ex = ex.InnerException;
				}
				RCLog.ERROR("UserConfig", "Failed to Get Group Memebers:\n{0}", ex);
			}
			// Runs once per group callback, so the list is re-enabled as soon as the first group's
			// members arrive (or fail), not after all of them.
			m_listView.Enabled = true;
		}

		/// <summary>
		/// Called by client modification methods to begin updating a user on the server
		/// </summary>
		/// <param name="password">null or empty means no update</param>
		public IAsyncResult BeginUpdateUser(RCUser user, string password, string oldGroupID, string newGroupID, AsyncCallback callback, object state) {
			return DoBeginInvoke("UpdateUser", new object[] { user, password, oldGroupID, newGroupID }, callback, state);
		}

		/// <summary>
		/// Method called by client for updating a user
		/// </summary>
		/// <param name="password">null or empty means no update</param>
		public RCUser UpdateUser(RCUser user, string password, string oldGroupID ,string newGroupID) {
			// The user returned by the server replaces the argument, so the password and group
			// calls use the server's UserID.
			user = ModifyUser(user);

			// Update Password
			if (password != null && password != string.Empty) {
				SetUserPassword(user.UserID, null, password);
			}

			// Move to New Group
			if (oldGroupID != newGroupID) {
				// The user is added to the new group before being removed from the old one, so the
				// user is in at least one group at every point between the two calls.
				AddUsersToGroup(new string[] { user.UserID }, newGroupID,true);
				RemoveUsersFromGroup(new string[] { user.UserID }, oldGroupID);
			}

			return user;
		}

		/// <summary>
		/// Gets the return value from the operation
		/// </summary>
		public RCUser EndUpdateUser(IAsyncResult asyncResult) {
			return (RCUser)DoEndInvoke("UpdateUser", asyncResult);
		}

		#endregion

		#region Events

		/// <summary>
		/// Called when user login is complete
		/// </summary>
		protected override void OnLoggedIn(EventArgs args) {
			RefreshUsers();
			base.OnLoggedIn(args);
			// Done after the refresh; the control stays disabled unless the login can query both
			// groups and users.
			Enabled = UserClient.CanQueryGroups && UserClient.CanQueryUsers;
		}

		protected override void OnGroupAdded(RCUserEventArgs args) {
			RefreshUsers();
			base.OnGroupAdded(args);
		}

		protected override void OnGroupDeleted(RCUserEventArgs args) {
			RefreshUsers();
			base.OnGroupDeleted(args);
		}

		protected override void OnGroupMembersChanged(RCUserEventArgs args) {
			RefreshUsers();
			base.OnGroupMembersChanged(args);
		}

		protected override void OnUserAdded(RCUserEventArgs args) {
			RefreshUsers();
			base.OnUserAdded(args);
		}

		protected override void OnUserDeleted(RCUserEventArgs args) {
			// An empty ID list means the deletion is unknown, so the whole list is reloaded
			// instead.
			if (args.UserIDs.Length > 0) {
				foreach(string userID in args.UserIDs) {
					RemoveListUser(userID);
				}
			} else {
				RefreshUsers();
			}
			base.OnUserDeleted(args);
		}

		protected override void OnUserModified(RCUserEventArgs args) {
			// Without the modified user the single item cannot be found, so the list is reloaded.
			if (args.User != null) {
				UpdateListUser(args.User);
			} else {
				RefreshUsers();
			}
			base.OnUserModified(args);
		}

		/// <summary>
		/// Called when the list view has its selection changed
		/// </summary>
		private void OnListViewSelectedIndexChanged(object sender, EventArgs e) {
			// Raised asynchronously so subscribers do not run inside the ListView's own selection
			// handler.
			CallEventAsync(EventSelectedUsersChanged, new EventArgs());
		}

		/// <summary>
		/// Called when the column in the listview has been clicked
		/// </summary>
		private void OnListViewColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e) {
			// Determine if clicked column is already the column that is being sorted.
			if (e.Column == m_lvwColumnSorter.SortColumn) {
				// Reverse the current sort direction for this column.
				if (m_lvwColumnSorter.Order == System.Windows.Forms.SortOrder.Ascending) {
					m_lvwColumnSorter.Order = System.Windows.Forms.SortOrder.Descending;
				} else {
					m_lvwColumnSorter.Order = System.Windows.Forms.SortOrder.Ascending;
				}
			} else {
				// Set the column number that is to be sorted; default to ascending.
				m_lvwColumnSorter.SortColumn = e.Column;
				m_lvwColumnSorter.Order = System.Windows.Forms.SortOrder.Ascending;
			}

			// Perform the sort with these new sort options.
			m_listView.Sort();
		}

		#endregion
	}
}
