/*
 * Keeps users, groups, passwords, per-user parameters and group permissions in a typed RCUserSet
 * dataset that RCXmlStoreBase loads from and saves to a file, and serves them through explicit
 * IRCUserStore members. Every one of those members holds SyncRoot for its whole body, and those
 * that change rows call Save before leaving the lock. Two converters turn rows into RCUser and
 * RCGroup objects, and queries and access checks rebuild these objects from rows on each call.
 * Group membership lives in UserGroupMap rows, separate from each user's PrimaryGroup column, and
 * removal and group deletion refuse to break a primary-group link.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Galvoza.NetMedEx.Utility;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Server.Store.Xsd;

namespace JaldeMex.CCTV.Server.Store
{
	/// <summary>
	/// Dataset based DB object
	/// </summary>
	public class RCXmlUserStore : RCXmlStoreBase, IRCUserStore, IRCServerStore
	{
		/// <summary>
		/// Passes true for mustClose, so the one-argument form behaves like the two-argument form
		/// with that flag set.
		/// </summary>
		public RCXmlUserStore (string filepath): this (filepath, true)
		{}

		public RCXmlUserStore (string filepath, bool mustClose): base (filepath, typeof(RCUserSet), mustClose)
		{}

		/// <summary>
		/// Hides the base DB member and casts the base DataSet to the typed RCUserSet that the base
		/// constructor was told to create.
		/// </summary>
		new private RCUserSet DB { get { return DataSet as RCUserSet; } }
		/// <summary>
		/// Lets members call other explicit IRCUserStore implementations on this object, such as
		/// QueryGroups from DeleteUser.
		/// </summary>
		private IRCUserStore IThis { get { return this; } }

		#region Converter
		/// <summary>
		/// Returns null for any row that is not a GroupsRow, which lets GetGroup pass the result of
		/// an untyped Find straight in.
		/// </summary>
		private RCGroup GetGroupFromRow (DataRow dRow)
		{
			RCUserSet.GroupsRow gRow = dRow as RCUserSet.GroupsRow;
			if (gRow == null) return null;

			// Get the permissions
			StringList permissions = new StringList ();
			foreach (DataRow dPermRow in gRow.GetChildRows ("GroupPerms"))
			{
				RCUserSet.PermsRow permRow = (RCUserSet.PermsRow)dPermRow;
				permissions.Add (permRow.PermName);
			}

			// Get the objects
			Dictionary<string, string[]> resources = new Dictionary<string, string[]>();
			// Maps each ObjectID to its ResPerms permissions. Dictionary.Add throws if two object
			// rows under one group share an ObjectID.
			foreach (DataRow dResRow in gRow.GetChildRows ("GroupObjects"))
			{
				RCUserSet.ObjectsRow resRow = (RCUserSet.ObjectsRow)dResRow;
				StringList resPerms = new StringList();
				foreach (DataRow dResPermRow in resRow.GetChildRows ("ResPerms"))
				{
					RCUserSet.ResourcePermissionsRow resPermRow = (RCUserSet.ResourcePermissionsRow) dResPermRow;
					resPerms.Add (resPermRow.Permission);
				}
				resources.Add (resRow.ObjectID, resPerms.ToArray());
			}

			// A null Privilege column falls back to RCGroup.DefaultPrivilege, the same rule
			// GetUserPrivilege applies.
			int privilege = RCGroup.DefaultPrivilege;
			if (!gRow.IsPrivilegeNull()) privilege = gRow.Privilege;

			return new RCGroup (gRow.GroupID, gRow.GroupName, privilege, resources, permissions.ToArray ());
		}
		/// <summary>
		/// Returns null for a null or non-UsersRow argument, so GetUser returns null for an unknown
		/// ID.
		/// </summary>
		private RCUser GetUserFromRow (DataRow row)
		{
			RCUserSet.UsersRow uRow = row as RCUserSet.UsersRow;
			if (uRow == null) return null;

			RCUser user = new RCUser(uRow.UserID, uRow.Username, uRow.FullName, uRow.IsEnabled, uRow.PrimaryGroup);

			// Set all the parameters
			RCUserSet.UserParamsRow[] paramRows = row.GetChildRows ("UserParams") as RCUserSet.UserParamsRow[];
			// If the child rows do not cast to the typed array, the user is returned without
			// parameters and no error is raised.
			if (paramRows != null)
			{
				foreach (RCUserSet.UserParamsRow userParamRow in paramRows)
					user[userParamRow.Name] = RCParam.FromStringPair (userParamRow.Name, userParamRow.Value);
			}

			return user;
		}
		#endregion

		#region IRCUserStore
		/// <summary>
		/// The lock is taken even for a single count read, so the read never overlaps a writer
		/// holding SyncRoot.
		/// </summary>
		int IRCUserStore.GetUserCount()
		{
			// Get the user count
			int count;
			using (SyncRoot.Enter())
			{
				count = DB.Users.Count;
			}
			return count;
		}

		/// <summary>
		/// Returns null when the user has no Passwords row. The value is whatever hash SetPassword
		/// stored, and it is never compared here.
		/// </summary>
		string IRCUserStore.GetPassword(string userID)
		{
			ParamCheck.NotNullOrEmpty(userID);
			string pwd;
			using (SyncRoot.Enter())
			{
				// Get the password
				RCUserSet.PasswordsRow passRow = DB.Passwords.Rows.Find (userID) as RCUserSet.PasswordsRow;
				if (passRow == null) return null;
				pwd = passRow.PassHash;
			}
			return pwd;
		}
		/// <summary>
		/// A password is written only for an existing Users row. For an unknown user a warning is
		/// logged and nothing is saved.
		/// </summary>
		void IRCUserStore.SetPassword(string userID, string passHash)
		{
			ParamCheck.NotNullOrEmpty(userID);
			ParamCheck.NotNullOrEmpty(passHash);
			using (SyncRoot.Enter())
			{
				// Get the user
				RCUserSet.UsersRow uRow = DB.Users.Rows.Find(userID) as RCUserSet.UsersRow;
				if (uRow == null)
				{
					LOG.WARN(false, "User {0} not found", userID);
					return;
				}

				// Get the password
				RCUserSet.PasswordsRow passRow = DB.Passwords.Rows.Find (userID) as RCUserSet.PasswordsRow;
				// A user has at most one Passwords row, keyed by UserID, so the first call adds it
				// and later calls overwrite PassHash.
				if (passRow == null)
				{
					// No password, add a new one
					DB.Passwords.AddPasswordsRow (uRow, passHash);
				}
				else
				{
					passRow.PassHash = passHash;
				}
				// Save
				Save();
			}
		}

		/// <summary>
		/// Linear scan with ordinal, case-sensitive == that returns the first matching row. No
		/// index on Username is used.
		/// </summary>
		RCUser IRCUserStore.GetUserFromUsername (string username)
		{
			ParamCheck.NotNullOrEmpty(username);
			using (SyncRoot.Enter())
			{
				// Find the user by name
				foreach (RCUserSet.UsersRow uRow in DB.Users)
				{
					if (uRow.Username == username)
						return GetUserFromRow (uRow);
				}
			}
			return null;
		}
		/// <summary>
		/// The row is created with null in the last slot, and PrimaryGroup is assigned afterward.
		/// No UserGroupMap row is added, so the user is not a member of that group until
		/// AddUsersToGroup runs.
		/// </summary>
		void IRCUserStore.AddUser (RCUser user)
		{
			ParamCheck.NotNull(user);
			using (SyncRoot.Enter())
			{
				// Add the row
				RCUserSet.UsersRow newRow = DB.Users.AddUsersRow(user.UserID, user.Username, user.FullName, user.Enabled, null);
				newRow.PrimaryGroup = user.PrimaryGroupID;
				foreach (RCParam usrParam in user)
					DB.UserParams.AddUserParamsRow (newRow, usrParam.FullName, usrParam.SerializeValue());
				// Save
				Save();
			}
		}
		/// <summary>
		/// Each resource ID gets an Objects row before its ResourcePermissions rows, which are
		/// keyed by group ID and object ID.
		/// </summary>
		void IRCUserStore.AddGroup (RCGroup group)
		{
			ParamCheck.NotNull(group);
			using (SyncRoot.Enter())
			{
				// Add the row
				RCUserSet.GroupsRow newRow = DB.Groups.AddGroupsRow(group.GroupID, group.GroupName, group.Privilege);
				foreach (string perm in group.Permissions)
					DB.Perms.AddPermsRow(newRow, perm);
				foreach (string objID in group.ResourceIDs)
				{
					DB.Objects.AddObjectsRow(newRow, objID);
					foreach (string permID in group.GetResourcePermissions(objID))
						DB.ResourcePermissions.AddResourcePermissionsRow (newRow.GroupID, objID, permID);
				}
				// Save
				Save();
			}
		}
		/// <summary>
		/// Unknown users are logged and skipped while the rest are still processed, and Save runs
		/// even if every ID was unknown.
		/// </summary>
		void IRCUserStore.AddUsersToGroup(string[] userIDs, string groupID, bool makePrimary)
		{
			ParamCheck.NotNullOrEmpty(userIDs);
			ParamCheck.NotNullOrEmpty(groupID);
			using (SyncRoot.Enter())
			{
				// Get the group
				RCUserSet.GroupsRow gRow = DB.Groups.FindByGroupID(groupID);
				if (gRow == null)
				{
					LOG.WARN(false, "Group {0} not found", groupID);
					return;
				}
				foreach (string userID in userIDs)
				{
					RCUserSet.UsersRow uRow = DB.Users.FindByUserID(userID);
					if (uRow == null)
					{
						LOG.WARN(false, "User {0} not found", userID);
						continue;
					}
					RCUserSet.UserGroupMapRow ugRow = DB.UserGroupMap.FindByUserIDGroupID(userID, groupID);
					// Skips an existing mapping so a repeated call does not add a duplicate.
					// makePrimary still applies to users who were already members.
					if (ugRow == null)
						DB.UserGroupMap.AddUserGroupMapRow(uRow, gRow);
					// Set the primary group if requested
					if (makePrimary)
						uRow.PrimaryGroup = groupID;
				}
				Save();
			}
		}
		/// <summary>
		/// Works in two passes so that the failure case changes nothing. For example, given users a
		/// and b where b has this group as primary, the first pass throws on b before a's mapping
		/// is touched.
		/// </summary>
		void IRCUserStore.RemoveUsersFromGroup(string[] userIDs, string groupID)
		{
			ParamCheck.NotNullOrEmpty(userIDs);
			ParamCheck.NotNullOrEmpty(groupID);
			using (SyncRoot.Enter())
			{
				// Get the group
				RCUserSet.GroupsRow gRow = DB.Groups.FindByGroupID(groupID);
				if (gRow == null)
				{
					LOG.WARN(false, "Group {0} not found", groupID);
					return;
				}
				// Verify that all the users are not in the group as their primary login
				// In that case we fail the operation
				foreach (string userID in userIDs)
				{
					RCUserSet.UsersRow uRow = DB.Users.FindByUserID(userID);
					if (uRow == null)
					{
						LOG.WARN(false, "User {0} not found", userID);
						continue;
					}
					// A user whose primary group is this one cannot be removed, because QueryUsers
					// and DeleteGroup rely on the primary group also being a membership.
					if (uRow.PrimaryGroup == groupID)
					{
						LOG.WARN(false, "Cannot remove user {0} from their primary group {1}", userID, groupID);
						throw new InvalidOperationException("Cannot remove user from their primary group");
					}
				}
				// Remove the users
				foreach (string userID in userIDs)
				{
					RCUserSet.UsersRow uRow = DB.Users.FindByUserID(userID);
					if (uRow == null) continue;
					RCUserSet.UserGroupMapRow ugRow = DB.UserGroupMap.FindByUserIDGroupID(userID, groupID);
					if (ugRow == null)
					{
						LOG.WARN(false, "Mapping between user {0} and group {1} not found", userID, groupID);
						continue;
					}
					// Users without a mapping are logged and skipped rather than failing the whole
					// call.
					DB.UserGroupMap.RemoveUserGroupMapRow (ugRow);
				}
				Save();
			}
		}
		/// <summary>
		/// Updates name, full name and enabled flag only. PrimaryGroup and group memberships are
		/// left as they are.
		/// </summary>
		void IRCUserStore.UpdateUser (RCUser user)
		{
			ParamCheck.NotNull(user);
			using (SyncRoot.Enter())
			{
				// Update the user
				DataRow uRow = DB.Users.Rows.Find(user.UserID);
				if (uRow == null)
				{
					LOG.WARN(false, "User {0} not found", user.UserID);
					return;
				}
				RCUserSet.UsersRow urRow = uRow as RCUserSet.UsersRow;
				urRow.Username = user.Username;
				urRow.FullName = user.FullName;
				urRow.IsEnabled = user.Enabled;
				// The parameters are stored as the user carries them: stored parameters that the
				// user object lacks are removed, and the others replaced.
				foreach (RCUserSet.UserParamsRow rawParam in urRow.GetUserParamsRows())
					if (user[rawParam.Name] == null) DB.UserParams.RemoveUserParamsRow(rawParam);
				foreach (RCParam usrParam in user)
				{
					// Each parameter is removed and re-added rather than edited in place, so its
					// Value is always the current SerializeValue output.
					RCUserSet.UserParamsRow rawParam = DB.UserParams.FindByUserIDName (user.UserID, usrParam.FullName);
					// Replace any existing param
					if (rawParam != null) DB.UserParams.RemoveUserParamsRow(rawParam);
					DB.UserParams.AddUserParamsRow(urRow, usrParam.FullName, usrParam.SerializeValue());
				}
				Save();
			}
		}
		/// <summary>
		/// A missing group is only logged. For an existing group, the name and privilege are
		/// overwritten, and permissions and resource objects are replaced by deleting and re-adding
		/// them.
		/// </summary>
		void IRCUserStore.UpdateGroup (RCGroup group)
		{
			ParamCheck.NotNull(group);
			using (SyncRoot.Enter())
			{
				// Get the group
				RCUserSet.GroupsRow gRow = DB.Groups.FindByGroupID(group.GroupID);
				if (gRow == null)
				{
					LOG.WARN(false, "Group {0} not found", group.GroupID);
					return;
				}
				gRow.GroupName = group.GroupName;
				gRow.Privilege = group.Privilege;
				// Delete all the permissions and re-add
				foreach (RCUserSet.PermsRow permRow in gRow.GetPermsRows())
					DB.Perms.RemovePermsRow(permRow);
				// Re-adds the permissions in array order after the loop above has removed all of
				// the group's Perms rows.
				for (int i = 0; i < group.Permissions.Length; ++i)
				{
					DB.Perms.AddPermsRow (gRow, group.Permissions[i]);
				}
				// Delete all the resource IDs and readd
				foreach (RCUserSet.ObjectsRow resRow in gRow.GetObjectsRows())
				{
					DB.Objects.RemoveObjectsRow (resRow);
				}

				foreach (string objID in group.ResourceIDs)
				{
					DB.Objects.AddObjectsRow(gRow, objID);
					foreach (string permID in group.GetResourcePermissions(objID))
						DB.ResourcePermissions.AddResourcePermissionsRow (gRow.GroupID, objID, permID);
				}

				Save();
			}
		}
		/// <summary>
		/// First removes the user's UserGroupMap rows, found through a QueryGroups call filtered by
		/// UserID, then removes the Users row itself.
		/// </summary>
		void IRCUserStore.DeleteUser (string userID)
		{
			ParamCheck.NotNullOrEmpty(userID);
			using (SyncRoot.Enter())
			{
				// Remove the user from all its groups
				RCGroupQuery query = new RCGroupQuery();
				query.UserID = userID;
				RCGroup[] groups = IThis.QueryGroups(query);
				foreach (RCGroup group in groups)
				{
					RCUserSet.UserGroupMapRow rRow = DB.UserGroupMap.FindByUserIDGroupID (userID, group.GroupID);
					if (rRow != null) DB.UserGroupMap.RemoveUserGroupMapRow(rRow);
				}

				// Remove the user
				DataRow row = DB.Users.Rows.Find(userID);
				DB.Users.Rows.Remove (row);
				Save();
			}
		}
		/// <summary>
		/// Throws InvalidOperationException before any change if the group is some user's primary
		/// group. Otherwise it removes every membership and then the group row.
		/// </summary>
		void IRCUserStore.DeleteGroup (string groupID)
		{
			ParamCheck.NotNullOrEmpty(groupID);
			using (SyncRoot.Enter())
			{
				// If there are any users directly assigned to the group, fail
				RCUserQuery query = new RCUserQuery (groupID, true);
				if (IThis.QueryUsers(query).Length > 0)
					throw new InvalidOperationException ("Cannot delete a group that is a primary group for its users");
				// Remove all the users from it
				query = new RCUserQuery(groupID, false);
				RCUser[] users = IThis.QueryUsers(query);
				if (users.Length > 0)
				{
					StringList userIDs = new StringList();
					foreach (RCUser user in users)
						userIDs.Add (user.UserID);
					// RemoveUsersFromGroup performs its own Save, so the store is saved once after
					// the memberships are removed and again after the group row is deleted.
					IThis.RemoveUsersFromGroup (userIDs.ToArray(), groupID);
				}
				// Remove the group
				DataRow row = DB.Groups.Rows.Find (groupID);
				DB.Groups.Rows.Remove (row);
				Save();
			}
		}

		RCUser IRCUserStore.GetUser (string userID)
		{
			ParamCheck.NotNullOrEmpty(userID);
			using (SyncRoot.Enter())
			{
				// Get the user
				return GetUserFromRow (DB.Users.FindByUserID (userID));
			}
		}
		RCGroup IRCUserStore.GetGroup (string groupID)
		{
			ParamCheck.NotNullOrEmpty(groupID);
			using (SyncRoot.Enter())
			{
				// Get the group
				return GetGroupFromRow (DB.Groups.Rows.Find (groupID));
			}
		}

		/// <summary>
		/// The query kinds are tried in order: all users, then group, then user IDs. A user
		/// matching none of them is left out, and the result follows the row order of the Users
		/// table.
		/// </summary>
		RCUser[] IRCUserStore.QueryUsers(RCUserQuery query)
		{
			using (SyncRoot.Enter())
			{
				// Collect the matching users
				UserList users = new UserList();

				string[] queryIDs = query.UserIDs;
				// Sorts the ID list so each user can be matched with BinarySearch, which needs a
				// sorted array.
				if (queryIDs != null) Array.Sort (queryIDs);
				foreach (RCUserSet.UsersRow uRow in DB.Users)
				{
					RCUser user = GetUserFromRow (uRow);
					if (user == null) continue;
					if (query.IsAllUserQuery)
						users.Add (user);
					else if (query.IsGroupQuery)
					{
						if (DB.UserGroupMap.FindByUserIDGroupID(user.UserID, query.GroupID) == null) continue;
						// A primary-group query also requires membership. For example, a user
						// whose PrimaryGroup is g but who has no g mapping is not returned.
						if (query.IsPrimaryGroupQuery && user.PrimaryGroupID != query.GroupID) continue;
						users.Add (user);
					}
					else if (query.IsUserIDQuery && Array.BinarySearch(queryIDs, user.UserID) >= 0)
					{
						users.Add (user);
					}
				}
				return users.ToArray();
			}
		}
		/// <summary>
		/// All filters that are set are combined with AND. A query with no filters returns every
		/// group.
		/// </summary>
		RCGroup[] IRCUserStore.QueryGroups(RCGroupQuery query)
		{
			ParamCheck.NotNull(query);

			using (SyncRoot.Enter())
			{
				// Collect the matching groups
				GroupList groups = new GroupList();
				string[] queryIDs = query.GroupIDs;
				if (queryIDs != null) Array.Sort (queryIDs);
				foreach (RCUserSet.GroupsRow gRow in DB.Groups)
				{
					RCGroup group = GetGroupFromRow (gRow);
					if (group == null) continue;
					if (query.Permission != null && !group.HasPermission (query.Permission)) continue;
					if (query.ResourceID != null && !group.HasResource (query.ResourceID)) continue;
					if (query.UserID != null)
					{
						// The UserGroupMap key is the pair of user ID and group ID, in that order.
						if (DB.UserGroupMap.Rows.Find (new string[] {query.UserID, group.GroupID}) == null) continue;
					}
					if (queryIDs != null && Array.BinarySearch (queryIDs, group.GroupID) < 0) continue;
					groups.Add (group);
				}
				return groups.ToArray();
			}
		}
		/// <summary>
		/// True as soon as any group the user belongs to lists the resource. The permissions
		/// attached to that resource are not checked.
		/// </summary>
		bool IRCUserStore.UserCanAccess (string userID, string resourceID)
		{
			ParamCheck.NotNullOrEmpty(userID);
			ParamCheck.NotNullOrEmpty(resourceID);

			using (SyncRoot.Enter())
			{
				foreach (RCUserSet.UserGroupMapRow ugRow in DB.UserGroupMap)
				{
					if (ugRow.UserID != userID) continue;
					RCUserSet.GroupsRow gRow = DB.Groups.FindByGroupID (ugRow.GroupID);
					RCGroup group = GetGroupFromRow (gRow);
					if (group.HasResource (resourceID)) return true;
				}
			}
			return false;
		}
		int IRCUserStore.GetGroupCount() {
			// Get the groupCount
			int count;
			using (SyncRoot.Enter())
			{
				count = DB.Groups.Count;
			}
			return count;
		}
		/// <summary>
		/// True as soon as any of the user's groups grants the permission. Per-resource permissions
		/// are not considered.
		/// </summary>
		bool IRCUserStore.UserHasPerm (string userID, string permission)
		{
			ParamCheck.NotNullOrEmpty(userID);
			ParamCheck.NotNullOrEmpty(permission);

			using (SyncRoot.Enter())
			{
				foreach (RCUserSet.UserGroupMapRow ugRow in DB.UserGroupMap)
				{
					if (ugRow.UserID != userID) continue;
					RCUserSet.GroupsRow gRow = DB.Groups.FindByGroupID (ugRow.GroupID);
					RCGroup group = GetGroupFromRow (gRow);
					if (group.HasPermission (permission)) return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns null for an unknown user and for a parameter that is not stored. paramName is
		/// matched against the stored full name.
		/// </summary>
		RCParam IRCUserStore.GetUserParam(string userID, string paramName)
		{
			ParamCheck.NotNullOrEmpty(userID);
			ParamCheck.NotNullOrEmpty(paramName);
			using (SyncRoot.Enter())
			{
				RCUserSet.UsersRow uRow = DB.Users.FindByUserID(userID);
				if (uRow == null) return null;
				RCUserSet.UserParamsRow pRow = DB.UserParams.FindByUserIDName (uRow.UserID, paramName);
				if (pRow != null) return RCParam.FromStringPair (pRow.Name, pRow.Value);
			}
			return null;
		}

		/// <summary>
		/// Concatenates the permissions of every group the user belongs to without removing
		/// duplicates. For example, two groups that both grant view give ["view","view"].
		/// </summary>
		string[] IRCUserStore.GetUserPerms(string userID)
		{
			ParamCheck.NotNullOrEmpty(userID);
			using (SyncRoot.Enter())
			{
				StringList list = new StringList();
				foreach (RCUserSet.UserGroupMapRow ugRow in DB.UserGroupMap)
				{
					if (ugRow.UserID != userID) continue;
					RCUserSet.GroupsRow gRow = DB.Groups.FindByGroupID(ugRow.GroupID);
					RCGroup group = GetGroupFromRow(gRow);
					list.AddRange(group.Permissions);
				}
				return list.ToArray();
			}
		}

		/// <summary>
		/// An unknown user returns without logging or saving. Otherwise any stored value under
		/// param.FullName is replaced.
		/// </summary>
		void IRCUserStore.SetUserParam(string userID, RCParam param)
		{
			ParamCheck.NotNullOrEmpty(userID);
			ParamCheck.NotNull(param);
			using (SyncRoot.Enter())
			{
				RCUserSet.UsersRow uRow = DB.Users.FindByUserID(userID);
				if (uRow == null) return;
				// Find the row
				RCUserSet.UserParamsRow pRow = DB.UserParams.FindByUserIDName (userID, param.FullName);
				if (pRow != null) DB.UserParams.RemoveUserParamsRow (pRow);
				DB.UserParams.AddUserParamsRow (uRow, param.FullName, param.SerializeValue());
				Save();
			}
		}

		/// <summary>
		/// Returns the highest privilege among the user's groups, starting from 0. For example,
		/// groups with 3 and with a null privilege give max(3, DefaultPrivilege), and a user with
		/// no memberships gets 0.
		/// </summary>
		int IRCUserStore.GetUserPrivilege(string userID)
		{
			ParamCheck.NotNullOrEmpty(userID);
			using (SyncRoot.Enter())
			{
				int priv = 0;
				foreach (RCUserSet.UserGroupMapRow ugRow in DB.UserGroupMap)
				{
					if (ugRow.UserID != userID) continue;
					RCUserSet.GroupsRow gRow = DB.Groups.FindByGroupID(ugRow.GroupID);
					int gPriv = gRow.IsPrivilegeNull() ? RCGroup.DefaultPrivilege : gRow.Privilege;
					if (gPriv > priv) priv = gPriv;
				}
				return priv;
			}
		}

		#endregion
	}
}
