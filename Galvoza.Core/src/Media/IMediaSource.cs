using System.Collections;

namespace Galvoza.Core.Media
{
	/// <summary>
	/// A media source
	/// </summary>
	public interface IMediaSource
	{
		/// <summary>
		/// All the stat handlers
		/// </summary>
		IStatHandler[] StatHandlers { get; }

		/// <summary>
		/// The source name
		/// </summary>
		string SourceName { get; }

		/// <summary>
		/// The media description
		/// </summary>
		MediaDescription Description { get; }

		/// <summary>
		/// The maximum sinks
		/// </summary>
		int MaxSinks { get; }

		/// <summary>
		/// The sink count
		/// </summary>
		int SinkCount { get; }

		/// <summary>
		/// The sinks
		/// </summary>
		ICollection Sinks { get; }

		/// <summary>
		/// The source control interface for controlling the source stream
		/// </summary>
		IMediaSourceControl SourceControl { get; }

		/// <summary>
		/// Attach the specified sink to the media
		/// </summary>
		/// <param name="mediaSink">The media sink to attach</param>
		void AttachMediaSink(
			IMediaSink mediaSink
			);

		/// <summary>
		/// Detach the specified sink from the media
		/// </summary>
		/// <param name="mediaSink">The media sink to detach</param>
		void DetachMediaSink(
			IMediaSink mediaSink
			);
	}
}
