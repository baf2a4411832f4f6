using System.Runtime.Serialization;

namespace JaldeMex.CCTV.ZenviTix
{
	/// <summary>
	/// Extends a Source object with NVR specific details. Indicates the enty information needed to playback a source
	/// This will include a recording object, and the playID that identifies the play context
	/// </summary>
	[DataContract]
	public class ZenviTixPlayback:ZenviTixSource
	{
		[DataMember(IsRequired=false)]
		public string			Context
		{
			get { return m_context;	}
			set { m_context=value;	}
		}
		/// <summary>
		/// Identifies the playback instance, when used in the client / server environment. an ID that connects a playback request with playback parameters - like start time transforms, speeds, scale etc.
		/// </summary>
		[DataMember(IsRequired=true)]
		public string			PlayID
		{
			get { return m_playID;		}
			set { m_playID=value;		}
		}
		/// <summary>
		/// Recording to be played back
		/// </summary>
		[DataMember(IsRequired=true)]
		public ZenviTixRec	Recording
		{
			get { return m_recording;	}
			set { m_recording=value;	}
		}
		[DataMember(IsRequired=true)]
		public int				RtspPort
		{
			get { return m_rtspPort;	}
			set { m_rtspPort=value;	}
		}

		string				m_playID;
		ZenviTixRec			m_recording;
		int					m_rtspPort;
		string				m_context;
	}
}
