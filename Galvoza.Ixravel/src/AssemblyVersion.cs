/*
 * Exposes build information as static properties. The version and version string come from the
 * executing assembly's name, and the version date is parsed from a fixed string with the invariant
 * culture.
 */
using System;
using System.Reflection;
using System.Globalization;

/// <summary>
/// assemblyversion stuff
/// </summary>
internal sealed class AssemblyVersion
{
	public static bool HasLocalMods
	{
		get { return false; }
	}

	public static DateTime VersionDate
	{
		get { return DateTime.ParseExact("2009/08/26 18:04:32", "yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo); }
	}

	public static bool HasMixedVersions
	{
		get { return false; }
	}

	public static bool IsTainted
	{
		// Always false, because both flags it combines return constant false.
		get { return (HasLocalMods || HasMixedVersions); }
	}

	public static string VersionString
	{
		get { return Version.ToString(); }
	}

	public static System.Version Version
	{
		get { return Assembly.GetExecutingAssembly().GetName().Version; }
	}

	public AssemblyVersion()
	{
	}
}
