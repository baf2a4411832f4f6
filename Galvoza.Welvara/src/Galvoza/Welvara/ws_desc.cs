/*
 * Typed SOAP client proxies for three device services, along with two plain data classes that the
 * XML serializer writes and reads inside those calls. Each proxy class inherits from
 * SoapHttpClientProtocol. Each operation has a blocking method and a Begin/End pair. All of them
 * funnel through Invoke, BeginInvoke or EndInvoke, which serialize the argument array into a
 * document/literal wrapped SOAP request, POST it to the instance's Url, and hand back an object
 * array of response values. Callers set Url before the first call when the service is not at the
 * constructor's default. A SOAP fault or transport failure surfaces as an exception from the
 * blocking method or from the End method.
 */
namespace Galvoza.Welvara {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;


    /// <summary>
    /// Client proxy for the stream control service, with a play operation and a pause operation.
    /// Instances carry their own Url and HTTP settings, so separate instances can address separate
    /// endpoints.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="StreamControl", Namespace="urn:schemas-pelco-com:service:StreamControl:1")]
    public class StreamControl : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Points the proxy at a fixed local endpoint. Assign Url afterwards to reach any other
        /// device, because every call reads it when the request is sent.
        /// </summary>
        public StreamControl() {
            this.Url = "http://localhost:49152/control/StreamControl-1";
        }
        
        /// <summary>
        /// The SOAP action and the namespaces here must match the service binding exactly, or the
        /// server will not recognise the request. Each bool parameter ending in Specified follows
        /// the XML serializer's Specified pattern. When actionVersionSpecified is false, the
        /// actionVersion element is left out of the request. When streamPosSpecified comes back
        /// false, the response carried no streamPos and streamPos stays at its default of 0.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:StreamControl:1#Play", RequestNamespace="urn:schemas-pelco-com:service:StreamControl:1", ResponseNamespace="urn:schemas-pelco-com:service:StreamControl:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void Play([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string sessionId, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] int speed, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] int maxBytes, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] int actionVersion, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] [System.Xml.Serialization.XmlIgnoreAttribute()] bool actionVersionSpecified, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] ref int asyncId, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] [System.Xml.Serialization.XmlIgnoreAttribute()] ref bool asyncIdSpecified, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] out int streamPos, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] [System.Xml.Serialization.XmlIgnoreAttribute()] out bool streamPosSpecified) {
            // The array holds the seven values sent on the wire, in declaration order. Out
            // parameters are not included here because they are only received. The ref pair
            // asyncId/asyncIdSpecified is included because its values are sent and then replaced
            // by the reply.
            object[] results = this.Invoke("Play", new object[] {
                        sessionId,
                        speed,
                        maxBytes,
                        actionVersion,
                        actionVersionSpecified,
                        asyncId,
                        asyncIdSpecified});
            // The response array lists ref and out values in declaration order: asyncId,
            // asyncIdSpecified, streamPos, streamPosSpecified. Reordering the parameters in the
            // signature would shift these indexes and break the casts.
            asyncId = ((int)(results[0]));
            asyncIdSpecified = ((bool)(results[1]));
            streamPos = ((int)(results[2]));
            streamPosSpecified = ((bool)(results[3]));
        }
        
        /// <summary>
        /// A ref parameter cannot stay pending across an asynchronous call. For that reason asyncId
        /// and asyncIdSpecified go in here by value, and their updated values come back only
        /// through EndPlay.
        /// </summary>
        public System.IAsyncResult BeginPlay(string sessionId, int speed, int maxBytes, int actionVersion, bool actionVersionSpecified, int asyncId, bool asyncIdSpecified, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Play", new object[] {
                        sessionId,
                        speed,
                        maxBytes,
                        actionVersion,
                        actionVersionSpecified,
                        asyncId,
                        asyncIdSpecified}, callback, asyncState);
        }
        
        /// <summary>
        /// Must be given the IAsyncResult that BeginPlay returned. It blocks until the reply
        /// arrives, rethrows any fault, and unpacks the same four response values in the same index
        /// order as the blocking Play.
        /// </summary>
        public void EndPlay(System.IAsyncResult asyncResult, out int asyncId, out bool asyncIdSpecified, out int streamPos, out bool streamPosSpecified) {
            object[] results = this.EndInvoke(asyncResult);
            asyncId = ((int)(results[0]));
            asyncIdSpecified = ((bool)(results[1]));
            streamPos = ((int)(results[2]));
            streamPosSpecified = ((bool)(results[3]));
        }
        
        /// <summary>
        /// Sends only the session identifier. The service returns no values, so success means
        /// simply that no exception was thrown.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:StreamControl:1#Pause", RequestNamespace="urn:schemas-pelco-com:service:StreamControl:1", ResponseNamespace="urn:schemas-pelco-com:service:StreamControl:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void Pause([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string sessionId) {
            // The result array is discarded because the response wrapper has no child elements,
            // although a fault still throws from Invoke.
            this.Invoke("Pause", new object[] {
                        sessionId});
        }
        
        /// <summary>
        /// Starts the same request as Pause without blocking. The callback and asyncState are
        /// passed through unchanged to the returned IAsyncResult.
        /// </summary>
        public System.IAsyncResult BeginPause(string sessionId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Pause", new object[] {
                        sessionId}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes a BeginPause request. Call it even though nothing is returned, because that is
        /// where a fault from the server is raised.
        /// </summary>
        public void EndPause(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
    }

    /// <summary>
    /// Client proxy for the camera configuration service, which gets, sets and resets a
    /// CameraConfig object carried as one XML element.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="CameraConfiguration", Namespace="urn:schemas-pelco-com:service:CameraConfiguration:1")]
    public class CameraConfiguration : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Same fixed local default as the stream proxy but a different path, so each proxy needs
        /// its own Url when the device is elsewhere.
        /// </summary>
        public CameraConfiguration() {
            this.Url = "http://localhost:49152/control/CameraConfiguration-1";
        }
        
        /// <summary>
        /// The return attribute names the response element cameraConfig. A reply whose element is
        /// named differently will not be mapped into results[0].
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:CameraConfiguration:1#GetConfiguration", RequestNamespace="urn:schemas-pelco-com:service:CameraConfiguration:1", ResponseNamespace="urn:schemas-pelco-com:service:CameraConfiguration:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("cameraConfig", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public CameraConfig GetConfiguration() {
            // An empty argument array produces an empty request wrapper element.
            object[] results = this.Invoke("GetConfiguration", new object[0]);
            // The serializer has already built a CameraConfig from the reply. This cast only
            // unwraps it from the result array.
            return ((CameraConfig)(results[0]));
        }
        
        public System.IAsyncResult BeginGetConfiguration(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetConfiguration", new object[0], callback, asyncState);
        }
        
        public CameraConfig EndGetConfiguration(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((CameraConfig)(results[0]));
        }
        
        /// <summary>
        /// Sends the whole configuration object as a single cameraConfig element and receives
        /// nothing back. Any field the caller did not fill is serialized with its current value, or
        /// left out if it is a null reference.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:CameraConfiguration:1#SetConfiguration", RequestNamespace="urn:schemas-pelco-com:service:CameraConfiguration:1", ResponseNamespace="urn:schemas-pelco-com:service:CameraConfiguration:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SetConfiguration([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] CameraConfig cameraConfig) {
            this.Invoke("SetConfiguration", new object[] {
                        cameraConfig});
        }
        
        public System.IAsyncResult BeginSetConfiguration(CameraConfig cameraConfig, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SetConfiguration", new object[] {
                        cameraConfig}, callback, asyncState);
        }
        
        public void EndSetConfiguration(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <summary>
        /// Takes no arguments and returns nothing. Any effect is visible only through a later
        /// GetConfiguration call.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:CameraConfiguration:1#ResetConfiguration", RequestNamespace="urn:schemas-pelco-com:service:CameraConfiguration:1", ResponseNamespace="urn:schemas-pelco-com:service:CameraConfiguration:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ResetConfiguration() {
            this.Invoke("ResetConfiguration", new object[0]);
        }
        
        /// <summary>
        /// Asynchronous form of ResetConfiguration. It must be completed with EndResetConfiguration
        /// to see any error.
        /// </summary>
        public System.IAsyncResult BeginResetConfiguration(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ResetConfiguration", new object[0], callback, asyncState);
        }
        
        public void EndResetConfiguration(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
    }

    /// <summary>
    /// Serializable pair placed in the camera configuration namespace. The XML serializer reads and
    /// writes these public fields directly, so renaming a field changes the element name on the
    /// wire.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:schemas-pelco-com:service:CameraConfiguration:1")]
    public class Saturation {
        
        /// <summary>
        /// A null mode is left out of the XML rather than sent as an empty element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string mode;
        
        /// <summary>
        /// There is no matching Specified flag for this field, so value is always written. When the
        /// element is absent from incoming XML, it reads as 0.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int value;
    }

    /// <summary>
    /// Client proxy for the device-level configuration service. It covers the location and
    /// description, model name and number, a configuration object, a reset and a restart.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="PelcoConfiguration", Namespace="urn:schemas-pelco-com:service:PelcoConfiguration:1")]
    public class PelcoConfiguration : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Default endpoint on the local host. Reassign Url for a remote device before calling any
        /// operation.
        /// </summary>
        public PelcoConfiguration() {
            this.Url = "http://localhost:49152/control/PelcoConfiguration-1";
        }
        
        /// <summary>
        /// The location is typed as xs:anyURI in the XML but held as a plain string. The caller
        /// therefore has to parse it into a Uri if one is needed.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:PelcoConfiguration:1#GetLocation", RequestNamespace="urn:schemas-pelco-com:service:PelcoConfiguration:1", ResponseNamespace="urn:schemas-pelco-com:service:PelcoConfiguration:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("location", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="anyURI")]
        public string GetLocation() {
            object[] results = this.Invoke("GetLocation", new object[0]);
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetLocation(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetLocation", new object[0], callback, asyncState);
        }
        
        public string EndGetLocation(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Both values travel as strings, actionVersion included. A null argument leaves that
        /// element out of the request rather than sending it empty.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:PelcoConfiguration:1#SetDescription", RequestNamespace="urn:schemas-pelco-com:service:PelcoConfiguration:1", ResponseNamespace="urn:schemas-pelco-com:service:PelcoConfiguration:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SetDescription([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="anyURI")] string location, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string actionVersion) {
            // The argument order must match the parameter order, location first and then
            // actionVersion, because the serializer maps array positions to the method's
            // parameters.
            this.Invoke("SetDescription", new object[] {
                        location,
                        actionVersion});
        }
        
        public System.IAsyncResult BeginSetDescription(string location, string actionVersion, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SetDescription", new object[] {
                        location,
                        actionVersion}, callback, asyncState);
        }
        
        public void EndSetDescription(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <summary>
        /// Sends the model name alongside the configuration object in one wrapped request. The
        /// server receives both as sibling elements under the operation's wrapper.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:PelcoConfiguration:1#SetConfiguration", RequestNamespace="urn:schemas-pelco-com:service:PelcoConfiguration:1", ResponseNamespace="urn:schemas-pelco-com:service:PelcoConfiguration:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SetConfiguration([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string modelName, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] PelcoConfig pelcoConfig) {
            // Array position 0 is modelName and position 1 is pelcoConfig, matching the declared
            // parameters.
            this.Invoke("SetConfiguration", new object[] {
                        modelName,
                        pelcoConfig});
        }
        
        public System.IAsyncResult BeginSetConfiguration(string modelName, PelcoConfig pelcoConfig, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SetConfiguration", new object[] {
                        modelName,
                        pelcoConfig}, callback, asyncState);
        }
        
        public void EndSetConfiguration(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <summary>
        /// Takes no arguments and returns nothing. As with every void operation here, failure shows
        /// up only as an exception.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:PelcoConfiguration:1#ResetConfiguration", RequestNamespace="urn:schemas-pelco-com:service:PelcoConfiguration:1", ResponseNamespace="urn:schemas-pelco-com:service:PelcoConfiguration:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ResetConfiguration() {
            this.Invoke("ResetConfiguration", new object[0]);
        }
        
        public System.IAsyncResult BeginResetConfiguration(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ResetConfiguration", new object[0], callback, asyncState);
        }
        
        public void EndResetConfiguration(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <summary>
        /// Sends a single modelName element and reads no reply values. The blocking call returns as
        /// soon as the SOAP response arrives.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:PelcoConfiguration:1#Restart", RequestNamespace="urn:schemas-pelco-com:service:PelcoConfiguration:1", ResponseNamespace="urn:schemas-pelco-com:service:PelcoConfiguration:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void Restart([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string modelName) {
            this.Invoke("Restart", new object[] {
                        modelName});
        }
        
        /// <summary>
        /// Asynchronous counterpart of Restart. EndRestart must receive this IAsyncResult to finish
        /// the call and surface any fault.
        /// </summary>
        public System.IAsyncResult BeginRestart(string modelName, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Restart", new object[] {
                        modelName}, callback, asyncState);
        }
        
        public void EndRestart(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <summary>
        /// Response element pelcoConfig is deserialized into a PelcoConfig object and returned as
        /// the first and only result.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:PelcoConfiguration:1#GetConfiguration", RequestNamespace="urn:schemas-pelco-com:service:PelcoConfiguration:1", ResponseNamespace="urn:schemas-pelco-com:service:PelcoConfiguration:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("pelcoConfig", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PelcoConfig GetConfiguration() {
            object[] results = this.Invoke("GetConfiguration", new object[0]);
            return ((PelcoConfig)(results[0]));
        }
        
        public System.IAsyncResult BeginGetConfiguration(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetConfiguration", new object[0], callback, asyncState);
        }
        
        public PelcoConfig EndGetConfiguration(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((PelcoConfig)(results[0]));
        }
        
        /// <summary>
        /// Returns the text of the modelName response element. This can be null if the element is
        /// missing from the reply.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:PelcoConfiguration:1#GetModelName", RequestNamespace="urn:schemas-pelco-com:service:PelcoConfiguration:1", ResponseNamespace="urn:schemas-pelco-com:service:PelcoConfiguration:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("modelName", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string GetModelName() {
            object[] results = this.Invoke("GetModelName", new object[0]);
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetModelName(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetModelName", new object[0], callback, asyncState);
        }
        
        /// <summary>
        /// Completes BeginGetModelName and casts the single result to string in the same way as the
        /// blocking form.
        /// </summary>
        public string EndGetModelName(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Same shape as GetModelName but reads the modelNumber element. The value is kept as a
        /// string even if it contains only digits.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:PelcoConfiguration:1#GetModelNumber", RequestNamespace="urn:schemas-pelco-com:service:PelcoConfiguration:1", ResponseNamespace="urn:schemas-pelco-com:service:PelcoConfiguration:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("modelNumber", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string GetModelNumber() {
            object[] results = this.Invoke("GetModelNumber", new object[0]);
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetModelNumber(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetModelNumber", new object[0], callback, asyncState);
        }
        
        /// <summary>
        /// Completes BeginGetModelNumber. It blocks until the reply arrives if that has not
        /// happened yet.
        /// </summary>
        public string EndGetModelNumber(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
    }

    /// <summary>
    /// Serializable group of four integers placed in the device configuration namespace. The
    /// serializer maps each public field to an unqualified child element of the same name.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:schemas-pelco-com:service:PelcoConfiguration:1")]
    public class ThreadPool {
        
        /// <summary>
        /// None of these int fields has a Specified companion, so all four are always written, and
        /// any element missing from incoming XML reads as 0.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int minThreads;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int maxThreads;
        
        /// <summary>
        /// Nothing here checks these values against each other; for example, maxThreads is not
        /// required to be at least minThreads. Any such check is left to the code that fills in or
        /// consumes the object.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int jobsPerThread;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int threadIdleTime;
    }

}
