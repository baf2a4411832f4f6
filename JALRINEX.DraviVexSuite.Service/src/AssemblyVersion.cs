using System;
using System.Reflection;

/// <summary>
/// Class that contains this assemblies version information
/// </summary>
internal static class AssemblyVersion
{
	/// <summary>
	/// Return true if the assembly has local changes
	/// </summary>
	public static bool HasLocalMods
	{
		get
		{
			// Fixed at false, so IsTainted is false unless HasMixedVersions changes.
			return false;
		}
	}

	/// <summary>
	/// Return the newest date of all modified files in the working copy
	/// </summary>
	public static DateTime VersionDate
	{
		get
		{
			// The date is a fixed literal. Parsing with invariant culture reads it the same way
			// under any system locale.
			return DateTime.ParseExact("2009/08/27 15:29:52",
				"yyyy/MM/dd HH:mm:ss",
				System.Globalization.DateTimeFormatInfo.InvariantInfo);
		}
	}

	/// <summary>
	/// Return true if the working copy of the assembly has a mix of 
	/// different revisions
	/// </summary>
	public static bool HasMixedVersions
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Return true if the working copy of the assembly is tainted due 
	/// to local modifications or the existence of different versions in 
	/// the code base
	/// </summary>
	public static bool IsTainted
	{
		get
		{
			return HasLocalMods || HasMixedVersions;
		}
	}

	/// <summary>
	/// Return the assembly version as a string
	/// </summary>
	public static string VersionString
	{
		get
		{
			return Version.ToString();
		}
	}

	/// <summary>
	/// Return the version of the executing assembly
	/// </summary>
	public static Version Version
	{
		get
		{
			// Taken from the executing assembly, which is this service's assembly.
			return Assembly.GetExecutingAssembly().GetName().Version;
		}
	}
}
