/*
 * Reports build and version facts for the assembly, where the flags are fixed constants and the
 * version number is read at run time. Because both constant flags are false, IsTainted is always
 * false.
 */
using System;
using System.Reflection;
using System.Globalization;

/// <summary>
/// Class AssemblyVersion
/// </summary>
internal sealed class AssemblyVersion
{
    public static bool HasLocalMods
    {
        get { return false; }
    }

    public static DateTime VersionDate
    {
        // The invariant culture keeps parsing of this fixed stamp independent of the machine's
        // locale.
        get { return DateTime.ParseExact("2009/08/26 18:04:32",
                "yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo); }
    }

    public static bool HasMixedVersions
    {
        get { return false; }
    }

    public static bool IsTainted
    {
        get { return HasLocalMods || HasMixedVersions; }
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
            // The version comes from the executing assembly's own metadata, so VersionString
            // matches whatever version the assembly was built with.
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

    }
}
