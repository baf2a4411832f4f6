using System;
using System.Net;

using Galvoza.NetMedEx.Utility;


namespace JaldeMex.CCTV.Discovery
{
	/// <summary>
	/// Encapsulates information about a discoverable service element.
	/// </summary>
	/// <remarks>
	/// Immutable.
	/// </remarks>
	public sealed class RCDiscoveryInfo
	{

		// Constructs using specified addresses, IDs and data.
		internal RCDiscoveryInfo(IPEndPoint address, Guid serviceType, Guid serviceID, string serviceData, DateTime utcTimestamp, TimeSpan utcOffset)
		{
			ParamCheck.NotNull(address);
			ParamCheck.False(serviceID == Guid.Empty);
			ParamCheck.False(serviceType == Guid.Empty);

			m_address = address;
			m_serviceID = serviceID;
			m_serviceType = serviceType;
			m_serviceData = serviceData;
			m_utcTimestamp = utcTimestamp;
			m_utcOffset = utcOffset;
		}


		/// <summary>
		/// The address the service element was discovered from.
		/// </summary>
		public IPEndPoint FromAddress { get { return m_address; } }

		/// <summary>
		/// A unique identifier for the service element.
		/// </summary>
		public Guid ServiceID { get { return m_serviceID; } }

		/// <summary>
		/// A unique identifier for the type of service.
		/// </summary>
		public Guid ServiceType { get { return m_serviceType; } }

		/// <summary>
		/// Optional data associated with the service instance.
		/// </summary>
		public string ServiceData { get { return m_serviceData; } }

		/// <summary>
		/// The last known UTC timestamp that the service element was discovered.
		/// </summary>
		public DateTime UtcTimestamp { get { return m_utcTimestamp; } }

		/// <summary>
		/// The last known UTC timezone offset of the remote party.
		/// </summary>
		public TimeSpan UtcOffset { get { return m_utcOffset; } }

		private IPEndPoint m_address;
		private Guid m_serviceID;
		private Guid m_serviceType;
		private string m_serviceData;
		private DateTime m_utcTimestamp;
		private TimeSpan m_utcOffset;
	}
}
