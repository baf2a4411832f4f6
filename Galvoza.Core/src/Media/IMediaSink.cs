namespace Galvoza.Core.Media
{
	/// <summary>
	/// Handles media
	/// </summary>
	public interface IMediaSink
	{
		/// <summary>
		/// All the stat handlers
		/// </summary>
		IStatHandler[] StatHandlers { get; }

		/// <summary>
		/// The media sink name
		/// </summary>
		string SinkName { get; }

		/// <summary>
		/// Check if the sink can handle the media
		/// </summary>
		/// <param name="desc">The media descriptor</param>
		/// <returns>true if the sink can handle the media, false otherwise</returns>
		bool CanHandle(
			MediaDescription desc
			);

		/// <summary>
		/// Sends control information to the sink
		/// </summary>
		/// <param name="ctrl">The control to send</param>
		/// <param name="data">The control's parameter</param>
		void ControlSink(
			MediaSnkCtrl ctrl,
			object data
			);

		/// <summary>
		/// Sends ad media sample to the sink
		/// </summary>
		/// <param name="mPacket">The media sample</param>
		void SendMedia(
			MediaPacket mPacket
			);

		/// <summary>
		/// Registers this sink with the given media source
		/// </summary>
		/// <param name="src">The media source</param>
		void RegisterSource(
			IMediaSource src
			);

		/// <summary>
		/// Unregisters this sink from the given media source
		/// </summary>
		/// <param name="src">The media source</param>
		void UnregisterSource(
			IMediaSource src
			);

		/// <summary>
		/// Gets the media source
		/// </summary>
		IMediaSource Source { get; }
	}
}
