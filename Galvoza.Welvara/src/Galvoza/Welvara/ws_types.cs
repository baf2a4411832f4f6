namespace Galvoza.Welvara {


    /// <summary>
    /// Camera settings read and written by the CameraConfiguration service.
    /// </summary>
    public class CameraConfig {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public VideoPair videopair;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int localQuality;
    }

    /// <summary>
    /// A named video setting and its primary channel.
    /// </summary>
    public class VideoPair {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string name;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public VideoChannel primary;
    }

    /// <summary>
    /// Frame rate and bit rate of one video channel.
    /// </summary>
    public class VideoChannel {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int framerate;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int bitrate;
    }

    /// <summary>
    /// Settings of the camera configuration service; none of them is read or set by this suite.
    /// </summary>
    public class PelcoConfig {
    }

}
