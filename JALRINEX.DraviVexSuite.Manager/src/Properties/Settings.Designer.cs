namespace JALRINEX.DraviVexSuite.Manager.Properties {
    
    /// The manager's user settings: the last login server and user, the server URL pattern
    /// ({0} = host; the address the DraviVex server publishes over remoting) and the main
    /// window's panel sizes.
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LoginServer {
            get {
                return ((string)(this["LoginServer"]));
            }
            set {
                this["LoginServer"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LoginUser {
            get {
                return ((string)(this["LoginUser"]));
            }
            set {
                this["LoginUser"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("tcp://{0}:30210/DraviVexServer.rem")]
        public string ConnUrlPattern {
            get {
                return ((string)(this["ConnUrlPattern"]));
            }
            set {
                this["ConnUrlPattern"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("220")]
        public int MainFormLeftPanelWidth {
            get {
                return ((int)(this["MainFormLeftPanelWidth"]));
            }
            set {
                this["MainFormLeftPanelWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("360")]
        public int MainFormLeftTopPanelHeight {
            get {
                return ((int)(this["MainFormLeftTopPanelHeight"]));
            }
            set {
                this["MainFormLeftTopPanelHeight"] = value;
            }
        }
    }
}
