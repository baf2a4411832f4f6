using System;
using System.Reflection;

#region AssemblyVersion
internal sealed class AssemblyVersion
{
    #region Properties
    /// <summary>
    /// True if the local disk copy has been modified
    /// </summary>
    public static bool HasLocalMods
    {
        get
        {
            // Both sides are fixed literals, so this always yields false.
            return "False" == "True";
        }
    }

    /// <summary>
    /// Version Date
    /// </summary>
    public static DateTime VersionDate
    {
        get
        {
            // Parsing with the invariant format info keeps the result the same under any machine
            // culture.
            return DateTime.ParseExact("2009/08/26 18:04:32", "yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo);
        }
    }

    /// <summary>
    /// True if Subversion reports a range of revisions. "" if undefined
    /// </summary>
    public static bool HasMixedVersions
    {
        get
        {
            // The first comparison is between two identical literals, so this always yields false.
            return "" != "" && "" != "0";
        }
    }

    /// <summary>
    /// True if HasLocalMods || HasMixedVersions
    /// </summary>
    public static bool IsTainted
    {
        get
        {
            // Both inputs are constant false here, so this is false as well.
            return (HasLocalMods || HasMixedVersions);
        }
    }

    /// <summary>
    /// The Version.ToString for this assembly
    /// </summary>
    public static string VersionString
    {
        get
        {
            return Version.ToString();
        }
    }

    /// <summary>
    /// Gets the Version object
    /// </summary>
    public static Version Version
    {
        get
        {
            // Reads the version of the assembly containing this code, not of the calling program.
            return Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
    #endregion Properties
}
#endregion AssemblyVersion
