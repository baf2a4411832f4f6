namespace Galvoza.Core.Media.MpegPS
{
	/// <summary>
	/// MPEG-2 PS message type.
	/// </summary>
	public enum PSMsgType : byte
	{
		/// <summary>
		/// PGST_UNKNOWN is 0, so a zeroed or unset message type reads as unknown; the others follow
		/// as 1 and 2.
		/// </summary>
		PGST_UNKNOWN,
		PGST_PACK_HEADER,
		PGST_PES_PACKET
	}
}
