namespace VideoWall.Server.CoviWebClientService {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://coviinc.com/ws1/")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
    public enum CameraStatus {
        
        /// <remarks/>
        OK,
        
        /// <remarks/>
        Warning,
        
        /// <remarks/>
        Error,
        
        /// <remarks/>
        Unknown,
    }
}
