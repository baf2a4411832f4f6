using System;
using System.Reflection;

/// <summary>
/// Utility class for automatically extracting version information from the current assembly.
/// </summary>
internal sealed class AssemblyVersion
{
    /// <summary>
    /// Fixed values: the build is never marked as having local modifications or mixed versions, so
    /// IsTainted is always false.
    /// </summary>
    public static bool HasLocalMods { get { return false; } }

    public static DateTime VersionDate
    {
        get
        {
            // use 'invariant' format, just like the version string itself
            return DateTime.ParseExact("2009/08/26 18:04:32", "yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo);
        }
    }

    public static bool HasMixedVersions { get { return false; } }

    public static bool IsTainted
    {
        get
        {
            //--- also make sure versions aren't mixed
            return HasLocalMods || HasMixedVersions;
        }
    }

    public static string VersionString
    {
        get {return Version.ToString();}
    }

    public static System.Version Version
    {
        // Taken from the executing assembly, so it reports this assembly's version, not the
        // caller's.
        get { return Assembly.GetExecutingAssembly().GetName().Version; }
    }
}
