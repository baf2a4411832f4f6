using System;
using System.Security;

using Galvoza.NetMedEx.Utility;

using JaldeMex.CCTV.Server.Store;

namespace JaldeMex.CCTV.Server
{
	/// <summary>
	/// Raises one of the users service's events for the authenticator.
	/// </summary>
	public delegate void RCAuthEventHandler(string eventType, string resourceID, RCParam[] eventParams);

	/// <summary>
	/// The server's authentication over a user store and a login store: a login sends the password
	/// hashed with a one-time cookie from <c>GetAuthInfo</c> and gets a token, and each call's
	/// token is checked for the permissions the call needs. <c>RCUserManager</c> hands its
	/// <c>IRCAuthentication</c> members to it.
	/// </summary>
	public sealed class RCUserAuth : IRCAuthentication
	{
		/// <summary>
		/// How long a login cookie handed out by GetAuthInfo stays valid.
		/// </summary>
		private static readonly TimeSpan CookieLifetime = TimeSpan.FromMinutes(5);

		/// <summary>
		/// The user of the call running on this thread, set for the scope Authenticate returns.
		/// </summary>
		[ThreadStatic]
		private static IRCAuthUser sm_authUser;

		public RCUserAuth(IRCUserStore userStore, IRCLoginStore loginStore, RCAuthEventHandler raiseEvent)
		{
			ParamCheck.NotNull(userStore);
			ParamCheck.NotNull(loginStore);

			m_users = userStore;
			m_logins = loginStore;
			m_raiseEvent = raiseEvent;
		}

		#region Private helpers

		private void RaiseEvent(string eventType, params RCParam[] eventParams)
		{
			if (m_raiseEvent != null) m_raiseEvent(eventType, RCEvent.RestrictedResource, eventParams);
		}

		/// <summary>
		/// Raises the event with the given user as the call's user, whom the event is filed under.
		/// </summary>
		private void RaiseEvent(RCUserInfo user, string eventType, params RCParam[] eventParams)
		{
			using (new AuthScope(new StoreUser(this, user)))
			{
				RaiseEvent(eventType, eventParams);
			}
		}

		private RCUserInfo MakeUserInfo(RCUser user, string token, string sessionID)
		{
			return new RCUserInfo(user.Username, user.FullName, token, user.UserID, sessionID, m_users.GetUserPerms(user.UserID));
		}

		/// <summary>
		/// Raises SecurityFailure and gives the exception the refused login throws; the reason is
		/// only logged.
		/// </summary>
		private SecurityException LoginRefused(string username, string sessionID, string reason)
		{
			LOG.WARN(true, "Login of '{0}' refused: {1}", username, reason);
			// Filed under the name tried, by a user of that name only, made as NullAuth makes its own.
			string tried = string.IsNullOrEmpty(username) ? RCEvent.UnknownUsername : username;
			RaiseEvent(new RCUserInfo(tried, tried, tried, tried, tried, null), RCUserConst.Events.SecurityFailure,
				new RCParam(RCUserConst.EventParams.Username, username),
				new RCParam(RCUserConst.EventParams.SessionID, sessionID));
			return new SecurityException("Invalid username or password");
		}

		/// <summary>
		/// Creates the token of a checked user's session and raises UserLogin.
		/// </summary>
		private RCUserInfo StartSession(RCUser user, string sessionID)
		{
			string token = Guid.NewGuid().ToString("N");
			m_logins.SetSecurityToken(user.UserID, sessionID, token);

			RCUserInfo info = MakeUserInfo(user, token, sessionID);
			RaiseEvent(info, RCUserConst.Events.UserLogin,
				new RCParam(RCUserConst.EventParams.Username, user.Username),
				new RCParam(RCUserConst.EventParams.UserID, user.UserID),
				new RCParam(RCUserConst.EventParams.SessionID, sessionID));
			return info;
		}

		#endregion

		/// <summary>
		/// Checks a username and plain password without a cookie, and opens a session under the
		/// unknown session ID.
		/// </summary>
		public RCUserInfo AuthenticateUser(string username, string password)
		{
			RCUser user = string.IsNullOrEmpty(username) ? null : m_users.GetUserFromUsername(username);
			if (user == null || !user.Enabled)
			{
				throw LoginRefused(username, RCUserConst.UnknownSessionID, "unknown or disabled user");
			}

			string passHash = m_users.GetPassword(user.UserID);
			if (passHash == null || string.IsNullOrEmpty(password) ||
				RCPassHasher.HashPassword(RCPassHasher.SecureHash, password) != passHash)
			{
				throw LoginRefused(username, RCUserConst.UnknownSessionID, "wrong password");
			}

			return StartSession(user, RCUserConst.UnknownSessionID);
		}

		#region IRCAuthentication Members

		/// <summary>
		/// An unknown username gets a cookie as well, so the answer does not tell which names
		/// exist.
		/// </summary>
		public RCAuthInfo GetAuthInfo(string username, string sessionID)
		{
			string cookie = Guid.NewGuid().ToString("N");

			RCUser user = m_users.GetUserFromUsername(username);
			if (user != null)
			{
				m_logins.SetLoginCookie(user.UserID, sessionID, cookie, DateTime.UtcNow + CookieLifetime);
			}

			return new RCAuthInfo(RCPassHasher.SecureHash, cookie);
		}

		/// <summary>
		/// The login's hash must be the stored password hash combined with the cookie last handed
		/// to this user and session. The cookie is used up by the attempt, whatever its outcome.
		/// </summary>
		public RCUserInfo Login(RCLogin login)
		{
			ParamCheck.NotNull(login);

			RCUser user = string.IsNullOrEmpty(login.Username) ? null : m_users.GetUserFromUsername(login.Username);
			if (user == null || !user.Enabled)
			{
				throw LoginRefused(login.Username, login.SessionID, "unknown or disabled user");
			}

			string cookie;
			DateTime expiry;
			m_logins.GetLoginCookie(user.UserID, login.SessionID, out cookie, out expiry);
			m_logins.RemoveLoginCookie(user.UserID, login.SessionID);
			if (cookie == null || expiry < DateTime.UtcNow)
			{
				throw LoginRefused(login.Username, login.SessionID, "no valid login cookie");
			}

			string passHash = m_users.GetPassword(user.UserID);
			if (passHash == null || login.PassHash == null ||
				RCPassHasher.GetCombinedHash(RCPassHasher.SecureHash, passHash, cookie) != login.PassHash)
			{
				throw LoginRefused(login.Username, login.SessionID, "wrong password");
			}

			return StartSession(user, login.SessionID);
		}

		public void Logout(string token)
		{
			string userID, sessionID;
			m_logins.GetIDsFromToken(token, out userID, out sessionID);
			m_logins.RemoveSecurityToken(token);

			if (userID != null)
			{
				RaiseEvent(RCUserConst.Events.UserLogout,
					new RCParam(RCUserConst.EventParams.UserID, userID),
					new RCParam(RCUserConst.EventParams.SessionID, sessionID));
			}
		}

		/// <summary>
		/// The token must belong to an enabled user who holds every listed permission; the
		/// Administration permission passes them all, and an empty list needs none. Disposing the
		/// result ends the call's scope.
		/// </summary>
		public IDisposable Authenticate(string token, string[] permissions)
		{
			ParamCheck.NotNull(permissions);

			string userID, sessionID;
			m_logins.GetIDsFromToken(token, out userID, out sessionID);
			RCUser user = (userID == null) ? null : m_users.GetUser(userID);
			if (user == null || !user.Enabled)
			{
				LOG.WARN(true, "Not a valid security token");
				throw new SecurityException("Not a valid security token");
			}

			foreach (string perm in permissions)
			{
				if (!HasPermission(userID, perm))
				{
					LOG.WARN(true, "User '{0}' doesn't have '{1}' permission", user.Username, perm);
					throw new SecurityException("Permission denied");
				}
			}

			return new AuthScope(new StoreUser(this, MakeUserInfo(user, token, sessionID)));
		}

		public IRCAuthUser AuthUser
		{
			get { return sm_authUser; }
		}

		/// <summary>
		/// The universal resource is open to everybody; Administration and CanAccessAllResource
		/// open every resource, otherwise one of the user's groups must hold it.
		/// </summary>
		public bool CanAccess(string userID, string resourceID)
		{
			if (resourceID == RCEvent.UniversalResource) return true;
			if (HasPermission(userID, RCConst.CorePerms.CanAccessAllResource)) return true;
			return m_users.UserCanAccess(userID, resourceID);
		}

		public bool HasPermission(string userID, string permission)
		{
			return m_users.UserHasPerm(userID, RCConst.CorePerms.Admin) || m_users.UserHasPerm(userID, permission);
		}

		public RCParam GetUserParam(string userID, string paramName)
		{
			return m_users.GetUserParam(userID, paramName);
		}

		public void SetUserParam(string userID, RCParam param)
		{
			m_users.SetUserParam(userID, param);
		}

		public int GetUserPrivilege(string userID)
		{
			return m_users.GetUserPrivilege(userID);
		}

		#endregion

		#region StoreUser, AuthScope

		/// <summary>
		/// The authenticated user of a call, checked against the stores by its user ID.
		/// </summary>
		private sealed class StoreUser : IRCAuthUser
		{
			public StoreUser(RCUserAuth auth, RCUserInfo user)
			{
				m_auth = auth;
				m_user = user;
			}

			public bool CanAccess(string resourceID) { return m_auth.CanAccess(m_user.UserID, resourceID); }
			public bool HasPermission(string permission) { return m_auth.HasPermission(m_user.UserID, permission); }
			public RCParam GetParam(string paramName) { return m_auth.GetUserParam(m_user.UserID, paramName); }
			public void SetParam(RCParam param) { m_auth.SetUserParam(m_user.UserID, param); }
			public RCUserInfo User { get { return m_user; } }
			public int UserPrivilege { get { return m_auth.GetUserPrivilege(m_user.UserID); } }

			private RCUserAuth m_auth;
			private RCUserInfo m_user;
		}

		/// <summary>
		/// Makes a user the current one until disposed, then brings back the one before.
		/// </summary>
		private sealed class AuthScope : IDisposable
		{
			public AuthScope(IRCAuthUser user)
			{
				m_previous = sm_authUser;
				sm_authUser = user;
			}

			public void Dispose()
			{
				sm_authUser = m_previous;
			}

			private IRCAuthUser m_previous;
		}

		#endregion

		#region Private fields

		private IRCUserStore m_users;
		private IRCLoginStore m_logins;
		private RCAuthEventHandler m_raiseEvent;

		#endregion
	}
}
