/*
 * Connects a client to the server's alarm manager and turns polled alarms into events. Polls are
 * requested through OneWayInvoke("PollForAlarms") when the client is built, when the server
 * reports an alarm being raised, acknowledged or closed, and after ack, close and set calls. A
 * flag guarded by SyncRoot lets only one poll run at a time. Each polled alarm is raised as
 * AlarmRaised, and the client's own handler re-raises it as UnAckedAlarmRaised (after an
 * asynchronous device lookup), AlarmAcked or AlarmClosed. The Can/Begin/End members wrap the base
 * class's by-name method invocation for each server operation.
 */
using System;
using JaldeMex.CCTV;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.Client
{
    /// <summary>
    /// This class provides functionality to query/action alarms
    /// </summary>
	public class RCAlarmClient : RCServiceClient
	{
		/// <summary>
		/// Names under which handlers are stored and raised; each event accessor and each
		/// CallEventAsync call must use the same constant.
		/// </summary>
		private const string AlarmRaisedEvent = "AlarmRaised";
        private const string UnAckedAlarmRaisedEvent = "UnAckedAlarmRaised";
        private const string AlarmAckedEvent = "AlarmAcked";
		private const string AlarmClosedEvent = "AlarmClosed";

        /// <summary>
        /// Passed by ref to PollAlarms, so the value the server leaves in it is what the next poll
        /// sends.
        /// </summary>
        private string m_cookie;
        /// <summary>
        /// True while a poll is running; read and written only under SyncRoot.
        /// </summary>
        private bool m_polling;

        internal RCAlarmClient(RCServerClient client, IRCClientService service) 
            : base(client, typeof(IRCAlarmManager), service)
        {
            // start polling for alarms
            OneWayInvoke("PollForAlarms");

            // Subscribing its own handler makes every polled alarm also flow into the
            // status-specific events.
            AlarmRaised += new RCAlarmClientHandler(AlarmClient_AlarmRaised);
        }


        private IRCAlarmManager Service
        {
            // The as cast gives null rather than throwing if the base service is not an
            // IRCAlarmManager.
            get { return base.Service as IRCAlarmManager; }
        }

        private void PollForAlarms()
        {
            // Once disposed, a requested poll only logs a warning.
            if (IsDisposed)
            {
                LOG.WARN(true, "Can't poll as the client has been shutdown.");
                return;
            }

            using (SyncRoot.Enter())
            {
                // Test and set happen in one lock, so two callers cannot both start a poll; a
                // request arriving mid-poll is dropped, not deferred.
                if (m_polling)
                {
                    LOG.DEBUG(false, "Already polling, will just return");
                    return;
                }

                m_polling = true;
            }

            // The server call runs outside the lock, so other users of SyncRoot are not held up
            // while it waits.
            try
            {
                RCAlarm[] events = Service.PollAlarms(Token, ref m_cookie);
                if (events != null && events.Length > 0)
                {
                    LOG.DEBUG(true, "Received: {0} alarms from server", events.Length);
                    for (int idx = 0; idx < events.Length; idx++)
                    {
                        // Each alarm is dispatched in its own try, so one failure does not stop
                        // the rest of the batch.
                        try
                        {
                            FireAlarm(events[idx]);
                        }
                        catch (Exception e)
                        {
                            LOG.WARN(true, "Failed to fire alarm handler: {0}", e.Message);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LOG.WARN(true, "Failed to poll for alarms: {0}", e.Message);
                LOG.WARN(false, "Caught exception while polling for alarms", e.ToString());
            }
            finally
            {
                // Cleared in finally so a failed poll does not block every later one.
                using (SyncRoot.Enter())
                {
                    m_polling = false;
                }
            }
        }

        private void FireAlarm(RCAlarm alarm)
        {
            CallEventAsync(AlarmRaisedEvent, new RCAlarmClientArgs(alarm));
        }


        /// <summary>
        /// Looks up the device client on every access; throws without a server client, and gives
        /// null if the registered client is not an RCDeviceClient.
        /// </summary>
        protected RCDeviceClient DevClient
        {
            get
            {
                if (ServerClient != null)
                {
                    return (ServerClient.GetServiceClient(typeof(IRCDeviceManager)) as RCDeviceClient);
                }
                else
                {
                    throw new Exception("No Client set");
                }
            }
        }

        /// <summary>
        /// Statuses are compared exactly: Unacknowledged needs a device lookup first, Acknowledged
        /// and Handled notify at once, and any other status or a null alarm is ignored.
        /// </summary>
        protected void AlarmClient_AlarmRaised(object sender, RCAlarmClientArgs args)
        {
            if (args != null &&
                args.Alarm != null)
            {
                if (args.Alarm.Status == "Unacknowledged")
                {
                   // The alarm is passed as async state so the completion callback can recover it.
                   DevClient.BeginGetDeviceInfo(args.Alarm.Event.ResourceID, OnGetDeviceInfoComplete, args.Alarm);
                }
                else if (args.Alarm.Status == "Acknowledged" ||
                         args.Alarm.Status == "Handled")
                {
                    Notify(args.Alarm);
                }
            }
        }

        /// <summary>
        /// Ends the device lookup and raises UnAckedAlarmRaised with the device; if the lookup
        /// fails, that event is not raised for the alarm.
        /// </summary>
        private void OnGetDeviceInfoComplete(IAsyncResult asyncResult)
        {
            try
            {
                RCDevice device = DevClient.EndGetDeviceInfo(asyncResult);
                RCAlarm alarm = asyncResult.AsyncState as RCAlarm;

                Notify(alarm, device);
            }
            catch (Exception e)
            {
                // Unwraps to the innermost exception so the log shows the root cause.
                while (e.InnerException != null) { e = e.InnerException; }
                RCLog.WARN("RCAlarmClient", "Failed to get associated device info for alarm:{0}", e);
            }
        }

        private void Notify(RCAlarm alarm)
        {
            Notify(alarm, null);
        }

        /// <summary>
        /// Only the Unacknowledged event carries the device; for example, a Handled alarm becomes
        /// AlarmClosed with the device dropped.
        /// </summary>
        private void Notify(RCAlarm alarm, RCDevice device)
        {
            if (alarm != null &&
                alarm.Status != null)
            {
                if (alarm.Status == "Unacknowledged")
                {
                    CallEventAsync(UnAckedAlarmRaisedEvent, new RCAlarmClientArgs(alarm, device));
                }
                else if (alarm.Status == "Acknowledged")
                {
                    CallEventAsync(AlarmAckedEvent, new RCAlarmClientArgs(alarm));
                }
                else if (alarm.Status == "Handled")
                {
                    CallEventAsync(AlarmClosedEvent, new RCAlarmClientArgs(alarm));
                }
            }
            else
            {
                RCLog.WARN("RCAlarmClient", "Could not notify alarm state: Null Alarm or Alarm Status");
            }
        }



		#region Overriden from RCServiceClient

		protected override void Dispose(bool isDisposing)
		{
			try
			{}
			finally
			{
				// The class holds no resources of its own, so disposal goes straight to the base.
				base.Dispose(isDisposing);
			}
		}

		/// <summary>
		/// Called when an event is fired on the server.
		/// </summary>
		protected override void OnEvent(RCEvent evt)
		{
			// Any of these three server event types triggers a fresh poll rather than using the
			// event's content.
			switch (evt.EventType)
			{
				case "PelviVel.Alarms.Event.AlarmRaised":
                case "PelviVel.Alarms.Event.AlarmAcknowledged":
                case "PelviVel.Alarms.Event.AlarmClosed":
                    OneWayInvoke("PollForAlarms");
					break;
			}

			// The base still sees every event, alarm events included.
			base.OnEvent (evt);
		}

		#endregion


		#region Events

		public event RCAlarmClientHandler AlarmRaised
		{
			// Handlers live in the base class's table under the name key, not in a field.
			add { AddHandler(AlarmRaisedEvent, value); }
			remove { RemoveHandler(AlarmRaisedEvent, value); }
		}

        /// <summary>
        /// events containing device info (after device information has been resolved)
        /// </summary>
        public event RCAlarmClientHandler UnAckedAlarmRaised
        {
            add { AddHandler(UnAckedAlarmRaisedEvent, value); }
            remove { RemoveHandler(UnAckedAlarmRaisedEvent, value); }
        }
        public event RCAlarmClientHandler AlarmAcked
        {
            add { AddHandler(AlarmAckedEvent, value); }
            remove { RemoveHandler(AlarmAckedEvent, value); }
        }
        public event RCAlarmClientHandler AlarmClosed
		{
			add { AddHandler(AlarmClosedEvent, value); }
			remove { RemoveHandler(AlarmClosedEvent, value); }
		}

		#endregion



		#region AckAlarm

		public bool CanAckAlarm
		{
			// Asks the base whether the named method AckAlarm may be called.
			get { return CanCallMethod("AckAlarm"); }
		}

        public IAsyncResult BeginAckAlarm(string alarmID, string userData, AsyncCallback callback, object asyncState)
        {
            // A single ID is wrapped in a one-element array, so both overloads pass AckAlarm the
            // same argument shape.
            return BeginInvoke("AckAlarm", new object[] { new string[] { alarmID }, userData }, callback, asyncState);
        }

        public IAsyncResult BeginAckAlarm(string[] alarmIDs, string userData, AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("AckAlarm", new object[] { alarmIDs, userData }, callback, asyncState);
        }

        /// <summary>
        /// Acks each ID in a separate server call; if one throws, earlier IDs stay acked and the
        /// later IDs and the re-poll are skipped.
        /// </summary>
        public void AckAlarm(string[] alarmIDs, string userData)
        {
            ParamCheck.NotNullOrEmpty(alarmIDs);

            LOG.DEBUG(true, "Acknowledging alarms : Count {0}", alarmIDs.Length);

            foreach (var id in alarmIDs)
            {
                Service.AckAlarm(Token, id, userData);
            }

            // A re-poll picks up the status changes the acks cause.
            OneWayInvoke("PollForAlarms");
        }

        public void EndAckAlarm(IAsyncResult asyncResult)
        {
            EndInvoke("AckAlarm", asyncResult);
        }

		#endregion

		#region CloseAlarm

		public bool CanCloseAlarm
		{
			get { return CanCallMethod("CloseAlarm"); }
		}

		public IAsyncResult BeginCloseAlarm(string alarmID, string userData, AsyncCallback callback, object asyncState)
		{
			return BeginInvoke("CloseAlarm", new object[] { new string[] { alarmID }, userData }, callback, asyncState);
		}

        public IAsyncResult BeginCloseAlarm(string[] alarmIDs, string userData, AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("CloseAlarm", new object[] { alarmIDs, userData }, callback, asyncState);
        }

        /// <summary>
        /// Same pattern as AckAlarm: one server call per ID, then a re-poll.
        /// </summary>
        public void CloseAlarm(string[] alarmIDs, string userData)
        {
            ParamCheck.NotNullOrEmpty(alarmIDs);

            LOG.DEBUG(true, "Closing alarms : Count {0}", alarmIDs.Length);

            foreach (var id in alarmIDs)
            {
                Service.CloseAlarm(Token, id, userData);
            }

            OneWayInvoke("PollForAlarms");
        }

		public void EndCloseAlarm(IAsyncResult asyncResult)
		{
			EndInvoke("CloseAlarm", asyncResult);
		}

		#endregion



		#region GetAlarmableEvents

		public bool CanGetAlarmableEvents
		{
			get { return CanCallMethod("GetAlarmableEvents"); }
		}

		public IAsyncResult BeginGetAlarmableEvents(AsyncCallback callback, object asyncState)
		{
			return BeginInvoke("GetAlarmableEvents", new object[0], callback, asyncState);
		}

		public string[] GetAlarmableEvents()
		{// called syncronously from the user thread
			// Calls the service directly, bypassing the base's invocation path.
			return Service.GetAlarmableEvents(Token);
		}

		public string[] EndGetAlarmableEvents(IAsyncResult asyncResult)
		{
			// The as cast yields null if the result is not a string array.
			return EndInvoke("GetAlarmableEvents", asyncResult) as string[];
		}

		#endregion


		#region GetAlarmsToRaise

		public bool CanGetAlarmsToRaise
		{
			get { return CanCallMethod("GetAlarmsToRaise"); }
		}

		public IAsyncResult BeginGetAlarmsToRaise(AsyncCallback callback, object asyncState)
		{
			return BeginInvoke("GetAlarmsToRaise", new object[0], callback, asyncState);
		}

		public string[] GetAlarmsToRaise()
		{// called syncronously from the user thread
			return Service.GetAlarmsToRaise(Token);
		}

		public string[] EndGetAlarmsToRaise(IAsyncResult asyncResult)
		{
            return EndInvoke("GetAlarmsToRaise", asyncResult) as string[];
		}

		#endregion


		#region SetAlarmsToRaise

		public bool CanSetAlarmsToRaise
		{
			get { return CanCallMethod("SetAlarmsToRaise"); }
		}

		public IAsyncResult BeginSetAlarmsToRaise(string[] alarmsToRaise, AsyncCallback callback, object asyncState)
		{
			return BeginInvoke("SetAlarmsToRaise", new object[] { alarmsToRaise }, callback, asyncState);
		}

		public void SetAlarmsToRaise(string[] alarmsToRaise)
		{// called syncronously from the user thread
			// Unlike ack and close, only null is rejected; an empty array is passed to the server.
			ParamCheck.NotNull(alarmsToRaise);

			Service.SetAlarmsToRaise(Token, alarmsToRaise);

            // Re-polls so alarms raised under the new settings arrive.
            OneWayInvoke("PollForAlarms");
		}

		public void EndSetAlarmsToRaise(IAsyncResult asyncResult)
		{
			EndInvoke("SetAlarmsToRaise", asyncResult);
		}

		#endregion
	}
}
