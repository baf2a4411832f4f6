namespace Galvoza.Core.Messaging
{
	/// <summary>
	/// Request methods of the HTTP client, as <see cref="MethodType"/> values.
	/// </summary>
	public enum WebMsgServiceType : uint
	{
		WSERV_GET	= MethodType.MT_GET,
		WSERV_POST	= MethodType.MT_POST
    }
}
