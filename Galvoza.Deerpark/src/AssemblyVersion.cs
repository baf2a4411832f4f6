/*
 * Exposes build information as static read-only properties: a fixed version date parsed with the
 * invariant culture, and the running assembly's version as an object and as a string. It also
 * provides a taint flag built from two flags that both return false.
 */
using System;
using System.Reflection;
using System.Globalization;

sealed class AssemblyVersion
{
	static public bool HasLocalMods
	{
		get { return false; }					
	}
	
	static public DateTime VersionDate
	{
		get { 
			return DateTime.ParseExact("2009/08/26 18:04:32", "yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo); 
		}					
	}
	
	static public bool HasMixedVersions
	{
		get { return false; }		
	}
	
	static public bool IsTainted
	{
		get { return (HasLocalMods || HasMixedVersions); }		
	}
	
	static public string VersionString
	{
		get { return Version.ToString(); }
	}
	
	static public Version Version
	{
		get { return Assembly.GetExecutingAssembly().GetName().Version; }			
	}
}
