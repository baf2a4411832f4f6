using System;

namespace JaldeMex.CCTV
{
	//----------------------------------------------------------------------
	//
	///<summary>A class defining an RCDevice recording schedule. This class wraps an RCSchedule
	///and gives users of the RecordingGroup component the ability to schedule recording
	///recordings on any device. RCDevSchedule has for future use the ability to
	///specify a loop duration. This would mean a devices could record for a certain share (say 48 hours)
	///and then record over itself.</summary>
	//
	//----------------------------------------------------------------------
	[ Serializable ] public class RCDevSchedule : RCObject
	{
		/// <summary>
		/// The schedule and device ID are fixed here; they can only be read afterwards.
		/// </summary>
		public RCDevSchedule( RCSchedule schedule, TimeSpan loopDuration, string deviceID )
		{
			RCObject.ParamNotNull( schedule );
			// Zero passes this check and means no looping, which is why the minimum test below
			// excludes it.
			RCObject.ParamNotNegative( loopDuration );
			RCObject.ParamNotNullOrEmpty( deviceID );

			// Any nonzero loop must be at least MinLoopDuration (one hour); for example 30 minutes
			// is rejected and 2 hours is accepted.
			if ( loopDuration != TimeSpan.Zero && loopDuration < MinLoopDuration )
			{
				// The failure is logged before the exception is thrown, so it is recorded even if
				// the caller catches the exception.
				LOG.ERROR( true, "Loop duration '{0}' is less than min '{1}'", loopDuration, MinLoopDuration );
				throw new ArgumentException("Loop duration is less than minimum value");
			}

			m_schedule = schedule;
			m_loopDuration = loopDuration;
			m_deviceID = deviceID;
		}

		//
		///<summary>The list of recordings to copy - overrides default behavior of start/end times being
		///used to identify the range recordings that are part of this backup group</summary>
		//
		public string[] BackupRecordingList
		{
			get { return m_aRecIDs; }
			set { m_aRecIDs = value; }
		}

		//
		///<summary>Determines if existing backups will be overwritten - only affects
		///BackupRecordingList or date/time range, but if false the group will be resumed after
		///being stopped</summary>
		//
		///<remarks>When OverwriteExistingBackups is false, attempting to backup the recording from a given
		///device to the given backup group will fail if there are any other backups
		///from the same device for the given time range. This allows backup schedules
		///to avoid overlapping one another thus wasting space. When OverwriteExistingBackups is true
		///all other backups done in that backup group for the given device will be
		///removed before the new recording is backed up.</remarks>
		//
		public bool OverwriteExistingBackups
		{
			get { return m_fOverwriteExisting; }
			set { m_fOverwriteExisting = value; }
		}

		//
		///<summary>Amount of time from scheduled end to backup (only available if the schedule is a
		/// event type schedule</summary>
		//
		public TimeSpan BackupDuration
		{
			get { return m_tsBackupDurationFromEnd; }
			set { m_tsBackupDurationFromEnd = value; }
		}

		//
		///<summary> The properties that update the progress - must be a RCStringMap </summary>
		//
		public string BackupProgress
		{
			get { return m_strBackupProgressID; }
			set { m_strBackupProgressID = value; }
		}

		//
		///<summary>Recording group to send recording recordings to - or create new recording in if null</summary>
		//
		public RCRecGroup Group
		{
			get { return m_group; }
			set { m_group = value; }
		}

		//
		///<summary>Recording to create recordings in - will be generated (if not supplied) based on the
		///recording group</summary>
		//
		public string RecordingID
		{
			get { return m_recID; }
			set { m_recID = value; }
		}

		//
		///<summary>The source ID (if any) for this event schedule</summary>
		//
		public string EventDeviceID
		{
			get { return m_strEventDeviceID; }
			set { m_strEventDeviceID = value; }
		}

		//
		///<summary>The event type(s) (if any) for this event schedule</summary>
		//
		public string[] EventTypes
		{
			get { return m_aEventType; }
			set { m_aEventType = value; }
		}

		//
		///<summary>Amount of time before the scheduled recording to record (only available if
		///schedule is event-type)</summary>
		//
		public TimeSpan PreAlarmLength
		{
			get { return m_preAlarmLen; }
			set { m_preAlarmLen = value; }
		}

		//
		///<summary>Amount of time to record after the scheduled recording ends (only available if
		///schedule is event-type)</summary>
		//
		public TimeSpan PostAlarmLength
		{
			get { return m_postAlarmLen; }
			set { m_postAlarmLen = value; }
		}

		//
		///<summary>The device ID that the schedule applies to</summary>
		//
		public string DeviceID
		{
			get { return m_deviceID; }
		}

		//
		///<summary>Schedule object describing recording times</summary>
		//
		public RCSchedule Schedule
		{
			get { return m_schedule; }
		}

		//
		///<summary>Maximum length of recording before recording is looped over (0 = no looping)</summary>
		//
		///<remarks>Changing this value on the backup host will have no effect - use same host to change this</remarks>
		//
		public TimeSpan LoopDuration
		{
			get { return m_loopDuration; }
		}

		//
		///<summary>The timezone ID the schedule is based on</summary>
		//
		public string TimeZoneID
		{
			// Reads and writes go to the wrapped schedule object, so setting this changes every
			// holder of that RCSchedule.
			get { return m_schedule.TimezoneID; }
			set { m_schedule.TimezoneID = value; }
		}

		//
		///<summary>Local storage for schedule</summary>
		//
		private RCSchedule m_schedule;
		
		//
		///<summary>Local storage for loop duration</summary>
		//
		private TimeSpan m_loopDuration;

		//
		///<summary>Local storage for the device ID</summary>
		//
		private string m_deviceID;

		//
		///<summary>Local storage for the recording ID</summary>
		//
		private string m_recID;

		//
		///<summary>Local storage for the recording group ID</summary>
		//
		private RCRecGroup m_group;

		//
		///<summary>Local storage for the list of recordings to copy</summary>
		//
		private string[] m_aRecIDs;

		///<summary>Local storage for the overwrite/resume flag</summary> 
		private bool m_fOverwriteExisting;

		//
		///<summary>Local storage for the progress object ID</summary>
		//
		private string m_strBackupProgressID;

		//
		///<summary>The minimum duration a recording can be looped over as</summary>
		//
		public static TimeSpan MinLoopDuration = TimeSpan.FromHours( 1 );

		//
		///<summary>local storage for pre alarm recording length</summary>
		//
		private TimeSpan m_preAlarmLen;

		//
		///<summary>local storage for post alarm recording length</summary>
		//
		private TimeSpan m_postAlarmLen;

		//
		///<summary>Local storage for device ID that will fire alarm schedules</summary>
		//
		private string m_strEventDeviceID;

		//
		///<summary>Local storage for alarm types</summary>
		//
		private string[] m_aEventType;

		//
		///<summary>What is the backup duration from the end of <see cref="RCSchedule"/></summary>
		//
		private TimeSpan m_tsBackupDurationFromEnd = TimeSpan.MaxValue;
	}
}
