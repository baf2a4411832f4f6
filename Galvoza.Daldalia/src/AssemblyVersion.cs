using System;
using System.Globalization;
using System.Reflection;

/// <summary>
/// Build-stamp values. Both flags are constant false, so IsTainted is always false.
/// </summary>
internal sealed class AssemblyVersion {

    /// <summary>
    /// Returns true if the working copy has been modified since last repository update.
    /// </summary>
    public static bool HasLocalMods {
        get { return ((bool) Convert.ChangeType(false, typeof(bool))); }
    }

    /// <summary>
    /// Returns the build date.
    /// </summary>
    public static DateTime VersionDate {
        // Parsed with an exact pattern and invariant culture, so the result does not depend on the
        // machine's locale.
        get { return (DateTime.ParseExact((string) Convert.ChangeType("2009/08/26 18:04:32", typeof(String)), "yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo)); }
    }

    /// <summary>
    /// Returns true if the working copy contains mixed revisions.
    /// </summary>
    public static bool HasMixedVersions {
        get { return ((bool) Convert.ChangeType(false, typeof(bool))); }
    }

    /// <summary>
    /// Returns true if the working copy contains local modifications or mixed revisions.
    /// </summary>
    public static bool IsTainted {
        get { return (HasLocalMods || HasMixedVersions); }
    }

    /// <summary>
    /// Returns the version string.
    /// </summary>
    public static String VersionString {
        get { return (Version.ToString()); }
    }

    /// <summary>
    /// Returns the version.
    /// </summary>
    public static Version Version {
        // Read from this assembly's own metadata.
        get { return (Assembly.GetExecutingAssembly().GetName().Version); }
    }

}
