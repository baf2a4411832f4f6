using System;

using Galvoza.Core.Data;

namespace Galvoza.Core.Media
{
	/// <summary>
	/// A media client
	/// </summary>
	public interface IMediaClient : IMediaControl
	{
		/// <summary>
		/// Indicate if we can start and stop the media
		/// </summary>
		bool CanStartAndStop { get; }

		/// <summary>
		/// Indicate if we can pause and resume the media
		/// </summary>
		bool CanPauseAndResume { get; }

		/// <summary>
		/// Indicate if we can adjust the position
		/// </summary>
		bool CanAdjustPosition { get; }

		/// <summary>
		/// Indicate if we can adjust the speed
		/// </summary>
		bool CanAdjustSpeed { get; }

		/// <summary>
		/// Indicate if we can request a key frame
		/// </summary>
		bool CanRequestKeyFrame { get; }

		/// <summary>
		/// The minimum speed of the media
		/// </summary>
		double MinSpeed { get; }

		/// <summary>
		/// The maximum speed of the media
		/// </summary>
		double MaxSpeed { get; }
		
		/// <summary>
		/// Indicate if the media is started
		/// </summary>
		bool IsStarted { get; }

		/// <summary>
		/// Indicate if the media is paused
		/// </summary>
		bool IsPaused { get; }

		/// <summary>
		/// Get/Set the position in milliseconds
		/// </summary>
		double Position { get; set; }

		/// <summary>
		/// Gets the length in milliseconds
		/// </summary>
		double Length { get; }

		/// <summary>
		/// Gets/Sets the speed
		/// </summary>
		double Speed { get; set; }

		/// <summary>
		/// Starts the media
		/// </summary>
		void Start();

		/// <summary>
		/// Stops the media
		/// </summary>
		void Stop();

		/// <summary>
		/// Request a key frame
		/// </summary>
		void RequestKeyFrame();

		/// <summary>
		/// Pause the media
		/// </summary>
		void Pause();

		/// <summary>
		/// Resumes the media
		/// </summary>
		void Resume();

		/// <summary>
		/// Generic control
		/// </summary>
		/// <remarks>
		///<![CDATA[
		///controlName 					controlData 			Return value
		///------------					-----------				------------
		///"playSkipNearestKeyFrame"	non-null, non-negative Double (escape distance in ms)	Double (ms)
		///
		///"playNearestKeyFrame" 		non-null, non-negative Double (escape distance in ms)	Double (ms)
		///
		///"playSkipOneIFrameBW" 		null						Double (nearby I-frame offset in ms)
		///]]>
		/// </remarks>
		/// <param name="controlName">Control name</param>
		/// <param name="controlData">Control data</param>
		/// <returns>Return value</returns>
		object GenericControl(
			string controlName,
			object controlData
			);

		/// <summary>
		/// Query if a generic control is supported
		/// </summary>
		/// <param name="controlName">Control name</param>
		/// <returns>true if the generic control is supported, false otherwise</returns>
		bool IsGenericControlSupported(
			string controlName
			);

		/// <summary>
		/// Query the media for a parameter
		/// </summary>
		/// <param name="strParam">The parameter name</param>
		/// <returns>The parameter value</returns>
		object GetParameter(
			string strParam
			);

		/// <summary>
		/// Query if a parameter query is supported
		/// </summary>
		/// <param name="strParamName">The parameter name</param>
		/// <returns>true if the parameter is supported, false otherwise</returns>
		bool IsParameterQuerySupported(
			string strParamName
			);
	}
}
