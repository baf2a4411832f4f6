/*
 * Reports build information for the executing assembly: a fixed build date, two provenance flags
 * that are hardwired to false (so IsTainted is always false), and the version number read from
 * assembly metadata at run time.
 */
using System;
using System.Reflection;
using System.Globalization;
using System.Security.Cryptography;

sealed internal class AssemblyVersion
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
            // The invariant culture and exact format make the parse give the same result on any
            // machine locale.
            return DateTime.ParseExact(
                "2009/08/26 18:04:32",
                "yyyy/MM/dd HH:mm:ss",
                DateTimeFormatInfo.InvariantInfo
                );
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
            return HasLocalMods || HasMixedVersions;
        }
    }

    public static String VersionString
    {
        get
        {
            // This is the text form of the metadata version, not of VersionDate.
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
