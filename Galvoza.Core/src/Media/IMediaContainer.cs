using System;
using System.Collections;

using Galvoza.Core.Data;

namespace Galvoza.Core.Media
{
	/// <summary>
	/// A media container
	/// </summary>
	public interface IMediaContainer : IDisposable, IMediaSource
	{
		/// <summary>
		/// Get all of the media descriptions
		/// </summary>
		MediaDescription[] MediaDescriptions { get; }

		/// <summary>
		/// Get the media sources
		/// </summary>
		ICollection Sources { get; }

		/// <summary>
		/// Get the names of the media sources
		/// </summary>
		string[] SourceNames { get; }

		/// <summary>
		/// Gets the source with the matching name
		/// </summary>
		/// <param name="strSourceID">The name of the source</param>
		/// <returns>The media source</returns>
		IMediaSource GetSource(
			string strSourceID
			);

		/// <summary>
		/// Get the media source at the specified index
		/// </summary>
		IMediaSource this[int nIndex] { get; }
	}
}
