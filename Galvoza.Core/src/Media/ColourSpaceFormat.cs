namespace Galvoza.Core.Media
{
	/// <summary>
	/// Colour space formats
	/// </summary>
	public enum ColourSpaceFormat : uint
	{
		/// <summary>
		/// RGB colour space
		/// </summary>
		CLRSPC_RGB = 0,

		/// <summary>
		/// YUV colour space
		/// </summary>
		CLRSPC_YUV = 1,
	}
}
