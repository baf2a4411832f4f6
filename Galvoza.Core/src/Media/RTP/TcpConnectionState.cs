namespace Galvoza.Core.Media.RTP
{
	/// <summary>
	/// State of a TCP connection.
	/// </summary>
	public enum TcpConnectionState : byte
	{
		/// <summary>
		/// IDLE is 0, so a new or zeroed state reads as idle; the rest run 1 to 3 in order.
		/// </summary>
		IDLE,
		LISTENING,
		CONNECTING,
		CONNECTED
	}
}
