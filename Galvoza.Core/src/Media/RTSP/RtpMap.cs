using System.Net.Sockets;

namespace Galvoza.Core.Media.RTSP
{
	/// <summary>
	/// Summary description for RtpMap.
	/// </summary>
	public class RtpMap
	{
		string	m_strEncodingName;
		uint	m_nClockRate;
		string	m_nEncodeParam;

		public RtpMap()
		{
			// Defaults to 90000 so a mapping without an explicit rate still encodes a clock rate.
			m_nClockRate=90000; // Taken from RFC.. should really have an enum..
		}
		public string EncodingName
		{
			get { return m_strEncodingName; }
			set { m_strEncodingName=value; }
		}

		public uint ClockRate
		{
			get { return m_nClockRate; }
			set { m_nClockRate=value; }
		}

		public string EncodeParam
		{
			get { return m_nEncodeParam; }
			set { m_nEncodeParam=value; }
		}

	}
}
