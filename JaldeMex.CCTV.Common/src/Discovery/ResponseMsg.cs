using System;
using System.Text;
using System.IO;
using System.Net;

using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.Discovery
{
	/// <summary>
	/// Encapsulates a service element response to a given service identifier query.
	/// </summary>
	/// <remarks>
	/// This class is immutable.
	/// </remarks>
	internal class ResponseMsg : BaseMsg
	{
		public ResponseMsg(Guid serviceType, Guid serviceID, string serviceData)
			: base(MsgType.Response)
		{
			ParamCheck.False(serviceID == Guid.Empty);
			ParamCheck.False(serviceType == Guid.Empty);
			m_serviceData = serviceData;
			m_serviceType = serviceType;
			m_serviceID = serviceID;
		}

		// Constructs from a byte stream
		public ResponseMsg(MemoryStream stream, IPEndPoint remAddr)
			: base(stream, remAddr)
		{
			m_serviceType = new Guid(ReadBytes(stream, 16));
			m_serviceID = new Guid(ReadBytes(stream, 16));
			if (stream.Position != Length)
			{
				int dataLength = ReadInt(stream);
				m_serviceData = Encoding.UTF8.GetString(ReadBytes(stream, dataLength));
			}
		}

		protected override void Serialise(MemoryStream stream)
		{
			base.Serialise(stream);

			//write data to the buffer from back to our bytes to front
			stream.Write(m_serviceType.ToByteArray(), 0, 16);
			stream.Write(m_serviceID.ToByteArray(), 0, 16);
			if (!string.IsNullOrEmpty(m_serviceData))
			{
				byte[] dataBytes = Encoding.UTF8.GetBytes(m_serviceData);
				WriteInt(stream, dataBytes.Length);
				stream.Write(dataBytes, 0, dataBytes.Length);
			}
		}


		/// <summary>
		/// The service element type.
		/// </summary>
		public Guid ServiceType { get { return m_serviceType; } }


		/// <summary>
		/// The service element unique identifier.
		/// </summary>
		public Guid ServiceID { get { return m_serviceID; } }


		/// <summary>
		/// Any user-supplied data.
		/// </summary>
		public string ServiceData { get { return m_serviceData; } }

		#region Private Members
		Guid m_serviceID;
		Guid m_serviceType;
		string m_serviceData;

		#endregion

	}
}
