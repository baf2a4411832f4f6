using System;
using System.Threading;

using Galvoza.Core.Media;
using Galvoza.Core.Utilities;
using Galvoza.Core.Messaging;
using Galvoza.Core.DataConn;

using TALRELINAcquire.PTMessaging;

namespace Galvoza.Rensavan
{
	/// <summary>
	/// Summary description for BladeRecordSource.
	/// </summary>
	class BladeRecordSource : BladeBaseSource, IMediaSourceControl
	{
		/// <summary>
		/// Seconds subtracted from the current time to give the latest recorded point used by
		/// TotalLength.
		/// </summary>
		private const int TIME_END_OFFSET = 240;
		#region member data

		// throtting data
		private DateTime	m_endTime;
		private bool		m_fIsDisposing = false;
		private bool		m_fThrottle = false;
		private bool		m_fFrameResync = false;
		private bool		m_fStartRequired = false;

		private bool		m_fExport = false;

		#endregion


		#region control interface
		private DateTime	m_startTime = DateTime.MinValue;
		private double		m_nSpeed = 1.0;
		private bool		m_fForward = true;
		private DateTime	m_currentPosition = DateTime.MinValue;
		private static MedSrcCaps sm_caps = (MedSrcCaps.Pause |
			MedSrcCaps.CAN_SET_POS_REL |
			MedSrcCaps.CAN_START |
			MedSrcCaps.Position |
			MedSrcCaps.Seeking |
			MedSrcCaps.CAN_SET_POS_REL |
			MedSrcCaps.Speed |
			MedSrcCaps.CAN_STOP |
			MedSrcCaps.CAN_START);
		/// <summary>
		/// True until the first packet with a real timestamp; that packet fixes the start time and
		/// raises SET_UTC_STARTTIME once.
		/// </summary>
		private bool		m_fInitial = true;
		/// <summary>
		/// Cleared while control commands reshape the stream, so OnMedia drops packets left over
		/// from the old playback state.
		/// </summary>
		private volatile bool		m_fValid = true;

		/// <summary>
		/// Signalled means packets flow. Reset on pause, so the media thread blocks in OnMedia
		/// until unpaused.
		/// </summary>
		private ManualResetEvent m_evUnPaused = new ManualResetEvent(true);
		#endregion


		/// <summary>
		/// A max endTime gives an open-ended stream with no receive timeout. Any other endTime
		/// marks an export, bounded by the end time.
		/// </summary>
		internal BladeRecordSource(string strSourceID, string strID, int nCameraNumber, NetNode remoteControlAddress, NetNode mediaDestination, ConnectionProtocol mediaProtocol, ISourceTable srcTable, DateTime startTime, DateTime endTime, bool fThrottled, RensavanSession session)
			: base(strSourceID, strID, nCameraNumber, remoteControlAddress, mediaDestination, mediaProtocol, srcTable, session, new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_MPEG4, MediaFamilyType.RecordMPEGV | MediaFamilyType.RawMPEGV, ProfileType.PFL_NONE))
		{
			// if dateTime max, stream is open ended, else will bound throttling
			if (DateTimeUtil.IsMaxDateTime(endTime))
			{
				this.RxTimeout = -1;
			}
			else
			{
				m_fExport = true;
			}

			m_endTime				= endTime;
			m_fThrottle				= fThrottled;

			// blade doesn't have initiation/plz stop blocking mechanism - so make sure initiation time is infinity
			this.InitTimeout = -1;
			
			m_currentPosition = m_startTime = startTime;
			// An unthrottled stream is relabelled with the live media family, though it plays
			// recorded video.
			if (m_fThrottle)
			{
				this.Description.AddFormatParameter("StreamThrottle", false);
			} else
				this.Description.MediaFamily = MediaFamilyType.LiveMPEGV | MediaFamilyType.RawMPEGV;

			this.SetControlInterface(this);
		}

		protected override bool LiveSource {get {return false;}}

		protected override KTStreamType GetStreamType()
		{				
			if (m_mediaProtocol == ConnectionProtocol.TCP)
				return KTStreamType.CUSTOM_MP4PS_TCP_PLAYBACK;

			return KTStreamType.CUSTOM_MP4PS_UDP_PLAYBACK;
		}

		#region handle paused state

		private bool PausePlayback(bool fPause)
		{
			MsgRspHandler cmdReply = new MsgRspHandler();
			
			KTVideoStreamControl kTStreamControl = new KTVideoStreamControl();

			kTStreamControl.VideoControlCommand	= fPause ? KTVideoControlCommand.PAUSE : KTVideoControlCommand.UNPAUSE;
			kTStreamControl.StreamID			= m_nStreamID;
			kTStreamControl.CommandData			= 0;
			kTStreamControl.StartTime			= null;

			try
			{
				if (!m_session.SendControlMessage(kTStreamControl, cmdReply, (int)PayloadType.TYPE_KT_VIDEO_STREAM_CONTROL))
					return false;

				KTVideoStreamControlReply rsp = cmdReply.ResponseMessage as KTVideoStreamControlReply;
				if (rsp == null)
					return false;	

				if (rsp.ControlStreamResult != KTVideoStreamStatus.SUCCESS)
					return false;
			}
			catch
			{
				return false;
			}
			finally
			{
				cmdReply.Dispose();
			}

			return true;
		}

		#endregion

		#region retrieve new stream info from blade server for perf driven data changes

		private bool StopPlayback()
		{
			return StopStream();
		}

		/// <summary>
		/// Stops the stream, flushes sinks, then restarts in single-step mode. Forward steps start
		/// 5 s past the current position and backward steps 1 s before it. On return the unpause
		/// event is reset, so the media thread holds the next frame until unpaused, and that
		/// unpause restarts playback because m_fStartRequired is set.
		/// </summary>
		private bool SingleStep(bool fForward)
		{
			MsgRspHandler cmdReply = new MsgRspHandler();
			
			// stop the video stream, and restart in single step mode
			KTVideoStreamControl kTStreamControl = new KTVideoStreamControl();

			kTStreamControl.VideoControlCommand	= (fForward ? KTVideoControlCommand.SINGLE_STEP_FORWARD : KTVideoControlCommand.SINGLE_STEP_BACKWARDS);
			kTStreamControl.StreamID			= m_nStreamID;
			kTStreamControl.CommandData			= 0;
			
				
			StopStream();
			
			m_fValid = false;
			m_fStartRequired = true;
			
			m_fFrameResync = true;
			
            // try to ensure we really are stopped - just in case they already call play
			// to ensure packet flow - the blade may keep sending packets after a stop
			m_evUnPaused.Set();

			// Gives the recorder time to stop sending, since packets can keep arriving after a
			// stop.
			Thread.Sleep(1000);
			ControlSinks(MediaSnkCtrl.STOPPED, null);

			if (fForward)
			{
				kTStreamControl.StartTime = new WelbevelDateTime(m_currentPosition.Add(TimeSpan.FromSeconds(5)).Ticks);
			}else
			{
				kTStreamControl.StartTime = new WelbevelDateTime(m_currentPosition.Subtract(TimeSpan.FromSeconds(1)).Ticks);
			}

			try
			{
				m_fValid = true;
				if (!m_session.SendControlMessage(kTStreamControl, cmdReply, (int)PayloadType.TYPE_KT_VIDEO_STREAM_CONTROL))
					return false;

				KTVideoStreamControlReply rsp = cmdReply.ResponseMessage as KTVideoStreamControlReply;
				if (rsp == null)
					return false;	

				if (rsp.ControlStreamResult != KTVideoStreamStatus.SUCCESS)
					return false;
			}
			catch
			{
				return false;
			}
			finally
			{
				cmdReply.Dispose();
				m_evUnPaused.Reset();
				m_sessionState = BladeSessionState.PAUSED;
			}

			return true;
		}

		#endregion

		#region start/stop playback mode
		
		/// <summary>
		/// Asks the recorder to switch this stream ID to TCP playback; true only on an opened
		/// status.
		/// </summary>
		private bool SwitchToPlaybackMode()
		{
			KTVideoStreamSourceSelect rdir = new KTVideoStreamSourceSelect();
			MsgRspHandler cmdReply = new MsgRspHandler();

			rdir.CameraNumber = m_nCameraNumber;				
			rdir.StreamID = m_nStreamID;
			rdir.StreamType = KTStreamType.CUSTOM_MP4PS_TCP_PLAYBACK;

			try
			{
				if (!m_session.SendControlMessage(rdir, cmdReply, (int)PayloadType.TYPE_KT_VIDEO_STREAM_SELECT))
					return false;

				KTVideoStreamSelectReply rsp = cmdReply.ResponseMessage as KTVideoStreamSelectReply;
				if (rsp == null)
					return false;	

				if (rsp.StreamSelectResult != KTVideoStreamStatus.SUCCESS)
					return false;
			}
			catch
			{
				return false;
			}
			finally
			{
				cmdReply.Dispose();
			}

			return true;
		}


		/// <summary>
		/// The wire value is an offset from normal speed. Forward: speed 1 sends 0, 2.5 sends 2,
		/// and speeds below 1 are clamped to 0. Backward: -1 sends 0 and -3 sends 2. Rounding is
		/// Ceiling(Abs), so fractions round up.
		/// </summary>
		private bool StartPlayback(bool fForward, double nSpeed, WelbevelDateTime startTime)
		{
			MsgRspHandler cmdReply = new MsgRspHandler();
			
			KTVideoStreamControl kTStreamControl = new KTVideoStreamControl();

			kTStreamControl.VideoControlCommand	= fForward ? KTVideoControlCommand.PLAY_FORWARD : KTVideoControlCommand.PLAY_BACKWARD;
			kTStreamControl.StreamID			= m_nStreamID;

			// use one as the offset value, to play at normal forward speed, don't have a negative
			// offset when playing backwards is required, so weird boundary transition
			if (fForward)
			{
				nSpeed -= 1;
				if (nSpeed < 0)
					nSpeed = 0;
			}
			else
				nSpeed += 1;

			kTStreamControl.CommandData			= (int)Math.Ceiling(Math.Abs(nSpeed));
			kTStreamControl.StartTime			= startTime;
			
			try
			{
				// Unblocks the media thread before the command goes out, so a paused source starts
				// delivering again.
				m_evUnPaused.Set();

				if (!m_session.SendControlMessage(kTStreamControl, cmdReply, (int)PayloadType.TYPE_KT_VIDEO_STREAM_CONTROL))
					return false;

				KTVideoStreamControlReply rsp = cmdReply.ResponseMessage as KTVideoStreamControlReply;
				if (rsp == null)
					return false;	

				if (rsp.ControlStreamResult != KTVideoStreamStatus.SUCCESS)
					return false;
			}
			catch
			{
				return false;
			}
			finally
			{
				// Set in finally, so the state reads STREAMING even when the command failed.
				m_sessionState = BladeSessionState.STREAMING;
				cmdReply.Dispose();
			}

			return true;
		}

		#endregion

		#region handle incoming media data

		/// <summary>
		/// Drops packets until a key frame arrives after a resync. It records the stream position,
		/// and the first real timestamp fixes the start time. Each packet is tagged with speed,
		/// start time and a 90 kHz absolute time. Past end time plus one minute, it marks the last
		/// packet and disposes the source on the thread pool.
		/// </summary>
		protected override void OnMedia(MediaPacket mPacket)
		{
			if (m_fIsDisposing || !m_fValid)
				return;

			// first time through, or after changed a stream parameter bool to periodically
			// resync with playback
			if (m_fFrameResync)
			{
				if (((mPacket.Type & PacketType.PKT_WHOLEFRAME) == 0) && ((mPacket.Type & PacketType.PKT_STARTOFFRAME) == 0))
					return;

				if ((mPacket.Type & PacketType.PKT_KEYFRAME) == 0)
					return;

				m_fFrameResync = false;
			}
	
			DateTime dtCurrent = m_currentPosition;
			if(mPacket.MediaParameters["absDateTime"] != null)
			{
				dtCurrent = (DateTime)mPacket.MediaParameters["absDateTime"];
								
				// if have a new dateTime, then send out some events
				if (!DateTimeUtil.IsMinDateTime(dtCurrent) && m_fInitial)
				{
					if(m_fExport)
					{
						// For exports the requested span is kept but rebased on the first actual
						// frame time. For example, a 10:00–10:05 request whose first frame is
						// 10:00:03 ends at 10:05:03.
						m_startTime = dtCurrent;
						TimeSpan timeSpan = m_endTime - m_startTime;  //calculate timespan based on user desired time span
						m_endTime = dtCurrent.Add(timeSpan);		  //set the end time= current time + desired span.
					}
					// export node
					ControlSinks(MediaSnkCtrl.SET_UTC_STARTTIME, m_startTime.ToUniversalTime());
						
					m_fInitial = false;
				}
			}
										
			// update the current position
			m_currentPosition = dtCurrent;

			// set the thumb speed to what we really want - since speed, chases current position always
			mPacket.MediaParameters["speed"] = Math.Ceiling(Math.Abs(m_nSpeed));
			mPacket.MediaParameters["mediastarttime"] = m_startTime.ToUniversalTime();
			TimeSpan offset=((IMediaSourceControl)this).AbsPosition;
			// Converts the millisecond offset to 90 kHz units; 2000 ms gives 180000.
			ulong absTime= MediaTime.ConvertTime((ulong)offset.TotalMilliseconds, 1000, 90000);
			mPacket.AddMediaParameter("absTime",absTime);
			// mark blade playback streams as actually stopped. blade will continue to send data after stop command,
			// so to keep things consistent we'll manually end the stream once past the end time - that way even if blade
			// keeps sending, we don't continue to pass the packets on
			if (!DateTimeUtil.IsMaxDateTime(m_endTime) && m_currentPosition >= m_endTime.AddMinutes(1))
				mPacket.Type |= PacketType.PKT_SEG_LAST;

			if (m_fValid)
			{
				// prevent race conditions between timing of clearing control state while thread is pulling data - if paused, we should no
				// send any data as processed by control thread paused message - however that control thread, doesn't execute before this
				// source thread has dumped all it's data, so plz block us until the control thread gets signalled.
				// otherwise, it shouldn't block at all (null wait handle when not blocking).
				m_evUnPaused.WaitOne();

				SendMediaToSinks(mPacket);
			}
			if (!DateTimeUtil.IsMaxDateTime(m_endTime) && m_currentPosition >= m_endTime.AddMinutes(1) && !m_fIsDisposing)
			{
				// Set before queuing so later packets neither queue a second dispose nor get
				// forwarded.
				m_fIsDisposing = true;
				ThreadPool.QueueUserWorkItem(new WaitCallback(AsyncDispose));
			}
			
		}

		private void AsyncDispose(object objState)
		{
			this.Dispose();
		}

		#endregion

		#region IMediaSourceControl Members

		void IMediaSourceControl.Start(double speed)
		{
			//do nothing
		}

		void IMediaSourceControl.Start()
		{			
			m_fValid = true;
			if(StartPlayback(true, m_nSpeed, new WelbevelDateTime(m_currentPosition.Ticks)))
				this.ControlSinks(MediaSnkCtrl.STARTED, null);
		}

		double IMediaSourceControl.MinSpeed
		{
			get {return -4.0;}
		}

		object IMediaSourceControl.GetParameter(string name)
		{	
			switch(name)
			{
				case "mediastarttime":
					return m_startTime.ToUniversalTime();
			}

			return null;
		}

		bool IMediaSourceControl.IsCapable(MedSrcCaps cap)
		{
			return (sm_caps & cap) == cap;
		}

		double IMediaSourceControl.MaxSpeed
		{
			get {return 4.0;}
		}

		double IMediaSourceControl.Speed
		{
			get {return m_nSpeed;}
			// Zero pauses. A nonzero speed unpauses if needed, and playback restarts only when the
			// direction flips; a change of magnitude in the same direction sends nothing to the
			// recorder. Sinks always get SPEED_CHANGED.
			set 
			{	
				// resend speed over the wire
				try
				{
					bool fOldForward = m_fForward;					

					m_fForward = value >= 0;
					m_nSpeed = value;
					m_fValid = false;
					if (value == 0)
					{
						((IMediaSourceControl)this).Paused = true;
					} else
					{
						// need to unblock when it's young grasshopper
						if (((IMediaSourceControl)this).Paused)
							((IMediaSourceControl)this).Paused = false;

						if(fOldForward != m_fForward)
						{
							this.ControlSinks(MediaSnkCtrl.STOPPED, null);					
							StartPlayback(m_fForward, value, new WelbevelDateTime(m_currentPosition.Ticks));
						}
					}
				}
				finally
				{
					this.ControlSinks(MediaSnkCtrl.SPEED_CHANGED, m_nSpeed);
					m_fValid = true;
				}
			}
		}

		object IMediaSourceControl.Control(string name, object value)
		{
			switch (name)
			{
				case "playSkipOneFrameFW":
					StepFWFrame();
					break;
				case "playSkipOneIFrameBW":
					StepBackFrame();
					break;
			}

			return null;
		}

		TimeSpan IMediaSourceControl.RelPosition
		{
			set { throw new NotSupportedException(); }
		}


		string[] IMediaSourceControl.ListControls()
		{
			return new string[2] {"playSkipOneIFrameBW", "playSkipOneFrameFW"};
		}

		/// <summary>
		/// Pause acts only from STREAMING and resume only from PAUSED; other combinations are
		/// ignored. Resuming after a single step reissues play at the current position.
		/// </summary>
		bool IMediaSourceControl.Paused
		{
			get 
			{	
				bool fPaused;

				lock (this.SyncRoot)
					fPaused = (m_sessionState == BladeSessionState.PAUSED);

				return fPaused;
			}
			set
			{	
				lock (this.SyncRoot)
				{
					if (m_sessionState == BladeSessionState.STREAMING)
					{
						if (value)
						{
							m_evUnPaused.Reset();
							
							m_sessionState = BladeSessionState.PAUSED;
							this.ControlSinks(MediaSnkCtrl.PAUSED, null);
						}
					}
					else if (m_sessionState == BladeSessionState.PAUSED && !value)
					{

						m_evUnPaused.Set();

						//need to start playback, when going from single step to close	
						if(m_fStartRequired)
						{
							StartPlayback(m_fForward, m_nSpeed, new WelbevelDateTime(m_currentPosition.Ticks));
							m_fStartRequired = false;
						}
						
						m_sessionState = BladeSessionState.STREAMING;
						this.ControlSinks(MediaSnkCtrl.UNPAUSED, null);
					}
				}
			}
		}

		void IMediaSourceControl.KeyFrame(){}// no keyframes

		string[] IMediaSourceControl.ListParameters()
		{
			return new string[1] {"mediastarttime"};
		}

		bool IMediaSourceControl.Stopped
		{
			get 
			{	
				bool fStopped;

				lock (this.SyncRoot)
					fStopped = (m_sessionState == BladeSessionState.STOPPED);
					
				return fStopped;
			}
		}

		TimeSpan IMediaSourceControl.TotalLength
		{
			get 
			{				
				// Length runs from the start time to four minutes before now, so it depends on the
				// wall clock, not on the end time.
				DateTime timeLatest = DateTime.Now.Subtract(TimeSpan.FromSeconds(TIME_END_OFFSET));
				return timeLatest - m_startTime;
			}
		}

		void IMediaSourceControl.SetParameter(string name, object value)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Resets position, speed, direction and resync flags so the next Start plays from the
		/// original start time. The state becomes STOPPED even if the stop command throws.
		/// </summary>
		void IMediaSourceControl.Stop()
		{
			lock (this.SyncRoot)
			{
				m_fValid = false;
				try
				{
					StopStream();
					m_fForward = true;
					m_nSpeed = 1.0;
					m_currentPosition = m_startTime;
					m_fInitial = true;
					m_fFrameResync = true;
					m_fStartRequired = false;
				}
				finally
				{
					m_sessionState = BladeSessionState.STOPPED;
					this.ControlSinks(MediaSnkCtrl.STOPPED, null);
				}
			}
		}

		bool IMediaSourceControl.Running
		{
			get 
			{
				bool fRunning;

				lock (this.SyncRoot)
					fRunning = (m_sessionState == BladeSessionState.STREAMING || m_sessionState == BladeSessionState.PAUSED);

				return fRunning;
			}
		}


		MedSrcCaps IMediaSourceControl.GetCapabilities()
		{
			return sm_caps;
		}

		Int32 IMediaSourceControl.IFrameOffset
		{
			set{ throw new NotSupportedException(); }
		}
		
		/// <summary>
		/// The getter clamps to zero when the position is before the start time. The setter caps
		/// the target at ten minutes before now, then replays at speed 1 from the new position with
		/// frame resync enabled.
		/// </summary>
		TimeSpan IMediaSourceControl.AbsPosition
		{
			get
			{
				TimeSpan offset = m_currentPosition - m_startTime;
				return offset < TimeSpan.Zero ? TimeSpan.Zero : offset;
 			}
			set
			{
				// assume they want time representation of value if it is longer than current time
				TimeSpan maxOffset = (DateTime.Now.Subtract(TimeSpan.FromMinutes(10)) - m_startTime);

				if (value > maxOffset) //convert from meta-playback to normalized
				 value = maxOffset;
				                      

				DateTime objAbsPosition = m_startTime + value;
				WelbevelDateTime newPosition = new WelbevelDateTime(objAbsPosition.Ticks);
				
				try
				{
					m_fValid = false;

					// clears the state, so we clear the state, to resync on the new frame and stream after blade playback changes (esp when paused)
					m_evUnPaused.Set();
					m_fFrameResync = true;

					StartPlayback(m_fForward, 1, newPosition);	// speed is either 1,  or paused transitions - play frame
				}
				finally
				{
					this.ControlSinks(MediaSnkCtrl.POSITION_CHANGED, null);
					m_fValid = true;
				}
			}
		}

	
		private void StopStreaming(object objState)
		{
			((IMediaSourceControl)this).Stop();
		}

		#endregion


		private void StepFWFrame()
		{		
			SingleStep(true);
		}

		private void StepBackFrame()
		{
			SingleStep(false);
		}

		/// <summary>
		/// Marks disposing first so OnMedia stops forwarding, then closes the pause event before
		/// the base stops the stream.
		/// </summary>
		protected override void Dispose(bool fDisposing)
		{
			lock (this.SyncRoot)
			{
				try
				{
					if (!this.IsDisposed)
					{
						if (fDisposing)
						{
							m_fIsDisposing = true;
							m_evUnPaused.Set();
							m_evUnPaused.Close();
						}
					}
				}
				finally
				{
					base.Dispose(fDisposing);
				}
			}
		}
	}
}
