/*
 * Plays back recorded JPEG video for one camera of a remote unit and exposes playback control
 * (start, stop, pause, speed, seek, frame step) through IMediaSourceControl. Each command builds a
 * request message, registers an LGRMsgResponse in m_PendingRequests under its command code, sends
 * it over m_msgTransport and waits for the server response; the entry is removed again in a
 * finally or catch block. Commands and state reads take CommandLock. Frames arrive in OnMedia,
 * which advances m_currentPosition, grows m_recLength and stamps packets with a 90 kHz time
 * relative to m_startTimeUTC. Reverse play that reaches the range start queues a Stop, and
 * reaching a finite end queues a Dispose.
 */
using System;
using System.Threading;
using System.ComponentModel;

using Galvoza.Core.Media;
using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;

namespace Galvoza.Taldazo
{
    class TaldazoRecSrc : TaldazoBaseSource, IMediaSourceControl
    {
        /// <summary>
        /// Receive timeout in milliseconds for a session with a finite end time; an open-ended
        /// session uses -1 instead.
        /// </summary>
        const int EXPORT_TIMEOUT = 10000;

        /// <summary>
        /// Capability set returned by GetCapabilities and tested by IsCapable.
        /// </summary>
        static MedSrcCaps sm_caps = MedSrcCaps.CAN_START | MedSrcCaps.CAN_STOP | MedSrcCaps.Speed |
                                    MedSrcCaps.CAN_SET_POS_REL | 
                                    MedSrcCaps.CAN_SET_POS_ABS | MedSrcCaps.CAN_GET_POS_ABS | 
                                    MedSrcCaps.CAN_GET_LENGTH | MedSrcCaps.Pause;
        
        /// <summary>
        /// Forwards a JPEG video description of the record family to the base. The requested range
        /// runs from startTimeUTC to endTimeUTC, and fps sets the delay between delivered frames.
        /// </summary>
        internal TaldazoRecSrc(
            string strSourceID,
            NetNode remoteAddress,
            int nCameraNumber,
            DateTime startTimeUTC,
            DateTime endTimeUTC,
            string strUsername,
            string strPassword,
            double fps) : 

        base(
            strSourceID,
            remoteAddress,
            nCameraNumber,
            strUsername,
            strPassword,
            new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_JPEG, MediaFamilyType.MFT_TALDAZO_RECORD, ProfileType.PFL_NONE),
            10)
        {
            m_startTimeUTC = startTimeUTC;
            m_endTimeUTC = endTimeUTC;
            // An end time at the maximum DateTime means playback with no fixed end, so the receive
            // timeout is disabled; a finite range gets EXPORT_TIMEOUT.
            if (DateTimeUtil.IsMaxDateTime(endTimeUTC))
            {
                RxTimeout = -1;
            }
            else
            {
                RxTimeout = EXPORT_TIMEOUT;
            }
            InitTimeout = -1;
            // Playback begins at the range start, which StartStream reads through
            // m_currentPosition.
            m_posTime = m_currentPosition = m_startTimeUTC;
            m_nFrameRate = fps;
            if (m_nFrameRate > 0)
            {
                // Per-frame delay for OnMedia: fps 25 gives 1000 / 25 = 40 ms, and fps 30 gives 33
                // ms after truncation. An fps of zero or less leaves it at 0, so no sleep happens.
                m_nWaitTimeMS = (int)(1000 / m_nFrameRate);
            }
            //NOTE: To net perfect streams
            Description.AddFormatParameter("StreamThrottle", true);
            SetControlInterface(this);
        }

        /// <summary>
        /// Opens a query session by sending CONNECT with the session passport, after setting the
        /// state to CONNECTING. It returns true only when a response arrives and its result code is
        /// OK. After any response arrives, the recording length is refreshed so that TotalLength
        /// has a value before playback starts.
        /// </summary>
        protected override bool ConnectToUnit()
        {
            lock (CommandLock)
            {
                LGRConnectMessage msg;
                LGRMsgResponse lmr;

                msg = new LGRConnectMessage() ;
                msg.SocketType = CMS_STYPE.QUERY;
                msg.Passport = m_sessionPassport;

                m_sessionState = TaldazoSessionState.CONNECTING;

                lmr = new LGRMsgResponse();

                try
                {
                    //Prepare collection
                    lmr.MessageRequest = msg;
                    
                    // Keyed by the command code; the finally block removes it on every path,
                    // including a failed send.
                    m_PendingRequests.Add((uint) CMS_CCOMMAND.CONNECT, lmr);
                    
                    //Send request
                    m_msgTransport.SendMessage(msg, true);
                    if (WaitForServerResponse(lmr, false) && lmr.MessageResponse != null)
                    {
                        // Runs whenever a response arrived, before the result code is checked.
                        UpdateRecordingEndTime();
                        return (lmr.MessageResponse.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK));
                    }
                }
                finally
                {
                    lmr.Dispose();
                    m_PendingRequests.Remove((uint) CMS_CCOMMAND.CONNECT);
                }
                return false;																												 
            }

        }

        /// <summary>
        /// Recorded playback, not a live feed.
        /// </summary>
        protected override bool LiveSource
        {
            get { return false; }
        }

        /// <summary>
        /// Asks the unit to stream from m_currentPosition in the direction held in m_nDirection.
        /// Forward play gets an open end time (a default UTime). Backward play ends at
        /// m_startTimeUTC, so the unit streams back to the range start. It returns true only when
        /// the response carries OK.
        /// </summary>
        protected override bool StartStream()
        {
            lock (CommandLock)
            {
                LGRStartMessage msg = new LGRStartMessage();
                UTime startTime, endTime;
                if (m_nDirection == CMS_STRMDIR.FORWARD)
                {
                    startTime = new UTime(m_currentPosition);
                    endTime = new UTime();
                }
                else
                {
                    startTime = new UTime(m_currentPosition);
                    endTime = new UTime(m_startTimeUTC);

                }

                //Initialize SRM_StartMessage
                msg.ChannelBits = (ulong)(1 << m_nCameraNumber);
                // The channel mask has one bit per camera: camera 3 gives 1 << 3 = 8.
                msg.StartTime = startTime.TimeVal;
                msg.EndTime = endTime.TimeVal;
                msg.StreamDirection = m_nDirection;
                msg.CameraID = uint.MaxValue;
                LGRMsgResponse lmr = new LGRMsgResponse();

                try
                {
                    //Prepare collection
                    lmr.MessageRequest = msg;

                    m_PendingRequests.Add((uint) CMS_CCOMMAND.START, lmr);

                    //Send request
                    m_msgTransport.SendMessage(msg, true);

                    if (WaitForServerResponse(lmr, false) && lmr.MessageResponse != null)
                    {
                        return (lmr.MessageResponse.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK));
                    }
                }
                finally
                {
                    lmr.Dispose();
                    m_PendingRequests.Remove((uint) CMS_CCOMMAND.START);
                }
                return false;
            }
        }

        /// <summary>
        /// Handles each received image packet. Packets with a zero stream time are dropped.
        /// Otherwise the stream time becomes m_currentPosition and the known length grows when
        /// playback passes it. The JPEG payload is wrapped in a MediaPacket, timestamped relative
        /// to m_startTimeUTC, flagged and sent to the sinks.
        /// </summary>
        protected override void OnMedia(LGRImagePacket imgPkt)
        {
            MediaPacket mp;
            bool fRangeException = false;

            // After the end of the range has queued disposal, later packets are ignored.
            if (m_fIsDisposing) return;

            if (imgPkt.StreamTime != 0)
            {
                try
                {
                    // The 64-bit stream time is reinterpreted as the raw UTime bytes, in machine
                    // byte order.
                    UTime streamTime = new UTime(BitConverter.GetBytes(imgPkt.StreamTime));
                    m_currentPosition = streamTime.ActualDateTime;
                    // Update the playback length trimming off any portion
                    // between times that do not have data (i.e. just moved)
                    DateTime dtNow = m_startTimeUTC + m_recLength;
                    // Example: start 10:00 and m_recLength 30 min give dtNow 10:30. A frame at
                    // 10:32 grows the length by 2 min to 32 min; frames inside the known length
                    // leave it unchanged.
                    if (m_currentPosition > dtNow)
                    {
                        m_recLength += m_currentPosition - dtNow;
                    }
                }
                catch
                {
                    // Any exception while decoding or adding the times counts as an out-of-range
                    // time and ends streaming below.
                    fRangeException = true;
                }
            }
            else
            {
                return;
            }

            // Reverse play at or before the range start, or an undecodable time, stops the
            // session. m_fValid allows only one queued Stop until it is set true again, and the
            // Stop runs on a pool thread, not in this callback.
            if ((m_nSpeed < 0 && m_currentPosition <= m_startTimeUTC) || fRangeException)
            {
                if (m_fValid)
                {
                    m_fValid = false;
                    ThreadPool.QueueUserWorkItem(new WaitCallback(StopStreaming));
                }
                return;
            }

            // On the first frame only, an earlier first frame moves the range start back to it,
            // and the sinks are told the UTC start.
            if (m_fInitial)
            {
                if (m_currentPosition < m_startTimeUTC)
                {
                    m_startTimeUTC = m_currentPosition;
                }
                ControlSinks(MediaSnkCtrl.SET_UTC_STARTTIME, m_startTimeUTC);
                m_fInitial = false;
            }
            
            // Update the relative position
            double sPos = Math.Abs(m_currentPosition.Ticks - m_startTimeUTC.Ticks);
            
            // Record the timestamp
            m_nLastTimeStamp = sPos;
            
            // Convert the timestamp to 90 kHz
            ulong nTimeStamp90kHz = MediaTime.ConvertTime((ulong)m_nLastTimeStamp, 10000000, 90000);

            // The timestamp is the distance from m_startTimeUTC in 100 ns ticks, converted to a 90
            // kHz clock: 1 s is 10,000,000 ticks and becomes 90,000.
            SrcProfInfo spi = new SrcProfInfo(Description, nTimeStamp90kHz, 0, 0);
            // The payload starts 4 bytes before the end of the header and stops at the footer.
            // Example: header 40, footer 8 and content size 1000 give an offset of ContentOffset +
            // 36 and a length of 956, ending where the footer begins.
            mp = new MediaPacket(
                spi,
                imgPkt.Content.GetBuffer(), 
                (uint)(m_msgTransport.ContentOffset + imgPkt.HeaderLength - 4),
                imgPkt.ContentSize - imgPkt.HeaderLength + 4 - imgPkt.FooterLength, null);
            mp.Type |= PacketType.Synced | PacketType.Valid | PacketType.Data | PacketType.SkipPacing;

            // A packet whose MCUCount is 0 is flagged as a key frame.
            if (imgPkt.MCUCount == 0)
            {
                mp.Type |= PacketType.PKT_KEYFRAME;
            }

            // Set at construction and by seeks and steps, so only the first packet after each of
            // these carries the resync flag.
            if (m_fResycTime)
            {
                mp.Type |= PacketType.PKT_RESYNC;
                m_fResycTime = false;
            }

            //Add the start time
            mp.MediaParameters["mediastarttime"] = m_startTimeUTC;

            //Add the speed ( Used for speed control decimation )
            mp.MediaParameters["speed"] =  Math.Abs(m_nSpeed);

            // With a finite end, the packet at or past the end is marked as the last segment; the
            // same test after sending queues disposal.
            if (!DateTimeUtil.IsMaxDateTime(m_endTimeUTC) && m_currentPosition >= m_endTimeUTC)
            {
                mp.Type |= PacketType.PKT_SEG_LAST;
            }

            SendMediaToSinks(mp);

            // Throttles delivery to the frame rate; the sleep blocks the thread that delivers
            // packets.
            if (m_nWaitTimeMS > 0)
            {
                Thread.Sleep(m_nWaitTimeMS);
            }
            if (!DateTimeUtil.IsMaxDateTime(m_endTimeUTC) && m_currentPosition >= m_endTimeUTC)
            {
                // Set before queuing, so packets that arrive before Dispose runs are dropped by
                // the check at the top.
                m_fIsDisposing = true;
                ThreadPool.QueueUserWorkItem(new WaitCallback(AsyncDispose));
            }
        }

        /// <summary>
        /// Has the WaitCallback signature, so the length refresh can run on the thread pool.
        /// </summary>
        private void UpdateEndTime(object objState)
        {
            UpdateRecordingEndTime();
        }

        /// <summary>
        /// Recomputes m_recLength from the camera's recording period, at most once per 5 seconds of
        /// local time. The length is the found end minus the range start, less a 2-minute margin:
        /// start 10:00 and end 11:00 give 58 min.
        /// </summary>
        private void UpdateRecordingEndTime()
        {
            lock(CommandLock)
            {
                if (m_lastPeriodUpdate < DateTime.Now)
                {
                    DateTime recStart, recEnd;
                    GetRecordingPeriod(m_nCameraNumber, out recStart, out recEnd);
                    // If no recording end was found (GetRecordingPeriod still holds MinValue for
                    // it), the known length is kept as it is. An end at MaxValue is treated as
                    // recording up to now.
                    if (recEnd != DateTime.MinValue)
                    {
                        if (DateTimeUtil.IsMaxDateTime(recEnd))
                        {
                            m_recLength = DateTime.UtcNow - m_startTimeUTC;
                        }
                        else
                        {
                            m_recLength = recEnd - m_startTimeUTC;
                        }
                        m_recLength = m_recLength.Subtract(TimeSpan.FromMinutes(2));
                    }
                    // The next refresh comes no sooner than 5 s from now, even when the query
                    // found no end.
                    m_lastPeriodUpdate = DateTime.Now.Add(TimeSpan.FromSeconds(5));
                }
            }
        }

        /// <summary>
        /// Has the WaitCallback signature, so OnMedia can dispose from a pool thread instead of its
        /// own callback.
        /// </summary>
        private void AsyncDispose(object objState)
        {
            Dispose();
        }
        #region IMediaSourceControl members

        /// <summary>
        /// Starts streaming, notifies the sinks and then applies the speed. A negative speed makes
        /// the Speed setter restart the stream backward.
        /// </summary>
        void IMediaSourceControl.Start(double speed)
        {
            lock (CommandLock)
            {
                StartStream();
                ControlSinks(MediaSnkCtrl.STARTED, null);
                ((IMediaSourceControl)this).Speed = speed;
            }
        }

        void IMediaSourceControl.Start()
        {
            lock (CommandLock)
            {
                StartStream();
                ControlSinks(MediaSnkCtrl.STARTED, null);
            }
        }

        /// <summary>
        /// Together with MaxSpeed, advertises a range of -10 to 10; negative values play backward.
        /// </summary>
        double IMediaSourceControl.MinSpeed
        {
            get
            {
                return -10d;
            }
        }

        /// <summary>
        /// Returns null for every name.
        /// </summary>
        object IMediaSourceControl.GetParameter(string name)
        {
            return null;
        }

        /// <summary>
        /// True only if every bit of cap is present in sm_caps, so a combination that includes any
        /// unlisted capability gives false.
        /// </summary>
        bool IMediaSourceControl.IsCapable(MedSrcCaps cap)
        {
            return (sm_caps & cap) == cap;
        }

        double IMediaSourceControl.MaxSpeed
        {
            get
            {
                return 10d;
            }
        }

        /// <summary>
        /// The sign of the speed selects the direction. A non-zero speed resumes a paused session,
        /// and zero pauses a running one. When the sign changes, including from 0 to positive, the
        /// stream is marked invalid, the sinks resync, and the stream is stopped and restarted from
        /// m_currentPosition. Example: 1 to -2 restarts backward, 2 to 4 does not restart, and 0 to
        /// 1 restarts forward.
        /// </summary>
        double IMediaSourceControl.Speed
        {
            get
            {
                lock (CommandLock)
                {
                    return m_nSpeed;
                }
            }
            set
            {
                lock (CommandLock)
                {
                    try
                    {
                        // Set before any restart, so StartStream picks up the new direction.
                        m_nDirection = (value < 0) ? CMS_STRMDIR.BACKWARD: CMS_STRMDIR.FORWARD;

                        // Resume when a non-zero speed is set while paused
                        if (value != 0 && ((IMediaSourceControl)this).Paused)
                        {
                            ((IMediaSourceControl)this).Paused = false;
                        }

                        // Restart the session when the sign of the direction changes
                        if (value > 0)
                        {
                            // Also true coming from 0, so speed 0 followed by 1 restarts forward.
                            if (m_nSpeed <= 0)
                            {
                                m_fValid = false;
                                ControlSinks(MediaSnkCtrl.RESYNC, null);
                                StopStream();
                                StartStream();
                            }
                        }
                        else if (value < 0)
                        {
                            if (m_nSpeed >= 0)
                            {
                                m_fValid = false;
                                ControlSinks(MediaSnkCtrl.RESYNC, null);
                                StopStream();
                                StartStream();
                            }
                        }
                        else if (!((IMediaSourceControl)this).Paused)
                        {
                            ((IMediaSourceControl)this).Paused = true;
                        }

                        // Stored only after the restart, so the sign comparisons above see the
                        // previous speed.
                        m_nSpeed = value;
                    }
                    finally
                    {
                        // The sinks get SPEED_CHANGED on every call, even when an exception leaves
                        // the try block.
                        ControlSinks(MediaSnkCtrl.SPEED_CHANGED, m_nSpeed);
                    }
                }
            }
        }

        /// <summary>
        /// Runs a frame step by name; unknown names are ignored, and the result is null in every
        /// case.
        /// </summary>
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
            set
            {
                // Relative seeking is not supported; AbsPosition is the way to seek.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Lists the names that Control recognises.
        /// </summary>
        string[] IMediaSourceControl.ListControls()
        {
            return new string[] {
                "playSkipOneIFrameBW",
                "playSkipOneFrameFW"
            };
        }

        /// <summary>
        /// Pausing acts only from STREAMING and resuming acts only from PAUSED; other combinations
        /// do nothing. m_sessionState is not assigned in this setter.
        /// </summary>
        bool IMediaSourceControl.Paused
        {
            get
            {              
                lock (CommandLock)
                {
                    return m_sessionState == TaldazoSessionState.PAUSED;
                }
            }
            set
            {
                lock (CommandLock)
                {
                    if (m_sessionState == TaldazoSessionState.STREAMING)
                    {
                        if (value)
                        {
                            StopStream();
                            ControlSinks(MediaSnkCtrl.PAUSED, null);
                        }
                    }
                    else if ( m_sessionState == TaldazoSessionState.PAUSED && !value)
                    {
                        StartStream();
                        ControlSinks(MediaSnkCtrl.UNPAUSED, null);
                    }
                }
            }
        }

        /// <summary>
        /// No-op; key frames are not requested on demand.
        /// </summary>
        void IMediaSourceControl.KeyFrame()
        {}

        string[] IMediaSourceControl.ListParameters()
        {
            throw new NotSupportedException();
        }

        bool IMediaSourceControl.Stopped
        {
            get
            {
                lock (CommandLock)
                {
                    return m_sessionState == TaldazoSessionState.STOPPED;
                }
            }
        }

        /// <summary>
        /// The known length from the range start. It is refreshed at connect with a 2-minute margin
        /// and extended by OnMedia as frames pass it.
        /// </summary>
        TimeSpan IMediaSourceControl.TotalLength
        {
            get
            {
                return m_recLength;
            }
        }

        void IMediaSourceControl.SetParameter(string name, object value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Stops the stream and resets playback to the range start, forward at speed 1, so a later
        /// Start replays from the beginning. m_fInitial is not reset here.
        /// </summary>
        void IMediaSourceControl.Stop()
        {
            lock (CommandLock)
            {
                StopStream();
                m_nDirection = CMS_STRMDIR.FORWARD;
                m_nSpeed = 1;
                m_posTime = m_currentPosition = m_startTimeUTC;
                m_nLastTimeStamp = 0;
                m_sessionState = TaldazoSessionState.STOPPED;
                ControlSinks(MediaSnkCtrl.STOPPED, null);
            }        
        }

        /// <summary>
        /// Every state except IDLE, STOPPED and CONNECTED counts as running, CONNECTING included.
        /// </summary>
        bool IMediaSourceControl.Running
        {
            get
            {
                lock (CommandLock)
                {
                    return (m_sessionState != TaldazoSessionState.IDLE &&
                        m_sessionState != TaldazoSessionState.STOPPED &&
                        m_sessionState != TaldazoSessionState.CONNECTED);
                }
            }
        }

        MedSrcCaps IMediaSourceControl.GetCapabilities()
        {
            return sm_caps;
        }

        int IMediaSourceControl.IFrameOffset
        {
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Offset of the current frame from the range start, or zero when not running.
        /// </summary>
        TimeSpan IMediaSourceControl.AbsPosition
        {
            get
            {
                lock (CommandLock)
                {
                    if (!((IMediaSourceControl)this).Running)
                    {
                        return TimeSpan.Zero;
                    }
                    return m_currentPosition - m_startTimeUTC;
                }
            }
            // Seeks to the range start plus value, clamped at the start plus TotalLength: start
            // 10:00, length 58 min and value 70 min give 10:58. A paused session sends a STEP from
            // an I-frame, and otherwise a GOTO is sent. An OK response tells the sinks the
            // position changed and sets m_fValid.
            set
            {
                LGRMsgResponse lmr = new LGRMsgResponse();
                lock (CommandLock)
                {
                    DateTime desiredTime = m_startTimeUTC + value;
                    DateTime maxTime = m_startTimeUTC + ((IMediaSourceControl)this).TotalLength;
                    if(desiredTime > maxTime )
                    {
                        desiredTime = maxTime;
                    }

                    UTime startTime = new UTime(desiredTime.Ticks);
                    UTime endTime = new UTime();


                    if (((IMediaSourceControl)this).Paused)
                    {
                        LGRStepMessage msg = new LGRStepMessage();
                        //Initialize SRM_StepMessage
                        msg.ChannelBits = (ulong)(1 << m_nCameraNumber);
                        msg.StreamDirection = CMS_STRMDIR.FORWARD;
                        msg.StartTime = startTime.TimeVal;
                        msg.EndTime = endTime.TimeVal;
                        msg.FromIFrame = 1;
                        msg.StartCameraID = uint.MaxValue;

                        //Prepare collection
                        lmr.MessageRequest = msg;

                        m_PendingRequests.Add((uint) CMS_CCOMMAND.STEP, lmr);
                        //Have this update the seek bar
                        m_fResycTime = true;
                    }
                    else
                    {
                        LGRGOTOMessage msg = new LGRGOTOMessage();
                        msg.ChannelBits = (ulong)(1 << m_nCameraNumber);
                        msg.StartTime = startTime.TimeVal;
                        msg.EndTime = endTime.TimeVal;
                        msg.FromIFrame = 0;
                        msg.Exact = 0;
                        //Prepare collection
                        lmr.MessageRequest = msg;
                        m_PendingRequests.Add((uint) CMS_CCOMMAND.GOTO, lmr);
                        // While the GOTO is in flight m_fValid is false, so an out-of-range frame
                        // in OnMedia does not queue a Stop.
                        m_fValid = false;
                        m_fResycTime = true;
                    }

                    // If the send throws, the pending entry is removed before the exception is
                    // rethrown.
                    try
                    {
                        m_msgTransport.SendMessage(lmr.MessageRequest, true);
                    }
                    catch(Exception e)
                    {
                        m_PendingRequests.Remove(lmr.MessageRequest.CCCommand);
                        throw e;
                    }

					try
					{
						if (WaitForServerResponse(lmr, false) && lmr.MessageResponse != null &&
							lmr.MessageResponse.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK))
						{
							ControlSinks(MediaSnkCtrl.POSITION_CHANGED, null);
							m_fValid = true;
						}
					}
					finally
					{
						m_PendingRequests.Remove(lmr.MessageRequest.CCCommand);
						lmr.Dispose();
					}
                }
            }
        }
        #endregion

        /// <summary>
        /// Asks the unit which days in the range have recordings for the cameras in the wCameras
        /// bitmask. On an OK response it returns true with the per-day array; otherwise it returns
        /// false with recMonthDays null.
        /// </summary>
        private bool GetRecordedMonthDays(
            DateTime startTime,
            DateTime endTime,
            ulong wCameras,
            out byte[] recMonthDays)
        {
            LGRMsgResponse lmr = new LGRMsgResponse();
            recMonthDays = null;
            lock (CommandLock)
            {
                LGRGetRecordedDay msg = new LGRGetRecordedDay();
                UTime sTime = new UTime(startTime);
                UTime eTime = new UTime(endTime);
                
                //Initialize SRM_GetRecordedDayMessage
                msg.ChannelBits = wCameras;
                msg.StartTime = sTime.TimeVal;
                msg.EndTime = eTime.TimeVal;

                //Prepare collection
                lmr.MessageRequest = msg;
                
                m_PendingRequests.Add((uint) CMS_CCOMMAND.GET_RECORDED_DAY, lmr);

                try
                {
                    //Send request
                    m_msgTransport.SendMessage(msg, true);
                    if (WaitForServerResponse(lmr, false) && lmr.MessageResponse != null
                        && lmr.MessageResponse.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK))
                    {
                        LGRGetRecordedDayRspMessage grdr =
                            lmr.MessageResponse.ContentMessage as LGRGetRecordedDayRspMessage;
                        recMonthDays = grdr.RecordedDays;
                        return true;
                    }                    
                }
                finally
                {
                    lmr.Dispose();
                    m_PendingRequests.Remove((uint) CMS_CCOMMAND.GET_RECORDED_DAY);																							   
                }
                return false;
            }
        }
        
        /// <summary>
        /// Fetches the timeline for one calendar day, from startTime to 23:59:59 of the same date,
        /// so a start at 14:00 covers 14:00 to 23:59:59. It returns true with the camera items only
        /// on an OK response.
        /// </summary>
        private bool GetRecordedDayEvents(DateTime startTime, ulong wCameras, out CAMITEM[] camItems)
        {
            DateTime endTime = new DateTime(startTime.Year, startTime.Month, startTime.Day, 23, 59, 59);
            camItems = null;
            LGRMsgResponse lmr = new LGRMsgResponse();
            lock (CommandLock)
            {
                LGRGetTimeLine msg = new LGRGetTimeLine();
                UTime sTime = new UTime(startTime);
                UTime eTime = new UTime(endTime);
                
                //Initialize SRM_GetRecordedDayMessage
                msg.ChannelBits = wCameras;
                msg.StartTime = sTime.TimeVal;
                msg.EndTime = eTime.TimeVal;

                //Prepare collection
                lmr.MessageRequest = msg;
                
                m_PendingRequests.Add((uint) CMS_CCOMMAND.GET_TIMELINE, lmr);

                try
                {
                    //Send request
                    m_msgTransport.SendMessage(msg, true);
                    if (WaitForServerResponse(lmr, false) && lmr.MessageResponse != null 
                        && lmr.MessageResponse.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK))
                    {
                        LGRGetTimeLineRspMessage grtr =
                            lmr.MessageResponse.ContentMessage as LGRGetTimeLineRspMessage;
                        camItems = grtr.CameraTimeItems;
                        return true;
                    }
                }
                finally
                {
                    lmr.Dispose();
                    m_PendingRequests.Remove((uint) CMS_CCOMMAND.GET_TIMELINE);																							   
                }
                return false;
            }
        }

        /// <summary>
        /// Finds the earliest start and latest end of qualifying recorded items in the current
        /// month. The earlier month is added when a point shifted about 31 days back lands in it.
        /// recStartTime begins at MaxValue and recEndTime at MinValue, so any found item replaces
        /// them and they stay unchanged if nothing is found. Each query runs from 00:00 on day 1 to
        /// 00:00 on the last day of its month.
        /// </summary>
        private void GetRecordingPeriod(int nCam, out DateTime recStartTime, out DateTime recEndTime)
        {
            recStartTime = DateTime.MaxValue;
            recEndTime = DateTime.MinValue;
            DateTime curTime = DateTime.UtcNow;
            DateTime wStartTime = 
                curTime.Subtract(TimeSpan.FromDays(31) - curTime.TimeOfDay);
            bool fSplit = false;
            if (wStartTime.Month != curTime.Month)
            {
                // With the split, the first query covers the earlier month and the second the
                // month after it.
                fSplit = true;
            }
            wStartTime = new DateTime(wStartTime.Year, wStartTime.Month, 1, 0, 0, 0);
            int nDay = DateTime.DaysInMonth(wStartTime.Year, wStartTime.Month);
            curTime = new DateTime(wStartTime.Year, wStartTime.Month, nDay,  0, 0, 0);
            GetRecordingTime(wStartTime, curTime, ref recStartTime, ref recEndTime, m_nCameraNumber);
            if (fSplit)
            {
                wStartTime = wStartTime.AddMonths(1);
                curTime = new DateTime(wStartTime.Year, wStartTime.Month, DateTime.DaysInMonth(wStartTime.Year, wStartTime.Month), 0, 0, 0);
                GetRecordingTime(wStartTime, curTime, ref recStartTime, ref recEndTime, m_nCameraNumber);
            }
        }

        /// <summary>
        /// Widens start and end with the items of the first camera entry for each recorded day, and
        /// leaves both unchanged if the month query fails. Index i of recDays is taken as the day
        /// qs + i.
        /// </summary>
        private void GetRecordingTime(
            DateTime qs, 
            DateTime qe, 
            ref DateTime start, 
            ref DateTime end,
            int nCamIndex)
        {
            byte[] recDays = null;
            bool fInitialized = true;
            DateTime start2 = qs;
            CAMITEM[] camItems = null;

            // A single camera bit: camera 2 gives the mask 4.
            if (!GetRecordedMonthDays(qs, qe, (ulong)(1 << nCamIndex), out recDays))
            {
                return;
            }

            for (int i = 0; i < recDays.Length; i++)
            {
                if (recDays[i] > 0) //it's a recorded day
                {
                    //get the recorded day events
                    if (!GetRecordedDayEvents(start2, (ulong)(1 << nCamIndex), out camItems)
                        || camItems.Length == 0)
                    {
                        // A day whose timeline fails or is empty is skipped, but start2 still
                        // moves on so it stays aligned with the index.
                        AddOneDay(ref start2, ref fInitialized);
                        continue;
                    }
                    // Only the first camera entry is read; the query asked for one camera bit.
                    foreach (TIITEM ti in camItems[0].TIItems)
                    {
                        foreach (TLEVITEM tl in ti.EventItems)
                        {
                            // Only items carrying a NOSIGANL or DISABLED event count toward the
                            // period; other event types are ignored.
                            if (tl.EventType == (uint) CMS_CMASTATE.NOSIGANL ||
                                tl.EventType == (uint) CMS_CMASTATE.DISABLED)
                            {
                                DateTime s = GetDateTimeFromUTime(ti.StartTime);
                                DateTime e = GetDateTimeFromUTime(ti.EndTime);
                                if (s < start)
                                {
                                    start = s;
                                }
                                if (e > end)
                                {
                                    end = e;
                                }
                            }
                        }
                    }
                }
                // Advances one day per entry, whether or not the day was recorded.
                AddOneDay(ref start2, ref fInitialized);
            }
        }

        /// <summary>
        /// Decodes a 64-bit UTime value the same way OnMedia does, by taking its bytes as a UTime.
        /// </summary>
        private DateTime GetDateTimeFromUTime(ulong nUTime)
        {
            byte[] szUTime = BitConverter.GetBytes(nUTime);
            UTime ut = new UTime(szUTime);
            return ut.ActualDateTime;
        }

        /// <summary>
        /// The first call snaps to midnight and then adds a day, and later calls only add a day: a
        /// start of 07:30 gives the next day at 00:00, then 24-hour steps follow.
        /// </summary>
        private void AddOneDay(ref DateTime recCurTime, ref bool fInitial)
        {
            if (fInitial)
            {
                recCurTime = recCurTime.Date;
                recCurTime = recCurTime.Add(TimeSpan.FromDays(1));
                fInitial = false;
                return;
            }
            recCurTime = recCurTime.Add(TimeSpan.FromDays(1));
        }

        /// <summary>
        /// Has the WaitCallback signature, so OnMedia can queue Stop on a pool thread.
        /// </summary>
        private void StopStreaming(object objState)
        {
            ((IMediaSourceControl)this).Stop();
        }

        /// <summary>
        /// Pauses first if needed, then asks the unit to step forward from an I-frame starting 10
        /// ms after the current position, with an open end. The resync flag is set so the stepped
        /// frame resets the packet timing. Nothing is returned, so a failed step gives no signal to
        /// the caller.
        /// </summary>
        private void StepFWFrame()
        {
            LGRMsgResponse lmr = new LGRMsgResponse();
            lock (CommandLock)
            {
                LGRStepMessage msg = new LGRStepMessage();
                if (!((IMediaSourceControl)this).Paused)
                {
                    ((IMediaSourceControl)this).Paused = true;
                }
                // The 10 ms offset makes the step start strictly after the current frame's time.
                UTime startTime = new UTime(m_currentPosition.AddMilliseconds(10));
                UTime endTime = new UTime();
                //Initialize SRM_StepMessage
                msg.ChannelBits = (ulong)(1 << m_nCameraNumber);
                msg.StreamDirection = CMS_STRMDIR.FORWARD;
                msg.StartTime = startTime.TimeVal;
                msg.EndTime = endTime.TimeVal;
                msg.FromIFrame = 1;
                msg.StartCameraID = uint.MaxValue;

                //Prepare collection
                lmr.MessageRequest = msg;

                m_PendingRequests.Add((uint) CMS_CCOMMAND.STEP, lmr);

                //Have this update the seek bar
                m_fResycTime = true;
                try
                {
                    m_msgTransport.SendMessage(msg, true);
                    if (WaitForServerResponse(lmr, false) && lmr.MessageResponse != null)
                    {
                        uint dummy = lmr.MessageResponse.ResultCode;
                        Convert.ToUInt32(CMS_RESULTS.OK);
                    }
                }
                finally
                {
                    lmr.Dispose();
                    m_PendingRequests.Remove((uint) CMS_CCOMMAND.STEP);																							   
                }														
            }
        }

        /// <summary>
        /// Mirror of StepFWFrame: pauses, then steps backward from 10 ms before the current
        /// position, with the range start as the lower bound.
        /// </summary>
        private void StepBackFrame()
        {
            LGRMsgResponse lmr = new LGRMsgResponse();
            lock (CommandLock)
            {
                LGRStepMessage msg = new LGRStepMessage();
                if (!((IMediaSourceControl)this).Paused)
                {
                    ((IMediaSourceControl)this).Paused = true;
                }
                UTime startTime = new UTime(m_currentPosition.Subtract(TimeSpan.FromMilliseconds(10)));
                UTime endTime = new UTime(m_startTimeUTC);
                //Initialize SRM_StepMessage
                msg.ChannelBits = (ulong)(1 << m_nCameraNumber);
                msg.StreamDirection = CMS_STRMDIR.BACKWARD;
                msg.StartTime = startTime.TimeVal;
                msg.EndTime = endTime.TimeVal;
                msg.FromIFrame = 1;
                msg.StartCameraID = uint.MaxValue;

                //Prepare collection
                lmr.MessageRequest = msg;

                m_PendingRequests.Add((uint) CMS_CCOMMAND.STEP, lmr);

                //Have this update the seek bar
                m_fResycTime = true;
                try
                {
                    m_msgTransport.SendMessage(msg, true);
                    if (WaitForServerResponse(lmr, false) && lmr.MessageResponse != null)
                    {
                        uint dummy = lmr.MessageResponse.ResultCode;
                        Convert.ToUInt32(CMS_RESULTS.OK);
                    }
                }
                finally
                {
                    lmr.Dispose();
                    m_PendingRequests.Remove((uint) CMS_CCOMMAND.STEP);																							   
                }														
            }
        }

        /// <summary>
        /// Range start. OnMedia may move it earlier to the first frame, and all relative positions
        /// and timestamps are measured from it.
        /// </summary>
        private DateTime m_startTimeUTC;
        /// <summary>
        /// The maximum DateTime means open-ended. Otherwise reaching this time marks the last
        /// segment and queues disposal.
        /// </summary>
        private DateTime m_endTimeUTC;
        /// <summary>
        /// Time of the latest frame, and the point that StartStream and the frame steps continue
        /// from.
        /// </summary>
        private DateTime m_currentPosition;
        private DateTime m_posTime;
        /// <summary>
        /// Offset of the last frame from the start in 100 ns ticks, before the 90 kHz conversion.
        /// </summary>
        private double m_nLastTimeStamp;
        private double m_nFrameRate;
        /// <summary>
        /// 0 disables the per-frame sleep in OnMedia.
        /// </summary>
        private int m_nWaitTimeMS;
        /// <summary>
        /// The sign is the direction; the Speed setter pauses on 0.
        /// </summary>
        private double m_nSpeed = 1;
        private CMS_STRMDIR m_nDirection = CMS_STRMDIR.FORWARD;
        /// <summary>
        /// Set once the range end is reached; OnMedia drops frames after that.
        /// </summary>
        private bool m_fIsDisposing;
        /// <summary>
        /// True until the first frame has been processed.
        /// </summary>
        private bool m_fInitial = true;
        //Used for reset the mediapacket timestamp.
        private bool m_fResycTime = true;
        /// <summary>
        /// Playback length from m_startTimeUTC. UpdateRecordingEndTime sets it and OnMedia extends
        /// it.
        /// </summary>
        private TimeSpan m_recLength;
        /// <summary>
        /// Local time before which UpdateRecordingEndTime skips its query; MinValue lets the first
        /// call through.
        /// </summary>
        private DateTime m_lastPeriodUpdate = DateTime.MinValue;
    }
}
