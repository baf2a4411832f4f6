using System;

namespace Galvoza.Shared
{
	/// <summary>
	/// Class to obtaining the version number of the software as a whole. In a 3.0 release, this would exceed the version number of all sub assemblies.
	/// </summary>
    public sealed class SDKVersion
    {
        /// <summary>
        /// The class only holds a static property; the constructor throws so it cannot be created,
        /// even by reflection.
        /// </summary>
        private SDKVersion()
        {
            throw new InvalidOperationException("Cannot instantiate this class");
        }

        /// <summary>
        /// Get access to the version number of the source code that has produced this build of the software.
        /// </summary>
        public static Version Version
        {
            get
            {
                // The value comes from AssemblyVersion, so it changes only when that class is
                // rebuilt, not per call.
                return AssemblyVersion.Version;
            }
        }
    }
}
