using System;

namespace JaldeMex.CCTV.NetDevice.RapidRecog
{
    /// <summary>
    /// A name/value pair of a recognition job or source (the Params of SchemaDefinitions.cs).
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.datacontract.org/2004/07/JaldeMex.CCTV.RapidRecog")]
    public class RapidRecogParam
    {

        private string nameField;

        private string valueField;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }
}
