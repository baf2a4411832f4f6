/*
 * Holds users, groups, password hashes and per-user parameters in in-memory dictionaries, and
 * every data-accessing public method runs inside the SyncRoot lock inherited from
 * BaseSynchronised. Group membership is stored only in each GroupInfo's list of user IDs, while a
 * user's primary group is a field of the stored RCUser. Questions about permissions, resources and
 * privilege are therefore answered by scanning all groups. Users are keyed by UserID, and AddUser
 * and UpdateUser keep usernames unique with linear checks. A group must be empty before it can be
 * deleted, and a user cannot be removed from their primary group.
 */
namespace JaldeMex.CCTV.Server.Store {
	using System;
	using System.Collections.Generic;
	
	using Galvoza.NetMedEx.Utility;
	
	using JaldeMex.CCTV;
	/// <summary>
	/// Memory Based User Store.
	/// </summary>
	public class RCMemUserStore: BaseSynchronised, IRCUserStore, IRCServerStore {
		public RCMemUserStore():base() {
			
		}
		
		#region Private Helpers
		
		/// <summary>
		/// Pairs one user's RCUser with that user's named parameters, which are keyed by each
		/// parameter's FullName.
		/// </summary>
		private sealed class UserInfo {
			
			private RCUser m_user;
			private Dictionary<string, RCParam> m_params = new Dictionary<string, RCParam>();
			
			public UserInfo(RCUser user) {
				ParamCheck.NotNull(user);
				
				m_user = user;
			}
			
			public RCUser User {
				get {
					return m_user;
				}
			}
			
			public RCParam GetParam(string paramName) {
				ParamCheck.NotNullOrEmpty(paramName);
				
				// A missing parameter name returns null rather than throwing.
				if(!m_params.ContainsKey(paramName)) {
					return null;
				}
				
				return m_params[paramName];
			}
			
			public void SetParam(RCParam param) {
				ParamCheck.NotNull(param);
				
				// Setting a parameter whose FullName already exists replaces the old one.
				m_params[param.FullName] = param;
			}

			/// <summary>
			/// Replaces the stored RCUser with a new one that copies the ID, username, full name
			/// and enabled flag and takes the given primary group ID.
			/// </summary>
			internal void SetPrimaryGroup(string groupID) {
				m_user = new RCUser(
				            m_user.UserID,
				            m_user.Username,
				            m_user.FullName,
				            m_user.Enabled,
				            groupID);
			}

			internal void SetUser(RCUser user) {
				m_user = user;
			}
		}
		
		/// <summary>
		/// Pairs one RCGroup with the IDs of its member users; membership is tracked here, not on
		/// the RCGroup.
		/// </summary>
		private sealed class GroupInfo {
			
			private RCGroup m_group;
			private List<string> m_users = new List<string>();
			private List<string> m_perms = new List<string>();
			private List<string> m_resources = new List<string>();
			
			public GroupInfo(RCGroup group) {
				ParamCheck.NotNull(group);
				
				m_group = group;
			}
			
			public RCGroup Group {
				get {
					return m_group;
				}
			}
			
			public void UpdateGroup(RCGroup group) {
				ParamCheck.NotNull(group);
				// The IDs must match. The group is rebuilt from the current one with the new name
				// and privilege, so the GroupID never changes.
				ParamCheck.AreEqual(group.GroupID, m_group.GroupID);

				m_group = new RCGroup(m_group, group.GroupName, group.Privilege);
			}
			
			public void AddUser(string userID) {
				// Adding a user who is already present does nothing, so the list holds no
				// duplicates.
				if(!m_users.Contains(userID)) {
					m_users.Add(userID);
				}
			}
			
			public bool HasUser(string userID) {
				return m_users.Contains(userID);
			}
			
			public string[] Users {
				get {
					// Returns a copy, so callers cannot change membership through it.
					return m_users.ToArray();
				}
			}
			
			public void RemoveUser(string userID) {
				m_users.Remove(userID);
			}
		}
		#endregion

		/// <summary>
		/// Keyed by UserID.
		/// </summary>
		Dictionary<string, UserInfo> m_users = new Dictionary<string, UserInfo>();
		Dictionary<string, GroupInfo> m_groups = new Dictionary<string, GroupInfo>();
		/// <summary>
		/// Password hashes keyed by UserID. This map is independent of m_users, so a hash can exist
		/// for an ID that m_users does not hold.
		/// </summary>
		Dictionary<string, string> m_passwords = new Dictionary<string, string>();

		#region IRCUserStore implementation

		public RCUser GetUserFromUsername(string username) {
			ParamCheck.NotNullOrEmpty(username);

			using (this.SyncRoot.Enter()) {
				// we avoid sorted lists here
				foreach (UserInfo info in m_users.Values) {
					if (info.User.Username == username) {
						return info.User;
					}
				}
				return null;
			}
		}

		public int GetUserCount() {
			using (this.SyncRoot.Enter()) {
				return m_users.Count;
			}
		}

		public int GetGroupCount() {
			using (this.SyncRoot.Enter()) {
				return m_groups.Count;
			}
		}

		public void AddUser(RCUser user) {
			ParamCheck.NotNull(user);

			using (this.SyncRoot.Enter()) {
				// The username check and the insert share one SyncRoot block. Dictionary.Add still
				// throws if the UserID is already present.
				RCUser existing = GetUserFromUsername(user.Username);

				if (existing != null) {
					throw new InvalidOperationException("Already have user with this name");
				}

				m_users.Add(user.UserID, new UserInfo(user));
			}
		}
		
		public void AddGroup(RCGroup group) {
			ParamCheck.NotNull(group);

			using (this.SyncRoot.Enter()) {
				// Dictionary.Add throws ArgumentException for a GroupID that is already stored.
				m_groups.Add(group.GroupID, new GroupInfo(group));
			}
		}
		
		public void AddUsersToGroup(string[] userIDs, string groupID, bool makePrimary) {
			ParamCheck.NotNullOrEmpty(groupID);
			ParamCheck.NotNullOrEmpty(userIDs);

			using (this.SyncRoot.Enter()) {
				if (!m_groups.ContainsKey(groupID)) {
					throw new ArgumentException("No such group");
				}

				GroupInfo groupInfo = m_groups[groupID];

				foreach (string userID in userIDs) {
					// Unknown user IDs are skipped. When makePrimary is set, a known user's
					// primary group switches to this one, but the user stays in the old primary
					// group's member list.
					if (m_users.ContainsKey(userID)) {
						UserInfo userInfo = m_users[userID];

						groupInfo.AddUser(userID);

						if (makePrimary) {
							userInfo.SetPrimaryGroup(groupID);
						}
                    }
                }
			}
		}

		public void RemoveUsersFromGroup(string[] userIDs, string groupID) {
			ParamCheck.NotNullOrEmpty(groupID);
			ParamCheck.NotNullOrEmpty(userIDs);

			using (this.SyncRoot.Enter()) {
				if (!m_groups.ContainsKey(groupID)) {
					throw new ArgumentException("No such group");
				}

				GroupInfo groupInfo = m_groups[groupID];

				// we won't check if one user remains subscribed to the group with this ID
				// but we will at least do a primary group check
				foreach (string userID in userIDs) {
					// Every ID is checked before anything is removed, so if any listed user has
					// this as their primary group the call throws and nobody is removed.
					RCUser user = this.GetUser(userID);
					if (user != null && user.PrimaryGroupID == groupID) {
						throw new InvalidOperationException("Cannot remove a user from their primary group");
					}
				}

				foreach (string userID in userIDs) {
					RCUser user = this.GetUser(userID);
					// Unknown IDs are skipped, and removing a user who is not a member does
					// nothing.
					if (user != null) {
						groupInfo.RemoveUser(userID);
					}
				}
			}
		}
		
		public void UpdateUser(RCUser user) {
			ParamCheck.NotNull(user);

			using (this.SyncRoot.Enter()) {
				RCUser existingUser = GetUser(user.UserID);

				// Usernames must stay unique across users.
				foreach (UserInfo info in m_users.Values) {
					// Another user with the same username blocks the update; a user keeping their
					// own name is allowed.
					if (info.User.Username == user.Username && info.User.UserID != user.UserID) {
						throw new InvalidOperationException("Already have user with this name");
					}
				}

				// Only the username, full name and enabled flag change; the stored primary group
				// is kept and the passed PrimaryGroupID is ignored.
				m_users[existingUser.UserID].SetUser(new RCUser(existingUser.UserID, user.Username, user.FullName, user.Enabled, existingUser.PrimaryGroupID));
			}
		}
		
		public void UpdateGroup(RCGroup group) {
			ParamCheck.NotNull(group);

			using (this.SyncRoot.Enter()) {
				if (!m_groups.ContainsKey(group.GroupID)) {
					throw new ArgumentException("No such group");
				}

				GroupInfo groupInfo = m_groups[group.GroupID];

				// group name can change
				groupInfo.UpdateGroup(group);
			}
		}
		
		public void SetPassword(string userID, string passHash) {
			ParamCheck.NotNullOrEmpty(userID);
			ParamCheck.NotNullOrEmpty(passHash);

			using (this.SyncRoot.Enter()) {
				// Overwrites any previous hash for this ID.
				m_passwords[userID] = passHash;
			}
		}
		
		public string GetPassword(string userID) {
			ParamCheck.NotNullOrEmpty(userID);

			using (this.SyncRoot.Enter()) {
				// Throws when no hash has been set for this ID, whether or not the user exists.
				if (!m_passwords.ContainsKey(userID)) {
					throw new ArgumentException("No such user");
				}

				return m_passwords[userID];
			}
		}
		
		public void DeleteUser(string userID) {
			using (this.SyncRoot.Enter()) {
				// remove user from all groups
				foreach (GroupInfo groupInfo in m_groups.Values) {
					// Removes the user from every group first so that no group keeps a member ID
					// with no matching user. An unknown ID makes every step a no-op.
					groupInfo.RemoveUser(userID);
				}

				m_users.Remove(userID);
				m_passwords.Remove(userID);
			}
		}
		
		public void DeleteGroup(string groupID) {
			using (this.SyncRoot.Enter()) {
				if (!m_groups.ContainsKey(groupID)) {
					throw new ArgumentException("No such group");
				}

				GroupInfo groupInfo = m_groups[groupID];

				// Emptiness is judged only by the group's member list.
				if (groupInfo.Users.Length > 0) {
					throw new InvalidOperationException("Cannot delete non-empty group");
				}

				m_groups.Remove(groupID);
			}
		}
		
		public RCUser GetUser(string userID) {
			using (this.SyncRoot.Enter()) {
				if (!m_users.ContainsKey(userID)) {
					return null;
				}

				return m_users[userID].User;
			}
		}
		
		public RCGroup GetGroup(string groupID) {
			using (this.SyncRoot.Enter()) {
				if (!m_groups.ContainsKey(groupID)) {
					return null;
				}

				return m_groups[groupID].Group;
			}
		}
		
		public RCUser[] QueryUsers(RCUserQuery query) {
			using (this.SyncRoot.Enter()) {
				UserList results = new UserList();

				string[] queryIDs = query.UserIDs;

				// sorting the array allows for a quicker O(C log N) lookup
				if (queryIDs != null) Array.Sort(queryIDs);

                foreach (UserInfo user in m_users.Values) {
					// Exactly one branch applies to each user, checked in this order: all users,
					// then group (primary or membership), then explicit user IDs.
					if (query.IsAllUserQuery) {
						results.Add(user.User);
					} else if (query.IsGroupQuery) {
						if (query.IsPrimaryGroupQuery) {
							if (user.User.PrimaryGroupID == query.GroupID) {
								results.Add(user.User);
							}
						} else {
							// A membership query scans every group for the one with the queried ID
							// and checks whether it lists this user.
							foreach (GroupInfo g in m_groups.Values) {
								if (g.Group.GroupID == query.GroupID && g.HasUser(user.User.UserID)) {
									results.Add(user.User);
								}
							}
						}
					} else 	if (query.IsUserIDQuery && (Array.BinarySearch(queryIDs, user.User.UserID) >= 0)) {
						results.Add(user.User);
					}
				}

				return results.ToArray();
			}
		}
		
		public RCGroup[] QueryGroups(RCGroupQuery query) {
			ParamCheck.NotNull(query);

			using (this.SyncRoot.Enter()) {
				GroupList results = new GroupList();

				string[] queryIDs = query.GroupIDs;

				// sorting the array allows for a quicker O(C log N) lookup
				if (queryIDs != null) Array.Sort(queryIDs);

				foreach (GroupInfo groupInfo in m_groups.Values) {
					RCGroup group = groupInfo.Group;
					// Each non-null filter must pass. Null filters, and null GroupIDs, are not
					// applied, so a query with none set returns every group.
					if (query.Permission != null && !group.HasPermission(query.Permission)) {
						continue;
					}

					if (query.ResourceID != null && !group.HasResource(query.ResourceID)) {
						continue;
					}

					if (query.UserID != null && !groupInfo.HasUser(query.UserID)) {
						continue;
					}

					if (queryIDs != null && Array.BinarySearch(queryIDs, group.GroupID) < 0) {
						continue;
					}

					results.Add(group);
				}

				return results.ToArray();
			}
		}
		
		public bool UserCanAccess(string userID, string resourceID) {
			ParamCheck.NotNullOrEmpty(userID);
			ParamCheck.NotNullOrEmpty(resourceID);

			using (this.SyncRoot.Enter()) {
				foreach (GroupInfo groupInfo in m_groups.Values) {
					// True if any group that contains the user grants the resource; a user who is
					// in no group gets false.
					if (groupInfo.HasUser(userID) && groupInfo.Group.HasResource(resourceID)) {
						return true;
					}
				}
				return false;
			}
		}
		
		public bool UserHasPerm(string userID, string permission) {
			ParamCheck.NotNullOrEmpty(userID);
			ParamCheck.NotNullOrEmpty(permission);

			using (this.SyncRoot.Enter()) {
				foreach (GroupInfo groupInfo in m_groups.Values) {
					if (groupInfo.HasUser(userID) && groupInfo.Group.HasPermission(permission)) {
						return true;
					}
				}
				return false;
			}
		}
		
		public RCParam GetUserParam(string userID, string paramName) {
			ParamCheck.NotNullOrEmpty(userID);
			ParamCheck.NotNullOrEmpty(paramName);

			using (this.SyncRoot.Enter()) {
				if (!m_users.ContainsKey(userID)) {
					throw new ArgumentException("No such user");
				}

				return m_users[userID].GetParam(paramName);
			}
		}
		
		public void SetUserParam(string userID, RCParam param) {
			ParamCheck.NotNullOrEmpty(userID);
			ParamCheck.NotNull(param);

			using (this.SyncRoot.Enter()) {
				if (!m_users.ContainsKey(userID)) {
					throw new ArgumentException("No such user");
				}

				m_users[userID].SetParam(param);
			}
		}
		
		public string[] GetUserPerms(string userID) {
			ParamCheck.NotNullOrEmpty(userID);

			// Keyed by permission, so a permission granted by two groups appears only once.
			Dictionary<string, string> results = new Dictionary<string, string>();

			using (this.SyncRoot.Enter()) {
				if (!m_users.ContainsKey(userID)) {
					throw new ArgumentException("No such user");
				}

				foreach (GroupInfo groupInfo in m_groups.Values) {
					if (groupInfo.HasUser(userID)) {
						foreach (string perm in groupInfo.Group.Permissions) {
							results[perm] = perm;
						}
					}
				}

				string[] perms = new string[results.Count];
				results.Values.CopyTo(perms, 0);
				return perms;
			}
		}
		
		public int GetUserPrivilege(string userID) {
			ParamCheck.NotNullOrEmpty(userID);

			// A user in no group gets 0; otherwise the result is the highest Privilege among their
			// groups, so groups with 3 and 7 give 7.
			int maxPrivilege = 0; // most lowly

			using (this.SyncRoot.Enter()) {
				if (!m_users.ContainsKey(userID)) {
					throw new ArgumentException("No such user");
				}

				foreach (GroupInfo groupInfo in m_groups.Values) {
					if (groupInfo.HasUser(userID)) {
						maxPrivilege = Math.Max(groupInfo.Group.Privilege, maxPrivilege);
					}
				}
			}

			return maxPrivilege;
		}
		#endregion
		
		#region IRCServerStore implementation
		
		/// <summary>
		/// Nothing is held outside memory, so callers need not close the store, and Close does
		/// nothing.
		/// </summary>
		public bool RequiresClose {
			get { return false; }
		}
		
		public void Close() {
			// nothing needed
		}
		#endregion
	}
}
