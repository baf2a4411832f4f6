using System;

namespace Galvoza.Core.Media.RTSP
{
	/// <summary>
	/// A pair of ports negotiated in a transport header, for example "client_port=5000-5001".
	/// StartPort carries RTP data and EndPort its RTCP control; EndPort stays 0 when only one
	/// port was given.
	/// </summary>
	public class PortPair
	{
		private uint m_nStartPort;
		private uint m_nEndPort;

		public PortPair()
		{
		}

		public PortPair(uint nStartPort, uint nEndPort)
		{
			m_nStartPort = nStartPort;
			m_nEndPort = nEndPort;
		}

		public uint StartPort
		{
			get { return m_nStartPort; }
			set { m_nStartPort = value; }
		}

		public uint EndPort
		{
			get { return m_nEndPort; }
			set { m_nEndPort = value; }
		}
	}
}
