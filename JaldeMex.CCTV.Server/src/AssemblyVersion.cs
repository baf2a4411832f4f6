/*
 * Exposes build identity as static properties: a fixed build timestamp, the version read from the
 * executing assembly's metadata, and IsTainted, which combines two flags hardcoded to false and so
 * is itself always false.
 */
using System;
using System.Globalization;
using System.Reflection;

static class AssemblyVersion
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
            // The invariant culture makes the exact format match regardless of machine locale.
            return DateTime.ParseExact("2009/08/27 08:32:17", "yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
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
