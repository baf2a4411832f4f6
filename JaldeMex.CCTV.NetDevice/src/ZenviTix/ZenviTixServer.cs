using System;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace JaldeMex.CCTV.NetDevice.ZenviTix {

    /// <summary>
    /// SOAP client of the ZenviTix recorder service (JaldeMex.CCTV.ZenviTix IZenviTixServer, served by the NvrService at
    /// http://&lt;addr&gt;:25775/zenvitix). Document/literal wrapped, as the service's basic HTTP endpoint
    /// expects; only the operations the ZenviTix device and its services call are declared.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="BasicHttpBinding_ZenviTix", Namespace="http://tempuri.org/")]
    public class ZenviTixServer : SoapHttpClientProtocol {

        internal const string ServiceNamespace = "http://jaldemex.com/ws/zenvitix";
        internal const string DataNamespace = "http://schemas.datacontract.org/2004/07/JaldeMex.CCTV.ZenviTix";
        internal const string ArraysNamespace = "http://schemas.microsoft.com/2003/10/Serialization/Arrays";

        [SoapDocumentMethodAttribute("http://jaldemex.com/ws/zenvitix/ZenviTix/GetNvrInfo", RequestNamespace=ServiceNamespace, ResponseNamespace=ServiceNamespace, Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElementAttribute(IsNullable=true)]
        public ZenviTixInfo GetNvrInfo() {
            object[] results = this.Invoke("GetNvrInfo", new object[0]);
            return ((ZenviTixInfo)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://jaldemex.com/ws/zenvitix/ZenviTix/StartJob", RequestNamespace=ServiceNamespace, ResponseNamespace=ServiceNamespace, Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElementAttribute(IsNullable=true)]
        public ZenviTixJob StartJob([XmlElementAttribute(IsNullable=true)] ZenviTixJobSpec job) {
            object[] results = this.Invoke("StartJob", new object[] {
                        job});
            return ((ZenviTixJob)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://jaldemex.com/ws/zenvitix/ZenviTix/UpdateJob", RequestNamespace=ServiceNamespace, ResponseNamespace=ServiceNamespace, Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElementAttribute(IsNullable=true)]
        public ZenviTixJob UpdateJob([XmlElementAttribute(IsNullable=true)] string jobID, [XmlElementAttribute(IsNullable=true)] ZenviTixJobSpec job) {
            object[] results = this.Invoke("UpdateJob", new object[] {
                        jobID,
                        job});
            return ((ZenviTixJob)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://jaldemex.com/ws/zenvitix/ZenviTix/StopJob", RequestNamespace=ServiceNamespace, ResponseNamespace=ServiceNamespace, Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void StopJob([XmlElementAttribute(IsNullable=true)] string jobID) {
            this.Invoke("StopJob", new object[] {
                        jobID});
        }

        [SoapDocumentMethodAttribute("http://jaldemex.com/ws/zenvitix/ZenviTix/GetJobByRecID", RequestNamespace=ServiceNamespace, ResponseNamespace=ServiceNamespace, Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElementAttribute(IsNullable=true)]
        public ZenviTixJob GetJobByRecID([XmlElementAttribute(IsNullable=true)] string recID) {
            object[] results = this.Invoke("GetJobByRecID", new object[] {
                        recID});
            return ((ZenviTixJob)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://jaldemex.com/ws/zenvitix/ZenviTix/ListJobs", RequestNamespace=ServiceNamespace, ResponseNamespace=ServiceNamespace, Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlArrayAttribute(IsNullable=true)]
        [return: XmlArrayItemAttribute(Namespace=DataNamespace)]
        public ZenviTixJob[] ListJobs() {
            object[] results = this.Invoke("ListJobs", new object[0]);
            return ((ZenviTixJob[])(results[0]));
        }

        [SoapDocumentMethodAttribute("http://jaldemex.com/ws/zenvitix/ZenviTix/QueryRecs", RequestNamespace=ServiceNamespace, ResponseNamespace=ServiceNamespace, Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlArrayAttribute(IsNullable=true)]
        [return: XmlArrayItemAttribute(Namespace=DataNamespace)]
        public ZenviTixRec[] QueryRecs([XmlElementAttribute(IsNullable=true)] ZenviTixRecQuery query) {
            object[] results = this.Invoke("QueryRecs", new object[] {
                        query});
            return ((ZenviTixRec[])(results[0]));
        }

        [SoapDocumentMethodAttribute("http://jaldemex.com/ws/zenvitix/ZenviTix/GetRecInfo", RequestNamespace=ServiceNamespace, ResponseNamespace=ServiceNamespace, Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElementAttribute(IsNullable=true)]
        public ZenviTixRec GetRecInfo([XmlElementAttribute(IsNullable=true)] string recID) {
            object[] results = this.Invoke("GetRecInfo", new object[] {
                        recID});
            return ((ZenviTixRec)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://jaldemex.com/ws/zenvitix/ZenviTix/CreatePlayback", RequestNamespace=ServiceNamespace, ResponseNamespace=ServiceNamespace, Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElementAttribute(IsNullable=true)]
        public ZenviTixPlayback CreatePlayback([XmlElementAttribute(IsNullable=true)] string recID) {
            object[] results = this.Invoke("CreatePlayback", new object[] {
                        recID});
            return ((ZenviTixPlayback)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://jaldemex.com/ws/zenvitix/ZenviTix/ClosePlayback", RequestNamespace=ServiceNamespace, ResponseNamespace=ServiceNamespace, Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void ClosePlayback([XmlElementAttribute(IsNullable=true)] string playID) {
            this.Invoke("ClosePlayback", new object[] {
                        playID});
        }

        [SoapDocumentMethodAttribute("http://jaldemex.com/ws/zenvitix/ZenviTix/QueryTags", RequestNamespace=ServiceNamespace, ResponseNamespace=ServiceNamespace, Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlArrayAttribute(IsNullable=true)]
        [return: XmlArrayItemAttribute(Namespace=DataNamespace)]
        public ZenviTixTag[] QueryTags([XmlElementAttribute(IsNullable=true)] ZenviTixTagQuery query) {
            object[] results = this.Invoke("QueryTags", new object[] {
                        query});
            return ((ZenviTixTag[])(results[0]));
        }

        [SoapDocumentMethodAttribute("http://jaldemex.com/ws/zenvitix/ZenviTix/SignalEvent", RequestNamespace=ServiceNamespace, ResponseNamespace=ServiceNamespace, Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void SignalEvent([XmlElementAttribute(IsNullable=true)] string strEventDeviceID, [XmlElementAttribute(IsNullable=true)] string strEventType, [XmlArrayAttribute(IsNullable=true)] [XmlArrayItemAttribute(Namespace=DataNamespace)] ZenviTixParam[] eventParams) {
            this.Invoke("SignalEvent", new object[] {
                        strEventDeviceID,
                        strEventType,
                        eventParams});
        }

        [SoapDocumentMethodAttribute("http://jaldemex.com/ws/zenvitix/ZenviTix/PollEvents", RequestNamespace=ServiceNamespace, ResponseNamespace=ServiceNamespace, Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlArrayAttribute(IsNullable=true)]
        [return: XmlArrayItemAttribute(Namespace=DataNamespace)]
        public ZenviTixEvent[] PollEvents([XmlElementAttribute(IsNullable=true)] ref string cookie) {
            object[] results = this.Invoke("PollEvents", new object[] {
                        cookie});
            cookie = ((string)(results[1]));
            return ((ZenviTixEvent[])(results[0]));
        }

        [SoapDocumentMethodAttribute("http://jaldemex.com/ws/zenvitix/ZenviTix/BeginExport", RequestNamespace=ServiceNamespace, ResponseNamespace=ServiceNamespace, Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElementAttribute(IsNullable=true)]
        public ZenviTixProgress BeginExport([XmlElementAttribute(IsNullable=true)] ZenviTixExportRequest request) {
            object[] results = this.Invoke("BeginExport", new object[] {
                        request});
            return ((ZenviTixProgress)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://jaldemex.com/ws/zenvitix/ZenviTix/GetProgress", RequestNamespace=ServiceNamespace, ResponseNamespace=ServiceNamespace, Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElementAttribute(IsNullable=true)]
        public ZenviTixProgress GetProgress([XmlElementAttribute(IsNullable=true)] string progressID) {
            object[] results = this.Invoke("GetProgress", new object[] {
                        progressID});
            return ((ZenviTixProgress)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://jaldemex.com/ws/zenvitix/ZenviTix/EndExport", RequestNamespace=ServiceNamespace, ResponseNamespace=ServiceNamespace, Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElementAttribute(IsNullable=true)]
        public ZenviTixExportInfo EndExport([XmlElementAttribute(IsNullable=true)] string progressID) {
            object[] results = this.Invoke("EndExport", new object[] {
                        progressID});
            return ((ZenviTixExportInfo)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://jaldemex.com/ws/zenvitix/ZenviTix/CancelExport", RequestNamespace=ServiceNamespace, ResponseNamespace=ServiceNamespace, Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElementAttribute(IsNullable=true)]
        public ZenviTixExportInfo CancelExport([XmlElementAttribute(IsNullable=true)] string progressID) {
            object[] results = this.Invoke("CancelExport", new object[] {
                        progressID});
            return ((ZenviTixExportInfo)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://jaldemex.com/ws/zenvitix/ZenviTix/DeleteExport", RequestNamespace=ServiceNamespace, ResponseNamespace=ServiceNamespace, Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void DeleteExport([XmlElementAttribute(IsNullable=true)] ZenviTixDeleteExportRequest request) {
            this.Invoke("DeleteExport", new object[] {
                        request});
        }

        [SoapDocumentMethodAttribute("http://jaldemex.com/ws/zenvitix/ZenviTix/Delete", RequestNamespace=ServiceNamespace, ResponseNamespace=ServiceNamespace, Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void Delete([XmlElementAttribute(IsNullable=true)] string recID, bool force, [XmlIgnoreAttribute()] bool forceSpecified, bool archived, [XmlIgnoreAttribute()] bool archivedSpecified) {
            this.Invoke("Delete", new object[] {
                        recID,
                        force,
                        forceSpecified,
                        archived,
                        archivedSpecified});
        }

        [SoapDocumentMethodAttribute("http://jaldemex.com/ws/zenvitix/ZenviTix/AddPartition", RequestNamespace=ServiceNamespace, ResponseNamespace=ServiceNamespace, Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void AddPartition([XmlElementAttribute(IsNullable=true)] ZenviTixPartition partition) {
            this.Invoke("AddPartition", new object[] {
                        partition});
        }

        [SoapDocumentMethodAttribute("http://jaldemex.com/ws/zenvitix/ZenviTix/RemovePartition", RequestNamespace=ServiceNamespace, ResponseNamespace=ServiceNamespace, Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void RemovePartition([XmlElementAttribute(IsNullable=true)] string partitionID) {
            this.Invoke("RemovePartition", new object[] {
                        partitionID});
        }

        [SoapDocumentMethodAttribute("http://jaldemex.com/ws/zenvitix/ZenviTix/ListPartitions", RequestNamespace=ServiceNamespace, ResponseNamespace=ServiceNamespace, Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlArrayAttribute(IsNullable=true)]
        [return: XmlArrayItemAttribute(Namespace=DataNamespace)]
        public ZenviTixPartition[] ListPartitions() {
            object[] results = this.Invoke("ListPartitions", new object[0]);
            return ((ZenviTixPartition[])(results[0]));
        }
    }
}
