/*
 * Lets the user move accounts between two lists: users outside the group named by GroupID on the
 * left, and that group's members on the right. Each move is committed to the server before the
 * lists are updated. Setting GroupID outside the designer calls RefreshUserLists, which fetches
 * both lists asynchronously through GetUserLists and fills the views in OnUsersListed. The add and
 * remove buttons send the selected user IDs to the server, and their callbacks move the matching
 * items between the views and raise GroupMembershipChanged. Each asynchronous callback re-posts
 * itself to the UI thread, and the control stays disabled with a wait cursor from a request until
 * its callback or failure path re-enables it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using JaldeMex.CCTV;
using System.ComponentModel;
namespace JaldeMex.CCTV.UI
{
	public class RCUserPicker : JaldeMex.CCTV.UI.RCUserControl
	{
		/// <summary>
		/// This is the key under which GroupMembershipChanged handlers are stored and later raised
		/// through CallEventAsync.
		/// </summary>
		const string GroupMembershipChangedEvent = "UserListUpdated";

		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.ListView m_allUserList;
		private System.Windows.Forms.ListView m_groupUserList;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button m_addUsers;
		private System.Windows.Forms.Button m_removeUsers;

		private System.Windows.Forms.ColumnHeader m_colFullNameAll;
		private System.Windows.Forms.ColumnHeader m_colUsernameAll;

		private System.Windows.Forms.ColumnHeader m_colFullNameGrp;
		private System.Windows.Forms.ColumnHeader m_colUsernameGrp;
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCUserPicker));
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.m_allUserList = new System.Windows.Forms.ListView();
			this.m_colFullNameAll = new System.Windows.Forms.ColumnHeader();
			this.m_colUsernameAll = new System.Windows.Forms.ColumnHeader();
			this.m_groupUserList = new System.Windows.Forms.ListView();
			this.m_colFullNameGrp = new System.Windows.Forms.ColumnHeader();
			this.m_colUsernameGrp = new System.Windows.Forms.ColumnHeader();
			this.panel1 = new System.Windows.Forms.Panel();
			this.m_addUsers = new System.Windows.Forms.Button();
			this.m_removeUsers = new System.Windows.Forms.Button();
			this.tableLayoutPanel1.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.m_allUserList, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.m_groupUserList, 2, 0);
			this.tableLayoutPanel1.Controls.Add(this.panel1, 1, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// m_allUserList
			// 
			this.m_allUserList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_colFullNameAll,
            this.m_colUsernameAll});
			resources.ApplyResources(this.m_allUserList, "m_allUserList");
			this.m_allUserList.FullRowSelect = true;
			this.m_allUserList.Name = "m_allUserList";
			this.m_allUserList.UseCompatibleStateImageBehavior = false;
			this.m_allUserList.View = System.Windows.Forms.View.List;
			this.m_allUserList.SelectedIndexChanged += new System.EventHandler(this.OnAllUserSelected);
			this.m_allUserList.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.OnColumnClick);
			// 
			// m_colFullNameAll
			// 
			resources.ApplyResources(this.m_colFullNameAll, "m_colFullNameAll");
			// 
			// m_colUsernameAll
			// 
			resources.ApplyResources(this.m_colUsernameAll, "m_colUsernameAll");
			// 
			// m_groupUserList
			// 
			this.m_groupUserList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_colFullNameGrp,
            this.m_colUsernameGrp});
			resources.ApplyResources(this.m_groupUserList, "m_groupUserList");
			this.m_groupUserList.FullRowSelect = true;
			this.m_groupUserList.Name = "m_groupUserList";
			this.m_groupUserList.UseCompatibleStateImageBehavior = false;
			this.m_groupUserList.View = System.Windows.Forms.View.List;
			this.m_groupUserList.SelectedIndexChanged += new System.EventHandler(this.OnGroupUserSelected);
			this.m_groupUserList.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.OnColumnClick);
			// 
			// m_colFullNameGrp
			// 
			resources.ApplyResources(this.m_colFullNameGrp, "m_colFullNameGrp");
			// 
			// m_colUsernameGrp
			// 
			resources.ApplyResources(this.m_colUsernameGrp, "m_colUsernameGrp");
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.m_addUsers);
			this.panel1.Controls.Add(this.m_removeUsers);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// m_addUsers
			// 
			resources.ApplyResources(this.m_addUsers, "m_addUsers");
			this.m_addUsers.Name = "m_addUsers";
			this.m_addUsers.UseVisualStyleBackColor = true;
			this.m_addUsers.Click += new System.EventHandler(this.OnAddUsersToGroup);
			// 
			// m_removeUsers
			// 
			resources.ApplyResources(this.m_removeUsers, "m_removeUsers");
			this.m_removeUsers.Name = "m_removeUsers";
			this.m_removeUsers.UseVisualStyleBackColor = true;
			this.m_removeUsers.Click += new System.EventHandler(this.OnRemoveUsersClick);
			// 
			// RCUserPicker
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "RCUserPicker";
			this.tableLayoutPanel1.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Both list views share this one sorter, so the SortOrder, SortKey and column-click paths
		/// change the same object and then re-sort both views.
		/// </summary>
		RCListViewSorter m_sorter = new RCListViewSorter();

		public RCUserPicker()
		{
			InitializeComponent();
			m_allUserList.ListViewItemSorter = m_sorter;
			m_allUserList.Sort();
			
			m_groupUserList.ListViewItemSorter = m_sorter;
			m_groupUserList.Sort();
		}

		private void OnUsersListed( IAsyncResult asyncResult )
		{
			if ( InvokeRequired )
			{
				// Re-posts this callback to the UI thread, because the completion can arrive on
				// another thread and the list views must be updated on the thread that owns them.
				BeginInvoke( new AsyncCallback( OnUsersListed ), asyncResult );
				return;
			}
			try 
			{
				// Ending the call inside the try means a failed fetch is reported by
				// HandleException after the control is re-enabled.
				PrivUserList userLists = EndGetUserLists( asyncResult );
				LayoutLists( userLists );
				UseWaitCursor = false;
				Enabled = true;
			}
			catch ( Exception ex )
			{
				UseWaitCursor = false;
				Enabled = true;
				HandleException( ex );
			}
		}

		private void LayoutLists( PrivUserList userLists )
		{
			LayoutGroupUsers( userLists );
			LayoutAllUsers( userLists );
		}

		private void LayoutAllUsers( PrivUserList userLists )
		{
			m_allUserList.SuspendLayout();
			try 
			{
				m_allUserList.Items.Clear();
				ListViewItem lvi;
				// Each row shows the full name, then the username, and keeps the RCUser in Tag so
				// the button handlers can read its UserID and PrimaryGroupID.
				foreach ( RCUser user in userLists.AllUsers )
				{
					lvi = new ListViewItem( user.FullName );
					lvi.SubItems.Add( user.Username );
					lvi.Tag = user;
					m_allUserList.Items.Add( lvi );
				}
			}
			finally 
			{
				m_allUserList.ResumeLayout();
			}
		}

		private void LayoutGroupUsers( PrivUserList userLists )
		{
			m_groupUserList.SuspendLayout();
			try 
			{
				m_groupUserList.Items.Clear();
				ListViewItem lvi;
				foreach ( RCUser user in userLists.GroupUsers )
				{
					lvi = new ListViewItem( user.FullName );
					lvi.SubItems.Add( user.Username );
					lvi.Tag = user;
					m_groupUserList.Items.Add( lvi );
				}
			}
			finally 
			{
				m_groupUserList.ResumeLayout();
			}
		}
		
		private IAsyncResult BeginGetUserLists( string groupID, AsyncCallback callback, object asyncState )
		{
			// The operation name must match the one EndGetUserLists passes to DoEndInvoke.
			return DoBeginInvoke( "GetUserLists", new object[] { groupID }, callback, asyncState );
		}

		private PrivUserList EndGetUserLists( IAsyncResult asyncResult )
		{
			return DoEndInvoke( "GetUserLists", asyncResult ) as PrivUserList;
		}

		private void OnAddUsersToGroup( object sender, EventArgs e )
		{
			UseWaitCursor = true;
			Enabled = false;
			try 
			{
				List<string> users = new List<string>();
				RCUser user;
				foreach ( ListViewItem lvi in m_allUserList.SelectedItems )
				{
					user = lvi.Tag as RCUser;
					// The list holds user IDs, not usernames. The same IDs go both to the server
					// and, as the async state, to OnUsersAddedToGroup.
					users.Add( user.UserID );
				}
				base.BeginAddUsersToGroup( users.ToArray(), m_groupID, false, OnUsersAddedToGroup, users.ToArray() );
			}
			catch ( Exception ex )
			{
				UseWaitCursor = false;
				Enabled = true;
				base.HandleException( ex );
			}
		}

		private void OnUsersAddedToGroup( IAsyncResult asyncResult )
		{
			if ( InvokeRequired )
			{
				BeginInvoke( new AsyncCallback( OnUsersAddedToGroup ), asyncResult );
				return;
			}

			try 
			{
				EndAddUsersToGroup( asyncResult );
				// The async state is the ID array passed at the begin call. If it is not a string
				// array, the views are left unchanged and no event is raised.
				string[] usernames = asyncResult.AsyncState as string[];

				if (usernames != null)
				{
					List<ListViewItem> toBeRemoved = new List<ListViewItem>();
					RCUser user;
					// Matches are collected during the loop and removed after it, because removing
					// from Items while enumerating would change the collection being iterated.
					// Each match goes into the group view as a clone, since the original still
					// belongs to the left view. For example, IDs {"u2"} with left rows u1, u2 and
					// u3 moves only u2.
					foreach (ListViewItem lvi in m_allUserList.Items)
					{
						user = lvi.Tag as RCUser;
						for (int i = 0; i < usernames.Length; i++)
						{
							if (user.UserID == usernames[i])
							{
								m_groupUserList.Items.Add(lvi.Clone() as ListViewItem);
								toBeRemoved.Add(lvi);
								break;
							}
						}
					}

					foreach (ListViewItem remove in toBeRemoved)
						m_allUserList.Items.Remove(remove);


					// The event is raised only after EndAddUsersToGroup returned without an
					// exception.
					CallEventAsync(GroupMembershipChangedEvent);
				}
				UseWaitCursor = false;
				Enabled = true;
			}
			catch ( Exception ex )
			{
				UseWaitCursor = false;
				Enabled = true;
				HandleException( ex );
			}
		}

		public event EventHandler GroupMembershipChanged
		{
			add { AddHandler( GroupMembershipChangedEvent, value ); }
			remove { RemoveHandler ( GroupMembershipChangedEvent, value ); }
		}

		public void RefreshUserLists()
		{
			// Without a login the method returns at once and even leaves both lists as they are.
			if ( !IsLoggedIn )
				return;
			// An empty or null group clears both views without contacting the server.
			if ( String.IsNullOrEmpty( m_groupID ) )
			{
				m_allUserList.Items.Clear();
				m_groupUserList.Items.Clear();
				return;
			}
			Enabled = false;
			UseWaitCursor = true;
			try
			{
				BeginGetUserLists( m_groupID, OnUsersListed, null );
			}
			catch ( Exception ex )
			{
				UseWaitCursor = false;
				Enabled = true;
				HandleException( ex );
			}
		}

		private string m_groupID;
		[DefaultValue( null )]
		[Browsable( false )]
		public string GroupID
		{
			get { return m_groupID; }
			set 
			{ 
				m_groupID = value;
				// In the designer, the assignment only stores the value.
				if ( !IsInDesign )
					RefreshUserLists();
			}
		}

		[Category( "Appearance" )]
		[DefaultValue( View.List )]
		[Browsable( true )]
		public View View
		{
			get { return m_allUserList.View; }
			set 
			{ 
				m_allUserList.View = value; 
				m_groupUserList.View = value; 
			}
		}

		[Category( "Behavior" )]
		[DefaultValue( ColumnHeaderStyle.Clickable )]
		[Browsable( true )]
		public ColumnHeaderStyle HeaderStyle
		{
			get { return m_allUserList.HeaderStyle; }
			set
			{ 
				m_allUserList.HeaderStyle = value; 
				m_groupUserList.HeaderStyle = value; 
			}
		}

		[Category( "Behavior" )]
		[DefaultValue( true )]
		[Browsable( true )]
		public bool AllowColumnReorder
		{
			get { return m_allUserList.AllowColumnReorder;	}
			set 
			{ 
				m_allUserList.AllowColumnReorder = value; 
				m_groupUserList.AllowColumnReorder = value; 
			}
		}

		[Category( "Behavior" )]
		[DefaultValue( SortOrder.Ascending )]
		[Browsable( true )]
		public SortOrder SortOrder
		{
			get { return m_sorter.Order; }
			set 
			{ 
				m_sorter.Order = value; 
				m_allUserList.Sort();
				m_groupUserList.Sort();
			}
		}
		
		[Category( "Behavior" )]
		[DefaultValue( "FullName" )]
		[Browsable( true )]
		[Localizable( false )]
		public string SortKey
		{
			get 
			{
				// The key is decided against the left view's column indexes, and both views are
				// then sorted by that index, so both views must keep the same column order.
				if ( m_sorter.SortColumn == m_colFullNameAll.Index )
					return "FullName";
				else if ( m_sorter.SortColumn == m_colUsernameAll.Index )
					return "Username";
				return String.Empty;
			}
			set
			{
				switch( value )
				{
					case "FullName":
						m_sorter.SortColumn = m_colFullNameAll.Index;
						break;
					case "Username":
						m_sorter.SortColumn = m_colUsernameAll.Index;
						break;
					default:
						// Any other key, including an empty string, falls back to column 0.
						m_sorter.SortColumn = 0;
						break;
				}
				m_allUserList.Sort();
				m_groupUserList.Sort();
			}
		}

		/// <summary>
		/// Carries both arrays from the background fetch to OnUsersListed. The constructor checks
		/// each array with ParamCheck.NotNull, and the getters return the stored arrays themselves.
		/// </summary>
		internal sealed class PrivUserList
		{
			public PrivUserList( RCUser[] group, RCUser[] all )
			{
				Galvoza.NetMedEx.Utility.ParamCheck.NotNull( group );
				Galvoza.NetMedEx.Utility.ParamCheck.NotNull( all );
				m_groupUsers = group;
				m_allUsers = all;
			}

			private RCUser[] m_groupUsers;
			public RCUser[] GroupUsers
			{
				get { return m_groupUsers; }
			}

			private RCUser[] m_allUsers;
			public RCUser[] AllUsers
			{
				get { return m_allUsers; }
			}
		}
	
		internal PrivUserList GetUserLists( string groupID )
		{
			// The first query fetches every user; the second, made only when a group ID is given,
			// fetches that group's members.
			RCUserQuery qry = new RCUserQuery( null, false );
			RCUser[] users = UserClient.QueryUsers( qry );
			RCUser[] groupUsers = new RCUser[0];

			if ( !String.IsNullOrEmpty( groupID ) )
			{
				qry = new RCUserQuery( groupID, false );
				groupUsers = UserClient.QueryUsers( qry );
			}

			List<RCUser> all = new List<RCUser>();
			List<RCUser> grp = new List<RCUser>();
			bool added;

			// Splits the full list by UserID: with all users A, B and C and member B, the result
			// is group [B] and others [A, C]. The group array holds objects from the first query,
			// so a member returned only by the second query appears in neither view.
			foreach ( RCUser user in users )
			{
				added = false;
				foreach ( RCUser x in groupUsers )
				{
					if ( x.UserID == user.UserID )
					{
						added = true;
						break;
					}
				}
				
				if ( added )
					grp.Add( user );
				else
					all.Add( user );
			}

			return new PrivUserList( grp.ToArray(), all.ToArray() );
		}

		private void OnAllUserSelected( object sender, EventArgs e )
		{
			m_addUsers.Enabled = m_allUserList.SelectedItems.Count > 0;
		}

		private void OnGroupUserSelected( object sender, EventArgs e )
		{
			// Users whose primary group is this group are deselected so they cannot be picked for
			// removal. They are gathered first and deselected afterwards so that SelectedItems
			// does not change while it is being enumerated.
			List<ListViewItem> exclude = new List<ListViewItem>();
			RCUser user;
			foreach ( ListViewItem lvi in m_groupUserList.SelectedItems )
			{
				user = lvi.Tag as RCUser;
				if ( user.PrimaryGroupID == m_groupID )
				{
					exclude.Add( lvi );
				}
			}
			foreach ( ListViewItem lvi in exclude )
			{
				lvi.Selected = false;
			}
			// The remove button is enabled only if a removable user is still selected.
			m_removeUsers.Enabled = m_groupUserList.SelectedItems.Count > 0;
		}

		private void OnRemoveUsersClick( object sender, EventArgs e )
		{
			UseWaitCursor = true;
			Enabled = false;
			try 
			{
				List<string> users = new List<string>();
				RCUser user;
				foreach ( ListViewItem lvi in m_groupUserList.SelectedItems )
				{
					user = lvi.Tag as RCUser;
					if ( user.PrimaryGroupID == m_groupID )
					{
						// Cannot remove users from primary groups
						LOG.WARN( true, "Cannot remove user {0} from primary group {1}", user.FullName, m_groupID );
						continue;
					}
					users.Add( user.UserID );
				}
				// When every selected user was skipped, the UI is restored and no server call is
				// made.
				if ( users.Count == 0 )
				{
					UseWaitCursor = false;
					Enabled = true;
					return;
				}

				BeginRemoveUsersFromGroup( users.ToArray(), m_groupID, OnUsersRemovedFromGroup, users.ToArray() );
			}
			catch ( Exception ex )
			{
				UseWaitCursor = false;
				Enabled = true;
				base.HandleException( ex );
			}
		}

		private void OnUsersRemovedFromGroup( IAsyncResult asyncResult )
		{
			if ( InvokeRequired )
			{
				BeginInvoke( new AsyncCallback( OnUsersRemovedFromGroup ), asyncResult );
				return;
			}

			try 
			{
				EndRemoveUsersFromGroup( asyncResult );
				// This mirrors OnUsersAddedToGroup in the other direction: matching rows are
				// cloned into the left view and removed from the group view after the loop.
				string[] usernames = asyncResult.AsyncState as string[];

				if (usernames != null)
				{
					List<ListViewItem> toBeRemoved = new List<ListViewItem>();
					RCUser user;
					foreach (ListViewItem lvi in m_groupUserList.Items)
					{
						user = lvi.Tag as RCUser;
						for (int i = 0; i < usernames.Length; i++)
						{
							if (user.UserID == usernames[i])
							{
								m_allUserList.Items.Add(lvi.Clone() as ListViewItem);
								toBeRemoved.Add(lvi);
								break;
							}
						}
					}

					foreach (ListViewItem remove in toBeRemoved)
						m_groupUserList.Items.Remove(remove);


					CallEventAsync(GroupMembershipChangedEvent);
				}
				UseWaitCursor = false;
				Enabled = true;
			}
			catch ( Exception ex )
			{
				UseWaitCursor = false;
				Enabled = true;
				HandleException( ex );
			}
		}

		private void OnColumnClick(object sender, ColumnClickEventArgs e)
		{
			// Determine if clicked column is already the column that is being sorted.
			if ( e.Column == m_sorter.SortColumn )
			{
				// Reverse the current sort direction for this column.
				m_sorter.ToggleSortOrder();
			}
			else
			{
				// Set the column number that is to be sorted; default to ascending.
				m_sorter.SortColumn = e.Column;
				m_sorter.Order = SortOrder.Ascending;
			}

			// Perform the sort with these new sort options.
			m_allUserList.Sort();
			// Both views are re-sorted because they share the sorter.
			m_groupUserList.Sort();
		}
	}
}
