namespace Galvoza.Core.Media.Http
{
	/// <summary>
	/// HTTP transfer mode for block delivery
	/// </summary>
	public enum HTTP_TRANSFER_MODE : byte { SERVER_PUSH, CLIENT_PULL, CLIENT_PULL_THROTTLED };
}
