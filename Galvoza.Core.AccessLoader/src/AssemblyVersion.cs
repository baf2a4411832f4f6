/*
 * Exposes static build metadata for the executing assembly. The version comes from the assembly's
 * name, and a fixed build timestamp is parsed with the invariant culture.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

[assembly:CLSCompliant(true)]
[assembly:ComVisible(false)]

// version info 
internal sealed class AssemblyVersion
{
    public static DateTime VersionDate
    {
        get { return DateTime.ParseExact("2009/08/26 18:04:32", "yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo); }
    }    

    public static bool HasLocalMods
    {
        get { return false; }
    }

    public static bool HasMixedVersions
    {
        get { return false; }
    }

    public static bool IsTainted
    {
        // True if either flag is set; both getters return false here, so this is false.
        get { return HasLocalMods || HasMixedVersions; }
    }

    public static string VersionString
    {
        get { return Version.ToString(); }
    }

    public static Version Version
    {
        // This is the assembly that contains this class.
        get { return Assembly.GetExecutingAssembly().GetName().Version; }
    }
}
