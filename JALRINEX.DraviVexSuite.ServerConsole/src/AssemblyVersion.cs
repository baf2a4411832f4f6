/*
 * Reports build metadata: the version is read from the executing assembly's name, and the taint
 * flag ORs two flags that are fixed at false, so it is false.
 */
using System;
using System.Reflection;
using System.Globalization;
internal static class AssemblyVersion
{
    public static bool HasLocalMods
    {
        get { return false; }
    }

    public static DateTime VersionDate
    {
        // Invariant format info keeps the parse independent of the machine's culture settings.
        get { return DateTime.ParseExact("2009/08/27 15:29:52", "yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo); }
    }

    public static bool HasMixedVersions
    {
        get { return false; }
    }

    public static bool IsTainted
    {
        get     { return HasLocalMods || HasMixedVersions; }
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
