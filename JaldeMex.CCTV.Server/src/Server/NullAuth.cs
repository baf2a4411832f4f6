/*
 * Stands in for both the authentication service and the signed-in user: login hands back one fixed
 * user holding the administration permission, authentication returns this same object, and every
 * access or permission check succeeds. User parameter reads and writes go to optional delegates
 * given at construction.
 */
using System;

namespace JaldeMex.CCTV.Server
{
	/// <summary>
	/// A fake implementation of <c>IRCAuthentication</c>.
	/// It always allows the caller to have a system Administrator privilege.
	/// </summary>

	internal sealed class NullAuth : IRCAuthentication, IDisposable, IRCAuthUser
	{
		public NullAuth() : this(null, null)
		{
		}

		public NullAuth(GetParamHandler handler ) :
			this( handler, null)
		{
		}

		public NullAuth(GetParamHandler getHandler, SetParamHandler setHandler)
		{
			m_getHandler = getHandler;
			m_setHandler = setHandler;
			// Built once, so every Login returns this same instance; each text field holds the
			// constant name.
			m_user = new RCUserInfo(TextField, TextField, TextField, TextField, TextField, new string[] { "PelviVel.Permission.Administration" } );
		}

		#region IRCAuthentication Members

		public RCAuthInfo GetAuthInfo(string username, string sessionID)
		{
			// Both arguments are ignored; the result always names the plain-text scheme and the
			// fixed name.
			return new RCAuthInfo("PlainText", TextField);
		}

		public RCUserInfo Login( RCLogin login )
		{
			return m_user;
		}

		public void Logout(string token)
		{
		}

		public IDisposable Authenticate(string token, string[] permissions)
		{
			// Disposing the returned object calls the empty Dispose below, so nothing is released
			// per call.
			return this;
		}

		public IRCAuthUser AuthUser
		{
			get
			{
				return this;
			}
		}

		#endregion

		#region IRCAuthUser Members

		public bool CanAccess(string userID, string resourceID)
		{
			return true;
		}

		public bool HasPermission(string userID, string permission)
		{
			return true;
		}

		public RCParam GetUserParam(string userID, string paramName)
		{
			// With no get delegate, every parameter reads as null; userID plays no part in the
			// lookup.
			if (m_getHandler == null) return null;
			return m_getHandler(paramName);
		}

		public void SetUserParam(string userID, RCParam param)
		{
			// With no set delegate, the write is silently dropped.
			if (m_setHandler != null) m_setHandler( param );
		}

		public int GetUserPrivilege(string userID)
		{
			return RCGroup.MaxPrivilege;
		}

		public void Dispose()
		{
		}

		#endregion

		#region IRCAuthUser Members


		/// <summary>
		/// These explicit one-argument forms give the same answers as the public overloads above.
		/// </summary>
		bool IRCAuthUser.CanAccess(string resourceID)
		{
			return true;
		}

		bool IRCAuthUser.HasPermission(string permission)
		{
			return true;
		}

		public RCParam GetParam(string paramName)
		{
			if (m_getHandler == null) return null;
			return m_getHandler(paramName);
		}

		public void SetParam(RCParam param)
		{
			if (m_setHandler != null) m_setHandler( param );
		}

		public RCUserInfo User
		{
			get
			{
				return m_user;
			}
		}

		public int UserPrivilege
		{
			get
			{
				return RCGroup.MaxPrivilege;
			}
		}

		#endregion

		#region Private fields

		private const string TextField = "NullAuthUser";
		private GetParamHandler m_getHandler;
		private SetParamHandler m_setHandler;
		private RCUserInfo m_user;

		#endregion
	}
}
