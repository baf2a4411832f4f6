namespace Galvoza.Core.Messaging
{
	/// <summary>
	/// Status codes of web messages (HTTP and RTSP share them).
	/// </summary>
	public enum WebMsgStatus : uint
	{
		WEBMSG_STATUS_OK = 200
	}
}
