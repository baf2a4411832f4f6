using System;

using Galvoza.Core.Media;
using Galvoza.Core.Messaging;
using Galvoza.Core.Logging;

namespace Galvoza.Core.Access
{
	/// <summary>
	/// Handles accesses to media clients
	/// </summary>
	/// <param name="evt">The event to process</param>
	public delegate void AccEventHandler(
		AccEvent evt
		);

	/// <summary>
	/// Access interface
	/// </summary>
	public interface IAccess : IDisposable
	{
		/// <summary>
		/// The access name
		/// </summary>
		string AccName { get; }

		/// <summary>
		/// Sends the specified command to the associated client
		/// </summary>
		/// <param name="cmd">The command to send</param>
		/// <returns>The response associated with the sent command</returns>
		AccResp SendCommand(
			AccCmd cmd
			);

		/// <summary>
		/// Sends the specified event to the associated client
		/// </summary>
		/// <param name="evt">The event to send</param>
		void SendEvent(
			AccEvent evt
			);

		/// <summary>
		/// Gets the media source for the specified target
		/// </summary>
		/// <param name="target">The target to ge tthe media source for</param>
		/// <returns>The media source</returns>
		IMediaSource GetMediaSource(
			string target
			);

		/// <summary>
		/// Gets the media sink for the specified target
		/// </summary>
		/// <param name="target">The target to get the media sink for</param>
		/// <returns>the media sink</returns>
		IMediaSink GetMediaSink(
			string target
			);

		/// <summary>
		/// Gets the device control for the specified target
		/// </summary>
		/// <param name="target">The target to get the device control for</param>
		/// <returns>the device control</returns>
		ISessionControl GetDeviceControl(
			string target
			);
	}
}
