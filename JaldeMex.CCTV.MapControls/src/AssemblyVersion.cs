/*
 * Exposes build information for the assembly this class is compiled into: the version read at run
 * time from the executing assembly's name, its string form, a fixed build timestamp, and flags for
 * local or mixed changes.
 */
using System;
using System.Reflection;
using System.Globalization;

/// <summary>
/// Static class that provides informational properties about the
/// assembly (application) it is compiled into.
/// </summary>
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
			return DateTime.ParseExact(@"2009/08/27 08:32:17", @"yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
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
            // Both inputs return constant false, so this is always false.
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
            return Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
