/*
 * Publishes build information through static getters, combining two constant flags into IsTainted
 * and reading the version number from the running assembly's name.
 */
using System;

internal static class AssemblyVersion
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
			// InvariantInfo keeps the parse independent of the current culture's date separators
			// and calendar.
			return DateTime.ParseExact("2009/08/27 08:32:17", "yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo);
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
			return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
		}
	}
}
