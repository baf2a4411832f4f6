namespace Galvoza.Core.Media.RTSP
{
	/// <summary>
	/// Current Play state
	/// </summary>
	public enum PlayState : byte
	{
		/// <summary>
		/// Play state is idle.
		/// </summary>
		IDLE,
		/// <summary>
		/// Play state is actively playing.
		/// </summary>
		PLAYING,
		/// <summary>
		/// PAUSED takes the implicit value 2, after IDLE 0 and PLAYING 1.
		/// </summary>
		PAUSED
	}
}
