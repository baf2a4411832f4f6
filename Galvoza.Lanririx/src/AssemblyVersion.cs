/*
 * Exposes build metadata as static properties. The version is read from the executing assembly's
 * name, and the date is parsed from a fixed string with the invariant culture. IsTainted is false
 * because both flags it ORs together are constant false.
 */
using System;
using System.Reflection;
using System.Globalization;

internal sealed class AssemblyVersion
{
   public static bool HasLocalMods { get { return false; } }
   public static DateTime VersionDate { get { return DateTime.ParseExact("2009/08/26 18:04:32", "yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo); } }
   public static bool HasMixedVersions { get { return false; } }
   public static bool IsTainted { get { return HasLocalMods || HasMixedVersions; } }
   public static string VersionString { get { return Version.ToString(); } }
   public static Version Version { get { return Assembly.GetExecutingAssembly().GetName().Version; } }
}
