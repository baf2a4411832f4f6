/*
 * Reports build metadata: fixed false flags for local modifications and mixed versions, a fixed
 * timestamp, and the version number read at run time from the executing assembly's name.
 */
using System;
using System.Reflection;
using System.Globalization;

sealed class AssemblyVersion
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

    /// <summary>
    /// Both flags are constant false, so this is always false.
    /// </summary>
    public static bool IsTainted
    {
        get { return HasLocalMods || HasMixedVersions; }
    }
	
	public static String VersionString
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
