namespace JaldeMex.CCTV.Client
{
	#region References

	using System;

	#endregion

	#region RCUserClient

	/// <summary>
	/// Client of the user manager service: users, groups, group members and group resources.
	/// </summary>
	public class RCUserClient : RCServiceClient
	{
		#region Construction

		public RCUserClient(RCServerClient client, IRCClientService service)
			: base(client, typeof(IRCUserManager), service)
		{
		}

		#endregion

		#region Events

		private const string UserAddedEvent = "UserAdded";
		private const string UserDeletedEvent = "UserDeleted";
		private const string UserUpdatedEvent = "UserUpdated";
		private const string GroupAddedEvent = "GroupAdded";
		private const string GroupDeletedEvent = "GroupDeleted";
		private const string GroupUpdatedEvent = "GroupUpdated";
		private const string GroupMembersChangedEvent = "GroupMembersChanged";

		public event RCUserClientHandler UserAdded
		{
			add { this.AddHandler(UserAddedEvent, value); }
			remove { this.RemoveHandler(UserAddedEvent, value); }
		}
		public event RCUserClientHandler UserDeleted
		{
			add { this.AddHandler(UserDeletedEvent, value); }
			remove { this.RemoveHandler(UserDeletedEvent, value); }
		}
		public event RCUserClientHandler UserUpdated
		{
			add { this.AddHandler(UserUpdatedEvent, value); }
			remove { this.RemoveHandler(UserUpdatedEvent, value); }
		}
		public event RCGroupClientHandler GroupAdded
		{
			add { this.AddHandler(GroupAddedEvent, value); }
			remove { this.RemoveHandler(GroupAddedEvent, value); }
		}
		public event RCGroupClientHandler GroupDeleted
		{
			add { this.AddHandler(GroupDeletedEvent, value); }
			remove { this.RemoveHandler(GroupDeletedEvent, value); }
		}
		public event RCGroupClientHandler GroupUpdated
		{
			add { this.AddHandler(GroupUpdatedEvent, value); }
			remove { this.RemoveHandler(GroupUpdatedEvent, value); }
		}
		public event RCGroupMembersHandler GroupMembersChanged
		{
			add { this.AddHandler(GroupMembersChangedEvent, value); }
			remove { this.RemoveHandler(GroupMembersChangedEvent, value); }
		}

		private RCUserClientEventArgs UserArgsFromEvent(RCEvent evt)
		{
			return new RCUserClientEventArgs(evt.GetStringValue(RCUserConst.EventParams.UserID, null));
		}

		private RCGroupClientEventArgs GroupArgsFromEvent(RCEvent evt)
		{
			return new RCGroupClientEventArgs(evt.GetStringValue(RCUserConst.EventParams.GroupID, null));
		}

		/// <summary>
		/// An event without the members parameter gives an empty member list.
		/// </summary>
		private RCGroupMembersEventArgs MembersArgsFromEvent(RCEvent evt)
		{
			RCParam members = evt[RCUserConst.EventParams.GroupMembers];
			StringList userIDs = (members == null || members.IsNull) ? new StringList() : new StringList(members.AsStringArray);
			return new RCGroupMembersEventArgs(evt.GetStringValue(RCUserConst.EventParams.GroupID, null), userIDs.ToArray());
		}

		/// <summary>
		/// Handlers run asynchronously; other event types are ignored.
		/// </summary>
		protected override void OnEvent(RCEvent evt)
		{
			switch(evt.EventType)
			{
				case RCUserConst.Events.UserAdded:
					this.CallEventAsync(UserAddedEvent, this.UserArgsFromEvent(evt));
					break;
				case RCUserConst.Events.UserDeleted:
					this.CallEventAsync(UserDeletedEvent, this.UserArgsFromEvent(evt));
					break;
				case RCUserConst.Events.UserUpdated:
					this.CallEventAsync(UserUpdatedEvent, this.UserArgsFromEvent(evt));
					break;
				case RCUserConst.Events.GroupAdded:
					this.CallEventAsync(GroupAddedEvent, this.GroupArgsFromEvent(evt));
					break;
				case RCUserConst.Events.GroupDeleted:
					this.CallEventAsync(GroupDeletedEvent, this.GroupArgsFromEvent(evt));
					break;
				case RCUserConst.Events.GroupUpdated:
					this.CallEventAsync(GroupUpdatedEvent, this.GroupArgsFromEvent(evt));
					break;
				case RCUserConst.Events.GroupMembersChanged:
					this.CallEventAsync(GroupMembersChangedEvent, this.MembersArgsFromEvent(evt));
					break;
			}
		}

		#endregion

		#region Service Reference

		private IRCUserManager Service { get { return base.Service as IRCUserManager; } }

		#endregion

		#region Service Methods

		// QueryUsers
		public bool CanQueryUsers { get { return this.CanCallMethod("QueryUsers"); } }
		public IAsyncResult BeginQueryUsers(RCUserQuery query, AsyncCallback callback, object asyncState)
		{ return this.BeginInvoke("QueryUsers", new object[] { query }, callback, asyncState); }
		public RCUser[] QueryUsers(RCUserQuery query)
		{ return this.Service.QueryUsers(Token, query); }
		public RCUser[] EndQueryUsers(IAsyncResult asyncResult)
		{ return this.EndInvoke("QueryUsers", asyncResult) as RCUser[]; }

		// QueryGroups
		public bool CanQueryGroups { get { return this.CanCallMethod("QueryGroups"); } }
		public IAsyncResult BeginQueryGroups(RCGroupQuery query, AsyncCallback callback, object asyncState)
		{ return this.BeginInvoke("QueryGroups", new object[] { query }, callback, asyncState); }
		public RCGroup[] QueryGroups(RCGroupQuery query)
		{ return this.Service.QueryGroups(Token, query); }
		public RCGroup[] EndQueryGroups(IAsyncResult asyncResult)
		{ return this.EndInvoke("QueryGroups", asyncResult) as RCGroup[]; }

		// AddUser
		public bool CanAddUser { get { return this.CanCallMethod("AddUser"); } }
		public RCUser AddUser(RCUser user, string groupID)
		{
			return this.Service.AddUser(Token, user, groupID);
		}

		// UpdateUser
		public bool CanUpdateUser { get { return this.CanCallMethod("UpdateUser"); } }
		public RCUser UpdateUser(RCUser user)
		{
			return this.Service.UpdateUser(Token, user);
		}

		// DeleteUser
		public bool CanDeleteUser { get { return this.CanCallMethod("DeleteUser"); } }
		public void DeleteUser(string userID)
		{
			this.Service.DeleteUser(Token, userID);
		}

		// SetUserPassword: the service method is SetPassword; the passwords go as given.
		public bool CanSetUserPassword { get { return this.CanCallMethod("SetPassword"); } }
		public IAsyncResult BeginSetUserPassword(string userID, string oldPassword, string newPassword, AsyncCallback callback, object asyncState)
		{ return this.BeginInvoke("SetUserPassword", new object[] { userID, oldPassword, newPassword }, callback, asyncState); }
		public void SetUserPassword(string userID, string oldPassword, string newPassword)
		{
			this.Service.SetPassword(Token, userID, oldPassword, newPassword);
		}
		public void EndSetUserPassword(IAsyncResult asyncResult)
		{ this.EndInvoke("SetUserPassword", asyncResult); }

		// AuthenticateUser: checks another user's credentials without logging in; null when refused.
		public RCUserInfo AuthenticateUser(string username, string password)
		{
			return this.Service.AuthenticateUser(username, password);
		}

		// AddGroup
		public bool CanAddGroup { get { return this.CanCallMethod("AddGroup"); } }
		public IAsyncResult BeginAddGroup(RCGroup group, AsyncCallback callback, object asyncState)
		{ return this.BeginInvoke("AddGroup", new object[] { group }, callback, asyncState); }
		public RCGroup AddGroup(RCGroup group)
		{
			return this.Service.AddGroup(Token, group);
		}
		public RCGroup EndAddGroup(IAsyncResult asyncResult)
		{ return this.EndInvoke("AddGroup", asyncResult) as RCGroup; }

		// UpdateGroup
		public bool CanUpdateGroup { get { return this.CanCallMethod("UpdateGroup"); } }
		public IAsyncResult BeginUpdateGroup(RCGroup group, AsyncCallback callback, object asyncState)
		{ return this.BeginInvoke("UpdateGroup", new object[] { group }, callback, asyncState); }
		public RCGroup UpdateGroup(RCGroup group)
		{
			return this.Service.UpdateGroup(Token, group);
		}
		public RCGroup EndUpdateGroup(IAsyncResult asyncResult)
		{ return this.EndInvoke("UpdateGroup", asyncResult) as RCGroup; }

		// DeleteGroup
		public bool CanDeleteGroup { get { return this.CanCallMethod("DeleteGroup"); } }
		public IAsyncResult BeginDeleteGroup(string groupID, AsyncCallback callback, object asyncState)
		{ return this.BeginInvoke("DeleteGroup", new object[] { groupID }, callback, asyncState); }
		public void DeleteGroup(string groupID)
		{
			this.Service.DeleteGroup(Token, groupID);
		}
		public void EndDeleteGroup(IAsyncResult asyncResult)
		{ this.EndInvoke("DeleteGroup", asyncResult); }

		// GetGroup
		public RCGroup GetGroup(string groupID)
		{
			return this.Service.GetGroup(Token, groupID);
		}

		// AddUsersToGroup
		public bool CanAddUsersToGroup { get { return this.CanCallMethod("AddUsersToGroup"); } }
		public void AddUsersToGroup(string[] userIDs, string groupID, bool makePrimary)
		{
			this.Service.AddUsersToGroup(Token, userIDs, groupID, makePrimary);
		}

		// RemoveUsersFromGroup
		public bool CanRemoveUsersFromGroup { get { return this.CanCallMethod("RemoveUsersFromGroup"); } }
		public void RemoveUsersFromGroup(string[] userIDs, string groupID)
		{
			this.Service.RemoveUsersFromGroup(Token, userIDs, groupID);
		}

		// AddResourcesToGroup
		public IAsyncResult BeginAddResourcesToGroup(string[] resourceIDs, string groupID, AsyncCallback callback, object asyncState)
		{ return this.BeginInvoke("AddResourcesToGroup", new object[] { resourceIDs, groupID }, callback, asyncState); }
		public void AddResourcesToGroup(string[] resourceIDs, string groupID)
		{
			this.Service.AddResourcesToGroup(Token, resourceIDs, groupID);
		}
		public void EndAddResourcesToGroup(IAsyncResult asyncResult)
		{ this.EndInvoke("AddResourcesToGroup", asyncResult); }

		// RemoveResourcesFromGroup
		public IAsyncResult BeginRemoveResourcesFromGroup(string[] resourceIDs, string groupID, AsyncCallback callback, object asyncState)
		{ return this.BeginInvoke("RemoveResourcesFromGroup", new object[] { resourceIDs, groupID }, callback, asyncState); }
		public void RemoveResourcesFromGroup(string[] resourceIDs, string groupID)
		{
			this.Service.RemoveResourcesFromGroup(Token, resourceIDs, groupID);
		}
		public void EndRemoveResourcesFromGroup(IAsyncResult asyncResult)
		{ this.EndInvoke("RemoveResourcesFromGroup", asyncResult); }

		#endregion
	}

	#endregion
}
