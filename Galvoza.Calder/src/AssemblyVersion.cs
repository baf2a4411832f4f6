/*
 * Exposes fixed build information as static properties. Both modification flags are constant
 * false, so IsTainted is false as well, while Version and VersionString are read from the
 * executing assembly's name on each call.
 */
using System;
using System.Globalization;
using System.Reflection;

internal sealed class AssemblyVersion
{
    public static bool HasLocalMods
    {
        get { return false;  }
    }

    public static System.DateTime VersionDate
    {
        get { return System.DateTime.ParseExact("2009/08/26 18:04:32", "yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo);  }
    }

    public static bool HasMixedVersions
    {
        get { return false;  }
    }
    
    public static bool IsTainted
    {
        get { return HasLocalMods || HasMixedVersions;  }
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
