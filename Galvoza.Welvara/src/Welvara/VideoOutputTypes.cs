#pragma warning disable 1591

namespace Welvara {
    
    
    /// <summary>
    /// Query of the VideoOutput service; the catalog of every stream is asked for, so no
    /// criterion is sent.
    /// </summary>
    public class StreamQuery {
    }
    
    /// <summary>
    /// Streams the camera offers, one entry each.
    /// </summary>
    public class StreamCatalog {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("entry", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public StreamCatalogEntry[] entries;
    }
    
    /// <remarks/>
    public class StreamCatalogEntry {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public StreamSession streamSession;
    }
    
    /// <summary>
    /// Sent to Connect and written back by the camera with the session it opened.
    /// </summary>
    public class StreamParameters {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public StreamSession streamSession;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int preAlarmDurationInManualRecord;
    }
    
    /// <summary>
    /// One stream session; transportURL is "rtp://address:port", where the RTP goes.
    /// </summary>
    public class StreamSession {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="anyURI")]
        public string transportURL;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int iFrameOnly;
    }
    
    /// <summary>
    /// Text value of Resolution; no resolution is named by this suite.
    /// </summary>
    public enum RESOLUTIONS {
    }
}

#pragma warning restore 1591
