namespace JaldeMex.CCTV.Client
{
	#region References

	using System;
	using System.Security;

	using Galvoza.Core.Events;
	using Galvoza.Core.Utilities;
	using Galvoza.NetMedEx.Utility;

	#endregion

	/// <summary>
	/// Recording Event arguments.
	/// </summary>
	public sealed class RCRecEventArgs : EventArgs
	{
		private string m_recJobID;
		private string m_clipID;

		internal RCRecEventArgs(string recJobID, string clipID)
		{
			// The job ID must be non-empty; the clip ID may be null, which HasClipID reports.
			ParamCheck.NotNullOrEmpty(recJobID);

			m_recJobID = recJobID;
			m_clipID = clipID;
		}

		/// <summary>
		/// ID of the recording job.
		/// </summary>
		public string JobID { get { return m_recJobID; } }

		public bool HasClipID {get { return m_clipID != null; } }

		/// <summary>
		/// ID of the clip, or null if not applicable
		/// </summary>
		public string ClipID { get { return m_clipID; } }
	}
}
