/*
 * Reports build metadata as read-only properties, each recomputed on every access, with the
 * version taken from the executing assembly's own name.
 */
using System;
using System.Reflection;
 
internal static class AssemblyVersion
{
	public static bool HasLocalMods => false;
	public static bool HasMixedVersions => false;
	/// <summary>
	/// Stays false as long as both flags return false.
	/// </summary>
	public static bool IsTainted => HasLocalMods || HasMixedVersions;

	/// <summary>
	/// The invariant culture keeps parsing independent of the system locale.
	/// </summary>
	public static DateTime VersionDate => DateTime.ParseExact("2009/07/31 15:02:57",
		"yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo);

	public static Version Version => Assembly.GetExecutingAssembly().GetName().Version;
        
	public static String VersionString => Version.ToString();
}
