using System;
using System.Globalization;
using System.Reflection;

/// <summary> Build information embedded into the assembly. </summary>
/// <remarks>
/// <para>VersionString builds on the Version for end-user versioning information.</para></remarks>
internal static class AssemblyVersion
{ 
    public static bool HasLocalMods
    {
        get { return false; }
    }

	public static DateTime VersionDate
	{
		// Parsed with the invariant culture so the fixed build stamp reads the same on any machine
		// locale.
		get { return DateTime.ParseExact("2009/08/27 08:32:17", "yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo); }
	}

	public static bool HasMixedVersions
	{
		get { return false; }
	}

	public static bool IsTainted
	{ 
		// True when either flag is set; both are fixed false here, so this is always false.
		get { return HasLocalMods || HasMixedVersions; }
	}

	public static string VersionString
	{
		get { return Version.ToString(); }
	}

	public static Version Version
	{
		// Read from the executing assembly, so it reports this setup assembly's version, not the
		// caller's.
		get { return Assembly.GetExecutingAssembly().GetName().Version; }
	}
}
