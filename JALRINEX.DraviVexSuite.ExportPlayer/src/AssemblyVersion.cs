/*
 * Reports build details for this assembly. The version comes from the executing assembly's
 * metadata, while the date and both taint flags are fixed values, so IsTainted is currently always
 * false.
 */
using System;
using System.Reflection;
using System.Globalization;

internal static class AssemblyVersion {
    #region Properties

    public static bool HasLocalMods {
        get {
            return false;
        }
    }

    public static DateTime VersionDate {
        get {
            // Parsing with the invariant format info keeps this fixed timestamp independent of the
            // user's culture settings.
            return DateTime.ParseExact("2009/08/27 15:29:52",
                                       "yyyy/MM/dd HH:mm:ss",
                                       DateTimeFormatInfo.InvariantInfo);
        }
    }

    public static bool HasMixedVersions {
        get { return false; }
    }

    public static bool IsTainted {
        get { return HasLocalMods || HasMixedVersions; }
    }

    public static string VersionString {
        get { return Version.ToString(); }
    }

    public static Version Version {
        get { return Assembly.GetExecutingAssembly().GetName().Version; }
    }

    #endregion
}
