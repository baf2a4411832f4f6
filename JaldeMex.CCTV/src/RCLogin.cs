using System;
using Galvoza.Shared;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// The Handle for a remote connection to a server or client
    /// </summary>
    [Serializable]
    public sealed class RCLogin : RCObject
    {
        /// <summary>
        /// RCLogin Constructor
        /// </summary>
        /// <param name="authInfo">RCAuthInfo parameter for client's callback instance</param>
        /// <param name="username">The username for the client</param>
        /// <param name="password">The clear-text password for the client</param>
        /// <param name="sessionID">The session token for the client</param>
        public RCLogin(RCAuthInfo authInfo, string username, string password, string sessionID)
        {
            // The timestamp is taken before any check, so even a login that needs no
            // authentication carries one.
            m_timeStamp = new RCTimestamp();
            RCObject.ParamNotNull(authInfo);
            // Without required authentication the constructor returns here. Username, SessionID,
            // PassHash and HashCookie all stay null.
            if (!authInfo.AuthRequired)
            {
                LOG.INFO(true, "No authentication required");
                return;
            }

            // Credentials are mandatory only when authentication is required.
            RCObject.ParamNotNullOrEmpty(username);
            RCObject.ParamNotNullOrEmpty(password);
            RCObject.ParamNotNullOrEmpty(sessionID);

            m_username = username;
            m_sessionID = sessionID;
            // Only the hash is kept and the clear-text password is stored in no field. The hash
            // depends on the algorithm and cookie from authInfo.
            m_passHash = RCPassHasher.HashPassword(authInfo.HashAlgorithm, password, authInfo.HashCookie);
            // The cookie is stored alongside the hash because the hash cannot be reproduced
            // without it.
            m_hashCookie = authInfo.HashCookie;
        }

        /// <summary>
        /// Username instance property - string
        /// Read Only for the Username in the RCLogin Object
        /// </summary>
        public string Username
        {
            get { return m_username; }
        }

        /// <summary>
        /// PassHash instance property - string
        /// Read Only for the hashed password in the RCLogin Object
        /// </summary>
        public string PassHash
        {
            get { return m_passHash; }
        }

        /// <summary>
        /// TimeStamp instance property - RCTimestamp
        /// Read Only for the TimeStamp, an RCTimestamp object made at creation
        /// </summary>
        public RCTimestamp Timestamp
        {
            get { return m_timeStamp; }
        }

        /// <summary>
        /// SessionID instance property - string
        /// Read Only for the SessionID in the RCLogin Object
        /// </summary>
        public string SessionID
        {
            get { return m_sessionID; }
        }

        /// <summary>
        /// HashCookie instance property - string
        /// Read Only for the HashCooking in the RCLogin Object
        /// </summary>
        public string HashCookie
        {
            get { return m_hashCookie; }
        }

        /// <summary>
        /// Private member object for holding the username after setting
        /// </summary>
        private string m_username;

        /// <summary>
        /// Private member object for holding the hashed password after setting
        /// </summary>
        private string m_passHash;

        /// <summary>
        /// Private member object for holding the session id after setting
        /// </summary>
        private string m_sessionID;

        /// <summary>
        /// Private member object for holding the local hash cookie value after setting
        /// </summary>
        private string m_hashCookie;

        /// <summary>
        /// Private member object for holding the login timestamp
        /// </summary>
        private RCTimestamp m_timeStamp;
    }

    /// <summary>
    /// Define a query filter for the audit log
    /// </summary>
    [Serializable]
    public class RCAuditQuery : RCObject
    {
        /// <summary>
        /// Create an default query on five minutes
        /// </summary>
        public RCAuditQuery()
        {
            // The end is read once and the start is derived from it, so both bounds come from the
            // same instant. For example, a query built at 12:00:00 UTC covers 11:55:00 to
            // 12:00:00.
            m_endUtc = DateTime.UtcNow;
            m_startUtc = m_endUtc - DefaultPeriod;
        }

        /// <summary>
        /// A query is "all times" if the start time is set to the 
        /// minimum time and the end time is set to the maximum time.
        /// </summary>
        public bool IsAllTimesQuery
        {
            // Both bounds must be at their extremes. An open start with a bounded end is not an
            // all-times query.
            get { return IsMinDateTime(m_startUtc) && IsMaxDateTime(m_endUtc); }
        }

        /// <summary>
        /// A query is all entries if no filter is set at all and the 
        /// all times query is specified.
        /// </summary>
        public bool IsAllEntriesQuery
        {
            get
            {
                // Only null counts as "no filter". An empty string is a set filter and makes this
                // false.
                return IsAllTimesQuery
                    && m_eventType == null
                    && m_resourceId == null
                    && m_username == null;
            }
        }

        /// <summary>
        /// Represents query period start time in UTC
        /// </summary>
        public DateTime StartUTC
        {
            get { return m_startUtc; }
        }

        /// <summary>
        /// Represents query period end time in UTC
        /// </summary>
        public DateTime EndUTC
        {
            get { return m_endUtc; }
        }

        /// <summary>
        /// Sets the query period, throws an exception if the startUtc occurs after the endUtc
        /// </summary>
        public void SetPeriod(DateTime startUtc, DateTime endUtc)
        {
            // The start must be strictly earlier than the end, and equal times are rejected.
            // Because the check comes before any assignment, a rejected call keeps the previous
            // period.
            if (startUtc >= endUtc)
            {
                LOG.ERROR(true, "startUtc must be less than endUtc");
                throw new ArgumentOutOfRangeException("startUtc", "Start must be less than end time");
            }

            m_endUtc = endUtc;
            m_startUtc = startUtc;
        }

        #region Private data

        /// <summary>
        /// Default query period set to five minutes
        /// </summary>
        public static TimeSpan DefaultPeriod { get { return TimeSpan.FromMinutes(5); } }

        /// <summary>
        /// Private start of query period in UTC
        /// </summary>
        private DateTime m_startUtc;

        /// <summary>
        /// Private end of query period in UTC
        /// </summary>
        private DateTime m_endUtc;

        /// <summary>
        /// Indicates a filter for a specific event type, null represents all events
        /// </summary>
        private string m_eventType;

        /// <summary>
        /// Indicates a filter for a specific resource id, null represents all resource ids
        /// </summary>
        private string m_resourceId;

        /// <summary>
        /// Indicates a filter for a specific username, null represents all usernames
        /// </summary>
        private string m_username;
        #endregion

        /// <summary>
        /// Property, get/set the eventtype
        /// </summary>
        public string EventType
        {
            get { return m_eventType; }
            set { m_eventType = value; }
        }

        /// <summary>
        /// Property, get/set the username
        /// </summary>
        public string Username
        {
            get { return m_username; }
            set { m_username = value; }
        }

        /// <summary>
        /// Property, get/set the associated resource id
        /// </summary>
        public string ResourceID
        {
            get { return m_resourceId; }
            set { m_resourceId = value; }
        }
    }
}
