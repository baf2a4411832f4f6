using System;
using System.Reflection;
using System.Globalization;

/// <summary>
/// Build details are fixed constants here; only Version is read at run time from the assembly
/// metadata.
/// </summary>
internal sealed class AssemblyVersion
{
	/// <summary>Gets the value indicating if the build contains local modifications.</summary>
	public static bool HasLocalMods {get{return false;}}

	/// <summary>Gets the value indicating the date of the newest subversion revision in the build.</summary>
	public static DateTime VersionDate 
	{
		get 
		{
			// The invariant culture with an exact format keeps parsing independent of the
			// machine's regional settings.
			return DateTime.ParseExact("2009/08/26 18:04:32", 
									   "yyyy/MM/dd HH:mm:ss", 
									   DateTimeFormatInfo.InvariantInfo);
		}//getter
	}//prop VersionDate

	/// <summary>Gets a flag indicating if the build contains mixed versions.</summary>
	public static bool HasMixedVersions {get{return false;}}

	/// <summary>Gets the value indicating if a build is tainted.</summary>
	public static bool IsTainted{get{return HasLocalMods|| HasMixedVersions;}}

	/// <summary>Gets the version string of the built assembly.</summary>
	public static string VersionString {get {return Version.ToString();}}

	/// <summary>Gets the version object of the built assembly.</summary>
	public static Version Version {get {return Assembly.GetExecutingAssembly().GetName().Version;}}
}//class AssemblyVersion
