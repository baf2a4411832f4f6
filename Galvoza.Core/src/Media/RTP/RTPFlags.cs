using System;

namespace Galvoza.Core.Media.RTP
{
	/// <summary>
	/// Each member is its own bit, so values combine; for example SENDER together with RECEIVER is
	/// 1 | 2 = 3.
	/// </summary>
	[Flags]
		public enum RTPFlags : byte 
	{
		RTPTRANS_SENDER     = 1,
		RTPTRANS_RECEIVER   = 2,
		RTPTRANS_NO_RTCP	= 4,
		RTPTRANS_CS_RTP_EXT = 8,
		RTP_MODE_MED_RTCP_RR = 0x10,

		RTP_FLAG_RECV		= RTPTRANS_RECEIVER,
		RTPF_D_SEND			= RTPTRANS_SENDER,
		RTPF_CTRL_SEND		= RTPTRANS_SENDER,
		RTP_MODE_NO_RTCP_RR	= RTPTRANS_NO_RTCP,
		RTP_MODE_CS_HDR_EXT	= RTPTRANS_CS_RTP_EXT,
		/// <summary>
		/// Receives media and sends receiver reports on the control port.
		/// </summary>
		SimplexRTCP			= RTPTRANS_RECEIVER | RTP_MODE_MED_RTCP_RR
	};
}
