/*
 * Names a recording by RecID and a UTC time span inside it, with a check that the span is ordered
 * and the ID is present.
 */
using System;
using System.Runtime.Serialization;

namespace JaldeMex.CCTV.ZenviTix
{
	/// <summary>
	/// Identifies a period of time inside a recording
	/// </summary>
	[DataContract]
	public class ZenviTixSegment
	{
		[DataMember(IsRequired=true)]
		public string			RecID
		{
			get { return m_recID;	}
			set { m_recID=value;	}
		}
		[DataMember(IsRequired=true)]
		public DateTime		StartUtc
		{
			get { return m_startUtc;	}
			set { m_startUtc=value;		}
		}
		[DataMember(IsRequired=true)]
		public DateTime		EndUtc
		{
			get { return m_endUtc;		}
			set { m_endUtc=value;		}
		}

		public void CheckIsValid()
		{
			// Equal start and end pass, so a zero-length segment is valid; the range is tested
			// before the ID.
			if(m_startUtc>m_endUtc)				throw new ArgumentException(Resources.ERR_Range_StartEndIncorrect);
			if(string.IsNullOrEmpty(m_recID))	throw new ArgumentException(Resources.ERR_InvalidRecID);
		}

		string				m_recID;
		DateTime			m_startUtc;
		DateTime			m_endUtc;
	}
}
