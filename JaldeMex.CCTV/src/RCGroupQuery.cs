using System;

namespace JaldeMex.CCTV
{
	//
	///<summary>Query object for querying entities in resource groups.</summary>
	//
	[ Serializable ] public class RCGroupQuery
	{
		/// <summary>
		/// Plain holder with no checks; any field may be null.
		/// </summary>
		private string m_userID;
		private string m_resourceID;
		private string m_perm;
		private string[] m_groupIDs;

		//
		///<summary>The user ID of the client asking for the resources.</summary>
		//
		public string UserID
		{
			get { return m_userID; }
			set { m_userID = value; }
		}

		///<summary>The resource ID in respect to which the search is being done.</summary>
		public string ResourceID
		{
			get { return m_resourceID; }
			set { m_resourceID = value; }
		}

		//
		///<summary>The permission (if any) required for the user to pick a resource.</summary>
		//
		public string Permission
		{
			get { return m_perm; }
			set { m_perm = value; }
		}

		//
		///<summary>List of resource groups to look in.</summary>
		//
		public string[] GroupIDs
		{
			get { return m_groupIDs; }
			set { m_groupIDs = value; }
		}
	}
}
