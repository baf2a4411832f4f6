/*
 * Reports build information about the executing assembly: its version from assembly metadata, a
 * fixed version date parsed with the invariant culture, and two flags that are constantly false,
 * so IsTainted is false as well.
 */
using System;
using System.Reflection;
using System.Globalization;

internal sealed class AssemblyVersion
{
	public static bool HasLocalMods
	{
		get
		{
			return false;
		}
	}
	public static DateTime VersionDate
	{
		get
		{
			return DateTime.ParseExact("2009/08/26 18:04:32", "yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
		}
	}
	public static bool HasMixedVersions
	{
		get
		{
			return false;
		}
	}
	public static bool IsTainted
	{
		get
		{
			return HasLocalMods || HasMixedVersions;
		}
	}
	public static string VersionString
	{
		get
		{
			return Version.ToString();
		}
	}
	public static Version Version
	{
		get
		{
			return Assembly.GetExecutingAssembly().GetName().Version;
		}
	}
}
