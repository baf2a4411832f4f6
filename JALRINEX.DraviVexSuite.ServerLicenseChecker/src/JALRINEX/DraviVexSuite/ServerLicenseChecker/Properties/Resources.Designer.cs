namespace JALRINEX.DraviVexSuite.ServerLicenseChecker.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("JALRINEX.DraviVexSuite.ServerLicenseChecker.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An unexpected error occurred: {0} ....
        /// </summary>
        internal static string AppMsgUnhandledErrorPattern {
            get {
                return ResourceManager.GetString("AppMsgUnhandledErrorPattern", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DraviVex Licence Checker Error.
        /// </summary>
        internal static string AppCaptionUnhandledError {
            get {
                return ResourceManager.GetString("AppCaptionUnhandledError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The licence checker could not be started ....
        /// </summary>
        internal static string InstallerMsgLicenseCheckerNotFound {
            get {
                return ResourceManager.GetString("InstallerMsgLicenseCheckerNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DraviVex Licensing.
        /// </summary>
        internal static string InstallerCaptionLicensing {
            get {
                return ResourceManager.GetString("InstallerCaptionLicensing", resourceCulture);
            }
        }
    }
}
