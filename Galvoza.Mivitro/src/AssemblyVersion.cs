/*
 * Reports build metadata through static properties: the version is read from the executing
 * assembly's name at run time, while the build timestamp and both modification flags are fixed
 * values, so IsTainted is false as written.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;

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
            const string FORMAT = "yyyy/MM/dd HH:mm:ss";

            // The invariant culture keeps this fixed pattern parsing the same under any thread
            // culture.
            return DateTime.ParseExact("2009/08/26 18:04:32", FORMAT,
                                       DateTimeFormatInfo.InvariantInfo);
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
