using System;

namespace JaldeMex.CCTV
{
	//
	// <summary>Class that defines a client's user credentials
	// </summary>
	//
	[ Serializable ] public sealed class RCUserInfo : RCObject
	{
		//
		///<summary>Constructs an instance of RCUserInfo with non-null parameters.
		///<param name="username">The username for for this set of credentials</param>
		///<param name="fullName">The full name associated with the username</param>
		///<param name="token">Storage for a unique token (never transmitted)</param>
		///<param name="userID">The user ID in the security database that belongs to this user</param>
		///<param name="sessionID">The session identifier associated with this user</param>
		///<param name="permissions">Stores the users permission id's</param>
		///</summary>
		//
		public RCUserInfo( string username, string fullName, string token, string userID, string sessionID, string[] permissions )
		{
			// All identity strings must be non-empty; permissions alone may be null and become an
			// empty list.
			RCObject.ParamNotNullOrEmpty( username );
			RCObject.ParamNotNullOrEmpty( fullName );
			RCObject.ParamNotNullOrEmpty( token );
			RCObject.ParamNotNullOrEmpty( userID );
			RCObject.ParamNotNullOrEmpty( sessionID );

			m_username = username;
			m_fullName = fullName;
			m_token = token;
			m_userID = userID;
			m_sessionID = sessionID;
			if ( permissions != null )
			{
				// Cloned so the caller cannot change this user's permissions after construction.
				m_perms = permissions.Clone() as string[];
			}
			else
			{
				m_perms = new string[ 0 ];
			}
		}

		//
		///<summary>Returns the ID in the security database that goes with this user</summary>
		//
		public string UserID
		{
			get { return m_userID; }
		}

		//
		///<summary>Returns the client "user name" (valid and unique across the system)</summary>
		//
		public string Username
		{
			get { return m_username; }
		}

		//
		///<summary>Returns the full name associated with the user name</summary>
		//
		public string FullName
		{
			get { return m_fullName; }
		}

		//
		///<summary>Returns the session identifier associated with this user</summary>
		//
		public string SessionID
		{
			get { return m_sessionID; }
		}
		
		//
		///<summary>Returns the token associated with this user (used internally by manager to map
		///to specific credentials)</summary>
		//
		public string Token
		{
			get { return m_token; }
		}
		
		//
		///<summary> Gets the complete list of permissions associated with the User's Security Profile </summary>
		//
		public string[] Permissions
		{
			// Returns a copy, so callers cannot change the stored permissions through this array.
			get { return m_perms.Clone() as string[]; }
		}

		//
		///<summary>Returns true if all the perms are included with the users permission</summary>
		//
		public bool HasPermissions( params string[] permissions )
		{
			// An empty argument list passes this check and returns true, since no permission is
			// missing.
			RCObject.ParamNotNull( permissions );

			foreach ( string strPermission in permissions )
			{
				bool fFound = false;
				for ( int i = 0; i < m_perms.Length ; i++ )
				{
					// An exact, case-sensitive string comparison; no wildcard or parent permission
					// grants a child.
					if ( m_perms[i] == strPermission )
					{
						fFound = true;
						break;
					}
				}

				if ( !fFound )
				{
					// Stops at the first missing permission, so every requested permission must be
					// present.
					return false;
				}
			}
			return true;
		}

		private string m_username;
		private string m_fullName;
		private string m_token;
		private string m_userID;
		private string m_sessionID;
		private string[] m_perms;
	}
}
