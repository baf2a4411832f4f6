namespace Galvoza.Core.Messaging
{
	/// <summary>
	/// Connection options of the HTTP client; see <see cref="WebMsgOptions"/>. Keep-alive is the
	/// HTTP/1.1 minor version.
	/// </summary>
	public enum WebOptions : uint
	{
		WO_KeepAlive = 0x00000001
	}
}
