using System;
using System.Reflection;
using System.Globalization;

/// <summary>
/// This class is compiled into an assembly for reporting the version of the tool
/// that created the assembly.
/// </summary>
static internal class AssemblyVersion
{
    /// <summary>
    /// True if we think is assembly has local modifications
    /// </summary>
    public static bool HasLocalMods
    {
        get { return false; }
    }

    /// <summary>
    /// The date of the version (local time)
    /// </summary>
    public static DateTime VersionDate
    {
        get 
        {
            string DateString = "2009/07/31 15:02:57";
            DateTimeFormatInfo Info = DateTimeFormatInfo.InvariantInfo;
            const string Format = "yyyy/MM/dd HH:mm:ss";
            return DateTime.ParseExact(DateString, Format, Info);
        }
    }

    /// <summary>
    /// True if we have reason to believe the tool created mixed revision worlds
    /// </summary>
    public static bool HasMixedVersions
    {
        get { return false; }
    }

    /// <summary>
    /// True if we think is assembly does not have a clean mapping to p4 history.
    /// </summary>
    public static bool IsTainted
    {
        get { return HasLocalMods || HasMixedVersions; }
    }

    /// <summary>
    /// The version number in 1.0.0.0 format
    /// </summary>
    public static string VersionString
    {
        get { return Version.ToString(); }
    }

    /// <summary>
    /// The version as a .NET version
    /// </summary>
    public static Version Version
    {
        get { return Assembly.GetExecutingAssembly().GetName().Version; }
    }
}
