using System;

namespace Galvoza.Core.Media
{
	/// <summary>
	/// Media sources that support some form of input control may
	/// support this interface to provide non-critical functionality
	/// </summary>
	public interface IMediaSourceControl
	{
		/// <summary>
		/// Get the capabilities of the media source
		/// </summary>
		/// <returns>The capabilities</returns>
		MedSrcCaps GetCapabilities();

		/// <summary>
		/// Determine if the specified capability or capabilities are available
		/// </summary>
		/// <param name="cap">The capability to check</param>
		/// <returns>true if the capability is handled, false otherwise</returns>
		bool IsCapable(
			MedSrcCaps cap
			);

		/// <summary>
		/// Starts the media source stream flow at the current speed
		/// </summary>
		void Start();

		/// <summary>
		/// Starts the media stream flow at the specified speed
		/// </summary>
		/// <param name="speed">The speed at which to start the flow</param>
		void Start(
			double speed
			);
		
		/// <summary>
		/// Stops the media source stream flow
		/// </summary>
		void Stop();

		/// <summary>
		/// Indicate if the data flow has stopped
		/// </summary>
		bool Stopped { get; }

		/// <summary>
		/// Indicate if the data flow is running
		/// </summary>
		bool Running { get; }

		/// <summary>
		/// The total length of the media
		/// </summary>
		TimeSpan TotalLength { get; }

		/// <summary>
		/// Gets or sets the absolute position of the media
		/// </summary>
		TimeSpan AbsPosition { get; set; }

		/// <summary>
		/// Sets the relative position of the media
		/// </summary>
		TimeSpan RelPosition { set; }

		/// <summary>
		/// Sets the I frame offset
		/// </summary>
		int IFrameOffset { set; }

		/// <summary>
		/// Gets or Sets the Pause of the media
		/// </summary>
		bool Paused { get; set; }

		/// <summary>
		/// Gets or Sets the speed of playback of the media
		/// </summary>
		double Speed { get; set; }

		/// <summary>
		/// Gets the maximum speed of playback of the media
		/// </summary>
		/// <remarks>A value greater than 1.0 indicates higher than real-time play-back and less than 1.0 less than real-time playback</remarks>
		double MaxSpeed { get; }

		/// <summary>
		/// Gets the minimum speed of playback of the media
		/// </summary>
		/// <remarks>A value greater than 1.0 indicates higher than real-time play-back and less than 1.0 less than real-time playback</remarks>
		double MinSpeed { get; }

		/// <summary>
		/// Request the next frame to be a key frame (called at play)
		/// </summary>
		void KeyFrame();

		/// <summary>
		/// List all supported parameters
		/// </summary>
		string[] ListParameters();

		/// <summary>
		/// List all supported generic controls
		/// </summary>
		string[] ListControls();

		/// <summary>
		/// Gets the specified parameter
		/// </summary>
		/// <param name="name">The parameter name</param>
		/// <returns>The parameter value</returns>
		object GetParameter(
			string name
			);

		/// <summary>
		/// Sets the specified parameter
		/// </summary>
		/// <param name="name">The parameter name</param>
		/// <param name="value">The parameter value</param>
		void SetParameter(
			string name,
			object value
			);

		/// <summary>
		/// Controls an undefined parameter
		/// </summary>
		/// <param name="name">The parameter name</param>
		/// <param name="value">The parameter value</param>
		/// <returns>The value returned by the control</returns>
		object Control(
			string name,
			object value
			);
	}
}
