///////////////////////////////////////////////////////////////////////////////
// FILENAME		: WelvaraSource.cs
// DESCRIPTION	: Class encapsulating streaming from a Welvara Source.   
//
///////////////////////////////////////////////////////////////////////////////
#define EXTRADEBUGOUTPUT 

using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.ComponentModel;
using System.Diagnostics;
using Galvoza.Welvara;
/// <remarks/>
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Web.Services.WebServiceBindingAttribute(Name = "ScriptControl", Namespace = "urn:schemas-pelco-com:service:ScriptControl:1")]
public class ScriptControl : System.Web.Services.Protocols.SoapHttpClientProtocol
{
    /// <summary>
    /// The default endpoint is localhost on port 49152. Callers set Url to reach an actual device.
    /// </summary>
    public ScriptControl()
    {
        this.Url = "http://localhost:49152/control/ScriptControl-1";
    }
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:ScriptControl:1#BeginScript", RequestNamespace = "urn:schemas-pelco-com:service:ScriptControl:1", ResponseNamespace = "urn:schemas-pelco-com:service:ScriptControl:1", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public void BeginScript([System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] string scriptName)
    {
        // Invoke serializes scriptName into a request for the named operation and blocks until the
        // reply arrives. A SOAP fault comes back as an exception. This operation returns no value,
        // so results goes unused.
        object[] results = this.Invoke("BeginScript", new object[] { scriptName });
    }

    public System.IAsyncResult BeginBeginScript(string scriptName, System.AsyncCallback callback, object asyncState)
    {
        // Starts the same BeginScript request without blocking. The callback and state travel with
        // the returned IAsyncResult.
        return this.BeginInvoke("BeginScript", new object[] { scriptName }, callback, asyncState);
    }

    public void EndBeginScript(System.IAsyncResult asyncResult)
    {
        // Must be given the IAsyncResult from BeginBeginScript. It waits for completion and throws
        // any error the call produced.
        this.EndInvoke(asyncResult);
    }

    /// <remarks/>
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:ScriptControl:1#EndScript", RequestNamespace = "urn:schemas-pelco-com:service:ScriptControl:1", ResponseNamespace = "urn:schemas-pelco-com:service:ScriptControl:1", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public void EndScript([System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] string scriptName)
    {
        // Same request shape as BeginScript; only the operation name differs.
        object[] results = this.Invoke("EndScript", new object[] { scriptName });
    }

    /// <remarks/>
    public System.IAsyncResult BeginEndScript(string scriptName, System.AsyncCallback callback, object asyncState)
    {
        // Starts EndScript without blocking; finish it with EndEndScript.
        return this.BeginInvoke("EndScript", new object[] { scriptName }, callback, asyncState);
    }

    /// <remarks/>
    public void EndEndScript(System.IAsyncResult asyncResult)
    {
        // Completes EndScript and surfaces any fault from it.
        this.EndInvoke(asyncResult);
    }

    /// <remarks/>
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:ScriptControl:1#CancelScript", RequestNamespace = "urn:schemas-pelco-com:service:ScriptControl:1", ResponseNamespace = "urn:schemas-pelco-com:service:ScriptControl:1", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public void CancelScript([System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] string scriptName)
    {
        // Blocking call with the script name as its only argument and no return value.
        object[] results = this.Invoke("CancelScript", new object[] { scriptName });
    }

    /// <remarks/>
    public System.IAsyncResult BeginCancelScript(string scriptName, System.AsyncCallback callback, object asyncState)
    {
        // Non-blocking start of CancelScript; finish it with EndCancelScript.
        return this.BeginInvoke("CancelScript", new object[] { scriptName }, callback, asyncState);
    }

    /// <remarks/>
    public void EndCancelScript(System.IAsyncResult asyncResult)
    {
        // Waits for CancelScript and throws any error it produced.
        this.EndInvoke(asyncResult);
    }

    /// <remarks/>
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:ScriptControl:1#DeleteScript", RequestNamespace = "urn:schemas-pelco-com:service:ScriptControl:1", ResponseNamespace = "urn:schemas-pelco-com:service:ScriptControl:1", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public void DeleteScript([System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] string scriptName)
    {
        // Blocking call with the script name only; a fault from the service is thrown as an
        // exception.
        object[] results = this.Invoke("DeleteScript", new object[] { scriptName });
    }

    /// <remarks/>
    public System.IAsyncResult BeginDeleteScript(string scriptName, System.AsyncCallback callback, object asyncState)
    {
        // Non-blocking start of DeleteScript; pair it with EndDeleteScript.
        return this.BeginInvoke("DeleteScript", new object[] { scriptName }, callback, asyncState);
    }

    /// <remarks/>
    public void EndDeleteScript(System.IAsyncResult asyncResult)
    {
        // Completes DeleteScript and surfaces any fault.
        this.EndInvoke(asyncResult);
    }

    /// <remarks/>
	[System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:ScriptControl:1#QueryScripts", RequestNamespace="urn:schemas-pelco-com:service:ScriptControl:1", ResponseNamespace="urn:schemas-pelco-com:service:ScriptControl:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
	[return: System.Xml.Serialization.XmlElementAttribute("scriptList", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
	public string QueryScripts([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string scriptQuery) {
		// The scriptQuery text is sent as is. The reply's scriptList element becomes results[0].
		object[] results = this.Invoke("QueryScripts", new object[] {
					scriptQuery});
		// A string cast, so a missing element is returned as null rather than throwing.
		return ((string)(results[0]));
	}
	
	/// <remarks/>
	public System.IAsyncResult BeginQueryScripts(string scriptQuery, System.AsyncCallback callback, object asyncState) {
		// Async form; the list is read from EndQueryScripts.
		return this.BeginInvoke("QueryScripts", new object[] {
					scriptQuery}, callback, asyncState);
	}
	
	/// <remarks/>
	public string EndQueryScripts(System.IAsyncResult asyncResult) {
		object[] results = this.EndInvoke(asyncResult);
		// Same unpacking as the blocking form.
		return ((string)(results[0]));
	}

    /// <remarks/>
	[System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:ScriptControl:1#ExecuteScript", RequestNamespace="urn:schemas-pelco-com:service:ScriptControl:1", ResponseNamespace="urn:schemas-pelco-com:service:ScriptControl:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
	[return: System.Xml.Serialization.XmlElementAttribute("pid", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
	public int ExecuteScript([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string scriptName) {
		// Sends the script name, and the reply's pid element comes back as results[0].
		object[] results = this.Invoke("ExecuteScript", new object[] {
					scriptName});
		// This cast unboxes, so a missing pid throws here instead of returning 0.
		return ((int)(results[0]));
	}
	
	/// <remarks/>
	public System.IAsyncResult BeginExecuteScript(string scriptName, System.AsyncCallback callback, object asyncState) {
		// Async form; the pid is read from EndExecuteScript.
		return this.BeginInvoke("ExecuteScript", new object[] {
					scriptName}, callback, asyncState);
	}
	
	/// <remarks/>
	public int EndExecuteScript(System.IAsyncResult asyncResult) {
		object[] results = this.EndInvoke(asyncResult);
		// Unboxes the pid just as ExecuteScript does.
		return ((int)(results[0]));
	}
	
	/// <remarks/>
	[System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:ScriptControl:1#HaltScript", RequestNamespace="urn:schemas-pelco-com:service:ScriptControl:1", ResponseNamespace="urn:schemas-pelco-com:service:ScriptControl:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
	public void HaltScript([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string scriptName, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] int pid) {
		// Arguments go out in parameter order, name then pid; nothing is returned.
		object[] results = this.Invoke("HaltScript", new object[] {
					scriptName,
					pid});
	}
	
	/// <remarks/>
	public System.IAsyncResult BeginHaltScript(string scriptName, int pid, System.AsyncCallback callback, object asyncState) {
		// Async form taking the same two arguments.
		return this.BeginInvoke("HaltScript", new object[] {
					scriptName,
					pid}, callback, asyncState);
	}
	
	/// <remarks/>
	public void EndHaltScript(System.IAsyncResult asyncResult) {
		// Completes HaltScript and throws any fault.
		this.EndInvoke(asyncResult);
	}
	
	/// <remarks/>
	[System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:ScriptControl:1#UploadScript", RequestNamespace="urn:schemas-pelco-com:service:ScriptControl:1", ResponseNamespace="urn:schemas-pelco-com:service:ScriptControl:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
	[return: System.Xml.Serialization.XmlElementAttribute("scriptId", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
	public int UploadScript([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string scriptName, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string description, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string scriptURL, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] int timeOut, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] int overWrite) {
		// Five arguments are sent in order: name, description, URL, timeout and overwrite value.
		// The scriptId element comes back as results[0].
		object[] results = this.Invoke("UploadScript", new object[] {
					scriptName,
					description,
					scriptURL,
					timeOut,
					overWrite});
		// Unboxing cast, so an absent scriptId throws.
		return ((int)(results[0]));
	}
	
	/// <remarks/>
	public System.IAsyncResult BeginUploadScript(string scriptName, string description, string scriptURL, int timeOut, int overWrite, System.AsyncCallback callback, object asyncState) {
		// Async form with the same five arguments in the same order.
		return this.BeginInvoke("UploadScript", new object[] {
					scriptName,
					description,
					scriptURL,
					timeOut,
					overWrite}, callback, asyncState);
	}
	
	/// <remarks/>
	public int EndUploadScript(System.IAsyncResult asyncResult) {
		object[] results = this.EndInvoke(asyncResult);
		// Same scriptId unpacking as UploadScript.
		return ((int)(results[0]));
	}
	
	/// <remarks/>
	[System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:ScriptControl:1#DownloadScript", RequestNamespace="urn:schemas-pelco-com:service:ScriptControl:1", ResponseNamespace="urn:schemas-pelco-com:service:ScriptControl:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
	[return: System.Xml.Serialization.XmlElementAttribute("scriptURL", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
	public string DownloadScript([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string scriptName, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] out int timeOut) {
		// Only scriptName is sent. timeOut is an out parameter, so it arrives in the reply and is
		// not part of the request.
		object[] results = this.Invoke("DownloadScript", new object[] {
					scriptName});
		// Out values follow the return value in results: index 0 is scriptURL and index 1 is
		// timeOut.
		timeOut = ((int)(results[1]));
		return ((string)(results[0]));
	}
	
	/// <remarks/>
	public System.IAsyncResult BeginDownloadScript(string scriptName, System.AsyncCallback callback, object asyncState) {
		// Async form sends the name only; both values come back from EndDownloadScript.
		return this.BeginInvoke("DownloadScript", new object[] {
					scriptName}, callback, asyncState);
	}
	
	/// <remarks/>
	public string EndDownloadScript(System.IAsyncResult asyncResult, out int timeOut) {
		object[] results = this.EndInvoke(asyncResult);
		// Uses the same layout as the blocking form, so timeOut is read from index 1.
		timeOut = ((int)(results[1]));
		return ((string)(results[0]));
	}
	
	/// <remarks/>
	[System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:ScriptControl:1#SetScriptOwner", RequestNamespace="urn:schemas-pelco-com:service:ScriptControl:1", ResponseNamespace="urn:schemas-pelco-com:service:ScriptControl:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
	public void SetScriptOwner([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string scriptName, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] int userId) {
		// Sends the name and then the user id; no result is read.
		object[] results = this.Invoke("SetScriptOwner", new object[] {
					scriptName,
					userId});
	}
	
	/// <remarks/>
	public System.IAsyncResult BeginSetScriptOwner(string scriptName, int userId, System.AsyncCallback callback, object asyncState) {
		// Async form with the same two arguments.
		return this.BeginInvoke("SetScriptOwner", new object[] {
					scriptName,
					userId}, callback, asyncState);
	}
	
	/// <remarks/>
	public void EndSetScriptOwner(System.IAsyncResult asyncResult) {
		// Completes SetScriptOwner and throws any fault.
		this.EndInvoke(asyncResult);
	}
	
	/// <remarks/>
	[System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:ScriptControl:1#QueryActions", RequestNamespace="urn:schemas-pelco-com:service:ScriptControl:1", ResponseNamespace="urn:schemas-pelco-com:service:ScriptControl:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
	public void QueryActions([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] ref string scriptActionList) {
		// The ref value is sent as the request element, and the reply then replaces it.
		object[] results = this.Invoke("QueryActions", new object[] {
					scriptActionList});
		scriptActionList = ((string)(results[0]));
	}
	
	/// <remarks/>
	public System.IAsyncResult BeginQueryActions(string scriptActionList, System.AsyncCallback callback, object asyncState) {
		// Sends the current list. The updated list comes out of EndQueryActions, not back into
		// this argument.
		return this.BeginInvoke("QueryActions", new object[] {
					scriptActionList}, callback, asyncState);
	}
	
	/// <remarks/>
	public void EndQueryActions(System.IAsyncResult asyncResult, out string scriptActionList) {
		object[] results = this.EndInvoke(asyncResult);
		// The reply's single element becomes the out value.
		scriptActionList = ((string)(results[0]));
	}
    
}
