namespace Galvoza.Core.Media.RTSP
{
	/// <summary>
	/// Specifies the type of SMPTE time format.
	/// </summary>
	public enum SmpteType : byte
	{
		/// <summary>30 fps non-drop.</summary>
		ST_30,
		///<summary>30 fps drop.</summary>
		ST_30DROP,
		///<summary>25 fps.</summary>
		ST_25
	}
}
