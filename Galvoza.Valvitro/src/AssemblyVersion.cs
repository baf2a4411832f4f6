/*
 * Exposes build metadata through static read-only properties: a fixed build timestamp that is
 * parsed on every read, the running assembly's version, and two flags whose OR decides IsTainted.
 */
using System;

internal sealed class AssemblyVersion
{
	public static bool HasLocalMods
	{
		get
		{
			return __HasLocalMods;
		}
	}
	public static DateTime VersionDate
	{
		get
		{
			// The format string must match the layout of __Date__ exactly, with invariant culture,
			// or ParseExact throws a FormatException.
			return DateTime.ParseExact(__Date__, "yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo);
		}
	}
	public static bool HasMixedVersions
	{
		get
		{
			return __HasMixedVersions;
		}
	}
	public static bool IsTainted
	{
		get
		{
			return (HasLocalMods || HasMixedVersions);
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
			return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
		}
	}


	private static bool __HasLocalMods = false;
	private const string __Date__ = "2009/08/26 18:04:32";
	private static bool __HasMixedVersions = false;
}
