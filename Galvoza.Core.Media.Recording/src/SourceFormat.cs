namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	/// Summary description for SourceFormat.
	/// </summary>
	public enum SourceFormat : byte 
	{
		/// <summary>
		/// Stored as a byte.
		/// </summary>
		PAL		= 0,
		NTSC	= 1
	}
}
