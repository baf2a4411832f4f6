/*
 * Static version facts for this assembly. The version number is read from the running assembly's
 * metadata, and VersionDate parses a fixed embedded string with the invariant culture. The
 * local-modification and mixed-version flags are constant false, so IsTainted is false as the code
 * stands.
 */
using System;
using System.Reflection;
using System.Globalization;

// The AllView PTZ packets and the other PTZ types that the client SDK (Galvoza.SDKs.NMClientSDK) builds on are internal here.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Galvoza.SDKs.NMClientSDK")]

internal sealed class AssemblyVersion
{
    #region AssemblyVersion Public Properties

        public static bool HasLocalMods
        {

            get
            {

                return false;

            }

        }

        public static DateTime VersionDate
        {

            get
            {

                //Get the embedded date from the file.
                return DateTime.ParseExact("2009/08/26 18:04:32","yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture.DateTimeFormat);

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

                // Both inputs are constant false here, so this stays false unless one of them is
                // changed.
                return (HasLocalMods || HasMixedVersions);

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

                // GetExecutingAssembly resolves to the assembly holding this class, so the result
                // is this library's version and not the caller's.
                return Assembly.GetExecutingAssembly().GetName().Version;

            }

        }

        #endregion

}
