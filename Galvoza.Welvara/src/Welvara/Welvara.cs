#pragma warning disable 1591

namespace Welvara {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    using System.Web.Services;
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="VideoOutput", Namespace="urn:schemas-pelco-com:service:VideoOutput:1")]
    public class VideoOutput : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public VideoOutput() {
            // This is only the starting endpoint; callers can assign Url afterwards, since every
            // Invoke and BeginInvoke call reads the current value when it sends.
            this.Url = "http://localhost:49152/control/VideoOutput-1";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:VideoOutput:1#Query", RequestNamespace="urn:schemas-pelco-com:service:VideoOutput:1", ResponseNamespace="urn:schemas-pelco-com:service:VideoOutput:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("streamCatalog", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public StreamCatalog Query([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] StreamQuery streamQuery, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] ref int asyncId, [System.Xml.Serialization.XmlIgnoreAttribute()] [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] ref bool asyncIdSpecified) {
            // Invoke finds this method's SoapDocumentMethod attribute by the operation name, so
            // the string must match the method name, and the array must follow the parameter
            // order. By the Specified convention, asyncIdSpecified decides whether an asyncId
            // element is written into the request at all.
            object[] results = this.Invoke("Query", new object[3] {
                        streamQuery,
                        asyncId,
                        asyncIdSpecified});
            // results[0] holds the returned catalog, so the echoed ref values start at index 1:
            // asyncId at 1 and its flag at 2.
            asyncId = ((int)(results[1]));
            asyncIdSpecified = ((bool)(results[2]));
            // The catalog is read from the reply's streamCatalog element, as the return attribute
            // on this method names it.
            return ((StreamCatalog)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginQuery(StreamQuery streamQuery, int asyncId, bool asyncIdSpecified, System.AsyncCallback callback, object asyncState) {
            // The ref arguments become plain values here because their returned copies can only
            // reach the caller through the out parameters of EndQuery.
            return this.BeginInvoke("Query", new object[3] {
                        streamQuery,
                        asyncId,
                        asyncIdSpecified}, callback, asyncState);
        }
        
        /// <remarks/>
        public StreamCatalog EndQuery(System.IAsyncResult asyncResult, out int asyncId, out bool asyncIdSpecified) {
            // EndInvoke waits for the reply that belongs to this asyncResult and raises any fault
            // as an exception; the array has the same layout as in Query.
            object[] results = this.EndInvoke(asyncResult);
            // Same slots as the synchronous call: catalog at 0, asyncId at 1, flag at 2.
            asyncId = ((int)(results[1]));
            asyncIdSpecified = ((bool)(results[2]));
            return ((StreamCatalog)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:VideoOutput:1#Connect", RequestNamespace="urn:schemas-pelco-com:service:VideoOutput:1", ResponseNamespace="urn:schemas-pelco-com:service:VideoOutput:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void Connect([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] ref StreamParameters streamParameters, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] ref int asyncId, [System.Xml.Serialization.XmlIgnoreAttribute()] [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] ref bool asyncIdSpecified) {
            // streamParameters travels out and back, so the caller's variable ends up referring to
            // the object read from the reply, not the one it sent.
            object[] results = this.Invoke("Connect", new object[3] {
                        streamParameters,
                        asyncId,
                        asyncIdSpecified});
            // With no return value, index 0 holds the updated streamParameters, then asyncId at 1
            // and its flag at 2.
            streamParameters = ((StreamParameters)(results[0]));
            asyncId = ((int)(results[1]));
            asyncIdSpecified = ((bool)(results[2]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginConnect(StreamParameters streamParameters, int asyncId, bool asyncIdSpecified, System.AsyncCallback callback, object asyncState) {
            // Passes the current streamParameters by value; the server's version only arrives
            // through EndConnect.
            return this.BeginInvoke("Connect", new object[3] {
                        streamParameters,
                        asyncId,
                        asyncIdSpecified}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndConnect(System.IAsyncResult asyncResult, out StreamParameters streamParameters, out int asyncId, out bool asyncIdSpecified) {
            // Must receive the IAsyncResult from BeginConnect; its layout matches Connect, with
            // parameters at 0, asyncId at 1 and flag at 2.
            object[] results = this.EndInvoke(asyncResult);
            streamParameters = ((StreamParameters)(results[0]));
            asyncId = ((int)(results[1]));
            asyncIdSpecified = ((bool)(results[2]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:VideoOutput:1#Disconnect", RequestNamespace="urn:schemas-pelco-com:service:VideoOutput:1", ResponseNamespace="urn:schemas-pelco-com:service:VideoOutput:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void Disconnect([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string sessionId, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] ref int asyncId, [System.Xml.Serialization.XmlIgnoreAttribute()] [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] ref bool asyncIdSpecified) {
            // sessionId is input only, so it appears in the request but not in the reply array.
            object[] results = this.Invoke("Disconnect", new object[3] {
                        sessionId,
                        asyncId,
                        asyncIdSpecified});
            // Disconnect returns nothing and sessionId is not ref, so asyncId sits at index 0 and
            // its flag at 1. Reusing the Query indices here would read past the end of the array.
            asyncId = ((int)(results[0]));
            asyncIdSpecified = ((bool)(results[1]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginDisconnect(string sessionId, int asyncId, bool asyncIdSpecified, System.AsyncCallback callback, object asyncState) {
            // The session to close is sent as given; only asyncId and its flag come back through
            // EndDisconnect.
            return this.BeginInvoke("Disconnect", new object[3] {
                        sessionId,
                        asyncId,
                        asyncIdSpecified}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndDisconnect(System.IAsyncResult asyncResult, out int asyncId, out bool asyncIdSpecified) {
            // Same two-slot layout as Disconnect: asyncId at 0 and flag at 1.
            object[] results = this.EndInvoke(asyncResult);
            asyncId = ((int)(results[0]));
            asyncIdSpecified = ((bool)(results[1]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:VideoOutput:1#RefreshSession", RequestNamespace="urn:schemas-pelco-com:service:VideoOutput:1", ResponseNamespace="urn:schemas-pelco-com:service:VideoOutput:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void RefreshSession([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string sessionId, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] int refreshInterval) {
            // Neither argument is echoed, so the reply array is discarded. A fault from the
            // service still comes out of Invoke as an exception, so callers learn of a failed
            // refresh that way.
            this.Invoke("RefreshSession", new object[2] {
                        sessionId,
                        refreshInterval});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginRefreshSession(string sessionId, int refreshInterval, System.AsyncCallback callback, object asyncState) {
            // Sends the session id and interval unchanged; no value is parsed or checked on this
            // side.
            return this.BeginInvoke("RefreshSession", new object[2] {
                        sessionId,
                        refreshInterval}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndRefreshSession(System.IAsyncResult asyncResult) {
            // The result is discarded, but calling EndInvoke is still how the caller finds out
            // whether the refresh failed.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:VideoOutput:1#GetActiveSessions", RequestNamespace="urn:schemas-pelco-com:service:VideoOutput:1", ResponseNamespace="urn:schemas-pelco-com:service:VideoOutput:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("activeSessions", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int GetActiveSessions([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] out int maxSessions) {
            // The empty argument array sends a request without parameters. maxSessions is out
            // only, so it is absent from the request and arrives at index 1, after the
            // active-session count at index 0.
            object[] results = this.Invoke("GetActiveSessions", new object[0]);
            maxSessions = ((int)(results[1]));
            // For example, a reply of activeSessions 3 and maxSessions 8 returns 3 and sets
            // maxSessions to 8.
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetActiveSessions(System.AsyncCallback callback, object asyncState) {
            // No arguments go out; the count and the limit are both read in EndGetActiveSessions.
            return this.BeginInvoke("GetActiveSessions", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public int EndGetActiveSessions(System.IAsyncResult asyncResult, out int maxSessions) {
            // Same layout as the synchronous call: count at 0, maxSessions at 1.
            object[] results = this.EndInvoke(asyncResult);
            maxSessions = ((int)(results[1]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:VideoOutput:1#GetActiveSessionIds", RequestNamespace="urn:schemas-pelco-com:service:VideoOutput:1", ResponseNamespace="urn:schemas-pelco-com:service:VideoOutput:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayAttribute("sessionIds", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute("session", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public string[] GetActiveSessionIds() {
            // The reply wraps the ids in a sessionIds element with one session child per id. Items
            // are declared not nullable, so the array holds no null entries from absent elements.
            object[] results = this.Invoke("GetActiveSessionIds", new object[0]);
            // The array is whatever the reply deserializes to; callers should test for null or
            // zero length before iterating.
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetActiveSessionIds(System.AsyncCallback callback, object asyncState) {
            // Takes no arguments; the id list is collected by EndGetActiveSessionIds.
            return this.BeginInvoke("GetActiveSessionIds", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public string[] EndGetActiveSessionIds(System.IAsyncResult asyncResult) {
            // Reads the same sessionIds/session structure as the synchronous call.
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:VideoOutput:1#GetSessionParameters", RequestNamespace="urn:schemas-pelco-com:service:VideoOutput:1", ResponseNamespace="urn:schemas-pelco-com:service:VideoOutput:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("streamParameters", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public StreamParameters GetSessionParameters([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string sessionId) {
            // The single argument becomes the sessionId element of the wrapped request.
            object[] results = this.Invoke("GetSessionParameters", new object[1] {
                        sessionId});
            // The parameters come from the reply's streamParameters element; this is a fresh
            // object, separate from any instance the caller passed to Connect.
            return ((StreamParameters)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetSessionParameters(string sessionId, System.AsyncCallback callback, object asyncState) {
            // Same single-argument request as GetSessionParameters, sent without waiting.
            return this.BeginInvoke("GetSessionParameters", new object[1] {
                        sessionId}, callback, asyncState);
        }
        
        /// <remarks/>
        public StreamParameters EndGetSessionParameters(System.IAsyncResult asyncResult) {
            // Slot 0 holds the session's streamParameters from the reply.
            object[] results = this.EndInvoke(asyncResult);
            return ((StreamParameters)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:VideoOutput:1#SetStreamPriority", RequestNamespace="urn:schemas-pelco-com:service:VideoOutput:1", ResponseNamespace="urn:schemas-pelco-com:service:VideoOutput:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SetStreamPriority([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string sourceUDN, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string startTime, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string endTime, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] int priority, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string comment) {
            // All five values are input only and the operation returns nothing, so the reply is
            // not read. startTime and endTime are sent as the strings given, with no date format
            // applied here, so callers must supply whatever format the service expects.
            this.Invoke("SetStreamPriority", new object[5] {
                        sourceUDN,
                        startTime,
                        endTime,
                        priority,
                        comment});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSetStreamPriority(string sourceUDN, string startTime, string endTime, int priority, string comment, System.AsyncCallback callback, object asyncState) {
            // Argument order must stay sourceUDN, startTime, endTime, priority, comment to match
            // the synchronous method's parameters.
            return this.BeginInvoke("SetStreamPriority", new object[5] {
                        sourceUDN,
                        startTime,
                        endTime,
                        priority,
                        comment}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndSetStreamPriority(System.IAsyncResult asyncResult) {
            // Only surfaces the outcome of the call; there is nothing to return.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:VideoOutput:1#GetStreamPriority", RequestNamespace="urn:schemas-pelco-com:service:VideoOutput:1", ResponseNamespace="urn:schemas-pelco-com:service:VideoOutput:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("streamCatalog", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public StreamCatalog GetStreamPriority([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string sourceUDN, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string startTime, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string endTime) {
            // Sends the same source and time window as SetStreamPriority, without priority or
            // comment. The answer comes back as a streamCatalog element rather than a single
            // number.
            object[] results = this.Invoke("GetStreamPriority", new object[3] {
                        sourceUDN,
                        startTime,
                        endTime});
            // The reply's catalog is in slot 0, as in Query; no ref values follow it.
            return ((StreamCatalog)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetStreamPriority(string sourceUDN, string startTime, string endTime, System.AsyncCallback callback, object asyncState) {
            // The three strings are sent unchanged in the order sourceUDN, startTime, endTime.
            return this.BeginInvoke("GetStreamPriority", new object[3] {
                        sourceUDN,
                        startTime,
                        endTime}, callback, asyncState);
        }
        
        /// <remarks/>
        public StreamCatalog EndGetStreamPriority(System.IAsyncResult asyncResult) {
            // Must receive the IAsyncResult returned by BeginGetStreamPriority.
            object[] results = this.EndInvoke(asyncResult);
            // The catalog in slot 0 matches what GetStreamPriority would have returned.
            return ((StreamCatalog)(results[0]));
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:schemas-pelco-com:service:VideoOutput:1")]
    public class Resolution {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public uint width;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool widthSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public uint height;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool heightSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlTextAttribute()]
        public RESOLUTIONS Value;
    }
}

#pragma warning restore 1591
