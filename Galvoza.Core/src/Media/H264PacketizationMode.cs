using System;

using Galvoza.Core.Logging;

namespace Galvoza.Core.Media
{
	/// <summary>
	/// H.264 RTP packetization modes
	/// </summary>
	[CLSCompliant(true)]
	public enum H264PacketizationMode : ushort
	{
		/// <summary>
		/// Single NAL packetizaiton mode
		/// </summary>
		PKTM_SINGLE_NAL = 0,

		/// <summary>
		/// Non interlaced NAL packetizaiton mode
		/// </summary>
		PKTM_NON_INTERLEAVED,

		/// <summary>
		/// Interlaced NAL packetizaiton mode
		/// </summary>
		PKTM_INTERLEAVED,
	}
}
