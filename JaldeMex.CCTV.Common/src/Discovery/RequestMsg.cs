/*
 * Builds a discovery request that carries a service-type GUID, either from a given GUID or from a
 * received stream. Serialise writes the base fields and then the GUID's 16 bytes, the same order
 * the stream constructor reads them back in.
 */
using System;
using System.IO;
using System.Net;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.Discovery
{
	internal class RequestMsg : BaseMsg
	{
		private Guid m_serviceType;

		public RequestMsg(Guid serviceType) : base(MsgType.Request)
		{
			ParamCheck.False(serviceType == Guid.Empty);

			m_serviceType = serviceType;
		}
		
		public RequestMsg(MemoryStream stream, IPEndPoint remAddr) : base(stream, remAddr)
		{
			m_serviceType = new Guid(ReadBytes(stream, 16));
		}
		
		protected override void Serialise(MemoryStream stream)
		{
			base.Serialise (stream);

			stream.Write(m_serviceType.ToByteArray(), 0, 16);
		}

		public Guid ServiceType
		{
			get{ return m_serviceType; }
		}
	}
}
