/*
 * Alarm device that feeds server events into an optional complex alarm logic and raises a
 * ComplexAlarm event from it. The logic is built from the device's ComplexAlarmLogic parameter,
 * and each change of its state raises a fresh event. A 60-second timer re-raises the last event,
 * marked as duplicate, while the state stays true. Without logic, incoming events are ignored and
 * the timer raises nothing.
 */
using System;
using JaldeMex.CCTV;
using System.Timers;

namespace JaldeMex.CCTV.NetDevice.Galvoza
{
	[RCNetDeviceAttribute(DevTypeID, RCConst.DeviceSubType.Alarm)]
	internal sealed class AlarmDevice : RCNetDeviceBase, IRCServerEventSink
	{
		public const string DevTypeID = "A6430B61F621480EB0FF9FA312262598";
		public const string DevSubType = RCConst.DeviceSubType.Alarm;

		private AlarmService m_alarmSvc;
		private string m_name = null;

		/// <summary>
		/// Null when the parameter is empty or Deserialise returns null; every handler checks for
		/// this.
		/// </summary>
		private RCLogic m_logic = null;
		private RCEvent m_lastEvent = null;
		private Timer m_timer;
		
		public AlarmDevice(RCDevice device) : base(device)
		{
			m_alarmSvc = new AlarmService();
			m_name = device.Name;

			RegisterService(m_alarmSvc);

			string value = device.GetStringValue(RCConst.Param.ComplexAlarmLogic, "");

			if (!string.IsNullOrEmpty(value))
			{
				m_logic = JaldeMex.CCTV.RCLogic.Deserialise(value);
				if (m_logic != null)
					m_logic.LogicChanged += new EventHandler<LogicEventArgs>(OnLogicChanged);
			}

			// The interval is 60000 ms, and with AutoReset the tick repeats every minute until
			// Dispose stops it.
			m_timer = new Timer(60000);
			m_timer.Elapsed += new ElapsedEventHandler(OnTimerTick);
			m_timer.AutoReset = true;
			m_timer.Start();

			// The starting event is already marked as duplicate and carries the logic's state,
			// which is false when there is no logic.
			m_lastEvent = new RCEvent(
					RCObject.GetNewID(), 
					new RCTimestamp(DateTime.Now, TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now)), 
					RCConst.CoreEvents.CustomEventName("ComplexAlarm"), 
					"Complex Alarm", 
					"UnknownLocation", 
					"UnknownUsername", 
					this.DeviceID,
					new RCParam(RCConst.Param.DuplicateEvent, true), new RCParam(RCConst.Param.EventState, m_logic != null && m_logic.State));
		}

		private void OnTimerTick(object sender, ElapsedEventArgs e)
		{
			if (m_logic != null && m_logic.State)
			{
				// Events built in OnLogicChanged lack the duplicate marker, so the first re-raise
				// adds it. The change itself was raised without the marker.
				if (m_lastEvent[RCConst.Param.DuplicateEvent] == null)
					m_lastEvent.Add(new RCParam(RCConst.Param.DuplicateEvent, true));

				RaiseEvent(m_lastEvent);
			}
		}

		private void OnLogicChanged(object sender, LogicEventArgs e)
		{
			if (m_logic != null)
			{
				// Each change gets a new event and ID carrying the current state, and that event
				// becomes the one the timer repeats.
				m_lastEvent = new RCEvent(
					RCObject.GetNewID(), 
					new RCTimestamp(DateTime.Now, TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now)), 
					RCConst.CoreEvents.CustomEventName("ComplexAlarm"), "Complex Alarm", 
					"UnknownLocation", 
					"UnknownUsername", 
					this.DeviceID, 
					new RCParam(RCConst.Param.EventState, m_logic.State));

				RaiseEvent(m_lastEvent);
			}
		}

		protected override IRCServerEventSink GetEventSink()
		{
			return this;
		}

		protected override void Dispose(bool isDisposing)
		{
			if (isDisposing && m_timer != null)
			{
				m_timer.Stop();
				// Removing with a new delegate works because delegates with the same target and
				// method compare equal.
				m_timer.Elapsed -= new ElapsedEventHandler(OnTimerTick);
				m_timer.Dispose();
			}
			if (isDisposing && m_logic != null)
			{
				m_logic.Dispose();
			}
			base.Dispose(isDisposing);
		}

		#region IRCServerEventSink Members

		/// <summary>
		/// Builds a new array on every read.
		/// </summary>
		string[] IRCServerEventSink.HandledEvents
		{
			get {
				return new string[] {
					RCConst.MceEvent.MotionDetection,
					RCConst.MceEvent.TriggerAlarm,
					RCConst.MceEvent.VideoLost,
					RCConst.MceEvent.VideoRestored,
					RCConst.CoreEvents.CustomEventRoot
				}; }
		}

		/// <summary>
		/// Server events arrive here because GetEventSink returns this device. They are dropped
		/// when no logic is configured.
		/// </summary>
		void IRCServerEventSink.SendEvent(RCEvent evt)
		{
			if (m_logic != null)
				m_logic.SignalEvent(evt);
		}

		#endregion
	}
}
