/*
 * Exposes build facts as static read-only properties: the version is read from the executing
 * assembly's name, the build date is parsed from a fixed string, and the taint flag combines two
 * flags that both return false.
 */
using System;
using System.Reflection;
using System.Globalization;

/// <summary>
/// Provides properties regarding the files version
/// </summary>
internal sealed class  AssemblyVersion
{
	//
	// Properties
	//

	public static bool HasLocalMods
	{
		get
		{
			return false;
		}
	}

	public static bool HasMixedVersions
	{
		get
		{
			return false;
		}
	}
	
	public static bool IsTainted
	{
		get
		{
			return HasLocalMods || HasMixedVersions;
		}
	}

	public static string VersionString
	{
		get
		{
			return Version.ToString();
		}
	}

	public static Version Version
	{
		get
		{
			return Assembly.GetExecutingAssembly().GetName().Version;
		}
	}

	public static DateTime VersionDate 
	{
		get 
		{
			// Parsing with the invariant culture yields the same date whatever the current
			// culture's date format.
			return DateTime.ParseExact("2009/08/26 18:04:32", "yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
		}
	}
}
