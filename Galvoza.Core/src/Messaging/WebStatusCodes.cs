namespace Galvoza.Core.Messaging
{
	/// <summary>
	/// HTTP status codes the HTTP client checks.
	/// </summary>
	public enum WebStatusCodes : uint
	{
		WSC_OK				= 200,
		WSC_Unauthorized	= 401,
		WSC_NotFound		= 404
	}
}
