using System;

namespace JaldeMex.CCTV.NetDevice.MPDServer {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class MPDLayout {
        private string nameField;
        private bool keepAspectField;
        private string serialisedLayoutField;
        private string serialisedField;

        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public bool KeepAspect {
            get {
                return this.keepAspectField;
            }
            set {
                this.keepAspectField = value;
            }
        }
        
        public string SerialisedLayout {
            get {
                return this.serialisedLayoutField;
            }
            set {
                this.serialisedLayoutField = value;
            }
        }
        
        public string Serialised {
            get {
                return this.serialisedField;
            }
            set {
                this.serialisedField = value;
            }
        }
    }
}
