/*
 * Holds the group ID that a group client event concerns. It is set once at construction and
 * read-only afterwards.
 */
namespace JaldeMex.CCTV.Client
{
	#region References

	using System;
	
	using Galvoza.NetMedEx.Utility;

	#endregion

	#region Group Client Event

	public class RCGroupClientEventArgs : EventArgs
	{
		private string m_groupID;

		internal RCGroupClientEventArgs(string groupID)
		{
			m_groupID = groupID;
		}

		public string GroupID { get { return m_groupID; } }
	}

	#endregion
}
