using System;
using System.Reflection;

/// <summary>
/// This static class provides the ability for an assembly to determine
/// the version (aka base line) used in generation.
/// </summary>
internal sealed class AssemblyVersion
{
	#region Public API
	/// <summary>
	/// Use this property to determine if the assembly has been
	/// built from a source tree which contained code that differed from
	/// the labelled project it was built from.
	/// </summary>
	public static bool HasLocalMods { get { return false; } }
		
	/// <summary>
	/// Use this property to obtain the date and time stamp of the build.
	/// </summary>
	public static DateTime VersionDate { get { return DateTime.ParseExact("2009/08/26 18:04:32", "yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo); } }
		
	/// <summary>
	/// Use this property to determine if the source tree this assembly
	/// was built from had code checked out from several different labels.
	/// </summary>
	public static bool HasMixedVersions { get { return false; } }
		
	/// <summary>
	/// Use this property to determine if the source tree was inconsistent
	/// in any way. Combines code checked out from multiple versions 
	/// with local in-development source changes;
	/// </summary>
	public static bool IsTainted { get { return HasLocalMods || HasMixedVersions; } }

	/// <summary>
	/// Use this to obtain the version string that identifies the source
	/// tree that the binaries were built from.
	/// </summary>
	public static string VersionString { get { return Version.ToString(); } }

	/// <summary>
	/// The version as a System.Version object.
	/// </summary>
	public static Version Version { get { return Assembly.GetExecutingAssembly().GetName().Version;} }
	#endregion
}
