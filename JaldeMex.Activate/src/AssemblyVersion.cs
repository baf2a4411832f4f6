using System;
using System.Reflection;

/// <summary>
/// Static holder for the assembly's build flags and version; the private constructor throws, so it
/// is used only through its static members.
/// </summary>
internal sealed class AssemblyVersion
{
	/// Flag holding the value of whether the assembly has been compiles as a mixed version
	static private readonly bool m_mixedVersion;

	/// Flag holding the value of whether the assemlby has been compiled with local modifications
	static private readonly bool m_localMods;

	#region Accessors

	/// Flag indicating whether the assemlby has been compiled with local source modifications against the version stamp
	public static bool HasLocalMods
	{
		get { return m_localMods; }
	}

	/// Flag indicating whether the assemlby has been compiled as a mixed version, that is using different version 
	/// numbers for its components, this indicated a different rule set between components and the main assemlby
	public static bool HasMixedVersions
	{
		get { return m_mixedVersion; }
	}

	/// Flag indiciating whether the assembly is in any way tainted against the official released source version
	/// that is, has a mixed version or has local mods
	public static bool IsTainted
	{
		// True when either flag is set; with both flags never assigned in the static constructor,
		// all three flag properties return false.
		get { return m_mixedVersion || m_localMods; }
	}

	/// String representation of the version
	public static string VersionString
	{
		get { return Version.ToString(); }
	}

	/// System.Version representation of the version
	public static Version Version
	{
		// Read from the executing assembly on each call, so this is the version of this library,
		// not of the host application.
		get { return Assembly.GetExecutingAssembly().GetName().Version; }
	}
	#endregion

	private AssemblyVersion()
	{
		throw new System.InvalidOperationException("Cannot instantiate this class");
	}
	static AssemblyVersion()
	{
	}
}
