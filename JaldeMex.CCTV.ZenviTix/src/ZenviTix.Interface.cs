using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using Galvoza.Core.Data;
using JaldeMex.CCTV;
using System.Reflection;
using System.Security.Permissions;
using System.Globalization;

namespace JaldeMex.CCTV.ZenviTix
{
	[DataContract]
	public class ZenviTixPartition
	{
		#region class_ZenviTixPartition - Major user-interface

		/// <summary>
		/// Default duration (1 hour) of each recording chunk.
		/// </summary>
		public const double DEFAULT_CHUNK_DURATION = 1.0f; // chunk duration in hours
		/// <summary>
		/// Minimum storage size (10 MB) required of each recording chunk.
		/// </summary>
		public const double MIN_CHUNK_SIZE_BYTES = 10485760;
		/// <summary>
		/// Assumption of total loop time.
		/// </summary>
		public const double DEFAULT_LOOP_TIME_HRS = 24.0f;   // default loop time of 24 hours

		/// <summary>
		/// Enumeration for job modes.  This could describe how jobs operate
		/// when they run into FULL disk.
		/// </summary>
		public enum Mode
		{
			/// <summary>
			/// Overwrite earlier data if disk space is exceeded.
			/// </summary>
			Overwrite,

			/// <summary>
			/// Never overwrite data.  This means NVR stops.
			/// </summary>
			Protect,

			/// <summary>
			/// Just archive this partition.
			/// </summary>
			Archive,

			/// <summary>
			/// Default mode of a partition.
			/// </summary>
			Default

		}

		// Constructors
		//---------------------------------------------
		// 1. Null constructor - Required for WCF serialization
		// 2. Data-injection constructor constructor

		/// <summary>
		/// Null constructor - Required for WCF serialization
		/// </summary>
		public ZenviTixPartition() { }

		/// <summary>
		/// Data-injection constructor constructor
		/// </summary>
		/// <param name="id">partition ID</param>
		/// <param name="name">partition name</param>
		/// <param name="loc">partition path</param>
		/// <param name="mode">operational mode</param>
		/// <param name="size">total partition size (MB)</param>
		/// <param name="group">partition group memberships.</param>
		public ZenviTixPartition(
			string id,
			string name,
			string loc,
			Mode mode,
			decimal size,
			string group )
		{
			m_partID = id;
			m_name = name;
			m_location = loc;
			m_mode = mode;
			m_size = size;	// total space in MB
			m_group = group;
		}

		/// <summary>
		/// Stable identifier for the partition.
		/// This MUST be a string that is serialized
		/// identically to .Net GUID's because we may change how GUID's are
		/// represented internally here, but we should continue
		/// to spit out GUID's to serialized XML in identical fashion.
		/// </summary>
		[DataMember( IsRequired = true )]
		public string PartitionID
		{
			get
			{
				return m_partID;
			}
			set
			{
				m_partID = value;
			}
		}

		/// <summary>
		/// Name of the partition.
		/// </summary>
		[DataMember( IsRequired = true )]
		public string Name
		{
			get
			{
				return m_name;
			}
			set
			{
				m_name = value;
			}
		}

		/// <summary>
		/// Partition group.  A comma seperated list of strings for which
		/// the partition belongs.
		/// </summary>
		[DataMember( IsRequired = true )]
		public string Group
		{
			get
			{
				return m_group;
			}
			set
			{
				m_group = value;
			}
		}

		/// <summary>
		/// Drive letter or mount point for the partition
		/// </summary>
		[DataMember( IsRequired = true )]
		public string Location
		{
			get
			{
				return m_location;
			}
			set
			{
				m_location = value;
			}
		}

		/// <summary>
		/// Operation mode.
		/// </summary>
		[DataMember( IsRequired = true )]
		public Mode OperationMode
		{
			get
			{
				return m_mode;
			}
			set
			{
				m_mode = value;
			}
		}

		/// <summary>
		/// Partition size.  Note that is is expressed in Megabytes.
		/// </summary>
		[DataMember( IsRequired = true )]
		public decimal Size
		{
			get
			{
				return m_size;
			}
			set
			{
				m_size = value;
			}
		}

		/// <summary>
		/// Available storage space in bytes.
		/// </summary>
		private decimal RemainingSpace
		{
			get
			{
				return (Size * 1024 * 1024 - GetFolderSize() );
			}
		}
        #endregion

		#region data_members_for_ZenviTixPartition

		/// <summary>
		/// Available properties for ZenviTixPartition
		/// </summary>
		private string m_partID = Guid.NewGuid().ToString( "N" );
		private string m_name;
		private string m_group;
		private string m_location;
		private Mode m_mode;
		private decimal m_size;	// space in MB

		/// <summary>
		/// These are jobs actively writing to this partition.
		/// </summary>
		private Dictionary<string, ZenviTixJob> m_jobs = new Dictionary<string, ZenviTixJob>();
		private UpdateJobProperties m_updateJob = null;
		#endregion

		#region class_ZenviTixPartition - private_methods

		/// <summary>
		/// Returns the size of a file folder.
		/// </summary>
		/// <returns>Folder size in bytes.</returns>
		private Int64 GetFolderSize()
		{
			Int64 FolderSize = 0;
			DirectoryInfo dif;
			FileInfo[] fil;
			try
			{
				// This writes the trailing separator back into Location, so the stored and
				// serialized path changes the first time the size is read.
				if ( !Location.EndsWith( Path.DirectorySeparatorChar.ToString() ) )
					Location += Path.DirectorySeparatorChar;
				dif = new DirectoryInfo( Location );
				fil = dif.GetFiles();
				foreach ( FileInfo fi in fil )
				{
					FolderSize += fi.Length;
				}
			}
			catch { }
			return FolderSize;
		}

		/// <summary>
		/// Sums loop hours over a snapshot taken under the lock, so AddJob or RemoveJob cannot
		/// change the collection during the loop. A job that is not looped counts as
		/// DEFAULT_LOOP_TIME_HRS (24 h).
		/// </summary>
		private double GetTotalLoopHours()
		{
			ZenviTixJob[] jobs = null;
			lock ( m_jobs )
				jobs = m_jobs.Values.ToArray();

			double totalHours = 0.0;
			foreach ( ZenviTixJob job in jobs )
			{
				if(job.JobSpec.IsLoopedJob)
					totalHours += job.JobSpec.Schedule.LoopDuration;
				else
					totalHours += DEFAULT_LOOP_TIME_HRS;
			}
			return totalHours;
		}

		/// <summary>
		/// With no callback registered, the update is silently dropped.
		/// </summary>
		private void UpdateJob(ZenviTixJob job, NamedValueList recProps)
		{
			if ( m_updateJob != null )
			{
				m_updateJob( job, recProps );
			}
		}

		/// <summary>
		/// Splits one job's byte allocation into chunks of DEFAULT_CHUNK_DURATION hours, plus one
		/// extra chunk. For example, a 24-hour loop gives 25 chunks, and 1 GB (1073741824 bytes)
		/// gives chunks of about 42.9 MB. "recChunkCount" is added only when the 10 MB floor
		/// applies. Otherwise only "recChunkLength" is added.
		/// </summary>
		private void SetLoopedProperties( double nJobAllocationBytes, double nLoopTime, NamedValueList recProps )
		{
			int nTotalChunks = ( int )( nLoopTime / DEFAULT_CHUNK_DURATION );
			nTotalChunks += 1;

			// The cast truncates the fraction of a byte. If the allocation is 0 or negative, the
			// value falls under the floor and is raised to 10 MB.
			UInt64 nStandardChunkSizeBytes = (UInt64)( nJobAllocationBytes / nTotalChunks );
			// Below 10 MB the chunk size is fixed at 10 MB and the count is derived from the
			// allocation instead. For example, 100 MB over a 24-hour loop gives 25 chunks of 4 MB,
			// so this becomes 10 chunks of 10 MB.
			if ( nStandardChunkSizeBytes < MIN_CHUNK_SIZE_BYTES )
			{
				nStandardChunkSizeBytes = (UInt64)MIN_CHUNK_SIZE_BYTES; // 10MB
				nTotalChunks = (int)( nJobAllocationBytes / nStandardChunkSizeBytes );
				// An allocation smaller than one 10 MB chunk still gets a single chunk, so the
				// count is never zero.
				if ( nTotalChunks <= 0 )
					nTotalChunks = 1;
				recProps.Add( "recChunkCount", nTotalChunks );
			}
			recProps.Add( "recChunkLength", nStandardChunkSizeBytes );
		}
		#endregion

		#region class_ZenviTixPartition - public_methods

		/// <summary>
		/// Only one callback is kept. A later registration replaces the earlier one, and passing
		/// null turns updates off.
		/// </summary>
		public void RegisterUpdateMethod( UpdateJobProperties method )
		{
			m_updateJob = method;
		}

		/// <summary>
		/// Jobs are keyed by JobID, so adding a job with an existing ID replaces the earlier entry.
		/// </summary>
		public void AddJob( ZenviTixJob job )
		{
			lock ( m_jobs )
			{
				m_jobs[job.JobID] = job;
			}
		}

		/// <summary>
		/// Removing a job that is not registered does nothing.
		/// </summary>
		public void RemoveJob( ZenviTixJob job )
		{
			lock ( m_jobs )
			{
				m_jobs.Remove( job.JobID );
			}
		}

		public ZenviTixJob[] ListJobs()
		{
			ZenviTixJob[] jobs = null;
			lock ( m_jobs )
			{
				jobs = m_jobs.Values.ToArray();
			}
			return jobs;
		}

		/// <summary>
		/// Returns true when a protected partition has no space left.
		/// </summary>
		/// <returns></returns>
		public bool InBreich()
		{
			if ( OperationMode != Mode.Protect )
				return false;

			if ( RemainingSpace > 0 )
				return false;

			return true;
		}

		/// <summary>
		/// True when a Protect partition has less than a tenth of its size left. For example, on a
		/// 1000 MB partition that means under 100 MB remaining. Other modes always return false.
		/// </summary>
		public bool NearlyFull()
		{
			if ( OperationMode != Mode.Protect )
				return false;

			if ( RemainingSpace < ( Size * 1024 * 1024 / 10 ) )
				return true;

			return false;
		}

		/// <summary>
		/// Shares the whole partition size among its jobs in proportion to each job's loop hours.
		/// Only Overwrite partitions are sized this way. For example, jobs of 24 h and 12 h on a
		/// 1000 MB partition get about 667 MB and 333 MB.
		/// </summary>
		public void UpdatePartitionLoopProperties()
		{
			if ( OperationMode != Mode.Overwrite )
				return;
			// The total loop hours and the job list are each read from their own snapshot of
			// m_jobs. With no jobs, the loop body never runs, so the division by a zero total is
			// never reached.
			double totalLoop = GetTotalLoopHours();
			var jobs = ListJobs();

			NamedValueList recProps = new NamedValueList();
			for ( int i = 0; i < jobs.Length; i++ )
			{
				var job = jobs[i];
				// Must use the same rule as GetTotalLoopHours. Otherwise the shares would no
				// longer sum to the whole partition.
				double jobLoop = job.JobSpec.IsLoopedJob? job.JobSpec.Schedule.LoopDuration : DEFAULT_LOOP_TIME_HRS;
				double fLoopingJobPercentage = jobLoop / totalLoop;
				double jobAllocatedSpace = fLoopingJobPercentage * ( double )( Size * 1024 * 1024 );

				SetLoopedProperties( jobAllocatedSpace, jobLoop, recProps );
				UpdateJob(job, recProps);
				// recProps is reused for every job, so it is emptied after each update to keep one
				// job's values out of the next.
				recProps.Clear();
			}
		}
		#endregion
		#region class_ZenviTixPartition - non_public_methods

		/// <summary>
		/// Adds chunk settings for a single job. A positive loop on an Overwrite partition gives
		/// loop/1h + 1 chunks. A zero loop on an Overwrite or Default partition is treated as 24 h,
		/// giving 25 chunks. A negative loop, or any other mode, adds no count. "recChunkSpan" is
		/// always added.
		/// </summary>
		public void SetPartitionJobProps( double nLoop, NamedValueList recProps )
		{
			// If this job is part of an Overwrite partition and is of looped type, identify how many
			// chunks it has.
			if ( ( nLoop > 0.0 ) && ( OperationMode == Mode.Overwrite ) )
			{
				int nTotalChunks = ( int )( nLoop / DEFAULT_CHUNK_DURATION );
				nTotalChunks += 1;
				recProps.Add( "recChunkCount", nTotalChunks );
			}
			else if ( ( OperationMode == Mode.Overwrite || OperationMode == Mode.Default ) && ( nLoop == 0 ) )
			{
				nLoop = DEFAULT_LOOP_TIME_HRS;	// assume 24 hrs if loop is unspecified.
				int nTotalChunks = ( int )( nLoop / DEFAULT_CHUNK_DURATION );
				nTotalChunks += 1;
				recProps.Add( "recChunkCount", nTotalChunks );
			}

			recProps.Add( "recChunkSpan", TimeSpan.FromHours( DEFAULT_CHUNK_DURATION ) );
		}

		#endregion
	}

	[DataContract]
	public class ZenviTixTagDataBase
	{
		#region data_members_of_ZenviTixTagDataBase_class

		/// <summary>
		/// Format version of the tag.
		/// </summary>
		private float m_nVersion = 1.0f;
		private Type m_typeDerived = null;
		#endregion
		#region constructors_of_ZenviTixTagDataBase_class

		/// <summary>
		/// Null constructor.
		/// </summary>
		public ZenviTixTagDataBase()
		{
		}

		/// <summary>
		/// Derived tag classes pass their own type here so DerivedType can report it. A base tag
		/// built with the default constructor reports null.
		/// </summary>
		public ZenviTixTagDataBase( Type objDerived )
		{
			m_typeDerived = objDerived;
		}
		#endregion

		#region properties_of_ZenviTixTagDataBase_class
		/// <summary>
		/// Format version of the tag.
		/// </summary>
		[XmlElement(ElementName="TagFormatVersion")]
		[DataMember( IsRequired = true )]
		public float TagDataVersion
		{
			get
			{
				return m_nVersion;
			}
			set
			{
				m_nVersion = value;
			}
		}

		/// <summary>
		/// Not serialized, so after deserialization DerivedType is set only by the constructor the
		/// serializer runs.
		/// </summary>
		[XmlIgnore ]
		public Type DerivedType
		{
			get
			{
				return m_typeDerived;
			}
		}
		#endregion
	}

	/// <summary>
	/// Describes attributes of an event tag in ZenviTix.
	/// </summary>
	[DataContract]
	public class ZenviTixTagEventInfo : ZenviTixTagDataBase
	{
		#region data_members_of_ZenviTixTagEventInfo_class

		private string m_strEventID;

		private DateTime m_eventTimeUTC;
		private Int64 m_nPreAlarmSize;
		private Int64 m_nPostAlarmSize;

		private List<ZenviTixParam> m_eventParams = new List<ZenviTixParam>();
		#endregion
		#region constructors_of_ZenviTixTagEventInfo_class

		/// <summary>
		/// Null constructor.
		/// </summary>
		public ZenviTixTagEventInfo()
			: base( typeof( ZenviTixTagEventInfo ) )
		{
		}
		#endregion

		#region properties_of_ZenviTixTagEventInfo_class
		[DataMember( IsRequired = true )]
		[XmlElement(ElementName="EventType")]
		public string EventType
		{
			get
			{
				return m_strEventID;
			}
			set
			{
				m_strEventID = value;
			}
		}
		/// <summary>
		/// Date/time that the tag was sent in UTC.
		/// </summary>
		[DataMember( IsRequired = true )]
		[XmlElement(ElementName="EventTimeUTC")]
		public DateTime EventTime
		{
			get
			{
				return m_eventTimeUTC;
			}
			set
			{
				m_eventTimeUTC = value;
			}
		}

		/// <summary>
		/// Duration of the pre-alarm portion of the recording in seconds.
		/// </summary>
		[DataMember( IsRequired = true )]
		[XmlElement(ElementName="EventPreAlarmLength")]
		public Int64 PreAlarmLength
		{
			get
			{
				return m_nPreAlarmSize;
			}
			set
			{
				m_nPreAlarmSize = value;
			}
		}
		/// <summary>
		/// Duration of the post-alarm portion of the recording in seconds.
		/// </summary>
		[DataMember( IsRequired = true )]
		[XmlElement(ElementName="EventPostAlarmLength")]
		public Int64 PostAlarmLength
		{
			get
			{
				return m_nPostAlarmSize;
			}
			set
			{
				m_nPostAlarmSize = value;
			}
		}


		/// <summary>
		/// Event-specific parameters.  These might be bits, triggers, counters - we don't
		/// define them here, but we give them a generic data structure for
		/// extensions.
		/// </summary>
		[XmlElement(ElementName="EventParameters")]
		[DataMember( IsRequired = false )]
		public List<ZenviTixParam> EventParameters
		{
			get
			{
				return m_eventParams;
			}
			set
			{
				m_eventParams = value;
			}
		}
		#endregion
	}

	/// <summary>
	/// Describes attributes of a gap tag in ZenviTix.
	/// </summary>
	[DataContract]
	public class ZenviTixTagGapInfo : ZenviTixTagDataBase
	{
		#region data_members_of_ZenviTixTagGapInfo_class

		private DateTime m_gapStartTimeUTC;
		private DateTime m_gapEndTimeUTC;
		#endregion
		#region constructors_of_ZenviTixTagGapInfo_class

		/// <summary>
		/// Null constructor.
		/// </summary>
		public ZenviTixTagGapInfo()
			: base( typeof( ZenviTixTagGapInfo ) )
		{
		}
		#endregion

		#region properties_of_ZenviTixTagEventInfo_class

		/// <summary>
		/// Start time of the gap period in UTC.
		/// </summary>
		[XmlElement(ElementName="GapStartTimeUTC")]
		[DataMember( IsRequired = true )]
		public DateTime GapStartTime
		{
			get
			{
				return m_gapStartTimeUTC;
			}
			set
			{
				m_gapStartTimeUTC = value;
			}
		}

		/// <summary>
		/// End time of the gap period in UTC.
		/// </summary>
		[XmlElement(ElementName="GapEndTimeUTC")]
		[DataMember( IsRequired = true )]
		public DateTime GapEndTime
		{
			get
			{
				return m_gapEndTimeUTC;
			}
			set
			{
				m_gapEndTimeUTC = value;
			}
		}
		#endregion
	}
}	// namespace JaldeMex.CCTV.ZenviTix

internal static class AssemblyVersion
{
	public static bool HasLocalMods
	{
		get
		{
			return false;
		}
	}

	public static DateTime VersionDate
	{
		get
		{
			return DateTime.ParseExact( "2009/08/27 09:17:12", "yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo );
		}
	}

	public static bool HasMixedVersions
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// True when either flag is set. Both currently return constants.
	/// </summary>
	public static bool IsTainted
	{
		get
		{
			return HasLocalMods || HasMixedVersions;
		}
	}

	public static string VersionString
	{
		get
		{
			return Version.ToString();
		}
	}

	/// <summary>
	/// Read from the assembly that contains this class.
	/// </summary>
	public static Version Version
	{
		get
		{
			return Assembly.GetExecutingAssembly().GetName().Version;
		}
	}
}

namespace JaldeMex.CCTV.ZenviTix
{
	[DataContract]
	public class ZenviTixArchiveRequest
	{
		private ZenviTixSegment m_segment;
		private ZenviTixPartition m_exportPartition;

		[DataMember( IsRequired = true )]
		public ZenviTixSegment Segment
		{
			get { return m_segment; }
			set { m_segment = value; }
		}

		[DataMember( IsRequired = false )]
		public ZenviTixPartition ExportPartition
		{
			get { return m_exportPartition; }
			set { m_exportPartition = value; }
		}

		/// <summary>
		/// A missing segment throws, with "Segment" as the parameter name. Otherwise validation is
		/// passed on to the segment. ExportPartition is optional and is not checked.
		/// </summary>
		public void CheckIsValid()
		{
			if ( m_segment == null )
			{
				throw new ArgumentException( Resources.ERR_Export_NoSegment, "Segment" );
			}
			m_segment.CheckIsValid();
		}
	}
}
// namespace JaldeMex.CCTV.ZenviTix

namespace JaldeMex.CCTV.ZenviTix
{
	/// <summary>
	/// A persistent description of a recording.
	/// </summary>
	/// <remarks>
	/// The job user data and source user data are string representations of
	/// a XML formated data.
	/// </remarks>
	[DataContract]
	public class ZenviTixRec
	{
		#region constructors

		public ZenviTixRec() { }


		#endregion

		#region properties_of_ZenviTixRec_class

		/// <summary>
		/// A number of chunks contained in this recording
		/// </summary>
		public int ChunkCount
		{
			get { return m_nChunkCount; }
			set { m_nChunkCount = value; }
		}

		/// <summary>
		/// A duration of a single data chunk of this recording
		/// </summary>
		public TimeSpan ChunkDuration
		{
			get { return m_nChunkDuration; }
			set { m_nChunkDuration = value; }
		}

		/// <summary>
		/// Approximate byte size of a single data chunk of this recording
		/// </summary>
		public long ChunkByteLen
		{
			get { return m_nChunkByteLen; }
			set { m_nChunkByteLen = value; }
		}

		[DataMember( IsRequired = false )]
		public string Context
		{
			get
			{
				return m_context;
			}
			set
			{
				m_context = value;
			}
		}

		[DataMember( IsRequired = true )]
		public string RecID
		{
			get
			{
				return m_recID;
			}
			set
			{
				m_recID = value;
			}
		}

		[DataMember( IsRequired = true )]
		public System.DateTime StartUtc
		{
			get
			{
				return m_startUtc;
			}
			set
			{
				m_startUtc = value;
			}
		}

		[DataMember( IsRequired = true )]
		public DateTime EndUtc
		{
			get
			{
				return m_endUtc;
			}
			set
			{
				m_endUtc = value;
			}
		}

		[DataMember( IsRequired = true )]
		public string JobUserData
		{
			get
			{
				return m_jobUserData;
			}
			set
			{
				m_jobUserData = value;
			}
		}

		[DataMember( IsRequired = true )]
		public string SourceUserData
		{
			get
			{
				return m_srcUserData;
			}
			set
			{
				m_srcUserData = value;
			}
		}

		[DataMember( IsRequired = true )]
		public string JobID
		{
			get
			{
				return m_jobID;
			}
			set
			{
				m_jobID = value;
			}
		}

		[DataMember( IsRequired = true )]
		public int? TimezoneID
		{
			get
			{
				return m_timezoneID;
			}
			set
			{
				m_timezoneID = value;
			}
		}

		[DataMember( IsRequired = true )]
		public bool IsArchived
		{
			get
			{
				return m_isArchived;
			}
			set
			{
				m_isArchived = value;
			}
		}

		[DataMember( IsRequired = true )]
		public bool IsActive
		{
			// An end time more than 10 years ahead marks a recording that is still open. The empty
			// setter lets the value be deserialized without being stored.
			get
			{
				return m_endUtc > DateTime.UtcNow.AddYears( 10 );
			}
			set
			{ }
		}
		#endregion

		#region data_members_of_ZenviTixRec_class
		private string m_recID;
		private System.DateTime m_startUtc;
		private DateTime m_endUtc;
		private String m_jobUserData;
		private string m_srcUserData;
		private string m_jobID;
		private bool m_isArchived = false;
		private int? m_timezoneID;
		private string m_context;
		private int m_nChunkCount;
		private TimeSpan m_nChunkDuration;
		private long m_nChunkByteLen;
		#endregion

	}
}

namespace JaldeMex.CCTV.ZenviTix
{
	/// <summary>
	/// Describes the meat of a ZenviTix job and its schedule.
	/// </summary>
	[DataContract]
	public class ZenviTixJobSpec
	{
		#region public_constants
		/// <summary>
		/// User data that identifies a backup job.
		/// </summary>
		internal const string BackupUserData = "BackupUserData";

		/// <summary>
		/// A two-year margin from the DateTime limits leaves room to add offsets or periods without
		/// overflowing. This value stands in for an end time when no schedule is set.
		/// </summary>
		public static readonly DateTime sm_maxDateTime = DateTime.MaxValue.ToUniversalTime().AddYears( -2 );
		public static readonly DateTime sm_minDateTime = DateTime.MinValue.ToUniversalTime().AddYears( 2 );

		#endregion

		#region public_properties
		/// <summary>
		/// Partition the job records to.
		/// </summary>
		[DataMember( IsRequired = false )]
		public ZenviTixPartition Partition
		{
			get
			{
				return m_partition;
			}
			set
			{
				m_partition = value;
			}
		}

		[DataMember( IsRequired = false )]
		public string Context
		{
			get
			{
				return m_context;
			}
			set
			{
				m_context = value;
			}
		}

		/// <summary>
		/// List of the recording IDs to be backed up.
		/// </summary>
		[DataMember( IsRequired = false )]
		public string[] RecordingBackupList
		{
			get
			{
				return m_aRecIDs;
			}
			set
			{
				m_aRecIDs = value;
			}
		}

		[DataMember( IsRequired = false )]
		public bool BackupOverwrite
		{
			get
			{
				return m_fOverwriteExisting;
			}
			set
			{
				m_fOverwriteExisting = value;
			}
		}

		[DataMember( IsRequired = false )]
		public double BackupDuration
		{
			get
			{
				return m_tsBackupDurationFromEnd;
			}
			set
			{
				m_tsBackupDurationFromEnd = value;
			}
		}

		[DataMember( IsRequired = false )]
		public string EventDeviceID
		{
			get
			{
				return m_strEventDeviceID;
			}
			set
			{
				m_strEventDeviceID = value;
			}
		}

		[DataMember( IsRequired = false )]
		public string[] EventTypes
		{
			get
			{
				return m_aEventTypes;
			}
			set
			{
				m_aEventTypes = value;
			}
		}

		[DataMember( IsRequired = false )]
		public double PreAlarmLength
		{
			get
			{
				return m_preAlarmLen;
			}
			set
			{
				m_preAlarmLen = value;
			}
		}

		/// <summary>
		/// Not a DataMember, so it is not carried across WCF. It is also excluded from XML
		/// serialization.
		/// </summary>
		[XmlIgnore]
		public DateTime PostAlarmRestartEndTime
		{
			get
			{
				return m_postRestartEndTime;
			}
			set
			{
				m_postRestartEndTime = value;
			}
		}

		[DataMember( IsRequired = false )]
		public double PostAlarmLength
		{
			get
			{
				return m_postAlarmLen;
			}
			set
			{
				m_postAlarmLen = value;
			}
		}

		/// <summary>
		/// Which recording source to start recording for this job.
		/// </summary>
		[DataMember( IsRequired = true )]
		public ZenviTixSource Source
		{
			get
			{
				return m_source;
			}
			set
			{
				m_source = value;
			}
		}

		/// <summary>
		/// Parameters of the job.  These are passed to the driver associated
		/// with the job's source.
		/// </summary>
		[DataMember( IsRequired = false )]
		public ZenviTixParam[] Params
		{
			get
			{
				return m_params;
			}
			set
			{
				m_params = value;
			}
		}

		/// <summary>
		/// User data for the job.  This is stuffed into the recording
		/// that is eventually produced by the job.
		/// </summary>
		[DataMember( IsRequired = false )]
		public string JobUserData
		{
			get
			{
				// Callers always get a string. A null value is returned as empty.
				if ( m_userData != null )
				{
					return m_userData;
				}
				return string.Empty;
			}
			set
			{
				m_userData = value;
			}
		}

		/// <summary>
		/// Schedule that governs recording start and end times, and
		/// with repeats describes pattern recording.
		/// </summary>
		[DataMember( IsRequired = false )]
		public ZenviTixSchedule Schedule
		{
			get
			{
				return m_schedule;
			}
			set
			{
				m_schedule = value;
			}
		}

		/// <summary>
		/// When true indicates that the job should be persisted.
		/// </summary>
		[DataMember( IsRequired = false )]
		public bool IsPersistent
		{
			get
			{
				return m_persistent;
			}
			set
			{
				m_persistent = value;
			}
		}

		/// <summary>
		/// When true indicates that the job schedule is simple (a duration
		/// starting and ending at specific times with no repeats).
		/// </summary>
		public bool IsSimpleJob
		{
			get
			{
				// If we don't have a schedule, we consider we're a simple job
				return ( m_schedule == null || m_schedule.IsSimpleSchedule ) && !IsEventJob;
			}
		}

		/// <summary>
		/// When true indicates that this job must start immediately.  This
		/// implies that is has a simple schedule.
		/// </summary>
		public bool IsImmediateJob
		{
			// m_utcNow is taken when the spec is constructed, so "immediate" is judged against
			// that moment, not the time of the call.
			get
			{
				return IsSimpleJob && StartUtc <= m_utcNow;
			}
		}

		public bool IsEventJob
		{
			// Any non-null EventDeviceID makes the job an event job, even an empty string, and an
			// event job is never simple.
			get { return EventDeviceID != null; }
		}

		public bool IsNvrBackupJob
		{
			// Relies on JobUserData returning an empty string rather than null.
			get { return JobUserData == BackupUserData; }
		}

		public bool IsLoopedJob
		{
			get { return m_schedule != null && m_schedule.IsLooped; }
		}

		/// <summary>
		/// Convenience value for the schedule's start time.  If not present,
		/// is the same as "now".
		/// </summary>
		public DateTime StartUtc
		{
			get
			{
				return ( m_schedule != null ) ? m_schedule.StartUtc : m_utcNow;
			}
		}

		/// <summary>
		/// Convenience value for the schedule's end time.  If not present,
		/// is the same as "max"
		/// </summary>
		public DateTime EndUtc
		{
			get
			{
				return ( m_schedule != null ) ? m_schedule.EndUtc : sm_maxDateTime;
			}
		}
		#endregion

		/// <summary>
		/// Throws an ArgumentException if the job spec is not
		/// valid.
		/// </summary>
		public void CheckIsValid()
		{
			// Must have a source
			if ( m_source == null )
			{
				throw new ArgumentException( Resources.ERR_Job_HasNoSource );
			}
			m_source.CheckIsValid();

			// Must specify valid params
			if ( m_params != null )
			{
				foreach ( ZenviTixParam param in m_params )
				{
					param.CheckIsValid();
				}
			}

			// If there's a schedule, it must also be valid
			if ( m_schedule != null )
			{
				m_schedule.CheckIsValid();
			}
		}

		#region data_members_of_ZenviTixJobSpec_class

		private DateTime m_utcNow = DateTime.UtcNow;
		private DateTime m_postRestartEndTime = DateTime.MinValue;
		#endregion

		/// <summary>
		/// Default constructor.
		/// </summary>
		public ZenviTixJobSpec()
		{}

		#region new_public_properties

		ZenviTixSource m_source = null;
		ZenviTixParam[] m_params = null;
		ZenviTixSchedule m_schedule = null;
		string m_userData = null;
		bool m_persistent = false;
		ZenviTixPartition m_partition = null;
		string m_context = null;
		string[] m_aRecIDs = null;
		bool m_fOverwriteExisting = false;
		double m_tsBackupDurationFromEnd = 0.0;
		double m_preAlarmLen = 0.0f;
		double m_postAlarmLen = 0.0f;
		string m_strEventDeviceID = null;
		string[] m_aEventTypes = null;
		#endregion
	}
}
namespace JaldeMex.CCTV.ZenviTix
{
	#region class_ZenviTixProgress
	[DataContract]
	public class ZenviTixProgress
	{
		public const double MaxValue = 1.0;
		public const double MinValue = 0.0;

		string m_progressID;
		double m_value;
		bool m_complete;

		/// <summary>
		/// Every new progress object gets its own ID, and its value starts at 0.
		/// </summary>
		public ZenviTixProgress()
		{
			m_progressID = Guid.NewGuid().ToString( "N" );
			m_value = 0.0;
		}
		[DataMember( IsRequired = true )]
		public string ProgressID
		{
			get
			{
				return m_progressID;
			}
			set
			{
				m_progressID = value;
			}
		}

		[DataMember( IsRequired = true )]
		public double Value
		{
			get
			{
				return m_value;
			}
			set
			{
				// The range is inclusive, 0.0 to 1.0. Values outside it throw, and the old value
				// is kept.
				if ( value < MinValue || value > MaxValue )
				{
					throw new ArgumentException( Resources.ERR_ProgressValueOutOfRange );
				}
				m_value = value;
			}
		}

		[DataMember( IsRequired = true )]
		public bool IsComplete
		{
			get
			{
				return m_complete;
			}
			set
			{
				m_complete = value;
			}
		}
	}
	#endregion
}

namespace JaldeMex.CCTV.ZenviTix
{
	#region class_ZenviTixInfo
	[DataContract]
	public class ZenviTixInfo
	{
		Version m_version;		// version of this software
		string m_product;			// product fourcc
		double m_uptimeHours;		// time since application started in Hours
		double m_utcOff;			// UTC offset in hours
		DateTime m_serverTime;	// UTC time on the server

		// Instance stats: summarizes aggregate loading and capacity measurements
		int m_activeRecs;		// total active Recordings
		int m_totalRecs;		// total number of Recordings
		int m_playbacks;		// total active playbacks.
		int m_activeJobs;		// total number of jobs being worked on right now
		double m_diskRead;		// aggregate bytes read per second by all jobs
		double m_diskWrite;		// aggregate bytes written per second by all jobs
		double m_netInput;		// aggregate bytes input per second by all jobs
		double m_netOutput;		// aggregate bytes output per second by all jobs
		double m_diskSpace;		// available disk space
		double m_archiveSpace;	// available archive space
		double m_exportSpace;	// available temp space for EXPORT

		#region constructors
		/// <summary>
		/// Server time and UTC offset are captured once, at construction. The offset uses the local
		/// time zone at that moment.
		/// </summary>
		public ZenviTixInfo()
		{
			m_serverTime = DateTime.UtcNow;
			TimeZone tz = TimeZone.CurrentTimeZone;
			TimeSpan span = tz.GetUtcOffset( m_serverTime.ToLocalTime() );
			m_utcOff = span.TotalHours;
		}
		#endregion

		#region data_members_of_ZenviTixInfo_class
		[DataMember]
		public Version Version
		{
			get
			{
				return m_version;
			}
			set
			{
				m_version = value;
			}
		}

		[DataMember]
		public string Product
		{
			get
			{
				return m_product;
			}
			set
			{
				m_product = value;
			}
		}

		[DataMember]
		public double Uptime
		{
			get
			{
				return m_uptimeHours;
			}
			set
			{
				m_uptimeHours = value;
			}
		}

		[DataMember]
		public double UtcOffset
		{
			get
			{
				return m_utcOff;
			}
			set
			{
				m_utcOff = value;
			}
		}

		[DataMember]
		public int ActiveRecs
		{
			get
			{
				return m_activeRecs;
			}
			set
			{
				m_activeRecs = value;
			}
		}

		[DataMember]
		public int TotalRecs
		{
			get
			{
				return m_totalRecs;
			}
			set
			{
				m_totalRecs = value;
			}
		}

		[DataMember]
		public int ActiveJobs
		{
			get
			{
				return m_activeJobs;
			}
			set
			{
				m_activeJobs = value;
			}
		}

		[DataMember]
		public int Playbacks
		{
			get
			{
				return m_playbacks;
			}
			set
			{
				m_playbacks = value;
			}
		}

		[DataMember]
		public double DiskRead
		{
			get
			{
				return m_diskRead;
			}
			set
			{
				m_diskRead = value;
			}
		}

		[DataMember]
		public double DiskWrite
		{
			get
			{
				return m_diskWrite;
			}
			set
			{
				m_diskWrite = value;
			}
		}

		[DataMember]
		public double NetInput
		{
			get
			{
				return m_netInput;
			}
			set
			{
				m_netInput = value;
			}
		}

		[DataMember]
		public double NetOutput
		{
			get
			{
				return m_netOutput;
			}
			set
			{
				m_netOutput = value;
			}
		}

		[DataMember]
		public double ActiveDiskSpace
		{
			get
			{
				return m_diskSpace;
			}
			set
			{
				m_diskSpace = value;
			}
		}

		[DataMember]
		public double ArchiveDiskSpace
		{
			get
			{
				return m_archiveSpace;
			}
			set
			{
				m_archiveSpace = value;
			}
		}

		[DataMember]
		public double ExportSpace
		{
			get
			{
				return m_exportSpace;
			}
			set
			{
				m_exportSpace = value;
			}
		}
		#endregion
	}
	#endregion
}


namespace JaldeMex.CCTV.ZenviTix
{
	/// <summary>
	/// Convience class to clarify method calls with lists of named values.
	/// </summary>
	public class NamedValueList : List< NamedValue >
	{
		/// <summary>
		/// Wraps each name and value pair in a NamedValue. Duplicate names are kept as separate
		/// entries.
		/// </summary>
		public void Add( string name, object value )
		{
			base.Add( new NamedValue( name, value ) );
		}
	}

	[DataContract]
	public class ZenviTixJob
	{
		public bool EnablePreAlarm
		{
			get
			{
				return m_fEnablePreAlarm;
			}
			set
			{
				m_fEnablePreAlarm = value;
			}
		}

		/// <summary>
		/// Recording that is associated with the job.
		/// </summary>
		[DataMember( IsRequired = false )]
		public string RecID
		{
			get
			{
				return m_recID;
			}
			set
			{
				m_recID = value;
			}
		}

		/// <summary>
		/// Persistent description of the job.
		/// </summary>
		[DataMember( IsRequired = true )]
		public ZenviTixJobSpec JobSpec
		{
			get
			{
				return m_jobSpec;
			}
			// A non-null spec is validated before it is stored, so an invalid spec throws and
			// leaves the previous value in place. Null is accepted without a check.
			set
			{
				if ( value != null )
				{
					value.CheckIsValid();
				}
				m_jobSpec = value;
			}
		}

		/// <summary>
		/// Unique job identifier.
		/// </summary>
		[DataMember( IsRequired = true )]
		public string JobID
		{
			get
			{
				return m_jobID;
			}
			set
			{
				m_jobID = value;
			}
		}

		[DataMember( IsRequired = false )]
		public string BackupProgressID
		{
			get
			{
				return m_strProgressID;
			}
			set
			{
				m_strProgressID = value;
			}
		}

		#region data_members_of_ZenviTixJob_class
		private ZenviTixJobSpec m_jobSpec;
		private string m_jobID = Guid.NewGuid().ToString( "N" );
		private bool m_fEnablePreAlarm = true;

		private string m_recID;
		private string m_strProgressID;
		#endregion

	}
}
