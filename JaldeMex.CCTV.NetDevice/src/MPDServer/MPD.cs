using System;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace JaldeMex.CCTV.NetDevice.MPDServer {

    /// <summary>
    /// SOAP client of the video wall web service MPD.asmx (VideoWall.Web.Quorum.MPD), with the
    /// operations the VideoWall device uses.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="MPDSoap", Namespace="http://tempuri.org/")]
    public class MPD : SoapHttpClientProtocol {

        [SoapDocumentMethodAttribute("http://tempuri.org/GetLayout", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public MPDLayout GetLayout() {
            object[] results = this.Invoke("GetLayout", new object[0]);
            return ((MPDLayout)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/Connect", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void Connect(int view, MPDDevice device, bool persist) {
            this.Invoke("Connect", new object[] {
                        view,
                        device,
                        persist});
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/GetCurrentDevice", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public MPDDevice GetCurrentDevice(int view) {
            object[] results = this.Invoke("GetCurrentDevice", new object[] {
                        view});
            return ((MPDDevice)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/Disconnect", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void Disconnect(int view) {
            this.Invoke("Disconnect", new object[] {
                        view});
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/GetSnapshot", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElementAttribute(DataType="base64Binary")]
        public byte[] GetSnapshot(int view) {
            object[] results = this.Invoke("GetSnapshot", new object[] {
                        view});
            return ((byte[])(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/SetLayoutExplicit", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void SetLayoutExplicit(MPDLayout layout) {
            this.Invoke("SetLayoutExplicit", new object[] {
                        layout});
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/GetLayouts", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public MPDLayout[] GetLayouts() {
            object[] results = this.Invoke("GetLayouts", new object[0]);
            return ((MPDLayout[])(results[0]));
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class MPDDevice {
        public string Name { get; set; }
        public string DeviceID { get; set; }
        public string Target { get; set; }
        public MPDParam[] Params { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class MPDParam {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Type { get; set; }
    }
}
