/*
 * Reports build facts about the assembly: a fixed version timestamp, two flags that are hard-coded
 * false, and the version read through reflection. The namespace below declares the callbacks that
 * stream import and frame export take.
 */
using System;
using Galvoza.Shared;

internal sealed class AssemblyVersion
{
    public static bool HasLocalMods {
        get { return false; }
    }

    public static DateTime VersionDate {
        // Parses with the invariant culture so the result does not depend on the machine's locale.
        get { return DateTime.ParseExact("2009/08/26 18:04:32", "yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo); }
    }

    public static bool HasMixedVersions {
        get { return false; }
    }

    public static bool IsTainted {
        get {
            // Stays false while both flags above return false.
            return (HasLocalMods || HasMixedVersions);
        }
    }

    public static string VersionString {
        get { return Version.ToString(); }
    }

    public static Version Version {
        // Reads the version of the assembly that runs this code, which VersionString then formats.
        get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version; }
    }
}

namespace Galvoza.SDKs.NMRecordSDK
{
    public delegate void ImportSessionCallback(string sessionID, object userparam);

    public delegate void ExportFrameCallback(ThumbnailImage imgThumbnail, double fractionComplete, object objUser);
}
