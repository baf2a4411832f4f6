//******************************************************************************
// This code is generated automatically from the source code control system.
// 
// Any changes you make to this file will be lost, so don't modify it!
//
// If you don't wish the build number to automatically increase, set AutoBuildNumber
// to 'false' in the versioning config file.
//
// Generated from git on an Windows Machine.
//******************************************************************************

using System;
using System.Globalization;

/// <summary>
/// Purpose of the class is to report versioning after it is compiled, can be useful
/// to check what has been compiled for debugging.
/// The same name is used in each AssemblyVersion.cs for convenience, even with 
/// different namespaces and not sharing the same file.
/// </summary>
static class AssemblyVersion
{
    /// <summary> This is record in the file </summary>
    public static bool HasLocalMods
    {
        get { return false; }
    }

    /// <summary> This is record in the file </summary>
    public static DateTime VersionDate
    {
        get 
		{
            // Parsed with the invariant culture and an exact pattern, so the result does not
            // depend on the machine's culture settings.
            return DateTime.ParseExact("2009/08/27 08:32:17", "yyyy/MM/dd HH:mm:ss", 
                    DateTimeFormatInfo.InvariantInfo);
		}
    }

    /// <summary> This is record in the file </summary>
    public static bool HasMixedVersions
    {
        get { return false; }
    }
    
    /// <summary> Has this code ever been modified </summary>
    public static bool IsTainted
    {
        get 
        {
            // Both parts are fixed at false, so this is always false.
            return HasLocalMods || HasMixedVersions;
        }
    }
    
    /// <summary> Get the version as a string</summary>    
    public static String VersionString
    {
        get { return Version.ToString(); }
    }
    
    /// <summary> Get the version </summary>
    public static Version Version
    {
        // Reads the version of the assembly that holds this class, not the one that called it.
        get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version; }
    }
}
