using System;
using System.Reflection;

/// <summary>
/// The assembly version information.
/// </summary>
internal sealed class AssemblyVersion
{
    /// <summary>
    /// Version details for this assembly. Only static members are used.
    /// </summary>
    public AssemblyVersion(){}

    /// <summary>
    /// True if any of the files included in the calculation of the version string
    /// had pending changes.
    /// </summary>
    public static bool HasLocalMods { get { return false; }}

    /// <summary>
    /// The date timestamp of the version.
    /// </summary>
    public static DateTime VersionDate { get { return DateTime.ParseExact("2009/08/26 18:04:32", "yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo); }}

    /// <summary>
    /// Identifies if any of the files included in the calculation of the version string 
    /// were at a different version than what was retrieved.
    /// </summary>
    public static bool HasMixedVersions { get { return false; }}

    /// <summary>
    /// If there are local mods or if there were mixed versions, the build is tainted.
    /// </summary>
    public static bool IsTainted { get { return (HasLocalMods || HasMixedVersions); }}

    /// <summary>
    /// A convenient way to get at the version string without doing a comparison
    /// with the Version object.
    /// </summary>
    public static string VersionString { get { return Version.ToString(); }}

    /// <summary>
    /// The full version object. Useful if the consumer of this file wants
    /// to do his/her own version parsing or text formatting.
    /// </summary>
    public static Version Version
    {
        // Reads the version stamped on the executing assembly, so it follows the build settings
        // rather than any value fixed in this file.
        get
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
