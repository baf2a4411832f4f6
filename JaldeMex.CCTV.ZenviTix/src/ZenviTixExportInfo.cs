/*
 * Describes an export as a data contract: the file name, the HTTP port and path, the export
 * request and source recording, and the UTC start and end of the exported time.
 */
using System;
using System.Runtime.Serialization;

namespace JaldeMex.CCTV.ZenviTix
{
	/// <summary>
	/// Archive entry, stored in two parts inside an NVR. The details of this are never exposed to a client
	/// </summary>
	[DataContract]
	public class ZenviTixExportInfo
	{
		/// <summary>
		/// All seven members are required, so DataContractSerializer fails on data missing any of
		/// them.
		/// </summary>
		[DataMember(IsRequired=true)]
		public string			Filename
		{
			get { return m_filename;	}
			set { m_filename=value;	}
		}
		[DataMember(IsRequired=true)]
		public int			HttpPort
		{
			get { return m_httpPort;	}
			set { m_httpPort=value;	}
		}
		[DataMember(IsRequired=true)]
		public string			HttpPath
		{
			get { return m_httpPath;	}
			set { m_httpPath=value;	}
		}
		[DataMember(IsRequired=true)]
		public ZenviTixExportRequest Request
		{
			get { return m_request;	}
			set { m_request=value;	}
		}
		[DataMember(IsRequired=true)]
		public ZenviTixRec	Recording
		{
			get { return m_recording;	}
			set { m_recording=value;	}
		}
		/// <summary>
		/// The export bounds are stored as given, with no order check.
		/// </summary>
		[DataMember(IsRequired=true)]
		public DateTime	ExportStartUtc
		{
			get { return m_exportStartUtc;	}
			set { m_exportStartUtc=value;	}
		}
		[DataMember(IsRequired=true)]
		public DateTime	ExportEndUtc
		{
			get { return m_exportEndUtc;	}
			set { m_exportEndUtc=value;	}
		}

		string				m_filename;
		int				m_httpPort;
		string				m_httpPath;
		ZenviTixExportRequest		m_request;
		ZenviTixRec			m_recording;
		DateTime			m_exportStartUtc;
		DateTime			m_exportEndUtc;
	}
}
