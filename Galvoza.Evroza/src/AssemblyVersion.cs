/*
 * Exposes build metadata as static members: a timestamp built from the constant parts, two flags
 * that return false, and the version read from the running assembly.
 */
using System;
using System.Reflection;
using System.Globalization;

sealed class AssemblyVersion
{
    const string year = "2009";
    const string month = "08";
    const string day = "26";
    const string hour = "18";
    const string minute = "04";
    const string second = "32";

    public static bool HasLocalMods
    {
        get { return false; }
    }

    public static DateTime VersionDate
    {
        // Joins the constants as yyyy/MM/dd HH:mm:ss text and parses it with the invariant
        // culture, so the result does not depend on the current locale.
        get { return DateTime.ParseExact(year + '/' + month + '/' + day + ' ' +
            hour + ':' + minute + ':' + second, "yyyy/MM/dd HH:mm:ss",
            DateTimeFormatInfo.InvariantInfo); }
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
        get { return Version.ToString(); }
    }

    public static Version Version
    {
        // Reads the version of the assembly containing this class; VersionString formats this
        // value.
        get { return Assembly.GetExecutingAssembly().GetName().Version; }
    }

    public AssemblyVersion()
    {
    }
}
