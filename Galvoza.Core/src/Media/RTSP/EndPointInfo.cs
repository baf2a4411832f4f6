using System;
using System.Net;

using Galvoza.Core.Media.RTP;

namespace Galvoza.Core.Media.RTSP
{
	/// <summary>
	/// The structure containing remote end point information of a created RTP session.
	/// </summary>
	public struct EndPointInfo
	{
		/// <summary>
		/// As a struct it is copied by value; a default instance has a null URI and endpoint and
		/// m_fRtcp false.
		/// </summary>
		public String    m_strControlURI;
		public IPEndPoint m_remoteEndPoint;
		public Boolean	 m_fRtcp;
	}
}
