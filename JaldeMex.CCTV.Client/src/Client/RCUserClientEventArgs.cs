using System;
using Galvoza.NetMedEx.Utility;
using JaldeMex.CCTV;

namespace JaldeMex.CCTV.Client
{
	/// <summary>
	/// Event arguments class carrying the ID of a user
	/// </summary>
	public class RCUserClientEventArgs : EventArgs
	{
		private string m_userID;

		internal RCUserClientEventArgs(string userID)
		{
			// No null check here, unlike RCDevClientEventArgs, so UserID may be null or empty.
			m_userID = userID;
		}

		/// <summary>
		/// Gets the ID of the user.
		/// </summary>
		/// <value>The ID of the user.</value>
		public string UserID
		{
			get { return m_userID; }
		}

	}
}
