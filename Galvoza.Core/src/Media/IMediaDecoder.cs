namespace Galvoza.Core.Media
{
	/// <summary>
	/// A media decoder
	/// </summary>
	public interface IMediaDecoder
	{
		/// <summary>
		/// Decode the specified data into a media sample
		/// </summary>
		/// <param name="abData">The byte data to decode</param>
		/// <param name="nOffset">The offset into the byte data to start at</param>
		/// <param name="nDataLen">The length of the byte data</param>
		/// <param name="nTime">The relative time stamp in milliseconds</param>
		/// <param name="dwFlags">Any additional information (NONSPEC specific)</param>
		/// <returns>The decoded media sample</returns>
		MediaSample Decode(
			byte[] abData,
			int nOffset,
			int nDataLen,
			ulong nTime,
			ulong dwFlags
			);
	}
}
