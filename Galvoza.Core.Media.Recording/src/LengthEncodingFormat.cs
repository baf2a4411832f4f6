namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	/// Summary description for LengthEncodingFormat.
	/// </summary>
	public enum LengthEncodingFormat
	{
		/// <summary>
		/// The value is an ordinal, not a byte count: FourByteEncoded is 3.
		/// </summary>
		NoEncoding				= 0,
		OneByteEncoded			= 1,
		TwoByteEncoded			= 2,
		FourByteEncoded			= 3
	}
}
