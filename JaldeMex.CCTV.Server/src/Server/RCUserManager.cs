using System;
using System.Collections.Generic;
using System.Security;

using Galvoza.NetMedEx.Utility;

using JaldeMex.CCTV.Server.Store;

namespace JaldeMex.CCTV.Server
{
	/// <summary>
	/// The users service: users and groups kept in a user store, and the server's authentication
	/// over that store and a login store (see <c>RCUserAuth</c>).
	/// </summary>
	[RCEvent(RCUserConst.Events.UserLogin, RCUserConst.Events.UserLogout,
		RCUserConst.Events.SessionTimeout, RCUserConst.Events.SecurityFailure)]
	[RCEvent(new string[] {
		RCUserConst.Events.UserAdded,
		RCUserConst.Events.UserDeleted,
		RCUserConst.Events.UserUpdated,
		RCUserConst.Events.GroupAdded,
		RCUserConst.Events.GroupDeleted,
		RCUserConst.Events.GroupUpdated,
		RCUserConst.Events.GroupMembersChanged
		}, PropagateToClient = true)]
	public class RCUserManager : RCClientServiceBase, IRCUserManager, IRCAuthentication
	{
		private static RCServiceInfo sm_info = new RCServiceInfo(RCUserConst.ComponentName, typeof(IRCUserManager));

		private IRCUserStore m_users;
		private RCUserAuth m_auth;

		/// <summary>
		/// The stores are left open on shutdown: whoever created them closes them.
		/// </summary>
		public RCUserManager(IRCUserStore userStore, IRCLoginStore loginStore) : base(sm_info)
		{
			ParamCheck.NotNull(userStore);
			ParamCheck.NotNull(loginStore);

			m_users = userStore;
			m_auth = new RCUserAuth(userStore, loginStore, new RCAuthEventHandler(RaiseEvent));
		}

		#region Private helpers

		protected sealed override string GetLicenseProductName()
		{
			return "PelviVel.Server";
		}

		private void RaiseUserEvent(string eventType, string userID)
		{
			RaiseEvent(eventType, RCEvent.UniversalResource, new RCParam(RCUserConst.EventParams.UserID, userID));
		}

		private void RaiseGroupEvent(string eventType, string groupID)
		{
			RaiseEvent(eventType, RCEvent.UniversalResource, new RCParam(RCUserConst.EventParams.GroupID, groupID));
		}

		private void RaiseMembersChanged(string groupID, string[] userIDs)
		{
			RaiseEvent(RCUserConst.Events.GroupMembersChanged, RCEvent.UniversalResource,
				new RCParam(RCUserConst.EventParams.GroupID, groupID),
				new RCParam(RCUserConst.EventParams.GroupMembers, userIDs));
		}

		private RCGroup GetExistingGroup(string groupID)
		{
			RCGroup group = m_users.GetGroup(groupID);
			if (group == null)
			{
				throw new ArgumentException("No such group");
			}
			return group;
		}

		/// <summary>
		/// Stores the group with a new resource list, keeping the permissions of the resources it
		/// already had, and raises GroupUpdated.
		/// </summary>
		private void SetGroupResources(RCGroup group, Dictionary<string, string[]> resources)
		{
			m_users.UpdateGroup(new RCGroup(group.GroupID, group.GroupName, group.Privilege, resources, group.Permissions));
			RaiseGroupEvent(RCUserConst.Events.GroupUpdated, group.GroupID);
		}

		#endregion

		#region IRCUserManager Members

		[RCPermission(RCUserConst.Perms.CanQueryUsers)]
		RCUser[] IRCUserManager.QueryUsers(string token, RCUserQuery query)
		{
			ParamCheck.NotNull(query);
			using (Authenticate(token))
			{
				return m_users.QueryUsers(query);
			}
		}

		[RCPermission(RCUserConst.Perms.CanQueryGroups)]
		RCGroup[] IRCUserManager.QueryGroups(string token, RCGroupQuery query)
		{
			using (Authenticate(token))
			{
				return m_users.QueryGroups(query);
			}
		}

		[RCPermission(RCUserConst.Perms.CanQueryGroups)]
		RCGroup IRCUserManager.GetGroup(string token, string groupID)
		{
			using (Authenticate(token))
			{
				return m_users.GetGroup(groupID);
			}
		}

		[RCPermission(RCUserConst.Perms.CanModifyUserData)]
		RCUser IRCUserManager.AddUser(string token, RCUser user, string groupID)
		{
			ParamCheck.NotNull(user);
			using (Authenticate(token))
			{
				m_users.AddUser(user);
				if (!string.IsNullOrEmpty(groupID))
				{
					m_users.AddUsersToGroup(new string[] { user.UserID }, groupID, true);
				}

				RaiseUserEvent(RCUserConst.Events.UserAdded, user.UserID);
				return m_users.GetUser(user.UserID);
			}
		}

		[RCPermission(RCUserConst.Perms.CanModifyUserData)]
		RCUser IRCUserManager.UpdateUser(string token, RCUser updatedUser)
		{
			ParamCheck.NotNull(updatedUser);
			using (Authenticate(token))
			{
				m_users.UpdateUser(updatedUser);
				RaiseUserEvent(RCUserConst.Events.UserUpdated, updatedUser.UserID);
				return m_users.GetUser(updatedUser.UserID);
			}
		}

		[RCPermission(RCUserConst.Perms.CanModifyUserData)]
		void IRCUserManager.DeleteUser(string token, string userID)
		{
			ParamCheck.NotNullOrEmpty(userID);
			using (Authenticate(token))
			{
				m_users.DeleteUser(userID);
				RaiseUserEvent(RCUserConst.Events.UserDeleted, userID);
			}
		}

		/// <summary>
		/// The passwords come as the client sends them, in plain text. The old one, when given,
		/// must match the stored one; the new one is stored hashed.
		/// </summary>
		[RCPermission(RCUserConst.Perms.CanModifyPassword)]
		void IRCUserManager.SetPassword(string token, string userID, string oldPassCrypt, string newPassCrypt)
		{
			ParamCheck.NotNullOrEmpty(userID);
			ParamCheck.NotNullOrEmpty(newPassCrypt);
			using (Authenticate(token))
			{
				if (oldPassCrypt != null &&
					RCPassHasher.HashPassword(RCPassHasher.SecureHash, oldPassCrypt) != m_users.GetPassword(userID))
				{
					LOG.WARN(true, "Old password of user '{0}' doesn't match", userID);
					throw new SecurityException("Old password doesn't match");
				}

				m_users.SetPassword(userID, RCPassHasher.HashPassword(RCPassHasher.SecureHash, newPassCrypt));
				RaiseUserEvent(RCUserConst.Events.UserUpdated, userID);
			}
		}

		[RCPermission(RCUserConst.Perms.CanModifyGroupData)]
		RCGroup IRCUserManager.AddGroup(string token, RCGroup group)
		{
			ParamCheck.NotNull(group);
			using (Authenticate(token))
			{
				m_users.AddGroup(group);
				RaiseGroupEvent(RCUserConst.Events.GroupAdded, group.GroupID);
				return m_users.GetGroup(group.GroupID);
			}
		}

		[RCPermission(RCUserConst.Perms.CanModifyGroupData)]
		RCGroup IRCUserManager.UpdateGroup(string token, RCGroup updatedGroup)
		{
			ParamCheck.NotNull(updatedGroup);
			using (Authenticate(token))
			{
				m_users.UpdateGroup(updatedGroup);
				RaiseGroupEvent(RCUserConst.Events.GroupUpdated, updatedGroup.GroupID);
				return m_users.GetGroup(updatedGroup.GroupID);
			}
		}

		[RCPermission(RCUserConst.Perms.CanModifyGroupData)]
		void IRCUserManager.DeleteGroup(string token, string groupID)
		{
			ParamCheck.NotNullOrEmpty(groupID);
			using (Authenticate(token))
			{
				m_users.DeleteGroup(groupID);
				RaiseGroupEvent(RCUserConst.Events.GroupDeleted, groupID);
			}
		}

		[RCPermission(RCUserConst.Perms.CanModifyGroupData)]
		void IRCUserManager.AddUsersToGroup(string token, string[] userIDs, string groupID, bool makePrimary)
		{
			using (Authenticate(token))
			{
				m_users.AddUsersToGroup(userIDs, groupID, makePrimary);
				RaiseMembersChanged(groupID, userIDs);
			}
		}

		[RCPermission(RCUserConst.Perms.CanModifyGroupData)]
		void IRCUserManager.RemoveUsersFromGroup(string token, string[] userIDs, string groupID)
		{
			using (Authenticate(token))
			{
				m_users.RemoveUsersFromGroup(userIDs, groupID);
				RaiseMembersChanged(groupID, userIDs);
			}
		}

		[RCPermission(RCUserConst.Perms.CanModifyGroupData)]
		void IRCUserManager.AddResourcesToGroup(string token, string[] resourceIDs, string groupID)
		{
			ParamCheck.NotNull(resourceIDs);
			using (Authenticate(token))
			{
				RCGroup group = GetExistingGroup(groupID);
				Dictionary<string, string[]> resources = new Dictionary<string, string[]>(group.ResourceIDPermissions);
				foreach (string resourceID in resourceIDs)
				{
					if (!resources.ContainsKey(resourceID)) resources.Add(resourceID, new string[0]);
				}
				SetGroupResources(group, resources);
			}
		}

		[RCPermission(RCUserConst.Perms.CanModifyGroupData)]
		void IRCUserManager.RemoveResourcesFromGroup(string token, string[] resourceIDs, string groupID)
		{
			ParamCheck.NotNull(resourceIDs);
			using (Authenticate(token))
			{
				RCGroup group = GetExistingGroup(groupID);
				Dictionary<string, string[]> resources = new Dictionary<string, string[]>(group.ResourceIDPermissions);
				foreach (string resourceID in resourceIDs)
				{
					resources.Remove(resourceID);
				}
				SetGroupResources(group, resources);
			}
		}

		[RCPermission(RCUserConst.Perms.CanModifyGroupData)]
		void IRCUserManager.SetGroupPermissions(string token, string[] permissions, string groupID)
		{
			using (Authenticate(token))
			{
				RCGroup group = GetExistingGroup(groupID);
				m_users.UpdateGroup(new RCGroup(group.GroupID, group.GroupName, group.Privilege, group.ResourceIDPermissions, permissions));
				RaiseGroupEvent(RCUserConst.Events.GroupUpdated, groupID);
			}
		}

		[RCPermission(RCConst.CorePerms.NoneRequired)]
		RCUserInfo IRCUserManager.AuthenticateUser(string username, string password)
		{
			return m_auth.AuthenticateUser(username, password);
		}

		#endregion

		#region IRCAuthentication Members

		RCAuthInfo IRCAuthentication.GetAuthInfo(string username, string sessionID)
		{
			return m_auth.GetAuthInfo(username, sessionID);
		}

		RCUserInfo IRCAuthentication.Login(RCLogin login)
		{
			return m_auth.Login(login);
		}

		void IRCAuthentication.Logout(string token)
		{
			m_auth.Logout(token);
		}

		IDisposable IRCAuthentication.Authenticate(string token, string[] permissions)
		{
			return m_auth.Authenticate(token, permissions);
		}

		IRCAuthUser IRCAuthentication.AuthUser
		{
			get { return m_auth.AuthUser; }
		}

		bool IRCAuthentication.CanAccess(string userID, string resourceID)
		{
			return m_auth.CanAccess(userID, resourceID);
		}

		bool IRCAuthentication.HasPermission(string userID, string permission)
		{
			return m_auth.HasPermission(userID, permission);
		}

		RCParam IRCAuthentication.GetUserParam(string userID, string paramName)
		{
			return m_auth.GetUserParam(userID, paramName);
		}

		void IRCAuthentication.SetUserParam(string userID, RCParam param)
		{
			m_auth.SetUserParam(userID, param);
		}

		int IRCAuthentication.GetUserPrivilege(string userID)
		{
			return m_auth.GetUserPrivilege(userID);
		}

		#endregion
	}
}
