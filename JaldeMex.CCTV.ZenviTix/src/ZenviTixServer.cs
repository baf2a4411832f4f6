/*
 * Defines the WCF service contract for the recorder, covering server info, recording jobs,
 * recording queries, playback, tagging, event signalling and polling, archiving, export, deletion
 * and storage partitions. Archive and export work is split into Begin, GetProgress and End or
 * Cancel calls that all pass the same progressID string between them. Playback is opened with
 * CreatePlayback and released with ClosePlayback by play ID. The request type for removing an
 * export is also declared here.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Runtime.Serialization;

namespace JaldeMex.CCTV.ZenviTix
{
    [DataContract]
    public class ZenviTixDeleteExportRequest
    {
        private string m_strExportName;
        private ZenviTixPartition m_exportPartition;

        /// <summary>
        /// With IsRequired true, the data contract serializer rejects any incoming message that
        /// lacks ExportName.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string ExportName
        {
            get { return m_strExportName; }
            set { m_strExportName = value; }
        }

        /// <summary>
        /// Optional on the wire, so a request may leave out the partition entirely.
        /// </summary>
        [DataMember(IsRequired = false)]
        public ZenviTixPartition ExportPartition
        {
            get { return m_exportPartition; }
            set { m_exportPartition = value; }
        }
    }

    /// <summary>
    /// Name and Namespace set the contract's wire identity, so changing them breaks existing
    /// clients. The known type entry lets the export type enum be serialized in messages where the
    /// declared type does not name it.
    /// </summary>
    [ServiceContract(Name = "ZenviTix", Namespace = "http://jaldemex.com/ws/zenvitix")]
    [ServiceKnownType(typeof(ZenviTixExportType))]
    public interface IZenviTixServer
    {
        [OperationContract]
        ZenviTixInfo GetNvrInfo();

        // job management
        [OperationContract]
        ZenviTixJob StartJob(ZenviTixJobSpec job);
        [OperationContract]
        ZenviTixJob UpdateJob(string jobID, ZenviTixJobSpec job);
        [OperationContract]
        void StopJob(string jobID);
        [OperationContract]
        ZenviTixJob GetJobByRecID(string recID);
        [OperationContract]
        ZenviTixJob[] ListJobs();

        // recording management
        [OperationContract]
        ZenviTixRec[] QueryRecs(ZenviTixRecQuery query);
        [OperationContract]
        ZenviTixRec GetRecInfo(string recID);

        // request playback
        [OperationContract]
        ZenviTixPlayback CreatePlayback(string recID);
        [OperationContract]
        void ClosePlayback(string playID);

        // tagging
        [OperationContract]
        ZenviTixTag TagByJobID(string jobID, string category, string data);
        /// <summary>
        /// Unlike TagByJobID, the caller supplies the tag's timestamp here.
        /// </summary>
        [OperationContract]
        ZenviTixTag TagByRecID(string recID, string category, string data, DateTime timestampUtc);
        [OperationContract]
        ZenviTixTag[] QueryTags(ZenviTixTagQuery query);

        // signalling
        [OperationContract]
        void SignalEvent(string strEventDeviceID, string strEventType, ZenviTixParam[] eventParams);
        /// <summary>
        /// Because cookie is passed by ref, WCF sends it in the request and returns the server's
        /// value in the reply, which the caller passes into the next poll.
        /// </summary>
        [OperationContract]
        ZenviTixEvent[] PollEvents(ref string cookie);

        // archive recording management

        [OperationContract]
        ZenviTixProgress BeginArchive(ZenviTixArchiveRequest request);
        [OperationContract]
        ZenviTixExportInfo EndArchive(string progressID);

        // recording export

        [OperationContract]
        ZenviTixProgress BeginExport(ZenviTixExportRequest request);
        [OperationContract]
        ZenviTixProgress GetProgress(string progressID);
        [OperationContract]
        ZenviTixExportInfo EndExport(string progressID);
        [OperationContract]
        ZenviTixExportInfo CancelExport(string progressID);

        // delete recording
        [OperationContract]
        void DeleteExport(ZenviTixDeleteExportRequest request);
        [OperationContract]
        void Delete(string recID, bool force, bool archived);

        // partition management
        [OperationContract]
        void AddPartition(ZenviTixPartition partition);
        [OperationContract]
        void RemovePartition(string partitionID);
        [OperationContract]
        ZenviTixPartition[] ListPartitions();
        [OperationContract]
        ZenviTixPartition GetPartition(string partitionID);
    }
}
