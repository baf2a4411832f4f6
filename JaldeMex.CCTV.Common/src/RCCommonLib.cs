using System;

// IMPORTANT: DO NOT ADD USING STATEMENTS
// REFERENCE TO OTHERS SDKs HERE

namespace JaldeMex.CCTV
{
	/// <summary>
	/// Singleton containing methods to initialize and uninitialize the entire CCTV SDK
	/// </summary>
	public static class RCCommonLib
	{
		/// <summary>
		/// Common layer version information.
		/// </summary>
		public static Version Version
		{
			// Forwards to AssemblyVersion on every read and caches nothing, so this value always
			// matches what AssemblyVersion reports at that moment.
			get{ return AssemblyVersion.Version; }
		}

		/// <summary>
		/// Common layer version date information.
		/// </summary>
		public static DateTime VersionDate
		{
			get{ return AssemblyVersion.VersionDate;}
		}

		/// <summary>
		/// Call this method ONCE to initialise the CCTV SDK
		/// </summary>
		/// <remarks>
		/// You should call this method at the beginning of the software
		/// applications you are writing. If you plan to provide export
		/// capabilities, <see cref="RCExportLib.Init"/> should be called after
		/// this method
		/// <para>The exact sequence of initialisation is this:</para>
		/// <para><see cref="RCCommonLib.Init"/> - if export capablities needed also<see cref="RCExportLib.Init"/>>/></para>
		/// </remarks>
		public static void Init()
		{
			// IMPORTANT: DO NOT INITIALISE OTHERS SDKs HERE
			// Common layer should not know what other SDKs exist
			Galvoza.SDKs.NMAccessSDK.NMAccessLib.Initialise();
		}

		/// <summary>
		/// Call this method ONCE to stop the access to the CCTV sdk
		/// </summary>
		public static void Shutdown()
		{
			// IMPORTANT: DO NOT SHUTDOWN OTHERS SDKs HERE
			// Common layer should not know what other SDKs exist
			Galvoza.SDKs.NMAccessSDK.NMAccessLib.Shutdown();
		}
	}
}
