namespace JaldeMex.CCTV.Activation.RCActivation {
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    /// <summary>
    /// Client of the activation web service; its address is the PelviVel_Activation_RCActivation_RCActivation setting.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="RCActivationServiceSoap", Namespace="http://tempuri.org/")]
    public partial class RCActivationService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public RCActivationService() {
            this.Url = global::JaldeMex.CCTV.Activation.Properties.Settings.Default.PelviVel_Activation_RCActivation_RCActivation;
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ActivateLicense", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ActivateLicense(string licenseInfo, string activationID) {
            object[] results = this.Invoke("ActivateLicense", new object[] {
                        licenseInfo,
                        activationID});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginActivateLicense(string licenseInfo, string activationID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ActivateLicense", new object[] {
                        licenseInfo,
                        activationID}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndActivateLicense(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
    }
}
