/*
 * Reports build information through static properties: a fixed build timestamp, two modification
 * flags that are constant false and combine into IsTainted, and the executing assembly's version
 * as an object and a string.
 */
using System;
using System.Reflection;
using System.Globalization;

internal sealed class AssemblyVersion
{
    public static bool HasLocalMods {
        get {
            return false;
        }
    }
    public static DateTime VersionDate {
        get {
            // Parsing with the invariant format info makes the result independent of machine
            // culture.
            return DateTime.ParseExact( "2009/08/26 18:04:32", "yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo );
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
