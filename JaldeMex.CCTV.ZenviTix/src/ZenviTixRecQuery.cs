using System;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace JaldeMex.CCTV.ZenviTix
{
	[DataContract]
	public class ZenviTixRecQuery
	{
		/// <summary>
		/// An optional regex match against the userdata. If provided then query will only return results that MATCH the userdata
		/// </summary>
		[DataMember(IsRequired=false)]
		public string			UserDataQuery
		{
			get { return m_userDataQuery;	}
			set { m_userDataQuery=value;	}
		}
		/// <summary>
		/// Controls if the query should be based around job IDs or the properties of the Recording
		/// </summary>
		[DataMember(IsRequired=false)]
		public bool				IsJobBasedQuery
		{
			get { return m_isJobBasedQuery;	}
			set { m_isJobBasedQuery=value;	}
		}
		/// <summary>
		/// Range start
		/// </summary>
		[DataMember(IsRequired=false)]
		public DateTime		StartUtc
		{
			get { return m_startUtc;	}
			set { m_startUtc=value;	}
		}
		/// <summary>
		/// Range End
		/// </summary>
		[DataMember(IsRequired=false)]
		public DateTime		EndUtc
		{
			get { return m_endUtc;		}
			set { m_endUtc=value;		}
		}
		/// <summary>
		/// If true the query will reject any recordings which are still marked as active. e.g. scheduled recordings still recording now
		/// </summary>
		[DataMember(IsRequired=false)]
		public bool		ExcludeActiveRecs
		{
			get { return m_excludeActive;	}
			set { m_excludeActive=value;	}
		}
		/// <summary>
		/// If true exclude any recordings that are already finished.
		/// If IsJobs==true then seek to find any recordings that are currently associated with a the job id, but which are no longer considered active
		/// Complete jobs are jobs that have a completion event in them. e.g archive, export
		/// </summary>
		[DataMember(IsRequired=false)]
		public bool		ExcludeFinishedRecs
		{
			get { return m_excludeFinished;	}
			set { m_excludeFinished=value;	}
		}
		/// <summary>
		/// If true exclude any recordings that have already been archived. Only makes sense in the context of ExcludeActive==false && IsJobBased==false
		/// This allows the query to find recordings that have been closed (ExcludeActive==false), and haven't been previously archived
		/// </summary>
		[DataMember(IsRequired=false)]
		public bool		ExcludeArchivedRecs
		{
			get { return m_excludeArchived;	}
			set { m_excludeArchived=value;	}
		}
		/// <summary>
		/// Counter of above. Return scheduled items or items that have an BeginArchive event with no following EndArchive event in the job found via JobID
		/// </summary>
		[DataMember(IsRequired=false)]
		public bool		ExcludeNonArchivedRecs
		{
			get { return m_excludeNonArchived;	}
			set { m_excludeNonArchived=value;	}
		}
		[DataMember(IsRequired=false)]
		public string JobID
		{
			get { return m_jobId;	}
			set { m_jobId=value;	}
		}

		/// <summary>
		/// Is this query requesting a regex query on userdata
		/// </summary>
		public bool IsUserDataQuery
		{
			get { return !string.IsNullOrEmpty(UserDataQuery);	}
		}

		/// <summary>
		/// Validity check on the values hold within this. throws exception if not valid
		/// </summary>
		public void CheckIsValid()
		{
			// Both bounds default to DateTime.MinValue when not sent, so an empty range passes.
			if(m_startUtc>m_endUtc)
				throw new ArgumentException(Resources.ERR_Range_StartEndIncorrect);	// range issue
			// The regex is only compiled when UserDataQuery is non-empty; a null or empty value
			// skips the userdata filter.
			if(IsUserDataQuery)
			{
				// validate the regex
				try
				{
					// The instance is built only so that a bad pattern throws here rather than
					// later in the query.
					new Regex(m_userDataQuery);
				}
				catch(Exception e)
				{
					// Any parse failure is rewrapped as an ArgumentException, with the original
					// kept as the inner exception.
					throw new ArgumentException(Resources.ERR_RegexInvalid,e);	// invalid regex
				}
			}
		}

		string				m_userDataQuery;
		bool				m_isJobBasedQuery;
		DateTime			m_startUtc;
		DateTime			m_endUtc;
		bool				m_excludeActive;
		bool				m_excludeFinished;
		bool				m_excludeArchived;
		bool				m_excludeNonArchived;
		string				m_jobId;
	}
}
