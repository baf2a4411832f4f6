namespace JALRINEX.DraviVexSuite.Manager.Properties {
    
    internal sealed partial class Settings {
        
        /// <summary>
        /// Mono writes the settings that were not set in this run as empty values (a blank
        /// ConnUrlPattern then breaks the next login); setting each one to its value first makes
        /// it write them all.
        /// </summary>
        public override void Save() {
            foreach (global::System.Configuration.SettingsProperty property in this.Properties) {
                this[property.Name] = this[property.Name];
            }
            base.Save();
        }
    }
}
