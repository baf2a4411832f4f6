namespace Galvoza.Core.Media.Http
{
	/// <summary>
	/// HTTP transfer mode for block delivery
	/// </summary>
	public enum HTTP_TRANSFER_MODE : byte { SERVER_PUSH, CLIENT_PULL, CLIENT_PULL_THROTTLED,
		/// <summary>
		/// Caller spellings: a multipart push, and a pull with or without a frame rate.
		/// </summary>
		MOTION_JPEG = SERVER_PUSH, PARALLEL_JPEG = CLIENT_PULL, PULL = CLIENT_PULL_THROTTLED, SEQUENTIAL_JPEG = CLIENT_PULL_THROTTLED };
}
