/*
 * AccessClient is both the control front end and the media sink for one recorded-media source. The
 * constructor registers the instance as its own sink and arms a one-shot receive timer. Playback,
 * position, speed, parameter and named-control requests go through GetCtrl to the source control
 * only when it reports the capability, and otherwise return neutral values. Each packet rearms the
 * timer and moves a position total, which is reported as a fraction of the export duration plus
 * one minute. Shutdown happens on receive timeout, a bad media start time, reaching full progress
 * or the source unregistering, and raises OnSrcClosed on a thread-pool thread.
 */
using System;
using System.Windows.Forms;
using Galvoza.Core.Logging;
using Galvoza.Core.Media;
using Galvoza.Core.Utilities;
using Galvoza.Shared;
using Galvoza.Core.Access;
using Galvoza.NetMedEx.Utility;
using Galvoza.Core;

namespace Galvoza.SDKs.NMAccessSDK
{
	/// <summary>
	/// Access Client - used to access recorded media
	/// </summary>
	internal class AccessClient : InternalSource, IMediaClient, IMediaControl, IMediaSink
	{
		/// <summary>
		/// m_nPacketCount counts 0 to 3 and reports on the next packet, so progress goes out on
		/// every fourth packet.
		/// </summary>
		const int PROG_INTERVAL_UPDATE = 3;
		/// <summary>
		/// Default receive timeout of 40 seconds. A value of -1 in m_rxTimeout turns the timer off
		/// in RefreshRxTimeout and OnRxPoll.
		/// </summary>
		const int PROG_RX_TIMEOUT_MS = 40000;
		/// <summary>
		/// Shared by all instances and raised with Interlocked so each sink name gets its own
		/// number.
		/// </summary>
		static int sm_nameIndex = 0;
		int m_rxTimeout = PROG_RX_TIMEOUT_MS;
		/// <summary>
		/// -1 means no reference timestamp yet. The next packet takes its own timestamp as the
		/// reference, so nothing is added for it.
		/// </summary>
		private long m_nLastTime = -1;
		ProgressUpdateHandler m_pfnHandler;

		TimeSpan m_tsDuration;
		TimeSpan m_tsPosition;
		int m_nPacketCount;
		string m_strName;
		System.Threading.Timer m_rxPollTimer;
		DateTime m_lastSend;
		DateTime m_startTime = DateTime.MinValue;
		/// <summary>
		/// Media may start up to one hour before the requested start time before it is rejected.
		/// </summary>
		const int TIME_TOLERANCE_MAX = 3600; // secs
		/// <summary>
		/// Milliseconds RefreshRxTimeout waits for SyncRoot.
		/// </summary>
		const int MEDIA_TIMEOUT = 1000;
		/// <summary>
		/// Set once shutdown begins. It blocks further packet handling and any second shutdown.
		/// </summary>
		bool m_fIsDisposing;
		/// <summary>
		/// Makes sure the completion shutdown fires only once.
		/// </summary>
		bool m_fSignalFinish;

		internal event SourceEventHandler OnSrcClosed;
		internal event EventHandler OnSrcStartEvent;

		public AccessClient(
			ProgressUpdateHandler pfnHandler,
			DateTime startTime,
			TimeSpan tsExportDuration)
		{
			m_pfnHandler = pfnHandler;
			m_startTime = startTime;
			// The added minute lowers the fraction. A 10-minute export is measured against 11
			// minutes, so progress reaches 1 only after 11 minutes of media time.
			m_tsDuration = tsExportDuration.Add(TimeSpan.FromMinutes(1));
			m_strName = "AccessClient" + System.Threading.Interlocked.Increment(ref sm_nameIndex);
			// Packets from the source now reach IMediaSink.SendMedia on this same object.
			AddSink(this);
			RefreshRxTimeout();
		}

		protected AccRouter Router
		{
			get
			{
				return AccRouter.GetInstance();
			}
		}

		//----------------------------------------------------------
		// We have to pass a state because we want this to work asynchronously
		// i.e close down the source async - otherwise we run the risk of locking out!
		protected void ShutdownSource(AccessDispReason cause)
		{
			lock (SyncRoot)
			{
				// The flag check makes repeated calls no-ops, so several shutdown paths can race
				// safely.
				if (IsDisposed || m_fIsDisposing) return;
				//-----------
				if (m_rxPollTimer != null)
				{
					m_rxPollTimer.Dispose();
					m_rxPollTimer = null;
				}
				if (OnSrcClosed != null)
				{
					// The event runs on the pool, not under SyncRoot. If nobody subscribes, no
					// event is raised, but the client is still marked as disposing.
					System.Threading.ThreadPool.QueueUserWorkItem(
						new System.Threading.WaitCallback(CloseSource),
						new SourceEventArgs(
							(m_src != null && m_src.SourceName != null) ? m_src.SourceName : string.Empty,
							cause));
				}
				m_fIsDisposing = true;
			}
		}

		void CloseSource(object evData)
		{
			if (OnSrcClosed != null)
				OnSrcClosed(this, evData as SourceEventArgs);
		}

		//--------- Control Methods ---------------------------------------------

		IMediaSourceControl GetCtrl(MedSrcCaps caps, string genCtrl)
		{
			// This is a two-stage check: first the capability, then an exact match of the name in
			// ListControls. It gives null when the list is null or the name is missing.
			IMediaSourceControl ctrl = GetCtrl(caps);
			if (ctrl == null) return null;
			string[] sLst = ctrl.ListControls();

			for (int cnt = 0; sLst != null && cnt < sLst.Length; cnt++)
			{
				if (sLst[cnt] == genCtrl)
					return ctrl;
			}
			return null;
		}

		IMediaSourceControl GetCtrl(MedSrcCaps caps)
		{
			lock (SyncRoot)
			{
				// Callers treat null as "not supported". That covers a disposed client, a missing
				// source, a lost connection, a missing control or a missing capability.
				if (IsDisposed || IsDisposing) return null;
				//------
				if (m_src == null)
				{
					LOG.INFO_SDK("No media sink has been set");
					return null;
				}
				if (!IsConnected) return null;
				if (m_src.SourceControl == null) return null;
				//-------
				if (!m_src.SourceControl.IsCapable(caps)) return null;
				//-------------------
				return m_src.SourceControl;
			}
		}

		//-----------------------------------------------------------
		protected override void Dispose(bool disposing)
		{
			lock (SyncRoot)
			{
				if (IsDisposed) return;
				//------------------------
				if (disposing)
				{
					try
					{
						if (m_rxPollTimer != null)
						{
							m_rxPollTimer.Dispose();
							m_rxPollTimer = null;
						}

						RemoveSink(this);
						Disconnect();
					}
					catch (Exception exDis)
					{
						LOG.WARN_SDK("Failed to disconnect during object disposal: {0}", exDis.Message);
					}
				}
			}
		}

		#region IMediaClient Members

		public bool CanStartAndStop
		{
			get
			{
				return (GetCtrl(MedSrcCaps.StartStop) != null);
			}
		}

		public bool CanPauseAndResume
		{
			get
			{
				return (GetCtrl(MedSrcCaps.PlayPause) != null);
			}
		}

		public bool CanAdjustPosition
		{
			get
			{
				return (GetCtrl(MedSrcCaps.SetPosition) != null);
			}
		}

		public bool CanAdjustSpeed
		{
			get
			{
				// Speed changes require both CAN_SET_SPEED and CAN_GET_SPEED (MedSrcCaps.Speed),
				// while reading speed needs only CAN_GET_SPEED.
				return (GetCtrl(MedSrcCaps.Speed) != null);
			}
		}

		public bool CanRequestKeyFrame
		{
			get
			{
				return (GetCtrl(MedSrcCaps.CAN_REQUEST_KEYFRAME) != null);
			}
		}

		public double MinSpeed
		{
			get
			{
				IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.CAN_GET_SPEED);
				// A connected source without speed reporting counts as normal speed (1). A
				// disconnected one gives 0.
				if (ctrl == null)
					return IsConnected ? 1 : 0;
				return ctrl.MinSpeed;
			}
		}

		public double MaxSpeed
		{
			get
			{
				IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.CAN_GET_SPEED);
				if (ctrl == null)
					return IsConnected ? 1 : 0;
				return ctrl.MaxSpeed;
			}
		}

		public bool IsStarted
		{
			get
			{
				IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.StartStop);
				// Without start/stop capability, being connected counts as started.
				if (ctrl == null)
					return IsConnected;
				return ctrl.Running;
			}
		}

		public bool IsPaused
		{
			get
			{
				IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.PlayPause);
				if (ctrl == null) return false;
				return ctrl.Paused;
			}
		}

		public double Position
		{
			get
			{
				IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.SetPosition);
				// -1 is the "unknown" result. Positions are in milliseconds.
				if (ctrl == null) return -1;
				return ctrl.AbsPosition.TotalMilliseconds;
			}
			set
			{
				IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.SetPosition);
				if (ctrl == null) { LOG.DEBUG_SDK("Source is not capable of changing position"); return; }
				//-------------
				LOG.INFO_SDK("Set position to {0}", value);
				// For example, 2500 becomes a 2.5-second absolute position.
				ctrl.AbsPosition = TimeSpan.FromMilliseconds(value);
			}
		}

		public double Length
		{
			get
			{
				IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.CAN_GET_LENGTH);
				if (ctrl == null) return -1;
				return ctrl.TotalLength.TotalMilliseconds;
			}
		}

		public double Speed
		{
			get
			{
				IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.CAN_GET_SPEED);
				if (ctrl == null)
					return IsConnected ? 1 : 0;
				return ctrl.Speed;
			}
			set
			{
				IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.Speed);
				if (ctrl == null) return;
				//-------------
				LOG.INFO_SDK("Setting speed to {0}", value);
				ctrl.Speed = value;
			}
		}

		public void Resume()
		{
			IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.PlayPause);
			if (ctrl == null) return;
			LOG.INFO_SDK("Resuming stream");
			//-----------------------
			ctrl.Paused = false;
			return;
		}

		public void Start()
		{
			LOG.INFO_SDK("Starting stream");

			IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.StartStop);
			if (ctrl == null) return;
			LOG.INFO_SDK("Starting source");
			ctrl.Start();
		}

		public void Stop()
		{
			IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.StartStop);
			if (ctrl == null) return;
			ctrl.Stop();
		}

		public void RequestKeyFrame()
		{
			IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.CAN_REQUEST_KEYFRAME);
			if (ctrl == null) return;
			LOG.DEBUG_SDK("Requesting key frame");

			ctrl.KeyFrame();
		}

		public void Pause()
		{
			IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.PlayPause);
			if (ctrl == null) return;
			ctrl.Paused = true;
			return;
		}

		public object GetParameter(string strParamName)
		{
			IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.CAN_USE_PARAMETERS);
			if (ctrl == null) return null;
			return ctrl.GetParameter(strParamName);
		}

		public bool IsParameterQuerySupported(string strParamName)
		{
			IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.CAN_USE_PARAMETERS);
			if (ctrl == null) return false;
			foreach (string s in ctrl.ListParameters())
			{
				if (s == strParamName) return true;
			}
			return false;
		}

		public object GenericControl(string controlName, object controlData)
		{
			IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.CAN_USE_GENERIC_CONTROL, controlName);
			if (ctrl == null) return null;
			switch (controlName)
			{
				case "playSkipNearestKeyFrame":
				case "playNearestKeyFrame":
					// Input param is msecs
					// Output param is in msecs
					{
						// controlData must be a boxed double, or the cast throws. For example,
						// 1500.0 becomes a 1.5-second TimeSpan.
						double dStartPos = (double)controlData;
						controlData = TimeSpan.FromMilliseconds(dStartPos);
					}
					break;
			}

			object ret = ctrl.Control(controlName, controlData);
			switch (controlName)
			{
				case "playSkipOneIFrameBW":
				case "playSkipNearestKeyFrame":
				case "playNearestKeyFrame":
					{
						// These controls return a TimeSpan, which is turned back into
						// milliseconds. playSkipOneIFrameBW gets its input unchanged.
						TimeSpan tsPlayStart = (TimeSpan)ret;
						ret = tsPlayStart.TotalMilliseconds;
					}
					break;
			}
			return ret;
		}

		public bool IsGenericControlSupported(string controlName)
		{
			return GetCtrl(MedSrcCaps.CAN_USE_GENERIC_CONTROL, controlName) != null;
		}

		#endregion

		#region IMediaSink Members

		IMediaSource IMediaSink.Source
		{
			get { return m_src; }
		}

		IStatHandler[] IMediaSink.StatHandlers
		{
			get { return null; }
		}

		void IMediaSink.RegisterSource(IMediaSource src)
		{
			// information is available from the source - so nothing to do here!
		}

		void IMediaSink.UnregisterSource(IMediaSource src)
		{
			// Shutdown is queued on the pool with reason RxSrcComplete rather than run inside the
			// source's call.
			System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(DestroySession));
		}

		bool IMediaSink.CanHandle(MediaDescription desc)
		{
			return true;
		}

		void DestroySession(object objState)
		{
			ShutdownSource(AccessDispReason.RxSrcComplete);
		}

		void OnRxPoll(object state)
		{
			lock (SyncRoot)
			{
				if (IsDisposed) return;
				//------
				if (m_rxPollTimer == null) return;
				if (m_rxTimeout == -1) return;
				// The timer is one-shot, so it must be rearmed here. With a 40000 ms timeout, a
				// last packet 41 s ago shuts down the source, while one 10 s ago rearms for
				// another full 40 s.
				if ((DateTime.UtcNow - m_lastSend).TotalMilliseconds > m_rxTimeout)
				{
					LOG.WARN_SDK("Rx timeout has occurred in AccessClient {0}", m_strName);
					try
					{
						ShutdownSource(AccessDispReason.RxTimeout);
					}
					catch (Exception exTy)
					{
						LOG.ERROR("Caught exception in receive timer", exTy);
					}
				}
				else
				{
					// Restart it
					if (m_rxPollTimer != null)
						m_rxPollTimer.Change(m_rxTimeout, System.Threading.Timeout.Infinite);
				}
			}
		}

		protected void RefreshRxTimeout()
		{
			// After the lock, this creates the timer if it is missing, drops it when the timeout
			// is -1, and otherwise pushes the deadline out again.
			using (TimedLock lk = TimedLock.Lock(SyncRoot, MEDIA_TIMEOUT, true))
			{
				CheckDisposed();
				//--------
				m_lastSend = DateTime.UtcNow;
				if (m_rxPollTimer == null)
				{
					if (m_rxTimeout != -1)
						m_rxPollTimer = new System.Threading.Timer(new System.Threading.TimerCallback(OnRxPoll), null, m_rxTimeout, System.Threading.Timeout.Infinite);
				}
				else if (m_rxTimeout == -1)
				{
					if (m_rxPollTimer != null)
					{
						m_rxPollTimer.Dispose();
						m_rxPollTimer = null;
					}
				}
				else
				{
					m_rxPollTimer.Change(m_rxTimeout, System.Threading.Timeout.Infinite);
				}
			}
		}

		void IMediaSink.SendMedia(MediaPacket mPacket)
		{
			// The refresh comes before the disposing check, so every arriving packet counts as
			// activity.
			RefreshRxTimeout();
			if (m_fIsDisposing) return;
			//----------
			if (!DateTimeUtil.IsMinDateTime(m_startTime) && m_fInitial)
			{
				m_fInitial = false;
				if (mPacket.MediaParameters != null && mPacket.MediaParameters["mediastarttime"] != null)
				{
					//
					// Although rare, the clocks of each machine may differ substantially
					//
					if (((DateTime)mPacket.MediaParameters["mediastarttime"]).ToLocalTime() <
						m_startTime.Subtract(TimeSpan.FromSeconds(TIME_TOLERANCE_MAX)))
					{
						ShutdownSource(AccessDispReason.InvalidMediaTime);
						m_fIsDisposing = true;
						return;
					}
				}
			}

			if (m_pfnHandler != null)
			{
				if (m_nLastTime < 0)
					m_nLastTime = (long)mPacket.ProfileInformation.Timestamp;
				// The absolute difference is used, so a backward jump in timestamps still adds to
				// the position.
				long timeDiff = ((long)mPacket.ProfileInformation.Timestamp - m_nLastTime);
				if (timeDiff < 0)
					timeDiff = -timeDiff;

				if (timeDiff > 0)
				{
					// The difference is rescaled from the packet's timestamp units to milliseconds
					// before it is added.
					ulong tonMilli = MediaTime.ConvertTime(
						(ulong)timeDiff,
						(uint)mPacket.ProfileInformation.TimestampUnits,
						1000);
					m_tsPosition = m_tsPosition.Add(TimeSpan.FromMilliseconds(tonMilli));
					m_nLastTime = (long)mPacket.ProfileInformation.Timestamp;
				}

				if (m_nPacketCount >= PROG_INTERVAL_UPDATE)
				{
					// For example, 5.5 minutes of position over an 11-minute duration gives 0.5.
					double nProg = (((double)m_tsPosition.TotalMilliseconds / (double)m_tsDuration.TotalMilliseconds));
					double nProgAdj = nProg;
					if (nProgAdj > 1) nProgAdj = 1; // don't want to confound the listener
					SendProgressUpdate(this, nProgAdj);
					m_nPacketCount = 0;

					// The unclamped value decides completion. The shutdown happens only when
					// someone listens to OnSrcClosed.
					if (nProg >= 1 && !m_fSignalFinish && OnSrcClosed != null)
					{
						m_fSignalFinish = true;
						ShutdownSource(AccessDispReason.RxSrcComplete);
						return;
					}
				}
				else m_nPacketCount++;
			}
		}

		void SendProgressUpdate(object objSender, double nFraction)
		{
			try
			{
				// Listener exceptions are swallowed so they cannot stop media delivery.
				m_pfnHandler(objSender, nFraction);
			}
			catch
			{
			}
		}

		void IMediaSink.ControlSink(MediaSnkCtrl ctrl, object data)
		{
			switch (ctrl)
			{
				case MediaSnkCtrl.RESYNC:
					{
						// NOTE: there used to be a MediaSnkCtrl.ControlSink_ResetTimestamp
						// So that the media source could call into this method and indicate
						// that the timestamp should be reset, but that has been removed now
						// (perhaps it will return in the future) and so we just sensefully default things here.
						m_nLastTime = -1;
					} break;
				case MediaSnkCtrl.SOURCE_SHUTDOWN:
					// Let's not bother!
					break;
				case MediaSnkCtrl.STARTED:
					// Let's not bother!
					break;
				case MediaSnkCtrl.PAUSED:
				case MediaSnkCtrl.STOPPED:
					// Dropping the timer stops a paused or stopped stream from timing out. The
					// next packet recreates it through RefreshRxTimeout.
					lock (SyncRoot)
					{
						if (m_rxPollTimer != null)
						{
							m_rxPollTimer.Dispose();
							m_rxPollTimer = null;
						}
					}
					break;
				case MediaSnkCtrl.UNPAUSED:
					if (OnSrcStartEvent != null)
					{
						try
						{
							// Subscriber exceptions are ignored.
							OnSrcStartEvent(this, new EventArgs());
						}
						catch { }
					}
					break;
				case MediaSnkCtrl.SET_UTC_STARTTIME:
					{
						// data must be a DateTime. It is stored as local time to match the
						// mediastarttime comparison in SendMedia.
						DateTime startTime = (DateTime)data;
						m_startTime = startTime.ToLocalTime();
					}
					break;
			}
		}

		string IMediaSink.SinkName
		{
			get { return m_strName; }
		}

		#endregion

		/// <summary>
		/// Stays true until a packet arrives while a start time is set, so a SET_UTC_STARTTIME sent
		/// later still gets checked.
		/// </summary>
		bool m_fInitial = true;
	}

	/// <summary>
	/// Passed in SourceEventArgs to OnSrcClosed subscribers to say why the source closed.
	/// </summary>
	internal enum AccessDispReason
	{
		RxTimeout = 0,
		UserDisposal = 1,
		InvalidMediaTime = 2,
		RxSrcComplete = 3,
	}
}
