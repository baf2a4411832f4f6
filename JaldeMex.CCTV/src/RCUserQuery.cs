using System;

namespace JaldeMex.CCTV
{
	/// <summary>
	/// Query object for use with RCContext queries. For RapidCCTV, builtin queries
	/// require either a list of IDs or a list of groups.
	/// </summary>
	/// <seealso cref="JaldeMex.CCTV.RCContext"/>
	[Serializable]
	public class RCUserQuery : RCObject
	{
		string m_groupID;
		bool m_isPrimaryOnly;

		/// <summary>
		/// Initializes an 'all user' query, returning all users.
		/// </summary>
		public RCUserQuery() : this(null, false)
		{

		}
		/// <summary>
		/// Defaults to an empty array, never null, so UserIDs can always clone it; the group
		/// constructor keeps this default.
		/// </summary>
		string[] m_userIDs = new string[0];

		/// <summary>
		/// Initializes a 'user ID' type query, returning the
		/// users associated with the specified IDs.
		/// </summary>
		/// <param name="userIDs">User IDs of users to return</param>
		public RCUserQuery(string[] userIDs)
		{
			// An empty list is rejected because it would turn into an all-user query.
			ParamNotNullOrEmpty(userIDs);
			m_userIDs = userIDs.Clone() as string[];
		}

		/// <summary>
		/// Initializes a group type query, returning the users
		/// either associated with the specified group, or
		/// the primary group.
		/// </summary>
		/// <param name="groupID">Group ID to query</param>
		/// <param name="primaryGroupOnly">Select users who have the specified
		/// group assigned to them as the primary group.</param>
		public RCUserQuery(string groupID, bool primaryGroupOnly)
		{
			m_groupID = groupID;
			m_isPrimaryOnly = primaryGroupOnly;
		}

		/// <summary>
		/// Gets the ID of the group to return
		/// </summary>
		public string GroupID
		{
			get { return m_groupID; }
		}

		/// <summary>
		/// Gets whether this query is for all users or not
		/// </summary>
		public bool IsAllUserQuery
		{
			// A user ID query takes precedence; a query is one kind at a time.
			get { return !IsUserIDQuery && !IsGroupQuery; }
		}

		/// <summary>
		/// Gets whether this query is for a set of users or not
		/// </summary>
		public bool IsUserIDQuery
		{
			get { return m_userIDs != null && m_userIDs.Length > 0; }
		}

		/// <summary>
		/// Gets the list of users to return (user IDs)
		/// </summary>
		public string[] UserIDs
		{
			get { return m_userIDs.Clone() as string[]; }
		}

		/// <summary>
		/// Gets whether this query is for a group or not
		/// </summary>
		public bool IsGroupQuery
		{
			get { return !String.IsNullOrEmpty(m_groupID); }
		}

		/// <summary>
		/// Gets if this query is for a specific group,
		/// and that group must be the primary group.
		/// </summary>
		public bool IsPrimaryGroupQuery
		{
			// The primary flag counts only when a group ID is present.
			get { return IsGroupQuery && m_isPrimaryOnly; }
		}
	}
}
