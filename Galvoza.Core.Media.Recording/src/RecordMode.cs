namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	/// Summary description for RecordMode.
	/// </summary>
	public	enum RecordMode : byte 
	{
		/// <summary>
		/// Stored as a byte.
		/// </summary>
		A_RECORD	= 0, // Audio
		V_RECORD	= 1, // Video
		AV_RECORD	= 2	// Audio & Video
	}
}
