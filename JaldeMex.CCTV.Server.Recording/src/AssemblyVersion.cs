/*
 * Exposes build information as static read-only properties: a timestamp parsed from a fixed
 * string, two flags that are constant false, and the executing assembly's version, which is read
 * through reflection on every access.
 */
using System;
using System.Xml.Serialization;
using System.Reflection;
using System.Globalization;

internal static class AssemblyVersion
{
	#region Assembly version info
	public static bool HasLocalMods { get { return false; } }
	public static DateTime VersionDate { get { return DateTime.ParseExact("2009/08/27 08:32:17", "yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo); } }
	public static bool HasMixedVersions { get { return false; } }
	/// <summary>
	/// Combines both flags, so it stays false while they return constants.
	/// </summary>
	public static bool IsTainted { get { return HasLocalMods || HasMixedVersions; } }
	public static string VersionString { get { return Version.ToString(); } }
	public static Version Version { get { return Assembly.GetExecutingAssembly().GetName().Version; } }
	#endregion
}
