using System;

namespace JaldeMex.CCTV.NetDevice.RapidRecog
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3053")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.datacontract.org/2004/07/JaldeMex.CCTV.RapidRecog")]
    public class RapidRecogJobSpec
    {

        private string contextField;

        private bool isPersistentField;

        private bool isPersistentFieldSpecified;

        private string jobUserDataField;

        private string nameField;

        private RapidRecogParam[] paramsField;

        private RapidRecogSchedule scheduleField;

        private RapidRecogSource sourceField;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string Context
        {
            get
            {
                return this.contextField;
            }
            set
            {
                this.contextField = value;
            }
        }

        public bool IsPersistent
        {
            get
            {
                return this.isPersistentField;
            }
            set
            {
                this.isPersistentField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsPersistentSpecified
        {
            get
            {
                return this.isPersistentFieldSpecified;
            }
            set
            {
                this.isPersistentFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string JobUserData
        {
            get
            {
                return this.jobUserDataField;
            }
            set
            {
                this.jobUserDataField = value;
            }
        }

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

        [System.Xml.Serialization.XmlArrayAttribute(IsNullable = true)]
        public RapidRecogParam[] Params
        {
            get
            {
                return this.paramsField;
            }
            set
            {
                this.paramsField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public RapidRecogSchedule Schedule
        {
            get
            {
                return this.scheduleField;
            }
            set
            {
                this.scheduleField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public RapidRecogSource Source
        {
            get
            {
                return this.sourceField;
            }
            set
            {
                this.sourceField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3053")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.datacontract.org/2004/07/JaldeMex.CCTV.RapidRecog")]
    public class RapidRecogSchedule
    {

        private System.DateTime endUtcField;

        private double loopDurationField;

        private bool loopDurationFieldSpecified;

        private RapidRecogSchedulePeriod[] periodsField;

        private System.DateTime startUtcField;

        private string timeZoneIDField;

        public System.DateTime EndUtc
        {
            get
            {
                return this.endUtcField;
            }
            set
            {
                this.endUtcField = value;
            }
        }

        public double LoopDuration
        {
            get
            {
                return this.loopDurationField;
            }
            set
            {
                this.loopDurationField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LoopDurationSpecified
        {
            get
            {
                return this.loopDurationFieldSpecified;
            }
            set
            {
                this.loopDurationFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlArrayAttribute(IsNullable = true)]
        public RapidRecogSchedulePeriod[] Periods
        {
            get
            {
                return this.periodsField;
            }
            set
            {
                this.periodsField = value;
            }
        }

        public System.DateTime StartUtc
        {
            get
            {
                return this.startUtcField;
            }
            set
            {
                this.startUtcField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string TimeZoneID
        {
            get
            {
                return this.timeZoneIDField;
            }
            set
            {
                this.timeZoneIDField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3053")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "RapidRecogSchedule.Period", Namespace = "http://schemas.datacontract.org/2004/07/JaldeMex.CCTV.RapidRecog")]
    public class RapidRecogSchedulePeriod
    {

        private double durationHoursField;

        private double startHourUtcField;

        public double DurationHours
        {
            get
            {
                return this.durationHoursField;
            }
            set
            {
                this.durationHoursField = value;
            }
        }

        public double StartHourUtc
        {
            get
            {
                return this.startHourUtcField;
            }
            set
            {
                this.startHourUtcField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3053")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.datacontract.org/2004/07/JaldeMex.CCTV.RapidRecog")]
    public class RapidRecogSource
    {

        private RapidRecogParam[] paramsField;

        private string sourceUserDataField;

        private string targetField;

        [System.Xml.Serialization.XmlArrayAttribute(IsNullable = true)]
        public RapidRecogParam[] Params
        {
            get
            {
                return this.paramsField;
            }
            set
            {
                this.paramsField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string SourceUserData
        {
            get
            {
                return this.sourceUserDataField;
            }
            set
            {
                this.sourceUserDataField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string Target
        {
            get
            {
                return this.targetField;
            }
            set
            {
                this.targetField = value;
            }
        }
    }
}
