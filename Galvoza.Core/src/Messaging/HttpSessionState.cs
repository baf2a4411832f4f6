namespace Galvoza.Core.Messaging
{
	/// <summary>
	/// Possible states for an <see cref="HttpSession"/>.
	/// </summary>
	public enum HttpSessionState : int
	{
		/// <summary>
		/// The session is not currently connected and authenticated to a server.
		/// </summary>
		IDLE,
		/// <summary>
		/// The session is currently performing authentication procedures with a server.
		/// </summary>
		AUTHENTICATING,
		/// <summary>
		/// There currently exists an active connection between the client and server.
		/// </summary>
		CONNECTED
	}
}
