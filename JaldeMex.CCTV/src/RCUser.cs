using System;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// A user account: identity, whether it may log in, its primary group and its
    /// parameters (settings stored per user).
    /// </summary>
    [Serializable]
    public sealed class RCUser : RCParamObject
    {
        string m_userID;
        string m_username;
        string m_fullName;
        bool m_enabled;
        string m_primaryGroupID;

        /// <summary>
        /// Creates a user with all its details (used by the stores).
        /// </summary>
        /// <param name="userID">User ID</param>
        /// <param name="username">Login name</param>
        /// <param name="fullName">Full name of the person</param>
        /// <param name="enabled">Whether the user may log in</param>
        /// <param name="primaryGroupID">ID of the primary group, may be null</param>
        public RCUser(string userID, string username, string fullName, bool enabled, string primaryGroupID)
        {
            ParamNotNullOrEmpty(userID);
            ParamNotNullOrEmpty(username);
            ParamNotNullOrEmpty(fullName);

            m_userID = userID;
            m_username = username;
            m_fullName = fullName;
            m_enabled = enabled;
            m_primaryGroupID = primaryGroupID;
        }

        /// <summary>
        /// Copies a user with new names and state, keeping its ID, primary group and parameters.
        /// </summary>
        public RCUser(RCUser existing, string username, string fullName, bool enabled)
            : base(existing)
        {
            ParamNotNullOrEmpty(username);
            ParamNotNullOrEmpty(fullName);

            m_userID = existing.m_userID;
            m_primaryGroupID = existing.m_primaryGroupID;
            m_username = username;
            m_fullName = fullName;
            m_enabled = enabled;
        }

        /// <summary>
        /// Creates an enabled user with a new ID and no primary group.
        /// </summary>
        public RCUser(string username, string fullName)
            : this(GetNewID(), username, fullName, true, null)
        {
        }

        public string UserID
        {
            get { return m_userID; }
        }

        /// <summary>
        /// Gets the login name
        /// </summary>
        public string Username
        {
            get { return m_username; }
        }

        public string FullName
        {
            get { return m_fullName; }
        }

        /// <summary>
        /// Gets whether the user may log in
        /// </summary>
        public bool Enabled
        {
            get { return m_enabled; }
        }

        public string PrimaryGroupID
        {
            get { return m_primaryGroupID; }
        }
    }
}
