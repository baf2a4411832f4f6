namespace Galvoza.Core.Messaging
{
	/// <summary>
	/// Request options of the HTTP client. The options go in the protocol version argument of the
	/// WebMessage constructor (major in the high 16 bits, minor in the low), so together with
	/// <see cref="WebOptions.WO_KeepAlive"/> a request is written as HTTP/1.1.
	/// </summary>
	public enum WebMsgOptions : uint
	{
		WMO_AcceptMedia = 0x00010000
	}
}
