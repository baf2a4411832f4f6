namespace VideoWall.Server.CoviWebClientService {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://coviinc.com/ws1/")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
    [System.FlagsAttribute()]
    public enum VideoAccessType {
        
        /// <remarks/>
        None = 1,
        
        /// <remarks/>
        Live = 2,
        
        /// <remarks/>
        Archive = 4,
        
        /// <remarks/>
        Export = 8,
    }
}
