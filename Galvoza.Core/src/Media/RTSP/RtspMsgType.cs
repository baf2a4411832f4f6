namespace Galvoza.Core.Media.RTSP
{
	/// <summary>
	/// RTSP message type enumerator
	/// </summary>
public enum RtspMsgType : byte
{
	/// <summary>Unknown message type</summary>
	RMT_UNKNOWN,
	/// <summary>RTSP control message type</summary>
	RMT_CONTROL,
	/// <summary>RTSP media data type</summary>
	RMT_MEDIADATA
}
}
