namespace Galvoza.Core.Media.RTSP
{
	/// <summary>
	/// Map ids of the session description string mapper.
	/// </summary>
	public enum MapType : ushort
	{
		/// <summary>
		/// The SampleDescription map that SessionDescription loads.
		/// </summary>
		SAT_MEDIA = 1
	}
}
