/*
 * Exposes build metadata as static properties. The version comes from the running assembly's name,
 * and IsTainted combines two flags that both return false, so it is false as well.
 */
using System;
using System.Reflection;
using System.Globalization;

internal sealed class AssemblyVersion
{
	public static bool HasLocalMods
	{
		get { return false; }
	}

	public static DateTime VersionDate
	{
		get { return DateTime.ParseExact("2009/08/26 18:04:32", "yyyy/MM/dd HH:mm:ss",
			DateTimeFormatInfo.InvariantInfo); }
	}

	public static bool HasMixedVersions
	{
		get { return false; }
	}

	public static bool IsTainted { get { return HasLocalMods || HasMixedVersions; } }

	public static string VersionString
	{
		get { return Version.ToString(); }
	}

	public static Version Version
	{
		get { return Assembly.GetExecutingAssembly().GetName().Version; }
	}
}
