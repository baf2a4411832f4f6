using System;
using System.Net;

using Galvoza.NetMedEx.Utility;


namespace JaldeMex.CCTV.Discovery
{
	/// <summary>
	/// Encapsulates a command received by a discoverable service element.
	/// </summary>
	/// <remarks>
	/// This class is immutable.
	/// </remarks>
	public sealed class RCDiscoveryCmd
	{
		internal RCDiscoveryCmd(DateTime utcTimestamp, TimeSpan utcOffset, Guid fromID, Guid fromType, IPEndPoint fromAddress, long commandID, string commandData)
		{
			ParamCheck.False(fromID == Guid.Empty);
			ParamCheck.False(fromType == Guid.Empty);
			ParamCheck.NotNull(fromAddress);

			m_utcTimestamp = utcTimestamp;
			m_utcOffset = utcOffset;
			m_fromID = fromID;
			m_fromType = fromType;
			m_fromAddress = fromAddress;
			m_commandID = commandID;
			m_commandData = commandData;
		}


		/// <summary>
		/// The most recent UTC timestamp that this command was issued.
		/// </summary>
		public DateTime UtcTimestamp { get { return m_utcTimestamp; } }

		/// <summary>
		/// The most recent UTC timezone offset of the remote party.
		/// </summary>
		public TimeSpan UtcOffset { get { return m_utcOffset; } }

		/// <summary>
		/// Gets the service ID that sent the command.
		/// </summary>
		public Guid FromServiceID { get { return m_fromID; } }


		/// <summary>
		/// Gets the service element type identifier that sent the command.
		/// </summary>
		public Guid FromServiceType { get { return m_fromType; } }

		/// <summary>
		/// Gets the most recent <see cref="IPEndPoint" /> that this command was issued from.
		/// </summary>
		public IPEndPoint FromAddress { get { return m_fromAddress; } }

		/// <summary>
		/// Gets the command.
		/// </summary>
		public long CommandID { get { return m_commandID; } }

		/// <summary>
		/// Gets the optional data associated with the command (maybe <see langword="null" />).
		/// </summary>
		public string CommandData { get { return m_commandData; } }
		

		#region Private Members
		DateTime m_utcTimestamp;
		TimeSpan m_utcOffset;
		Guid m_fromID, m_fromType;
		IPEndPoint m_fromAddress;
		long m_commandID;
		string m_commandData;
		#endregion

	}
}
