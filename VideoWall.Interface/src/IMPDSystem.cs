using System;

namespace VideoWall
{
	/// <summary>
	/// This is the interface for communication from UI to the running MPDService
	/// </summary>
	public interface IMPDSystem
	{
    /// <summary>
    /// returns all modules in the MPD
    /// </summary>
    /// <returns>array of modules</returns>
    IMPDModule[] GetModules();

    /// <summary>
    /// returns the module with given type
    /// </summary>
    /// <param name="type">type of the module requested</param>
    /// <returns>instance of the module, null otherwise</returns>
    IMPDModule GetModule(System.Type type);

    /// <summary>
    /// Retrieves the value of the parameter from the persistent store.
    /// </summary>
    /// <param name="name">name of the property</param>
    /// <param name="defValue">The default value - if the value is not found in the persistent store, defValue is returned.</param>
    /// <returns>value if it exists, defValue otherwise.</returns>
		string GetValue(string name, string defValue);

    /// <summary>
    /// Stores/Updates a parameter/value pair in the persistent store.
    /// </summary>
    /// <param name="name">name of the property</param>
    /// <param name="value">value of the parameter</param>
		string SetValue(string name, string value);

    /// <summary>
    /// Removes the parameter with the name indicated from the store.
    /// </summary>
    /// <param name="name">name of the property</param>
    void DeleteValue(string name);

    /// <summary>
    /// Saves pending changes to the persistent store.
    /// </summary>
    void SaveChanges();
	}
}
