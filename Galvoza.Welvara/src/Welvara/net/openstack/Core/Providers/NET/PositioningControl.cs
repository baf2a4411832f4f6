/*
 * Wraps a remote SOAP service in a client proxy. PositioningControl turns each call into a
 * document/literal SOAP request over HTTP to its Url. Xyz is a three-integer record that the XML
 * serializer reads and writes in the same service namespace. Every operation has three forms: a
 * blocking call built on Invoke, and a Begin/End pair built on BeginInvoke and EndInvoke for
 * asynchronous use. The Get operations send an empty argument array and cast the first result slot
 * to the declared type, while the rest send one or two arguments and return nothing.
 */
namespace Welvara.net.openstack.Core.Providers.NET {
		using System;
		using System.Web.Services;
		using System.Diagnostics;
		using System.Web.Services.Protocols;
		using System.ComponentModel;
		using System.Xml.Serialization;

		/// <summary>
		/// DebuggerStepThrough makes the debugger step over these proxy methods instead of into
		/// them, and DesignerCategory("code") makes the IDE open the class as code rather than as a
		/// design surface.
		/// </summary>
		[System.Diagnostics.DebuggerStepThroughAttribute()]
		[System.ComponentModel.DesignerCategoryAttribute("code")]
		[System.Web.Services.WebServiceBindingAttribute(Name="PositioningControl", Namespace="urn:schemas-pelco-com:service:PositioningControl:1")]
		public class PositioningControl : System.Web.Services.Protocols.SoapHttpClientProtocol {
        	/// <summary>
        	/// Sets a default endpoint on the inherited Url property. Callers reach a different
        	/// device by assigning Url before the first call, because every Invoke and BeginInvoke
        	/// reads it when sending.
        	/// </summary>
        	public PositioningControl() {
				this.Url = "http://localhost:49152/control/PositioningControl-1";
			}

			/// <summary>
			/// The first argument is the SOAPAction sent with the request. Wrapped puts the
			/// arguments inside an element named after the operation in RequestNamespace. Literal
			/// means the XML carries no SOAP-encoding type attributes. The return attribute names
			/// the unqualified "position" element that the serializer turns into the result.
			/// </summary>
			[System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:PositioningControl:1#GetPosition", RequestNamespace="urn:schemas-pelco-com:service:PositioningControl:1", ResponseNamespace="urn:schemas-pelco-com:service:PositioningControl:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
			[return: System.Xml.Serialization.XmlElementAttribute("position", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
			public Velocity GetPosition() {
				// Invoke finds this method's serialization metadata by the name string, so the
				// string must match the C# method name exactly. It blocks until the response
				// arrives, and a SOAP fault from the service is raised as a SoapException.
				object[] results = this.Invoke("GetPosition", new object[0]);
				// Invoke returns the return value at index 0, followed by any out or ref
				// parameters. None are declared here, so index 0 is the only slot read.
				return ((Velocity)(results[0]));
			}

			/// <summary>
			/// BeginInvoke returns at once. The callback runs when the exchange completes, and
			/// asyncState comes back unchanged as the result's AsyncState.
			/// </summary>
			public System.IAsyncResult BeginGetPosition(System.AsyncCallback callback, object asyncState) {
				return this.BeginInvoke("GetPosition", new object[0], callback, asyncState);
			}

			/// <summary>
			/// EndInvoke waits if the call is still running, and any fault or transport error is
			/// thrown here rather than in Begin. It must receive the IAsyncResult returned by the
			/// matching BeginGetPosition.
			/// </summary>
			public Velocity EndGetPosition(System.IAsyncResult asyncResult) {
				object[] results = this.EndInvoke(asyncResult);
				return ((Velocity)(results[0]));
			}

			/// <summary>
			/// The interval travels as a plain string in both directions; its format is decided by
			/// the service and is never parsed on this side.
			/// </summary>
			[System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:PositioningControl:1#GetPositionEventInterval", RequestNamespace="urn:schemas-pelco-com:service:PositioningControl:1", ResponseNamespace="urn:schemas-pelco-com:service:PositioningControl:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
			[return: System.Xml.Serialization.XmlElementAttribute("positionEventInterval", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
			public string GetPositionEventInterval() {
				object[] results = this.Invoke("GetPositionEventInterval", new object[0]);
				return ((string)(results[0]));
			}

			public System.IAsyncResult BeginGetPositionEventInterval(System.AsyncCallback callback, object asyncState) {
				return this.BeginInvoke("GetPositionEventInterval", new object[0], callback, asyncState);
			}

			public string EndGetPositionEventInterval(System.IAsyncResult asyncResult) {
				object[] results = this.EndInvoke(asyncResult);
				return ((string)(results[0]));
			}

			/// <summary>
			/// Limits come back as an AxisLimits object read from the "positionLimits" element,
			/// mirroring what SetPositionLimits sends.
			/// </summary>
			[System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:PositioningControl:1#GetPositionLimits", RequestNamespace="urn:schemas-pelco-com:service:PositioningControl:1", ResponseNamespace="urn:schemas-pelco-com:service:PositioningControl:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
			[return: System.Xml.Serialization.XmlElementAttribute("positionLimits", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
			public AxisLimits GetPositionLimits() {
				object[] results = this.Invoke("GetPositionLimits", new object[0]);
				return ((AxisLimits)(results[0]));
			}

			public System.IAsyncResult BeginGetPositionLimits(System.AsyncCallback callback, object asyncState) {
				return this.BeginInvoke("GetPositionLimits", new object[0], callback, asyncState);
			}

			public AxisLimits EndGetPositionLimits(System.IAsyncResult asyncResult) {
				object[] results = this.EndInvoke(asyncResult);
				return ((AxisLimits)(results[0]));
			}

			/// <summary>
			/// Returns the same Velocity type as GetPosition. The two calls differ only in the
			/// action and in the name of the response element, "velocity".
			/// </summary>
			[System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:PositioningControl:1#GetVelocity", RequestNamespace="urn:schemas-pelco-com:service:PositioningControl:1", ResponseNamespace="urn:schemas-pelco-com:service:PositioningControl:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
			[return: System.Xml.Serialization.XmlElementAttribute("velocity", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
			public Velocity GetVelocity() {
				object[] results = this.Invoke("GetVelocity", new object[0]);
				return ((Velocity)(results[0]));
			}

			public System.IAsyncResult BeginGetVelocity(System.AsyncCallback callback, object asyncState) {
				return this.BeginInvoke("GetVelocity", new object[0], callback, asyncState);
			}

			public Velocity EndGetVelocity(System.IAsyncResult asyncResult) {
				object[] results = this.EndInvoke(asyncResult);
				return ((Velocity)(results[0]));
			}

			/// <summary>
			/// Reads the element "velocityLimits" into a VelocityLimits object, the counterpart of
			/// SetVelocityLimits.
			/// </summary>
			[System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:PositioningControl:1#GetVelocityLimits", RequestNamespace="urn:schemas-pelco-com:service:PositioningControl:1", ResponseNamespace="urn:schemas-pelco-com:service:PositioningControl:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
			[return: System.Xml.Serialization.XmlElementAttribute("velocityLimits", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
			public VelocityLimits GetVelocityLimits() {
				object[] results = this.Invoke("GetVelocityLimits", new object[0]);
				return ((VelocityLimits)(results[0]));
			}

			public System.IAsyncResult BeginGetVelocityLimits(System.AsyncCallback callback, object asyncState) {
				return this.BeginInvoke("GetVelocityLimits", new object[0], callback, asyncState);
			}

			public VelocityLimits EndGetVelocityLimits(System.IAsyncResult asyncResult) {
				object[] results = this.EndInvoke(asyncResult);
				return ((VelocityLimits)(results[0]));
			}

			/// <summary>
			/// The URL is returned as an unvalidated string exactly as the service wrote it.
			/// </summary>
			[System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:PositioningControl:1#GetVelocityURL", RequestNamespace="urn:schemas-pelco-com:service:PositioningControl:1", ResponseNamespace="urn:schemas-pelco-com:service:PositioningControl:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
			[return: System.Xml.Serialization.XmlElementAttribute("velocityURL", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
			public string GetVelocityURL() {
				object[] results = this.Invoke("GetVelocityURL", new object[0]);
				return ((string)(results[0]));
			}

			public System.IAsyncResult BeginGetVelocityURL(System.AsyncCallback callback, object asyncState) {
				return this.BeginInvoke("GetVelocityURL", new object[0], callback, asyncState);
			}

			public string EndGetVelocityURL(System.IAsyncResult asyncResult) {
				object[] results = this.EndInvoke(asyncResult);
				return ((string)(results[0]));
			}

			/// <summary>
			/// With Wrapped style, the parameter becomes a child element named after the C#
			/// parameter, "position", without a namespace prefix. Renaming the parameter changes
			/// the element sent on the wire.
			/// </summary>
			[System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:PositioningControl:1#InitializePosition", RequestNamespace="urn:schemas-pelco-com:service:PositioningControl:1", ResponseNamespace="urn:schemas-pelco-com:service:PositioningControl:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
			public void InitializePosition([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] Velocity position) {
				// The serializer maps array slots to method parameters by position, so the array
				// order must follow the signature order.
				this.Invoke("InitializePosition", new object[] {
							position});
			}

			/// <summary>
			/// The Begin form takes the same arguments as the blocking form, followed by the
			/// callback and state.
			/// </summary>
			public System.IAsyncResult BeginInitializePosition(Velocity position, System.AsyncCallback callback, object asyncState) {
				return this.BeginInvoke("InitializePosition", new object[] {
							position}, callback, asyncState);
			}

			/// <summary>
			/// There is no result to read, but calling End still completes the call and is where a
			/// fault from the service is thrown.
			/// </summary>
			public void EndInitializePosition(System.IAsyncResult asyncResult) {
				this.EndInvoke(asyncResult);
			}

			/// <summary>
			/// Same wire shape as InitializePosition, a single Velocity child named "position".
			/// Only the action and the wrapper element name tell the two operations apart.
			/// </summary>
			[System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:PositioningControl:1#SetPosition", RequestNamespace="urn:schemas-pelco-com:service:PositioningControl:1", ResponseNamespace="urn:schemas-pelco-com:service:PositioningControl:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
			public void SetPosition([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] Velocity position) {
				this.Invoke("SetPosition", new object[] {
							position});
			}

			public System.IAsyncResult BeginSetPosition(Velocity position, System.AsyncCallback callback, object asyncState) {
				return this.BeginInvoke("SetPosition", new object[] {
							position}, callback, asyncState);
			}

			public void EndSetPosition(System.IAsyncResult asyncResult) {
				this.EndInvoke(asyncResult);
			}

			/// <summary>
			/// The interval string is sent verbatim inside a "positionEventInterval" element.
			/// </summary>
			[System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:PositioningControl:1#SetPositionEventInterval", RequestNamespace="urn:schemas-pelco-com:service:PositioningControl:1", ResponseNamespace="urn:schemas-pelco-com:service:PositioningControl:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
			public void SetPositionEventInterval([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string positionEventInterval) {
				this.Invoke("SetPositionEventInterval", new object[] {
							positionEventInterval});
			}

			public System.IAsyncResult BeginSetPositionEventInterval(string positionEventInterval, System.AsyncCallback callback, object asyncState) {
				return this.BeginInvoke("SetPositionEventInterval", new object[] {
							positionEventInterval}, callback, asyncState);
			}

			public void EndSetPositionEventInterval(System.IAsyncResult asyncResult) {
				this.EndInvoke(asyncResult);
			}

			/// <summary>
			/// Sends an AxisLimits object as the "positionLimits" element.
			/// </summary>
			[System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:PositioningControl:1#SetPositionLimits", RequestNamespace="urn:schemas-pelco-com:service:PositioningControl:1", ResponseNamespace="urn:schemas-pelco-com:service:PositioningControl:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
			public void SetPositionLimits([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] AxisLimits positionLimits) {
				this.Invoke("SetPositionLimits", new object[] {
							positionLimits});
			}

			public System.IAsyncResult BeginSetPositionLimits(AxisLimits positionLimits, System.AsyncCallback callback, object asyncState) {
				return this.BeginInvoke("SetPositionLimits", new object[] {
							positionLimits}, callback, asyncState);
			}

			public void EndSetPositionLimits(System.IAsyncResult asyncResult) {
				this.EndInvoke(asyncResult);
			}

			/// <summary>
			/// The argument element is named "velocity", after the parameter.
			/// </summary>
			[System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:PositioningControl:1#SetVelocity", RequestNamespace="urn:schemas-pelco-com:service:PositioningControl:1", ResponseNamespace="urn:schemas-pelco-com:service:PositioningControl:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
			public void SetVelocity([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] Velocity velocity) {
				this.Invoke("SetVelocity", new object[] {
							velocity});
			}

			public System.IAsyncResult BeginSetVelocity(Velocity velocity, System.AsyncCallback callback, object asyncState) {
				return this.BeginInvoke("SetVelocity", new object[] {
							velocity}, callback, asyncState);
			}

			public void EndSetVelocity(System.IAsyncResult asyncResult) {
				this.EndInvoke(asyncResult);
			}

			/// <summary>
			/// Sends a VelocityLimits object as the "velocityLimits" element.
			/// </summary>
			[System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:PositioningControl:1#SetVelocityLimits", RequestNamespace="urn:schemas-pelco-com:service:PositioningControl:1", ResponseNamespace="urn:schemas-pelco-com:service:PositioningControl:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
			public void SetVelocityLimits([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] VelocityLimits velocityLimits) {
				this.Invoke("SetVelocityLimits", new object[] {
							velocityLimits});
			}

			public System.IAsyncResult BeginSetVelocityLimits(VelocityLimits velocityLimits, System.AsyncCallback callback, object asyncState) {
				return this.BeginInvoke("SetVelocityLimits", new object[] {
							velocityLimits}, callback, asyncState);
			}

			public void EndSetVelocityLimits(System.IAsyncResult asyncResult) {
				this.EndInvoke(asyncResult);
			}

			/// <summary>
			/// Serializes two children in signature order, position then radius. The radius is a
			/// uint, written as an unsigned integer, so only 0 through 4294967295 can be expressed
			/// and negative values cannot be sent.
			/// </summary>
			[System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-pelco-com:service:PositioningControl:1#ViewObject", RequestNamespace="urn:schemas-pelco-com:service:PositioningControl:1", ResponseNamespace="urn:schemas-pelco-com:service:PositioningControl:1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
			public void ViewObject([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] Velocity position, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] uint radius) {
				// Array order must stay position first, radius second, matching the parameter
				// list, or values would be written under the wrong elements.
				this.Invoke("ViewObject", new object[] {
							position,
							radius});
			}

			/// <summary>
			/// The asynchronous form carries both arguments in the same order before the callback
			/// and state.
			/// </summary>
			public System.IAsyncResult BeginViewObject(Velocity position, uint radius, System.AsyncCallback callback, object asyncState) {
				return this.BeginInvoke("ViewObject", new object[] {
							position,
							radius}, callback, asyncState);
			}

			/// <summary>
			/// Completes the call; a fault raised by the service surfaces here.
			/// </summary>
			public void EndViewObject(System.IAsyncResult asyncResult) {
				this.EndInvoke(asyncResult);
			}
		}

	/// <summary>
	/// Places Xyz in the service namespace when serialized, while its child elements are
	/// unqualified like the operation parameters above.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:schemas-pelco-com:service:PositioningControl:1")]
	public class Xyz {
		/// <summary>
		/// Each coordinate is a 32-bit int and is written only when its matching Specified flag is
		/// true.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public int x;

		/// <summary>
		/// XmlSerializer treats a bool named after a member plus "Specified" as that member's
		/// presence flag. When false, x is left out on writing, and on reading it is set true only
		/// if x was present. XmlIgnore keeps the flag itself out of the XML. For example, with x =
		/// 5 and xSpecified left at its default false, no x element is written.
		/// </summary>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool xSpecified;

		[System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public int y;

		/// <summary>
		/// Presence flag for y, working like xSpecified: y is written only when this is true.
		/// </summary>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool ySpecified;

		[System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public int z;

		/// <summary>
		/// Presence flag for z; because bool defaults to false, a fresh Xyz writes none of its
		/// coordinates until the flags are set.
		/// </summary>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool zSpecified;
	}
}
