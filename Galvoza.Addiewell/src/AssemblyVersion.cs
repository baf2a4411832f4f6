using System;
using System.Globalization;

/// <summary>
/// Summary description for AssemblyVersion.
/// </summary>
internal sealed class AssemblyVersion
{
    /// <summary>
    /// Does the build have local modifications?
    /// </summary>
    public static bool HasLocalMods { get { return false; } }

    /// <summary>
    /// What is the build date of this build?
    /// </summary>
    public static DateTime VersionDate { 
        get {
            return DateTime.ParseExact(
                "2009/08/26 18:04:32", 
                "yyyy/MM/dd HH:mm:ss", 
                DateTimeFormatInfo.InvariantInfo
            ); 
        } 
    }

    /// <summary>
    /// Does the version have files of mixed versions?
    /// </summary>
    public static bool HasMixedVersions { get { return false; } }

    /// <summary>
    /// Are there local modifications or mixed versions of files?
    /// </summary>
    public static bool IsTainted { get { return (HasLocalMods || HasMixedVersions); } }

    /// <summary>
    /// Returns the version for the build in major.minor.build.rev format.
    /// </summary>
    public static string VersionString { get { return Version.ToString(); } }

    /// <summary>
    /// Returns the version for the build in major.minor.build.rev format.
    /// </summary>
    public static Version Version { get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version; } }
}
