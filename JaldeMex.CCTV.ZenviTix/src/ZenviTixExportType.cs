/*
 * Declares a serializable export format enum and a callback taking a job and recording properties.
 */
using System.Runtime.Serialization;

namespace JaldeMex.CCTV.ZenviTix
{
    [DataContract]
    public enum ZenviTixExportType
    {
        [EnumMember]
        Native = 0,
        [EnumMember]
        Mp4 = 1,
    }

    public delegate void UpdateJobProperties(ZenviTixJob job, NamedValueList recProps);
}
