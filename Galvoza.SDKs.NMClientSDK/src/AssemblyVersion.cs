/*
 * Exposes fixed build metadata. It provides a parsed version timestamp and two flags that compare
 * fixed string literals, so their values are set when the code is built. It also combines those
 * flags and reads the running assembly's version through reflection.
 */
using System;
using System.Reflection;
using System.Globalization;

internal sealed class AssemblyVersion
{
	// version timestamp
	public static DateTime VersionDate 
	{
		get 
		{
			// The invariant culture keeps the parse independent of the machine's locale settings.
			DateTime v = DateTime.ParseExact
				(
				"2009/08/26 18:04:32",
                "yyyy/MM/dd HH:mm:ss",
				DateTimeFormatInfo.InvariantInfo
				);
			return v;
		}
	}

    // do we have local modifications
    public static bool HasLocalMods { get { return "False" == "True";} }

	// are we a mixed wc build
	public static bool HasMixedVersions { get { return ("False"=="True");} }

	public static bool IsTainted { get { return HasLocalMods || HasMixedVersions; } }
    public static string VersionString { get { return Version.ToString(); } }
    public static System.Version Version { get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version; } }
}
