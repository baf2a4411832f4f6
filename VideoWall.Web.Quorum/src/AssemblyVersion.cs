/*
 * Reports build information: a fixed timestamp, two constant taint flags, and the version number
 * read by reflection from the executing assembly, also offered as text.
 */
using System;
using System.Globalization;
using System.Reflection;

internal static class AssemblyVersion
{
    public static bool HasLocalMods
    {
        get { return false; }
    }

    public static DateTime VersionDate
    {
        get { return DateTime.ParseExact("2009/08/27 10:18:54", "yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo); }
    }

    public static bool HasMixedVersions
    {
        get { return false; }
    }

    public static bool IsTainted
    {
        // Both flags are constant false, so this is always false.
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
