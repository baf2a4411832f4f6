namespace Galvoza.Core.Media.RTSP
{
	/// <summary>
	/// RTSP temporal playback range type as described in the RTSP specification.
	/// </summary>
	public enum RangeType : byte
	{
		/// <summary>
		/// Values are implicit, 0 to 2; RT_NPT is 0 and so is what an unset field reads as.
		/// </summary>
		RT_NPT,
		RT_UTC,
		RT_SMPTE
	}
}
