/*
 * Exposes build information as static properties: the executing assembly's version read through
 * reflection, a fixed build timestamp, and fixed flags combined into one check.
 */
using System;
using System.Reflection;
internal sealed class AssemblyVersion
{
public AssemblyVersion() {}

public static string VersionString { get { return Version.ToString(); } }
public static Version Version { get { return Assembly.GetExecutingAssembly().GetName().Version; } }

/// <summary>
/// Parses with invariant culture, so the result does not depend on the machine's locale.
/// </summary>
public static DateTime VersionDate { get { return DateTime.ParseExact("2009/08/26 18:04:32", "yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo); } }

public static bool HasLocalMods { get { return false; } }
public static bool HasMixedVersions { get { return false; } }
/// <summary>
/// Both flags are constant false, so this is always false.
/// </summary>
public static bool IsTainted { get { return HasLocalMods || HasMixedVersions; } }
}
