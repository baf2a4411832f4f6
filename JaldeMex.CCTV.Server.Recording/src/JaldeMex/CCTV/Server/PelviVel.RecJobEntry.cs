/*
 * Runs one recording job for one device. It turns the job's schedule into timed scheduler events
 * and starts or stops SDK recording sessions when those events fire. Start schedules either a
 * single start (continuous jobs) or the first day's processing, and adds an end event unless the
 * job never ends. Every event comes back through OnEventFired, which takes the lock and dispatches
 * on the event type. m_currentClip holds the active session ID and is null when idle.
 * m_nextStartUtc and m_nextStopUtc hold the current window that restarts are checked against.
 * Disposal stops any open clip, closes an unfinished job at the current time and raises the
 * finished event.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using Galvoza.Shared;
using Galvoza.NetMedEx;
using Galvoza.NetMedEx.Utility;
using Galvoza.Core.Data;
using Galvoza.SDKs.NMRecordSDK;
using JaldeMex.CCTV.Server.Store;

namespace JaldeMex.CCTV.Server
{
	using Scheduler = Galvoza.NetMedEx.Utility.Scheduler;

	#region RecJobEntry class

	//-------------------------------------------------------------------

	internal sealed class RecJobEntry : BaseSynchronised
	{
		////
		// Constants

		private static readonly TimeSpan ChunkDuration = TimeSpan.FromMinutes(10);
		/// <summary>
		/// Chunk size in bytes (10 MiB) used to split recordings that loop by length.
		/// </summary>
		private static readonly double ChunkLength = 10 * 1024 * 1024;
						
		internal const string ExtData_JobID = "PelviVel_Record_JobID";
		internal const string ExtData_UserData = "PelviVel_Record_UserData";
		internal const string ExtData_DeviceID = "PelviVel_Record_DeviceID";

		////
		// Types

		private enum EventType
		{
			START_REC,
			STOP_REC,
			DO_DAILY_SCHEDULE,
			END_JOB,
			RESTART
		}

		////
		// Fields

		private string					m_currentClip;
		private RCRecJob				m_job;
		private RCDevice				m_device;
		private INmrRecorder			m_sdkRecorder;
		private RCRecorder				m_rapidRecorder;
		private Scheduler				m_scheduler;

		/// <summary>
		/// Window that a restart must fall inside. Both stay at MaxValue until a schedule sets
		/// them, so RestartCurrent starts nothing before then.
		/// </summary>
		private DateTime				m_nextStopUtc = DateTime.MaxValue;
		private DateTime				m_nextStartUtc = DateTime.MaxValue;
		private bool					m_isStarted;

		////
		// Constructors

		public RecJobEntry(RCRecJob job, RCDevice device, INmrRecorder sdkRecorder, RCRecorder rapidRecorder, Scheduler scheduler)
		{
			ParamCheck.NotNull(job);
			ParamCheck.NotNull(sdkRecorder);
			ParamCheck.NotNull(scheduler);
			ParamCheck.NotNull(rapidRecorder);
			ParamCheck.NotNull(device);

			m_job = job;
			m_device = device;
			m_scheduler = scheduler;
			m_sdkRecorder = sdkRecorder;
			m_rapidRecorder = rapidRecorder;

			// The created event is raised from the constructor, before Start is called.
			m_rapidRecorder.RaiseJobEvent("PelviVel.Recording.Event.RCRecJob.Created", m_device.DeviceID, m_job.JobID);
		}

		////
		// Private methods

		////
		// Recording management

		private void GetProps(out NamedValue[] srcPropArr, out NamedValue[] recPropArr)
		{
			// Builds the two property sets for StartSession. The recording set holds the device,
			// optional user data, optional directory, job ID and loop sizing; the source set holds
			// any credentials found on the device.
			ArrayList recPropList = new ArrayList();
			ArrayList srcPropList = new ArrayList();
			recPropList.Add(new NamedValue(ExtData_DeviceID, m_device.DeviceID));
			if (m_job.UserData != null)
			{
				recPropList.Add(new NamedValue(ExtData_UserData, m_job.UserData));
			}
			RCParam paramFileStore = m_rapidRecorder.GetRecParam("PelviVel.Recording.Param.RecordingDirectory.String");
			if ((paramFileStore != null) && paramFileStore.IsString)
			{
				recPropList.Add(new NamedValue("recFileStore", paramFileStore.AsString));
			}
			recPropList.Add(new NamedValue(ExtData_JobID, m_job.JobID));
			recPropList.Add(new NamedValue("recStartMeta", m_job.JobID));

			if (m_device["PelviVel.Devices.Param.Username.String"] != null)
			{
				srcPropList.Add(new NamedValue("username",
					m_device["PelviVel.Devices.Param.Username.String"].AsString));
			}
			if (m_device["PelviVel.Devices.Param.Password.String"] != null)
			{
				srcPropList.Add(new NamedValue("password",
					m_device["PelviVel.Devices.Param.Password.String"].AsString));
			}
			if (m_job.IsLoopedByDuration)
			{
				// The division is truncated. For example, a 65-minute loop gives 6 chunks, plus 2
				// makes 8, each ten minutes long.
				int chunkCount = (int)(m_job.LoopDuration.TotalMinutes / ChunkDuration.TotalMinutes);
				chunkCount += 2;	// Plus current clips
				recPropList.Add(new NamedValue("recChunkCount", chunkCount));
				recPropList.Add(new NamedValue("recChunkSpan", ChunkDuration));
			}
			else if (m_job.IsLoopedByLength)
			{
				// LoopLength is scaled by 1024 * 1024, so 100 gives 100 MiB / 10 MiB = 10 chunks,
				// plus 2 makes 12; 25 truncates to 2, plus 2 makes 4.
				int chunkCount = (int)((m_job.LoopLength * (1024.0 * 1024)) / ChunkLength);
				chunkCount += 2;	// Plus current clips
				recPropList.Add(new NamedValue("recChunkCount", chunkCount));
				recPropList.Add(new NamedValue("recChunkLength", (long)ChunkLength));
			}
			recPropArr = new NamedValue[recPropList.Count];
			srcPropArr = new NamedValue[srcPropList.Count];
			recPropList.CopyTo(recPropArr);
			srcPropList.CopyTo(srcPropArr);
		}

		private bool IsNightlyJob
		{
			get
			{
				// A daily window whose start time is later than its end time, such as 22:00 to
				// 06:00, crosses midnight.
				return !m_job.IsContinuous && (m_job.DailyStartTime > m_job.DailyEndTime);
			}
		}

		private void OnEventFired(object sender, ScheduledEventArgs e)
		{
			using (SyncRoot.Enter())
			{
				CheckDisposed();
				// The user data of each scheduled event is the EventType passed when that event
				// was scheduled.
				EventType type = (EventType)e.UserData;
				switch (type)
				{
					case EventType.START_REC:
						StartNewClip();
						break;
					case EventType.STOP_REC:
						StopCurrentClip();
						break;
					case EventType.DO_DAILY_SCHEDULE:
						DoDailySchedule();
						break;
					case EventType.END_JOB:
						Finish();
						break;
					case EventType.RESTART:
						RestartCurrent();
						break;
				}
			}
		}

		private void RestartCurrent()
		{
			try
			{
				using (SyncRoot.Enter())
				{
					LOG.INFO(true, "Beginning restart of current job");
					DateTime now = DateTime.UtcNow;
					// Restarts only inside the current window and with more than a minute left
					// before the stop. With a stop at 12:00, a restart at 11:59:30 does nothing.
					if ((now.AddMinutes(1) < m_nextStopUtc) && (now >= m_nextStartUtc))
					{
						StartNewClip();
					}
					else
					{
						LOG.INFO(true, "Outside current schedule so not restarting job");
					}
				}
			}
			catch (Exception e)
			{
				LOG.WARN(true, "Failed to restart recording job: {0}", e.Message);
				// On failure the restart is retried ten seconds later, and this repeats for as
				// long as starting keeps failing.
				m_scheduler.ScheduleEvent(DateTime.UtcNow.AddSeconds(10), true, OnEventFired, EventType.RESTART);
			}
		}

		private void DoDailySchedule()
		{
			// Schedule starts and stops for _today_
			DateTime utcNow = DateTime.UtcNow;
			
			// The next day's processing is scheduled exactly 24 hours after this run, and only if
			// that moment is still before the job's end.
			if (utcNow.AddDays(1) < m_job.EndTimeUtc)
			{
				DateTime tomorrow = utcNow.AddDays(1);
				LOG.INFO(false, "Adding tomorrows schedule processing event at {0}", tomorrow);
				m_scheduler.ScheduleEvent(tomorrow, true, OnEventFired, EventType.DO_DAILY_SCHEDULE);
			}

			RCDays utcToday = FromDateTime(utcNow);
			// ActiveDays is a set of day flags; the job runs today only if it includes today's
			// flag, and today is taken from UTC time.
			if ((m_job.ActiveDays & utcToday) != utcToday)
			{
				LOG.INFO(false, "Not scheduled to run today");
				return;
			}

			// Don't bother scheduling any more times after the job is due to finish
			DateTime nextStartUtc = utcNow.Date.Add(m_job.DailyStartTime);
			DateTime nextStopUtc = utcNow.Date.Add(m_job.DailyEndTime);
			if (IsNightlyJob)
			{
				LOG.INFO(false, "This is a nightly job so start today, finish tomorrow");
				// For example, a window from 22:00 to 06:00 processed on a Monday starts on Monday
				// at 22:00 and stops on Tuesday at 06:00.
				nextStopUtc = nextStopUtc.AddDays(1);
			}

			// Start this recording at the appropriate time
			if (nextStartUtc < m_job.EndTimeUtc)
			{
				LOG.INFO(true, "Scheduling start of next clip for {0}", nextStartUtc);
				m_scheduler.ScheduleEvent(nextStartUtc, true, OnEventFired, EventType.START_REC);
			}

			// Stop this recording at the appropriate time
			if (nextStopUtc <= m_job.EndTimeUtc)
			{
				LOG.INFO(true, "Scheduling end of next clip for {0}", nextStopUtc);
				m_scheduler.ScheduleEvent(nextStopUtc, true, OnEventFired, EventType.STOP_REC);
				// The window fields are updated only when the stop also fits before the job's end.
				m_nextStartUtc = nextStartUtc;
				m_nextStopUtc = nextStopUtc;
			}
		}

		private void StartNewClip()
		{
			// Throws instead of opening a second session, so m_currentClip always refers to a
			// single session.
			if (IsRecording)
			{
				throw new InvalidOperationException("This recording job is already recording");
			}
			string source = m_device.Target;
			NamedValue[] srcProp, recProp;
			GetProps(out srcProp, out recProp);
			m_currentClip = m_sdkRecorder.StartSession(source, srcProp, recProp);
		}

		private void StopCurrentClip()
		{
			if (!IsRecording)
			{
				throw new InvalidOperationException("This recording job is not currently recording");
			}
			m_sdkRecorder.StopSession(m_currentClip, new NamedValue[0]);
			// Clearing the ID marks the entry as not recording.
			m_currentClip = null;
		}

		private RCDays FromDateTime(DateTime dateTime)
		{
			switch (dateTime.DayOfWeek)
			{
				case DayOfWeek.Monday:		return RCDays.MONDAY;
				case DayOfWeek.Tuesday:		return RCDays.TUESDAY;
				case DayOfWeek.Wednesday:	return RCDays.WEDNESDAY;
				case DayOfWeek.Thursday:	return RCDays.THURSDAY;
				case DayOfWeek.Friday:		return RCDays.FRIDAY;
				case DayOfWeek.Saturday:	return RCDays.SATURDAY;
				case DayOfWeek.Sunday:		return RCDays.SUNDAY;
				default:					throw new ArgumentException("Invalid DateTime specified");
			}
		}

		////
		// BaseDisposable methods

		protected override void Dispose(bool isDisposing)
		{
			try
			{
				if (isDisposing)
				{
					// A clip is stopped only if Start has run and a session is open.
					if (IsStarted && IsRecording)
					{
						StopCurrentClip();
					}
					if (!m_job.HasFinished)
					{
						// An unfinished job is replaced by a copy whose end time is now, so Job
						// reports when recording actually ended.
						m_job = new RCRecJob(m_job.JobID, m_device.DeviceID, m_job.DailyStartTime, m_job.DailyEndTime, m_job.ActiveDays, m_job.StartTimeUtc, DateTime.UtcNow, m_job.UserData);
					}
					m_isStarted = false;
					m_rapidRecorder.RaiseJobEvent("PelviVel.Recording.Event.RCRecJob.Finished", m_job.DeviceID, m_job.JobID);
				}
			}
			finally
			{
				base.Dispose(isDisposing);
			}
		}

		////
		// Public methods

		public void Start()
		{
			using (SyncRoot.Enter())
			{
				CheckDisposed();
				if (IsStarted)
				{
					// Job is already running
					return;
				}

				if (m_job.IsContinuous)
				{
					// This will handle starting and stopping the recordings
					m_scheduler.ScheduleEvent(m_job.StartTimeUtc, true, OnEventFired, EventType.START_REC);
					// For continuous jobs the window opens at the job's start time; the stop side
					// is set below only for jobs that end.
					m_nextStartUtc = m_job.StartTimeUtc;
				}
				else
				{
					DoDailySchedule();
				}

				if (!m_job.NeverEnding)
				{
					m_scheduler.ScheduleEvent(m_job.EndTimeUtc, true, OnEventFired, EventType.END_JOB);
					m_nextStopUtc = m_job.EndTimeUtc;
				}

				m_rapidRecorder.RaiseJobEvent("PelviVel.Recording.Event.RCRecJob.Started", m_job.DeviceID, m_job.JobID);
				m_isStarted = true;
			}
		}

		/// <summary>
		/// True for a continuous job with no end, which needs no daily or end events.
		/// </summary>
		public bool IsSimpleJob
		{
			get
			{
				CheckDisposed();
				return m_job.IsContinuous && m_job.NeverEnding;
			}
		}

		public void HandleSourceClosed()
		{
			LOG.INFO(true, "Recording job source closed, stopping current clip");
			if (IsRecording)
			{
				StopCurrentClip();
			}
			LOG.INFO(true, "Attempting to restart recording");
			// RESTART is queued for the current time, so the restart runs on the scheduler under
			// the lock taken by OnEventFired.
			m_scheduler.ScheduleEvent(DateTime.UtcNow, true, OnEventFired, EventType.RESTART);
		}

		public void Finish()
		{
			// Disposing the entry is what stops recording and raises the finished event.
			BaseDispose();
		}

		////
		// Properties

		public RCRecJob Job
		{
			get
			{
				return m_job;
			}
		}

		public bool IsRecording
		{
			get
			{
				using (SyncRoot.Enter())
				{
					CheckDisposed();
					return m_currentClip != null;
				}
			}
		}

		public bool IsStarted
		{
			get
			{
				CheckDisposed();
				return m_isStarted;
			}
		}

		#region Recording tags

		public string TagRecording(string userID, DateTime tagTime, string tagType, string tagData)
		{
			using (SyncRoot.Enter())
			{
				// Tag layout: the token, the tag time's ticks written twice, the user, the type,
				// and then the data after the last bracket.
				string tag = string.Format("[{0}][{1}][{2}][{3}][{4}]{5}",
					RCRecorder.RecTagToken, tagTime.Ticks,
					tagTime.Ticks, userID, tagType, tagData);
				if (!IsRecording)
				{
					LOG.WARN(true, "Cannot tag recording when not started");
					return null;
				}
				else
				{
					// Returns the clip ID so the caller knows which recording holds the tag.
					m_sdkRecorder.AddMetaData(m_currentClip, tag, false);
					return m_currentClip;
				}
			}
		}

		#endregion
	}

	#endregion
}
