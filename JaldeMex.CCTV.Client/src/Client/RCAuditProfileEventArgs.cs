using System;

namespace JaldeMex.CCTV.Client
{
	/// <summary>
	/// Event arguments carrying the ID of an audit profile
	/// </summary>
	public class RCAuditProfileEventArgs : EventArgs
	{
		private string m_profileID;

		internal RCAuditProfileEventArgs(string profileID)
		{
			m_profileID = profileID;
		}

		/// <summary>
		/// Gets the ID of the audit profile.
		/// </summary>
		public string ProfileID
		{
			get { return m_profileID; }
		}
	}
}
