namespace Galvoza.Core.Media.RTSP
{
	/// <summary>
	/// Media source type.
	/// </summary>
	public enum MediaSourceType : byte
	{
		/// <summary> Media type is unknown.</summary>
		MST_UNKNOWN = 0,
		/// <summary> Media is a recorded source with predetermined length</summary>
		MST_COMPLETE_RECORDING,
        /// <summary> Media is a currently recording source with no predetermined length</summary>
        MST_ACTIVE_RECORDING,
        /// <summary> Media is a live source </summary>
		MST_LIVE
	}

#pragma warning restore 1591
}
