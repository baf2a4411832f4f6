using System;
using System.Reflection;

static class AssemblyVersion
{
    /// <summary>
    /// Returns true if local modifications were detected in a working copy at the time of the build.
    /// </summary>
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
            return DateTime.ParseExact("2009/08/27 08:32:17", "yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo);
        }
    }

    /// <summary>
    /// Returns true if files with different working copy revisions were detected when the build was created.
    /// </summary>
    public static bool HasMixedVersions
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Returns true if <see cref="HasLocalMods"/> or <see cref="HasMixedVersions"/> is true.
    /// </summary>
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
