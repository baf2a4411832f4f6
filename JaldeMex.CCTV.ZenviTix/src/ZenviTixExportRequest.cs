using System;
using System.Runtime.Serialization;

namespace JaldeMex.CCTV.ZenviTix
{
	/// <summary>
	/// Request to export data from a rec, within a time range non-nvr storage
	/// </summary>
	[DataContract]
	public class ZenviTixExportRequest
	{
		[DataMember(IsRequired=true)]
		public ZenviTixSegment		Segment
		{
			get { return m_segment;	}
			set { m_segment=value;	}
		}
		/// <summary>
		/// If set then indicates a possible name to the request
		/// </summary>
		[DataMember(IsRequired=false)]
		public string			ExportName
		{
			get { return m_strExportName; }
			set { m_strExportName=value; }
		}
		/// <summary>
		/// Specifies the export type, e.g. can export as a window avi or EXE
		/// </summary>
		[DataMember(IsRequired=true)]
		public ZenviTixExportType	ExportType
		{
			get { return m_exportType;	}
			set { m_exportType=value;	}
		}
		/// <summary>
		/// Name of the export partition.
		/// </summary>
		[DataMember(IsRequired=false)]
		public ZenviTixPartition ExportPartition
		{
			get { return m_exportPartition;	}
			set { m_exportPartition=value;	}
		}
		/// <summary>
		/// A client controlled field that will be embed into all progress objects and / or events related to this specific request
		/// It is meant only for internal use by the client
		/// </summary>
		public string			ProgressID
		{
			get { return m_progressID;	}
			set { m_progressID=value;	}
		}
		/// <summary>
		/// If set to true, this will avoid the use of the E$ arrival queue, and will allow the use of non-local storage (remote partion, or cyberlink local partition)
		/// </summary>
		public bool			ArchiveStore
		{
			get { return m_fArchive; }
			set { m_fArchive=value; }
		}

		/// <summary>
		/// Validity check on the values hold within this. throws exception if not valid
		/// </summary>
		public void CheckIsValid()
		{
			// This rejects numeric values outside the enum, which deserialization alone does not
			// stop.
			if(!Enum.IsDefined(typeof(ZenviTixExportType),m_exportType))
				throw new ArgumentException(Resources.ERR_Export_UnknownType,"ExportType");
			if(m_segment==null)
				throw new ArgumentException(Resources.ERR_Export_NoSegment,"Segment");
			// Segment rules (range order and a non-empty RecID) apply to every export request.
			m_segment.CheckIsValid();
		}

		ZenviTixSegment		m_segment;
		ZenviTixExportType	m_exportType;
		string				m_progressID;
		ZenviTixPartition m_exportPartition;
		string					m_strExportName;
		bool					m_fArchive;
	}
}
