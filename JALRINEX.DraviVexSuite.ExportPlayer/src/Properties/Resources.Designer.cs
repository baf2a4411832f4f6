namespace JALRINEX.DraviVexSuite.ExportPlayer.Properties {
    using System;
    
    /// A strongly-typed resource class, for looking up localized strings, etc.
    /// Written for the strings and the icon the player reads; the texts are plain English and the
    /// icon a blank placeholder (Resources.resx).
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// Returns the cached ResourceManager instance used by this class.
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("JALRINEX.DraviVexSuite.ExportPlayer.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// Overrides the current thread's CurrentUICulture property for all
        /// resource lookups using this strongly typed resource class.
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// Looks up a localized string similar to Unexpected Error.
        internal static string AppCaptionUnhandledError {
            get {
                return ResourceManager.GetString("AppCaptionUnhandledError", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The player has encountered an unexpected error:  {0}  Press Retry to continue or Cancel to exit..
        internal static string AppMsgUnhandledErrorPattern {
            get {
                return ResourceManager.GetString("AppMsgUnhandledErrorPattern", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Import Failed.
        internal static string ExportCaptionImportFail {
            get {
                return ResourceManager.GetString("ExportCaptionImportFail", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Playback Failed.
        internal static string ExportCaptionPlaybackFail {
            get {
                return ResourceManager.GetString("ExportCaptionPlaybackFail", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Open Recording.
        internal static string ExportDlgOpenRecording {
            get {
                return ResourceManager.GetString("ExportDlgOpenRecording", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The recording {0} could not be imported..
        internal static string ExportMsgImportFailPattern {
            get {
                return ResourceManager.GetString("ExportMsgImportFailPattern", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The recording could not be played..
        internal static string ExportMsgPlaybackFail {
            get {
                return ResourceManager.GetString("ExportMsgPlaybackFail", resourceCulture);
            }
        }
        
        /// Looks up a localized resource of type System.Drawing.Icon similar to (Icon).
        internal static System.Drawing.Icon icon_player {
            get {
                object obj = ResourceManager.GetObject("icon_player", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// Looks up a localized string similar to Licence Not Valid.
        internal static string LicenseCaptionNotValid {
            get {
                return ResourceManager.GetString("LicenseCaptionNotValid", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to This copy of the player does not have a valid licence and will now close..
        internal static string LicenseMsgNotValid {
            get {
                return ResourceManager.GetString("LicenseMsgNotValid", resourceCulture);
            }
        }
    }
}
