namespace Galvoza.Core.Media.RTSP
{
	/// <summary>
	/// RTSP session type.
	/// </summary>
	internal enum RtspSessionType : byte
	{
		/// <summary>
		/// RTSP Client session
		/// </summary>
		RTSP_CLIENT,

		/// <summary>
		/// RTSP server session
		/// </summary>
		RTSP_SERVER
	};
}
