/*
 * Turns incoming server events into in-memory alarm records and serves them to clients. SendEvent
 * keeps only alarmable event types and folds repeats that share an event-type/resource/device key
 * into one entry. It moves every entry it touches to the end of m_alarms, so the list stays in
 * order of last update. PollAlarms pages through that order with a tick-count cookie, and AckAlarm
 * and CloseAlarm update entries by ID and move them to the end the same way. A one-shot timer
 * drops handled alarms past a maximum age and rearms itself. m_alarms, m_alarmsById and
 * m_alarmGroups are changed only inside SyncRoot.
 */
using System;
using System.Collections.Generic;
using Galvoza.NetMedEx.Utility;
using Galvoza.NetMedEx.Utility.Logging;

namespace JaldeMex.CCTV.Server
{
	/// <summary>
	/// The three alarm lifecycle events carry PropagateToClient=true; AlarmsToRaiseChanged, raised
	/// by the AlarmsToRaise setter, does not set it.
	/// </summary>
	[RCEvent("PelviVel.Alarms.Event.AlarmRaised", "PelviVel.Alarms.Event.AlarmClosed", "PelviVel.Alarms.Event.AlarmAcknowledged", PropagateToClient=true)]
	[RCEvent("PelviVel.Alarms.Event.AlarmsToRaiseChanged")]
	public class RCAlarmManager : RCClientServiceBase, IRCAlarmManager, IRCServerEventSink
	{
		/// <summary>
		/// Alarm entries kept oldest-update first, newest at the end.
		/// </summary>
		private class AlarmEntryList : List<AlarmEntry>
		{
			public AlarmEntryList() {}
			public AlarmEntryList(int capacity) : base(capacity) {}
			public AlarmEntryList(IEnumerable<AlarmEntry> collection) : base(collection) {}
		}
	
		/// <summary>
		/// String-keyed entry lookup, used both by alarm ID and by group key.
		/// </summary>
		private class AlarmEntryTable : Dictionary<string, AlarmEntry>
		{
			public AlarmEntryTable() {}
		}

		#region Constructor
		/// <summary>
		/// Builds the service info once, shared by every instance and passed to the base
		/// constructor.
		/// </summary>
		static RCAlarmManager()
		{
			sm_info = new RCServiceInfo("PelviVel.Alarms", typeof(IRCAlarmManager));
		}

		public RCAlarmManager() : base(sm_info)
		{
		}
		#endregion

		#region Cleanup
		/// <summary>
		/// Runs on a timer thread and removes Handled entries whose last update is older than
		/// MaxAlarmAge. With the default of 5 minutes, a handled alarm last touched 6 minutes ago
		/// is removed and one touched 4 minutes ago stays.
		/// </summary>
		private void OnCleanupTimer(object state)
		{
			LOG.DEBUG(true, "Alarm cleanup timer fired");

			try
			{
				// Times here in UTC
				DateTime removeTimeoutUtc;
				RCParam param;

				using (SyncRoot.Enter())
				{
					// Returning here also skips the rearm block below, so a disposed service's
					// timer stops for good.
					if (IsDisposed)
						return;

					param = GetParam("PelviVel.Alarms.Param.MaxAlarmAge.TimeSpan");
					removeTimeoutUtc = DateTime.UtcNow - param.AsTimeSpan;

					// Walks backwards so RemoveAt does not shift entries that have not been
					// visited yet.
					for (int i = m_alarms.Count - 1; i >= 0; i--)
					{
						AlarmEntry entry = m_alarms[i];

						// Unacknowledged and Acknowledged alarms are kept however old they are.
						if (entry.AlarmStatus != "Handled")
							continue;

						if (entry.TimestampUtc < removeTimeoutUtc)
						{
							m_alarmsById.Remove(entry.AlarmID);
							m_alarms.RemoveAt(i);
						}
					}
				}

			}
			catch (Exception ex)
			{
				// After disposal a failure is neither logged nor followed by a rearm.
				if (IsDisposed)
					return;

				LOG.WARN(true, "Failed to cleanup alarms: {0}", ex.Message);
			}

			// Resume the timer
			using (SyncRoot.Enter())
			{
				if (IsDisposed)
					return;

				LOG.DEBUG(true, "Starting cleanup timer again");

				RCParam param = GetParam("PelviVel.Alarms.Param.CleanupPeriod.TimeSpan");
				// A period of -1 ms makes the timer one-shot, so a sweep can never overlap the
				// next one. Reading CleanupPeriod on each rearm lets a changed value apply from
				// the next cycle.
				m_cleanup.Change(param.AsTimeSpan, TimeSpan.FromMilliseconds(-1));
			}
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// The cookie is a DateTime tick count written as a decimal string: the alarm's last
		/// update, or the current UTC time when no alarm is given.
		/// </summary>
		private string MakePollCookie(RCAlarm alarm)
		{
			if (alarm == null)
			{
				DateTime now = DateTime.UtcNow;
				return now.Ticks.ToString();
			}

			return alarm.LastUpdateUTC.Ticks.ToString();
		}

		/// <summary>
		/// A null or empty cookie gives DateTime.MinValue, so every entry counts as newer.
		/// Non-numeric text, or a number outside DateTime's tick range, is rethrown as
		/// ArgumentException.
		/// </summary>
		private DateTime GetTimeFromPollCookie(string cookie)
		{
			if (cookie == null || cookie == string.Empty)
				return DateTime.MinValue;

			try
			{
				long time = long.Parse(cookie);
				return new DateTime(time);
			}
			catch
			{
				throw new ArgumentException("Invalid poll cookie received", "cookie");
			}
		}

		/// <summary>
		/// Builds "type:resource:device", with missing parts left empty. For example, event type T
		/// on resource R with no DeviceID param gives "T:R:". Events with equal keys coalesce into
		/// one alarm.
		/// </summary>
		private string MakeGroupKey(RCEvent evt)
		{
			string eventType = string.Empty;
			string resID = string.Empty;
			string devID = string.Empty;

			if (evt.EventType != null)
				eventType = evt.EventType;

			if (evt.ResourceID != null)
				resID = evt.ResourceID;

			RCParam devIDParam = evt["PelviVel.Devices.Event.Param.DeviceID.String"];
			if (devIDParam != null)
				devID = devIDParam.AsString;

			return string.Format("{0}:{1}:{2}", eventType, resID, devID);
		}

		/// <summary>
		/// Removes the last entry with a matching AlarmID, scanning from the end. Callers already
		/// hold SyncRoot and enter it again here.
		/// </summary>
		private void RemoveEntryFromList(AlarmEntry entry)
		{
			using (SyncRoot.Enter())
			{
				for (int i = m_alarms.Count - 1; i >= 0; i--)
				{
					AlarmEntry e = m_alarms[i];

					if (e.AlarmID == entry.AlarmID)
					{
						m_alarms.RemoveAt(i);
						break;
					}
				}
			}
		}
		#endregion

		#region RCServerService
		protected sealed override string GetLicenseProductName()
		{
			return "PelviVel.Server";
		}

		/// <summary>
		/// Only the AlarmsToRaise param gets local handling (permission check, then list
		/// replacement); every param is then passed to the base.
		/// </summary>
		protected override void OnSetParam(RCParam param)
		{
			switch (param.FullName)
			{
			case "PelviVel.Alarms.Param.AlarmsToRaise.StringArray":
				CheckHasPermission("PelviVel.Alarms.Permission.CanSetAlarmsToRaise");
				// Replaces the list as a whole; the reference assignment is atomic.
				m_alarmsToRaise = new StringList(param.AsStringArray);
				break;
			}

			base.OnSetParam (param);
		}

		/// <summary>
		/// Registers the cleanup defaults (30 s period, 5 min age). It loads AlarmsToRaise, whose
		/// default is a one-element array holding an empty string, and caches the event types
		/// allowed to raise alarms. It then starts the cleanup timer.
		/// </summary>
		protected override void OnHosted()
		{
			base.OnHosted();

			base.DefVal("PelviVel.Alarms.Param.CleanupPeriod.TimeSpan", TimeSpan.FromSeconds(30));
			base.DefVal("PelviVel.Alarms.Param.MaxAlarmAge.TimeSpan", TimeSpan.FromMinutes(5));

			m_alarmsToRaise = new StringList(DefVal("PelviVel.Alarms.Param.AlarmsToRaise.StringArray", new string[] {string.Empty}).AsStringArray);

			RCEventQuery evtQuery = new RCEventQuery();
			evtQuery.CanRaiseAlarm = true;

			// SendEvent uses these as prefixes, not exact type names.
			m_alarmableEvents = new StringList(GetEventTypes(evtQuery));

			// The first sweep runs one CleanupPeriod after hosting; OnCleanupTimer then rearms
			// each later one.
			m_cleanup = new System.Threading.Timer(new System.Threading.TimerCallback(OnCleanupTimer), null, GetParam("PelviVel.Alarms.Param.CleanupPeriod.TimeSpan").AsTimeSpan, TimeSpan.FromMilliseconds(-1));
		}

		protected override void Dispose(bool isDisposing)
		{
			try
			{
				if (isDisposing)
				{
					// A callback that is already running sees IsDisposed and does not rearm.
					m_cleanup.Dispose();
				}
			}
			finally
			{
				base.Dispose(isDisposing);
			}
		}
		#endregion

		private static RCServiceInfo sm_info;
		private System.Threading.Timer m_cleanup;

		/// <summary>
		/// Order of last update; PollAlarms depends on it to stop scanning early.
		/// </summary>
		private AlarmEntryList m_alarms = new AlarmEntryList();
		/// <summary>
		/// Alarm ID (the first event's ID) to entry; AckAlarm and CloseAlarm look entries up here.
		/// </summary>
		private AlarmEntryTable m_alarmsById = new AlarmEntryTable();
		/// <summary>
		/// Group key to the entry that currently absorbs repeat events. Acknowledging that entry
		/// removes the key, so the next matching event opens a new alarm.
		/// </summary>
		private AlarmEntryTable m_alarmGroups = new AlarmEntryTable();

		#region public properties
		/// <summary>
		/// Returns a copy, so callers cannot change the cached list.
		/// </summary>
		public string[] AlarmableEvents
		{
			get
			{
				CheckHosted();
				return m_alarmableEvents.ToArray();
			}
		}

		/// <summary>
		/// The getter copies under the lock. The setter replaces the list, stores it as a param,
		/// and raises AlarmsToRaiseChanged after the lock is released.
		/// </summary>
		public string[] AlarmsToRaise
		{
			get
			{
				string[] ret;

				using (SyncRoot.Enter())
				{
					ret = m_alarmsToRaise.ToArray();
				}
				return ret;
			}
			set
			{
				CheckHosted();

				ParamCheck.NotNull(value);

				using (SyncRoot.Enter())
				{
					m_alarmsToRaise = new StringList(value);
					SetParam("PelviVel.Alarms.Param.AlarmsToRaise.StringArray", m_alarmsToRaise);
				}

				RaiseEvent("PelviVel.Alarms.Event.AlarmsToRaiseChanged", "RestrictedResource");
			}
		}
		#endregion public properties

		#region IRCAlarmManager members
		/// <summary>
		/// Copies the list under the lock, then scans newest to oldest and stops at the first entry
		/// not newer than the cookie. Alarms the caller cannot access are skipped. The newest
		/// accessible alarm sets the returned cookie, and Insert(0) keeps the result oldest first.
		/// With entries at t1&lt;t2&lt;t3 and a cookie of t1, it returns [t2, t3] and the cookie
		/// becomes t3.
		/// </summary>
		[RCPermission("PelviVel.Alarms.Permission.CanPollAlarms")]
		RCAlarm[] IRCAlarmManager.PollAlarms(string token, ref string cookie)
		{
			using (Authenticate(token))
			{
				// Make a copy of the list so that we can iterate over it later
				AlarmEntryList alarms;

				string nextCookie = null;

				using (SyncRoot.Enter())
				{
					alarms = new AlarmEntryList(m_alarms);
				}

				AlarmList ret = new AlarmList(alarms.Count);

				DateTime timeUTC = GetTimeFromPollCookie(cookie);

				for (int i = alarms.Count - 1; i >= 0; i--)
				{
					AlarmEntry entry = alarms[i];

					if (entry.TimestampUtc <= timeUTC)
						break;

					if (CanAccess(entry.Event.ResourceID))
					{
						RCAlarm alarm = entry.GetAlarm();

						if (nextCookie == null)
						{
							nextCookie = MakePollCookie(alarm);

							// A null cookie only sets the cursor: it returns no alarms and hands
							// back the newest accessible alarm's time. An empty cookie returns
							// everything.
							if (cookie == null)
							{
								cookie = nextCookie;
								break;
							}

							cookie = nextCookie;
						}

						ret.Insert(0, alarm);
					}
				}

				// When nothing accessible was found, a null cookie becomes the current time; a
				// non-null cookie is left unchanged.
				if (cookie == null)
				{
					cookie = MakePollCookie(null);
				}

				return ret.ToArray();
			}
		}

		/// <summary>
		/// An unknown ID and an inaccessible one get the same warning and a silent return.
		/// Otherwise it records the acknowledger and moves the entry to the end. AlarmAcknowledged
		/// is raised outside the lock.
		/// </summary>
		[RCPermission("PelviVel.Alarms.Permission.CanAcknowledgeAlarms")]
		void IRCAlarmManager.AckAlarm(string token, string alarmID, string userData)
		{
			ParamCheck.NotNullOrEmpty(alarmID);
			if (userData == null)
				userData = string.Empty;

			using (Authenticate(token))
			{
				AlarmEntry entry = null;
				
				using (SyncRoot.Enter())
				{
					m_alarmsById.TryGetValue(alarmID, out entry);

					if (entry == null || !CanAccess(entry.Event.ResourceID))
					{
						LOG.WARN(true, "Alarm with ID {0} not found", alarmID);
						return;
					}

					entry.AddAcknowledger(CurrentUser.User.FullName);

					string key = MakeGroupKey(entry.Event);

					// The group key is dropped only when this entry is the group's current head.
					if (m_alarmGroups.ContainsKey(key))
					{
						AlarmEntry groupEntry = m_alarmGroups[key];

						if (groupEntry.AlarmID == entry.AlarmID)
						{
							// Group won't coalesce across acks
							m_alarmGroups.Remove(key);
						}
					}

					// Move entry to end
					RemoveEntryFromList(entry);
					m_alarms.Add(entry);
					entry.Index = m_alarms.LastIndexOf(entry);
				}

				RaiseEvent("PelviVel.Alarms.Event.AlarmAcknowledged", entry.Event.ResourceID,
					new RCParam("PelviVel.Alarms.Event.Param.AlarmID.String", entry.AlarmID),
					new RCParam("PelviVel.Alarms.Event.Param.AckUserData.String", userData)
				);
			}
		}

		/// <summary>
		/// Records the closer and moves the entry to the end. Group membership is left alone, so a
		/// closed alarm that is still the group head keeps counting repeats. Closing does not
		/// require a prior acknowledgement.
		/// </summary>
		[RCPermission("PelviVel.Alarms.Permission.CanCloseAlarms")]
		void IRCAlarmManager.CloseAlarm(string token, string alarmID, string userData)
		{
			ParamCheck.NotNullOrEmpty(alarmID);
			if (userData == null)
				userData = string.Empty;

			using (Authenticate(token))
			{
				AlarmEntry entry = null;

				using (SyncRoot.Enter())
				{
					m_alarmsById.TryGetValue(alarmID, out entry);

					if (entry == null || !CanAccess(entry.Event.ResourceID))
					{
						LOG.WARN(true, "RCAlarm with ID {0} not found", alarmID);
						return;
					}

					entry.AddCloser(CurrentUser.User.FullName);

					// Move entry to end
					RemoveEntryFromList(entry);
					m_alarms.Add(entry);
					entry.Index = m_alarms.LastIndexOf(entry);
				}

				RaiseEvent("PelviVel.Alarms.Event.AlarmClosed", entry.Event.ResourceID,
					new RCParam("PelviVel.Alarms.Event.Param.AlarmID.String", entry.AlarmID),
					new RCParam("PelviVel.Alarms.Event.Param.CloseUserData.String", userData)
				);
			}

		}

		/// <summary>
		/// Permission is CanGetAlarmsToRaise; the result is a copy.
		/// </summary>
		[RCPermission("PelviVel.Alarms.Permission.CanGetAlarmsToRaise")]
		string[] IRCAlarmManager.GetAlarmableEvents(string token)
		{
			using (Authenticate(token))
			{
				return AlarmableEvents;
			}
		}

		[RCPermission("PelviVel.Alarms.Permission.CanGetAlarmsToRaise")]
		string[] IRCAlarmManager.GetAlarmsToRaise(string token)
		{
			using (Authenticate(token))
			{
				return AlarmsToRaise;
			}
		}

		/// <summary>
		/// Delegates to the AlarmsToRaise setter, which rejects null.
		/// </summary>
		[RCPermission("PelviVel.Alarms.Permission.CanSetAlarmsToRaise")]
		void IRCAlarmManager.SetAlarmsToRaise(string token, string[] alarmsToRaise)
		{
			using (Authenticate(token))
			{
				AlarmsToRaise = alarmsToRaise;
			}
		}
		#endregion IRCAlarmManager members

		#region IRCServerEventSink Members

		/// <summary>
		/// Replaced as a whole, never modified in place, so readers can copy it safely.
		/// </summary>
		private StringList m_alarmsToRaise = new StringList();
		private StringList m_alarmableEvents = new StringList();

		/// <summary>
		/// Empty before hosting; afterwards, a copy of AlarmsToRaise.
		/// </summary>
		string[] IRCServerEventSink.HandledEvents
		{
			get
			{
				if (!IsHosted)
					return new string[] {};

				return m_alarmsToRaise.ToArray();
			}
		}

		/// <summary>
		/// Drops events whose type matches no alarmable prefix. It also drops any event that
		/// carries a DuplicateEvent param, whatever its value, and any event whose EventState is
		/// false. A missing EventState counts as raised. It then either adds the event to its
		/// group's entry or starts a new entry.
		/// </summary>
		void IRCServerEventSink.SendEvent(RCEvent evt)
		{
			CheckHosted();
			using (SyncRoot.Enter())
			{
				if (!m_alarmableEvents.ContainsPrefixFor(evt.EventType))
					return;

				if (evt["PelviVel.Devices.Param.DuplicateEvent.Bool"] != null)
					return;

				if (evt["PelviVel.Devices.Param.EventState.Bool"] != null && !evt["PelviVel.Devices.Param.EventState.Bool"].AsBoolean)
					return;

				string key = MakeGroupKey(evt);

				AlarmEntry entry;
				// A repeat only raises the count and the timestamp; the stored event, and so
				// AlarmID and ResourceID, stay those of the group's first event.
				if (m_alarmGroups.ContainsKey(key))
				{
					entry = m_alarmGroups[key];
					entry.AddEvent(evt);

					// Move entry to end
					RemoveEntryFromList(entry);
					m_alarms.Add(entry);

					entry.Index = m_alarms.LastIndexOf(entry);
				}
				else
				{
					entry = new AlarmEntry(evt);

					m_alarms.Add(entry);
					entry.Index = m_alarms.LastIndexOf(entry);

					// Dictionary.Add throws if an entry with the same event ID is still stored.
					m_alarmsById.Add(entry.AlarmID, entry);
					m_alarmGroups.Add(key, entry);
				}

				// Unlike acknowledge and close, this is raised while SyncRoot is still held.
				RaiseEvent("PelviVel.Alarms.Event.AlarmRaised", entry.Event.ResourceID,
					new RCParam("PelviVel.Alarms.Event.Param.AlarmID.String", entry.AlarmID)
					);
			}
		}
		#endregion IRCServerEventSink Members



		#region AlarmEntry
		/// <summary>
		/// One alarm: its first event, how many matching events arrived, who acknowledged and who
		/// closed it, and when it last changed.
		/// </summary>
		private sealed class AlarmEntry
		{
			public AlarmEntry(RCEvent evt)
			{
				ParamCheck.NotNull(evt);
				m_event = evt;
				m_count = 1;
				m_lastUpdateUtc = DateTime.UtcNow;
			}

			/// <summary>
			/// The new event is only null-checked; it is counted but not stored.
			/// </summary>
			public void AddEvent(RCEvent evt)
			{
				ParamCheck.NotNull(evt);
				m_count++;
				m_lastUpdateUtc = DateTime.UtcNow;
			}

			public void AddAcknowledger(string username)
			{
				// Names are not de-duplicated, so one user acknowledging twice is listed twice.
				m_ackUsers.Add(username);
				m_lastUpdateUtc = DateTime.UtcNow;
			}

			public void AddCloser(string username)
			{
				m_closeUsers.Add(username);
				m_lastUpdateUtc = DateTime.UtcNow;
			}

			/// <summary>
			/// A snapshot with copied user arrays; TimestampUtc becomes its LastUpdateUTC, which
			/// PollAlarms uses for cookies.
			/// </summary>
			public RCAlarm GetAlarm()
			{
				return new RCAlarm(m_event, m_count, m_ackUsers.ToArray(), m_closeUsers.ToArray(), m_lastUpdateUtc);
			}

			public string AlarmID
			{
				get {return m_event.EventID;}
			}

			public int AlarmCount
			{
				get {return m_count;}
			}

			public RCEvent Event
			{
				get {return m_event;}
			}

			public DateTime TimestampUtc
			{
				get {return m_lastUpdateUtc;}
			}

			public int Index
			{
				get { return m_index; }
				set { m_index = value; }
			}

			/// <summary>
			/// No acknowledger gives Unacknowledged; acknowledgers without closers give
			/// Acknowledged; both give Handled. Only Handled entries are swept by the cleanup
			/// timer.
			/// </summary>
			public string AlarmStatus
			{
				get
				{
					if (m_ackUsers.Count == 0)
						return "Unacknowledged";
					else if (m_ackUsers.Count > 0 && m_closeUsers.Count == 0)
						return "Acknowledged";
					else
						return "Handled";
				}
			}
			private RCEvent m_event;
			
			private StringList m_ackUsers = new StringList();
			private StringList m_closeUsers = new StringList();

			private DateTime m_lastUpdateUtc;
			private int m_index;
			private int m_count;
		}

		#endregion
	}
}
