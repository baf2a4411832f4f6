/*
 * Exposes static build information: the executing assembly's version, a fixed build timestamp, and
 * taint flags that are constant false.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;

sealed class AssemblyVersion
{
	public static bool HasLocalMods
	{
		get{return false;}
	}

	public static DateTime VersionDate
	{
		get
		{
			DateTime date;
			string dateStr = "2009/08/26 18:04:32";
			// Parsed with the invariant culture and an exact format, so the result does not depend
			// on the machine's locale.
			date = DateTime.ParseExact(dateStr, "yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
			return date;
		}
	}

	public static bool HasMixedVersions
	{
		get{return false;}
	}

	public static bool IsTainted
	{
		get{return HasLocalMods || HasMixedVersions;}
	}

	public static string VersionString
	{
		get{return Version.ToString();}
	}

	public static Version Version
	{
		get{return Assembly.GetExecutingAssembly().GetName().Version;}
	}
}
