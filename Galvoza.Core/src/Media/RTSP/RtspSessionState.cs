namespace Galvoza.Core.Media.RTSP
{
	/// <summary>
	/// RTSP Session State Enumerator.
	/// </summary>
	internal enum RtspSessionState : byte
	{
		/// <summary>
		/// Values run 0 to 4 in declaration order, with INIT as the zero default.
		/// </summary>
		INIT,
		READY,
		PAUSED,
		PLAY,
		RECORD
	}
}
