namespace Galvoza.Core.Media.RTP
{
	/// <summary>
	/// Socket error codes.
	/// </summary>
	internal enum SocketErrorCode
	{
		/// <summary>
		/// This is the Windows Sockets code for a non-blocking call that cannot finish at once.
		/// </summary>
		WsaeWouldBlock = 10035
	}
}
