using System;

using Galvoza.Core.Data;

namespace Galvoza.Core.Media
{
	/// <summary>
	/// Controls a media transmitter
	/// </summary>
	public interface IMediaControl
	{
		/// <summary>
		/// Begins the connect to the media for generic hardware
		/// </summary>
		/// <param name="target">The media target specifier (i.e. IP, file path, etc)</param>
		/// <param name="options">Extra options specified as name/value pairs</param>
		/// <param name="callback">The call-back to call upon connection</param>
		/// <param name="asyncState">The user defined async state</param>
		/// <returns>The async result object</returns>
		IAsyncResult BeginConnect(
			string target,
			NamedValue[] options,
			AsyncCallback callback,
			object asyncState
			);

		/// <summary>
		/// Ends the connect to the media for generic hardware
		/// </summary>
		/// <remarks>
		///  This function will block until the connection is established and throw an exception
		///  if there is a connection error
		/// </remarks>
		/// <param name="result">The async result object</param>
		void EndConnect(
			IAsyncResult result
			);

		/// <summary>
		/// Indicate if we are connecting
		/// </summary>
		bool IsConnecting { get; }

		/// <summary>
		/// Connects to the media for generic hardware
		/// </summary>
		/// <param name="target">The media target specifier (i.e. IP, file path, etc)</param>
		void Connect(
			string target
			);

		/// <summary>
		/// Connects to media with optional parameters
		/// </summary>
		/// <param name="target">The media target specifier (i.e. IP, file path, etc)</param>
		/// <param name="options">Optional parameters</param>
		void Connect(
			string target,
			params NamedValue[] options
			);

		/// <summary>
		/// Indicates if the client is bound to media
		/// </summary>
		bool IsConnected { get; }
		
		/// <summary>
		/// Get the media target
		/// </summary>
		string Target { get; }

		/// <summary>
		/// Disconnect the client from the media
		/// </summary>
		void Disconnect();
	}
}
