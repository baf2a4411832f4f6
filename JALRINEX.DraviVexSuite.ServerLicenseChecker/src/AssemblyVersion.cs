using System;
using System.Reflection;

[assembly: AssemblyVersion("3.0.6720.107")]
[assembly: AssemblyFileVersion("3.0.6720.107")]

/// <summary>
/// Provides version information at runtime.
/// </summary>
internal static class AssemblyVersion
{
	#region Fields

	/// <summary>
	/// Version string in #.#.#.# form.
	/// </summary>
	public static string VersionString
	{
		get { return Version.ToString(); }
	}

	/// <summary>
	/// Version object for this module.
	/// </summary>
	public static System.Version Version
	{
		// Read from the AssemblyVersion attribute, so it always matches the 3.0.6720.107 stamp
		// rather than any file version.
		get { return Assembly.GetExecutingAssembly().GetName().Version; }
	}

	/// <summary>
	/// Date the module was compiled.
	/// </summary>
	public static DateTime VersionDate
	{
		get
		{
			// Fixed at build time; the invariant format keeps parsing independent of the machine's
			// culture.
			return DateTime.ParseExact("2009/08/27 15:29:52",
				"yyyy/MM/dd HH:mm:ss",
				System.Globalization.DateTimeFormatInfo.InvariantInfo);
		}
	}

	/// <summary>
	/// Indicates this module was compiled with unsaved changes.
	/// </summary>
	public static bool HasLocalMods
	{
		// Constant here, so IsTainted is always false for this build.
		get { return false; }
	}

	/// <summary>
	/// Indicates this module was compiled with changes that had
	/// been synchronized to the server by other users.
	/// </summary>
	public static bool HasMixedVersions
	{
		get { return false; }
	}

	/// <summary>
	/// Indicates whether or not this module was compiled with unsaved
	/// changes or mixed versions.
	/// </summary>
	public static bool IsTainted
	{
		// True if either flag is set; with both fixed to false this never changes at runtime.
		get { return (HasLocalMods || HasMixedVersions); }
	}

	#endregion
}
