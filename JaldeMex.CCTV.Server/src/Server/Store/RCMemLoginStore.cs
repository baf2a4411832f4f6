using System;
using System.Collections.Generic;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.Server.Store
{
	/// <summary>
	/// In-memory implementation of a Login store
	/// </summary><threadsafety static="true" instance="true" />
	public class RCMemLoginStore : BaseAsync, IRCLoginStore, IRCServerStore
	{
		#region MetaData

		/// <summary>
		/// Keyed in m_cookies by MakeKey; at most one cookie per user and session pair.
		/// </summary>
		private sealed class LoginCookie
		{
			public String UserID;
			public String SessionID;
			public String Cookie;
			public DateTime Expiry;
		}

		private sealed class TokenEntry
		{
			public String Token;
			public String UserID;
			public String SessionID;
		}

		#endregion

		#region [private] data: manager

		/// <summary>
		/// Each session is stored twice, once under its token and once under MakeKey(user,
		/// session), both pointing to the same entry; Count / 2 therefore gives the number of
		/// sessions.
		/// </summary>
		private Dictionary<string,TokenEntry> m_sessions;
		private Dictionary<string,LoginCookie> m_cookies;

		private int m_maxSessions;

		#endregion

		#region [public] constructors

		/// <summary>
		/// Construct a memory-based login store with no constraints on sessions
		/// </summary>
		public RCMemLoginStore() : this(int.MaxValue) {}

		/// <summary>
		/// Construct a memory-based login store with a maximum number of sessions
		/// as indicated in the parameter
		/// </summary>
		/// <param name="maxSessions">The number of concurrent logins permitted,
		/// which must be at least 1.</param>
		/// <exception cref="System.ArgumentOutOfRangeException" />
		public RCMemLoginStore( int maxSessions )
		{
			ParamCheck.GreaterThan( maxSessions, 0 );

			m_maxSessions = maxSessions;
			m_cookies = new Dictionary<string,LoginCookie>();
			m_sessions = new Dictionary<string,TokenEntry>();

			LOG.INFO( true, "Login store created with max session count of {0}", m_maxSessions );
		}

		#endregion

		#region [private] functions: MakeKey, CurrentSessions

		/// <summary>
		/// construct a lookup key using the user ID and session ID
		/// </summary>
		/// <returns>a key representing the user and session IDs (syntax is not guaranteed)</returns>
		private string MakeKey( string userID, string sessionID )
		{
			// The format can collide if IDs contain "user=", "session=" or ";".
			return String.Format( "user={0};session={1};", userID, sessionID );
		}

		/// <summary>
		/// Retrieve the number of concurrent sessions in the store
		/// </summary>
		/// <returns>the number of concurrent logins that exist</returns>
		private int CurrentSessions
		{
			get
			{
				// Any access to this property must hold the store's lock; this property has no
				// callers here.
				using( SyncRoot.Enter() )
				{
					return m_sessions.Count / 2;
				}
			}
		}

		#endregion

		#region interface IRCLoginStore implementation

		void IRCLoginStore.RemoveSecurityToken( string token )
		{
			using( SyncRoot.Enter() )
			{
				TokenEntry entry = null;
				// Both entries are removed together so the two indexes stay paired.
				if( !m_sessions.TryGetValue( token, out entry ) || entry.Token != token ) return;

				m_sessions.Remove( token );
				m_sessions.Remove( MakeKey(entry.UserID, entry.SessionID) );
			}
		}

		void IRCLoginStore.SetLoginCookie( string userID, string sessionID, string cookie, DateTime expiry )
		{
			using( SyncRoot.Enter() )
			{
				string key = MakeKey(userID, sessionID);
				// Remove first so Add never throws on a repeated key; the newest cookie replaces
				// the old one.
				m_cookies.Remove(key);

				LoginCookie item = new LoginCookie();
				item.UserID = userID;
				item.SessionID = sessionID;
				item.Cookie = cookie;
				item.Expiry = expiry;

				m_cookies.Add( key, item );
			}
		}

		void IRCLoginStore.GetIDsFromToken( string token, out string userID, out string sessionID )
		{
			using( SyncRoot.Enter() )
			{
				userID = null;
				sessionID = null;

				TokenEntry entry = null;
				if( ! m_sessions.TryGetValue( token, out entry ) || entry.Token != token ) return;

				userID = entry.UserID;
				sessionID = entry.SessionID;
			}
		}

		void IRCLoginStore.GetLoginCookie( string userID, string sessionID, out string cookie, out DateTime expiry )
		{
			using( SyncRoot.Enter() )
			{
				cookie = null;
				// When nothing is found, the result is a null cookie with MinValue expiry, which
				// callers can treat as expired.
				expiry = DateTime.MinValue;

				LoginCookie item = null;
				if( !m_cookies.TryGetValue( MakeKey(userID, sessionID), out item ) ) return;

				cookie = item.Cookie;
				expiry = item.Expiry;
			}
		}

		void IRCLoginStore.RemoveLoginCookie( string userID, string sessionID )
		{
			using( SyncRoot.Enter() )
			{
				m_cookies.Remove( MakeKey(userID, sessionID) );
			}
		}

		void IRCLoginStore.SetSecurityToken( string userID, string sessionID, string token )
		{
			using( SyncRoot.Enter() )
			{
				TokenEntry entry;

				string key = MakeKey(userID, sessionID);
				// Re-issuing for an existing session drops the old token and key first, so
				// replacing a token does not use up another slot.
				if( m_sessions.ContainsKey(key) )
				{
					entry = m_sessions[key];
					m_sessions.Remove(entry.Token);
					m_sessions.Remove(key);

					entry.Token = token;
				}
				else 
				{
					entry = new TokenEntry();
					entry.UserID = userID;
					entry.SessionID = sessionID;
					entry.Token = token;
				}

				// check the security token limit
				if( (m_sessions.Count / 2) >= m_maxSessions )
				{
					throw new InvalidOperationException( "Cannot exceed maximum concurrent login sessions" );
				}

				// Add throws if the token is already stored under another session.
				m_sessions.Add( token, entry );
				m_sessions.Add( key, entry );
			}
		}

		#endregion

		#region IRCServerStore members: RequiresClose, Close

		/// <summary>
		/// Nothing to release: all state is in memory.
		/// </summary>
		bool IRCServerStore.RequiresClose { get { return false; } }
		void IRCServerStore.Close() {}

		#endregion
	}
}
