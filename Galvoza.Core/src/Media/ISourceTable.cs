using System.Collections;

namespace Galvoza.Core.Media
{
	/// <summary>
	/// A source table
	/// </summary>
	/// <remarks>
	///  This interface defines the database for registering and looking up media
	///  sources.  This allows dynamic or conventional loading of external media
	///  sources by name or tag.
	///
	///  The way this process normally works is that you call the GetSource(<some_name>) on an IMediaSourceFactory object.
	///  That factory looks at its associated ISourceTable object to see if the source is registered.
	///  If the factory doesn't know, it checks its local media providers to see if that is has a
	///  class that can handle "<some_name>".  If it finds a class that can do the job it
	///  stores the new object in the associated table and returns it to the caller.
	///  
	///  This table can be shared among several factories and as a consequence
	///  is used by the gateway and can be used in the various transceivers.
	/// </remarks>
	public interface ISourceTable
	{
		/// <summary>
		/// Gets a source by name (tag)
		/// </summary>
		/// <param name="name">The name (tag) of the source</param>
		/// <returns>The media source</returns>
		IMediaSource GetSource(
			string name
			);

		/// <summary>
		/// Gets all sources
		/// </summary>
		/// <returns>All media sources</returns>
		ICollection GetSources();

		/// <summary>
		/// Adds a source to the table
		/// </summary>
		/// <param name="name">The name (tag) of the soruce to add</param>
		/// <param name="source">The source to add</param>
		void AddSource(
			string name,
			IMediaSource source
			);

		/// <summary>
		/// Removes a source from the table
		/// </summary>
		/// <param name="name">The name (tag) of the source to remove</param>
		void RemoveSource(
			string name
			);
	}
}
