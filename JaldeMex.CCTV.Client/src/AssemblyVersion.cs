/*
 * Reports build information for the assembly that compiles this class: a version number read
 * through reflection, a fixed build timestamp parsed with the invariant culture, and two flags
 * that combine into IsTainted.
 */
using System;
using System.Reflection;
using System.Globalization;

// The UI library (JaldeMex.CCTV.UI) uses UserTable and the net device library (JaldeMex.CCTV.NetDevice) uses StringTable.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("JaldeMex.CCTV.UI")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("JaldeMex.CCTV.NetDevice")]

static class AssemblyVersion
{
    public static bool HasLocalMods
    {
        // Always false, because (1==0) is false and its string form "False" never equals "True".
        get { return (1==0).ToString() == "True"; }
    }

    public static DateTime VersionDate
    {
        get { return DateTime.ParseExact("2009/08/27 08:32:17", 
            "yyyy/MM/dd HH:mm:ss",
            DateTimeFormatInfo.InvariantInfo); }
    }

    public static bool HasMixedVersions
    {
        get { return (1 == 0).ToString() == "True"; }
    }

    public static bool IsTainted
    {
        get { return AssemblyVersion.HasLocalMods || AssemblyVersion.HasMixedVersions; }
    }

    public static string VersionString
    {
        get { return AssemblyVersion.Version.ToString(); }
    }

    public static Version Version
    {
        get
        {
            // GetExecutingAssembly resolves to the assembly that holds this class, so each
            // assembly compiling its own copy reports its own version.
            return Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
