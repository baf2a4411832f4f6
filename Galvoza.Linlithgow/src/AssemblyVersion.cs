/*
 * Exposes static build metadata: a fixed version date, the executing assembly's version, and a
 * taint flag derived from two constant flags.
 */
using System;
using System.Reflection;
using System.Globalization;

internal sealed class AssemblyVersion
{
    public static bool HasLocalMods { get { return false; } }
    /// <summary>
    /// Gets the version date.
    /// </summary>
    public static DateTime VersionDate
    {
        get
        {
            // Invariant format info makes this fixed string parse identically under any current
            // culture.
            return DateTime.ParseExact("2009/08/26 18:04:32", "yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
        }
    }
    public static bool HasMixedVersions { get { return false; } }
    /// <summary>
    /// Both inputs return false, so this is false.
    /// </summary>
    public static bool IsTainted { get { return HasLocalMods || HasMixedVersions; } }
    public static string VersionString { get { return Version.ToString(); } }
    public static Version Version { get { return Assembly.GetExecutingAssembly().GetName().Version; } }
}
