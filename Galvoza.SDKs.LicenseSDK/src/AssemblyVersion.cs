/*
 * Exposes fixed build facts and the executing assembly's version; both flags are constant false,
 * so IsTainted is always false.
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
		// The exact pattern and invariant culture keep parsing independent of the machine's
		// locale.
		get { return DateTime.ParseExact("2009/08/26 18:04:32", "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture.DateTimeFormat); }
	}

	public static bool HasMixedVersions
	{
		get { return false; }
	}

	public static bool IsTainted
	{
		get { return HasLocalMods || HasMixedVersions; }
	}

	public static string VersionString
	{
		get { return Version.ToString(); }
	}

	public static Version Version
	{
		get { return Assembly.GetExecutingAssembly().GetName().Version; }
	}
}
