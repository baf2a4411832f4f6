using System;
using System.Reflection;
using System.Globalization;

/// <summary>
/// Build information for the assembly, exposed as static properties.
/// </summary>
sealed class AssemblyVersion
{
	/// <summary>
	/// Determines whether the current build has local modifications.
	/// </summary>
	public static bool HasLocalMods
	{ 
		get 
		{
			return false;
		}
	}
	/// <summary>
	/// The date of the last checkin.
	/// Can be used to generate the 'version name' of the build, e.g. 
	/// "2005.02.19"
	/// </summary>
	public static DateTime VersionDate
	{ 
		get 
		{
			// Fixed timestamp parsed with the invariant culture, so the result is the same under
			// every system locale.
			return DateTime.ParseExact("2009/08/26 18:04:32", "yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
		}
	}
	/// <summary>
	/// Determines whether the current build has mixed file revisions (usually 
	/// caused by file modification without checkin).
	/// </summary>
	public static bool HasMixedVersions
	{ 
		get 
		{
			return false;
		}
	}
	/// <summary>
	/// Determines whether the current working copy has local or otherwise incomplete / inconsistent modifications (similar to a make clean).
	/// </summary>
	public static bool IsTainted
	{ 
		get
		{
			// True when either flag above is set; both return false here, so this does too.
			return ( HasLocalMods || HasMixedVersions );
		}
	}
	/// <summary>
	/// Returns a version string of for the current build, uses the AssemblyVersion's ToString()
	/// </summary>
	public static string VersionString
	{
		get
		{
			return Version.ToString();
		}
	}
	/// <summary>
	/// The assembly version.
	/// </summary>
	public static Version Version
	{
		get 
		{
			// Taken from the running assembly's metadata, so the value follows whatever version
			// the assembly was built with.
			return Assembly.GetExecutingAssembly().GetName().Version;
		}
	}
}
