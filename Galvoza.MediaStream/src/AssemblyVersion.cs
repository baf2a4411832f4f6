/*
 * Exposes build metadata as static read-only properties: a fixed timestamp, two flags that are
 * always false, a flag combining them, and the running assembly's version.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Globalization;

internal sealed class AssemblyVersion 
{ 
    public static bool HasLocalMods { get { return false; } }

    /// <summary>
    /// Parsing with the invariant culture gives the same DateTime on any locale.
    /// </summary>
    public static DateTime VersionDate { get { return DateTime.ParseExact("2009/08/26 18:04:32", 
        "yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo); } }

    public static bool HasMixedVersions { get { return false; } }

    public static bool IsTainted { get { return HasLocalMods || HasMixedVersions; } }

    public static string VersionString { get { return Version.ToString(); } }

    public static Version Version { get { return Assembly.GetExecutingAssembly().GetName().Version; } }
} 
