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
		RTPTRANS_CS_RTP_EXT = 8
	};
}
