using System;
using System.Xml.Serialization;

namespace JaldeMex.CCTV.NetDevice.ZenviTix {

    // XmlSerializer images of the recorder's data contracts (JaldeMex.CCTV.ZenviTix). The service reads the members of
    // a request in data-contract order (alphabetical), so the members of the types sent to it keep
    // that order; a value-type member the contract does not require is sent only when its
    // ...Specified flag is set. Reply types hold only the members read here.

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace=ZenviTixServer.DataNamespace)]
    public class ZenviTixInfo {
        public double ActiveDiskSpace { get; set; }
        public int ActiveJobs { get; set; }
        public int ActiveRecs { get; set; }
        public double ArchiveDiskSpace { get; set; }
        public double DiskRead { get; set; }
        public double DiskWrite { get; set; }
        public double ExportSpace { get; set; }
        public double NetInput { get; set; }
        public double NetOutput { get; set; }
        public int Playbacks { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public string Product { get; set; }
        public int TotalRecs { get; set; }
        public double Uptime { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace=ZenviTixServer.DataNamespace)]
    public class ZenviTixParam {
        [XmlElementAttribute(IsNullable=true)]
        public string Name { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public string Value { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace=ZenviTixServer.DataNamespace)]
    public class ZenviTixSource {
        [XmlArrayAttribute(IsNullable=true)]
        public ZenviTixParam[] Params { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public string SourceUserData { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public string Target { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace=ZenviTixServer.DataNamespace)]
    public class ZenviTixPlayback : ZenviTixSource {
        [XmlElementAttribute(IsNullable=true)]
        public string PlayID { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public ZenviTixRec Recording { get; set; }
        public int RtspPort { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [XmlTypeAttribute(TypeName="ZenviTixSchedule.Period", Namespace=ZenviTixServer.DataNamespace)]
    public class ZenviTixSchedulePeriod {
        public double DurationHours { get; set; }
        public double StartHourUtc { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace=ZenviTixServer.DataNamespace)]
    public class ZenviTixSchedule {
        public DateTime EndUtc { get; set; }
        public double LoopDuration { get; set; }
        [XmlIgnoreAttribute()]
        public bool LoopDurationSpecified { get; set; }
        [XmlArrayAttribute(IsNullable=true)]
        public ZenviTixSchedulePeriod[] Periods { get; set; }
        public DateTime StartUtc { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public string TimeZoneID { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [XmlTypeAttribute(TypeName="ZenviTixPartition.Mode", Namespace=ZenviTixServer.DataNamespace)]
    public enum ZenviTixPartitionMode {
        Overwrite,
        Protect,
        Archive,
        Default,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace=ZenviTixServer.DataNamespace)]
    public class ZenviTixPartition {
        [XmlElementAttribute(IsNullable=true)]
        public string Group { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public string Location { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public string Name { get; set; }
        public ZenviTixPartitionMode OperationMode { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public string PartitionID { get; set; }
        public decimal Size { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace=ZenviTixServer.DataNamespace)]
    public class ZenviTixJobSpec {
        public double BackupDuration { get; set; }
        [XmlIgnoreAttribute()]
        public bool BackupDurationSpecified { get; set; }
        public bool BackupOverwrite { get; set; }
        [XmlIgnoreAttribute()]
        public bool BackupOverwriteSpecified { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public string Context { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public string EventDeviceID { get; set; }
        [XmlArrayAttribute(IsNullable=true)]
        [XmlArrayItemAttribute(Namespace=ZenviTixServer.ArraysNamespace)]
        public string[] EventTypes { get; set; }
        public bool IsPersistent { get; set; }
        [XmlIgnoreAttribute()]
        public bool IsPersistentSpecified { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public string JobUserData { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public ZenviTixPartition Partition { get; set; }
        public double PostAlarmLength { get; set; }
        [XmlIgnoreAttribute()]
        public bool PostAlarmLengthSpecified { get; set; }
        public double PreAlarmLength { get; set; }
        [XmlIgnoreAttribute()]
        public bool PreAlarmLengthSpecified { get; set; }
        [XmlArrayAttribute(IsNullable=true)]
        [XmlArrayItemAttribute(Namespace=ZenviTixServer.ArraysNamespace)]
        public string[] RecordingBackupList { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public ZenviTixSchedule Schedule { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public ZenviTixSource Source { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace=ZenviTixServer.DataNamespace)]
    public class ZenviTixJob {
        [XmlElementAttribute(IsNullable=true)]
        public string BackupProgressID { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public string JobID { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public ZenviTixJobSpec JobSpec { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public string RecID { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace=ZenviTixServer.DataNamespace)]
    public class ZenviTixRec {
        public DateTime EndUtc { get; set; }
        public bool IsArchived { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public string JobID { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public string JobUserData { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public string RecID { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public string SourceUserData { get; set; }
        public DateTime StartUtc { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace=ZenviTixServer.DataNamespace)]
    public class ZenviTixRecQuery {
        public DateTime EndUtc { get; set; }
        [XmlIgnoreAttribute()]
        public bool EndUtcSpecified { get; set; }
        public DateTime StartUtc { get; set; }
        [XmlIgnoreAttribute()]
        public bool StartUtcSpecified { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public string UserDataQuery { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace=ZenviTixServer.DataNamespace)]
    public class ZenviTixTagQuery {
        [XmlElementAttribute(IsNullable=true)]
        public string CategoryQuery { get; set; }
        public DateTime RangeEndUtc { get; set; }
        [XmlIgnoreAttribute()]
        public bool RangeEndUtcSpecified { get; set; }
        public DateTime RangeStartUtc { get; set; }
        [XmlIgnoreAttribute()]
        public bool RangeStartUtcSpecified { get; set; }
        [XmlArrayAttribute(IsNullable=true)]
        [XmlArrayItemAttribute(Namespace=ZenviTixServer.ArraysNamespace)]
        public string[] RecIDs { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace=ZenviTixServer.DataNamespace)]
    public class ZenviTixTagDataBase {
        public float TagDataVersion { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace=ZenviTixServer.DataNamespace)]
    public class ZenviTixTagEventInfo : ZenviTixTagDataBase {
        [XmlArrayAttribute(IsNullable=true)]
        public ZenviTixParam[] EventParameters { get; set; }
        public DateTime EventTime { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public string EventType { get; set; }
        public long PostAlarmLength { get; set; }
        public long PreAlarmLength { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace=ZenviTixServer.DataNamespace)]
    public class ZenviTixTagGapInfo : ZenviTixTagDataBase {
        public DateTime GapEndTime { get; set; }
        public DateTime GapStartTime { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace=ZenviTixServer.DataNamespace)]
    public class ZenviTixTag {
        [XmlElementAttribute(IsNullable=true)]
        public string Category { get; set; }
        public DateTime CreatedUtc { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public string Data { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public ZenviTixTagEventInfo EventTagInfo { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public ZenviTixTagGapInfo GapTagInfo { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public ZenviTixRec Recording { get; set; }
        public DateTime TimestampUtc { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace=ZenviTixServer.DataNamespace)]
    public class ZenviTixEvent {
        [XmlElementAttribute(IsNullable=true)]
        public string EventID { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public string EventType { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public string Location { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public string Source { get; set; }
        public DateTime UtcTimestamp { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace=ZenviTixServer.DataNamespace)]
    public class ZenviTixProgress {
        public bool IsComplete { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public string ProgressID { get; set; }
        public double Value { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace=ZenviTixServer.DataNamespace)]
    public class ZenviTixSegment {
        public DateTime EndUtc { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public string RecID { get; set; }
        public DateTime StartUtc { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace=ZenviTixServer.DataNamespace)]
    public enum ZenviTixExportType {
        Native,
        Mp4,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace=ZenviTixServer.DataNamespace)]
    public class ZenviTixExportRequest {
        public ZenviTixExportType ExportType { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public ZenviTixSegment Segment { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace=ZenviTixServer.DataNamespace)]
    public class ZenviTixExportInfo {
        public DateTime ExportEndUtc { get; set; }
        public DateTime ExportStartUtc { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public string Filename { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public string HttpPath { get; set; }
        public int HttpPort { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public ZenviTixRec Recording { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace=ZenviTixServer.DataNamespace)]
    public class ZenviTixDeleteExportRequest {
        [XmlElementAttribute(IsNullable=true)]
        public string ExportName { get; set; }
        [XmlElementAttribute(IsNullable=true)]
        public ZenviTixPartition ExportPartition { get; set; }
    }
}
