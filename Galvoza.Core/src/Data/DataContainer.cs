using System.Collections;

namespace Galvoza.Core.Data
{
	/// <summary>
	/// Launches data events
	/// </summary>
	/// <param name="sender">The object calling this handler</param>
	/// <param name="e">The data event</param>
	public delegate void DataEventHandler(
		object sender,
		DataEventArgs e
		);


	/// <summary>
	/// The data client interface
	/// </summary>
	public interface IDataClient
	{
		/// <summary>
		/// The event that a client has data to send
		/// </summary>
		event DataEventHandler DataReceived;
	}
	

	/// <summary>
	/// Property table interface
	/// </summary>
	public interface IPropertyTable : IDictionary
	{
		/// <summary>
		/// Gets or adds the specified property
		/// </summary>
		/// <param name="name">The name of the property</param>
		/// <param name="value">The value of the property</param>
		/// <returns>If there is already a property with that name, it's value returned, else the specified property is added and the specified value returned</returns>
		object GetOrSet(
			string name,
			object value
			);

		/// <summary>
		/// Add the specified property to the table
		/// </summary>
		/// <param name="property">The property to add</param>
		void Add(
			NamedValue property
			);

		/// <summary>
		/// Gets all the property names
		/// </summary>
		ICollection Names { get; }

		/// <summary>
		/// Gets all the properties in a list
		/// </summary>
		/// <returns>An array containing all the properties</returns>
		NamedValue[] GetProperties();

		/// <summary>
		/// Gets an IDictionary interface to the properties
		/// </summary>
		/// <remarks>One is created if necessary</remarks>
		/// <returns>The dictionary interface</returns>
		IDictionary GetDictionary();

		/// <summary>
		/// Gets a property table scoped to the specified name
		/// </summary>
		/// <remarks>One is created if necessary</remarks>
		/// <param name="name">The scope of the returned table</param>
		/// <returns>The scoped property table</returns>
		IPropertyTable GetScopedTable(
			string name
			);

		/// <summary>
		/// Get the file name to persist the table to
		/// </summary>
		string PersistedFileName { get; }
	}
}
