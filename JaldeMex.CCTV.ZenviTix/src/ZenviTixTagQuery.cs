using System;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace JaldeMex.CCTV.ZenviTix
{
	[DataContract]
	public class ZenviTixTagQuery
	{
		[DataMember(IsRequired=false)]
		public string[]			RecIDs
		{
			get
			{
				// The getter never returns null, so callers can iterate without a null check.
				if(m_recIDs==null)
					return new string[0];
				return m_recIDs;
			}
			set
			{
				if(value==null)
				{
					m_recIDs=new string[0];
				}
				else
				{
					m_recIDs=value;
				}
			}
		}
		[DataMember(IsRequired=false)]
		public string			CategoryQuery
		{
			get { return m_category;	}
			set { m_category=value;	}
		}
		/// <summary>
		/// Range Start for the search. A tag will be matched if part of its lifespan is within the search range
		/// </summary>
		[DataMember(IsRequired=false)]
		public DateTime		RangeStartUtc
		{
			get { return m_startUtc; }
			set { m_startUtc=value; }
		}
		/// <summary>
		/// Range End for the search. A tag will be matched if part of its lifespan is within the search range
		/// </summary>
		[DataMember(IsRequired=false)]
		public DateTime		RangeEndUtc
		{
			get { return m_endUtc; }
			set { m_endUtc=value; }
		}

		public void CheckIsValid()
		{
			if(m_startUtc>m_endUtc)						throw new ArgumentException(Resources.ERR_Range_StartEndIncorrect);
			try
			{
				// CategoryQuery is optional: a null pattern is skipped, and any other pattern
				// that the Regex constructor rejects is reported as an invalid regex.
				if(m_category!=null)
					new Regex(m_category);
			}
			catch(Exception e)
			{
				throw new ArgumentException(Resources.ERR_RegexInvalid,e);
			}
			// The null check is still needed, because deserialization writes the field directly
			// and bypasses the setter.
			if(m_recIDs!=null)
			{
				foreach(string recID in m_recIDs)
				{
					if(string.IsNullOrEmpty(recID))	throw new ArgumentException(Resources.ERR_TagQuery_OneOrMoreInvalidRecIDs);
				}
			}
		}

		/// <summary>
		/// Helper function to check if SingleRec contains a single valid RecID
		/// </summary>
		public bool		IsSingleRec
		{
			get { return !string.IsNullOrEmpty(SingleRec); }
		}
		/// <summary>
		/// Optional single rec Helper that will parse the RecIDs and if one rec is found will return it. otherwise null
		/// </summary>
		public string			SingleRec
		{
			get
			{
				// This gives a value only when there is exactly one entry and it is non-empty. Two
				// or more IDs give null.
				if(m_recIDs!=null && m_recIDs.Length==1)
				{
					if(string.IsNullOrEmpty(m_recIDs[0]))
						return null;
					return m_recIDs[0];
				}
				return null;
			}
		}
		/// <summary>
		/// Helper that checks if a RecIDs array is present
		/// </summary>
		public bool		IsMultiRec
		{
			get { return m_recIDs!=null && m_recIDs.Length>0; }
		}

		string[]		m_recIDs;
		string			m_category;
		/// <summary>
		/// The defaults make the range unbounded when the client does not send it. Note that
		/// deserialization does not run field initializers.
		/// </summary>
		DateTime		m_startUtc= DateTime.MinValue;
		DateTime		m_endUtc = DateTime.MaxValue;

		[OnDeserializing]
		void OnDeserializing(StreamingContext context)
		{
			m_startUtc=DateTime.MinValue;
			m_endUtc=DateTime.MaxValue;
		}
	}
}
