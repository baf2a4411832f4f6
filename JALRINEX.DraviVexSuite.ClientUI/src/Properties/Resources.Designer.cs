namespace JALRINEX.DraviVexSuite.ClientUI.Properties {
    using System;
    
    /// A strongly-typed resource class, for looking up localized strings, etc.
    /// Written for the strings and images the viewer controls read; the texts are plain English and
    /// the images blank placeholders (Resources.resx).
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
                    resourceMan = new global::System.Resources.ResourceManager("JALRINEX.DraviVexSuite.ClientUI.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap digizoom_overlay {
            get {
                object obj = ResourceManager.GetObject("digizoom_overlay", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap logo_viewer {
            get {
                object obj = ResourceManager.GetObject("logo_viewer", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap mark_event {
            get {
                object obj = ResourceManager.GetObject("mark_event", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap mark_rec {
            get {
                object obj = ResourceManager.GetObject("mark_rec", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap plb_back {
            get {
                object obj = ResourceManager.GetObject("plb_back", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap plb_first {
            get {
                object obj = ResourceManager.GetObject("plb_first", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap plb_last {
            get {
                object obj = ResourceManager.GetObject("plb_last", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap plb_next {
            get {
                object obj = ResourceManager.GetObject("plb_next", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap plb_play {
            get {
                object obj = ResourceManager.GetObject("plb_play", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap plb_prev {
            get {
                object obj = ResourceManager.GetObject("plb_prev", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap plb_stop {
            get {
                object obj = ResourceManager.GetObject("plb_stop", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap ptz_overlay {
            get {
                object obj = ResourceManager.GetObject("ptz_overlay", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap tab_live {
            get {
                object obj = ResourceManager.GetObject("tab_live", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap tab_play {
            get {
                object obj = ResourceManager.GetObject("tab_play", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap tab_ptz {
            get {
                object obj = ResourceManager.GetObject("tab_ptz", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap videowall_connecting_pane {
            get {
                object obj = ResourceManager.GetObject("videowall_connecting_pane", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap videowall_disconnect_pane {
            get {
                object obj = ResourceManager.GetObject("videowall_disconnect_pane", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap videowall_empty_pane {
            get {
                object obj = ResourceManager.GetObject("videowall_empty_pane", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap videowall_error_pane {
            get {
                object obj = ResourceManager.GetObject("videowall_error_pane", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized System.Drawing.Bitmap similar to (Bitmap).
        internal static System.Drawing.Bitmap videowall_nosnapshot_pane {
            get {
                object obj = ResourceManager.GetObject("videowall_nosnapshot_pane", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// Looks up a localized string similar to Video Connection Failed.
        internal static string ViewerCaptionVideoConnectionFailed {
            get {
                return ResourceManager.GetString("ViewerCaptionVideoConnectionFailed", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Clips.
        internal static string ViewerClipsBaseFolder {
            get {
                return ResourceManager.GetString("ViewerClipsBaseFolder", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Exported.
        internal static string ViewerClipsFromExported {
            get {
                return ResourceManager.GetString("ViewerClipsFromExported", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Live.
        internal static string ViewerClipsFromLiveDevices {
            get {
                return ResourceManager.GetString("ViewerClipsFromLiveDevices", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Other.
        internal static string ViewerClipsFromOtherSources {
            get {
                return ResourceManager.GetString("ViewerClipsFromOtherSources", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to Recordings.
        internal static string ViewerClipsFromRecordings {
            get {
                return ResourceManager.GetString("ViewerClipsFromRecordings", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to You do not have permission to play back this recording..
        internal static string ViewerMsgDontHavePermission {
            get {
                return ResourceManager.GetString("ViewerMsgDontHavePermission", resourceCulture);
            }
        }
        
        /// Looks up a localized string similar to The video is too busy. Please try again later..
        internal static string ViewerMsgVideoTooBusy {
            get {
                return ResourceManager.GetString("ViewerMsgVideoTooBusy", resourceCulture);
            }
        }
    }
}
