/*
 * Plays back a recorded time range from the recorder as a media source. The session pushes packets
 * in through SendMediaPacket, which stamps each one with stream time and speed and puts it on a
 * bounded queue. A thread started in the constructor takes packets off that queue and waits while
 * paused. It then records the current position, marks the final segment, forwards the packet to
 * the sinks and schedules disposal once the end time is reached. The IMediaSourceControl members
 * drive the session through start, seek and direction changes; they share m_sessionState, m_nSpeed
 * and m_currentPosition under SyncRoot, and m_evUnPaused links them to the dequeue thread.
 */
using System;
using System.Threading;
using System.Net;
using Galvoza.Core.Media;
using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;
using System.Collections;

namespace Galvoza.Velmevex {
    /// <summary>
    /// Source for getting recordings off the Velmevex.
    /// </summary>
    class VelmevexRecordSource : VelmevexBaseSource, IMediaSourceControl {
        
        /// <summary>
        /// Capability mask read by IsCapable and GetCapabilities; IsCapable needs every bit of the
        /// requested value to be present here.
        /// </summary>
        private static MedSrcCaps sm_caps = (MedSrcCaps)0x1EFF;

        private const int WAIT_TIME_MS = 5000; // 5 seconds
        private const int EXPORT_TIMEOUT = 10000; // 10 seconds
        private const int GAP_FRAME_TIME_MICRO = 40000; // 40 milliseconds

        private DateTime m_startTime;
        private DateTime m_endTime;
        private double m_nSpeed = 1;
        private ILDirection m_nDirection;
        private DateTime m_currentPosition;
        private double m_nFrameRate;
        /// <summary>
        /// Holds at most 100 items between the session, which produces them, and DeQPackets, which
        /// consumes them; Dispose also enqueues a plain object to wake the consumer, so not every
        /// item is a MediaPacket.
        /// </summary>
        private BoundedBlockingQueue m_qPacket = new BoundedBlockingQueue(100);
        /// <summary>
        /// Starts signalled so packets flow at once; pausing resets it, which makes DeQPackets
        /// block before forwarding the next packet.
        /// </summary>
        private ManualResetEvent m_evUnPaused = new ManualResetEvent(true);
        private int m_nWaitTimeMS;
        /// <summary>
        /// Set by Dispose or by DeQPackets itself once the end time is reached, and checked at the
        /// top of each loop pass.
        /// </summary>
        private bool m_fIsDisposing;
        private Thread m_threadDeQPackets;
        /// <summary>
        /// Synchronized list of the names GetParameter accepts and ListParameters returns; the
        /// constructor adds its single entry.
        /// </summary>
        private ArrayList m_arrParameters = ArrayList.Synchronized(new ArrayList());


        internal VelmevexRecordSource(string strSourceID,
                                      int nCameraNumber,
                                      NetNode remoteControlAddress,
                                      ISourceTable srcTable,
                                      VelmevexSession session,
                                      DateTime startTime,
                                      DateTime endTime,
                                      double fps,
                                      string strUserName,
                                      string strPassword,
                                      bool fThrottled)
            : base(strSourceID, nCameraNumber, remoteControlAddress, srcTable, session, strUserName, strPassword) {

            // An end time of DateTime max means an open-ended range, so the receive timeout is
            // disabled with -1; a bounded range gets EXPORT_TIMEOUT, 10000 ms.
            if (DateTimeUtil.IsMaxDateTime(endTime)) {
                RxTimeout = -1;
            } else {
                RxTimeout = EXPORT_TIMEOUT;
            }
            m_startTime     = startTime;
            m_endTime       = endTime;
            InitTimeout     = -1; // disable this feature for Velmevex recordings
            m_currentPosition = m_startTime;
            m_nFrameRate = fps;
            // For example, 30 fps gives 1000/30 truncated to 33 ms; zero or negative fps leaves
            // the value at 0.
            if (m_nFrameRate > 0) {
                m_nWaitTimeMS = (int)(1000.0 / m_nFrameRate);
            }

            Description.AddFormatParameter("StreamThrottle", true);

            SetControlInterface(this);

            m_arrParameters.Add("absStartPositionUTC");
            // The consumer thread runs from construction on, before any control call, and waits in
            // Dequeue until the session delivers something.
            m_threadDeQPackets = new Thread(new ThreadStart(DeQPackets));
            m_threadDeQPackets.Name = string.Format("Velmevex Source {0} - input {1}",
                                                    m_remoteControlEndPoint.Address.ToString(), 
                                                    m_nCameraNumber);
            m_threadDeQPackets.Start();
        }

        /// <summary>
        /// Setting Speed may pause, resume or reposition the session before sinks get RESYNC;
        /// unlike the parameterless Start, it does not ask the session to start the source or
        /// change the state to STREAMING.
        /// </summary>
        void IMediaSourceControl.Start(double speed) {
            lock (SyncRoot) {
                ((IMediaSourceControl)this).Speed = speed;
                ControlSinks(MediaSnkCtrl.RESYNC, null);
            }
        }

        void IMediaSourceControl.Start() {
            lock (SyncRoot) {
                ControlSinks(MediaSnkCtrl.RESYNC, null);
                ControlSinks(MediaSnkCtrl.STARTED, null);
                // Camera numbers are one-based here but the session takes a zero-based string, so
                // camera 1 is sent as "0".
                m_session.StartSource((m_nCameraNumber-1).ToString());
                m_sessionState = VelmevexSessionState.STREAMING;
            }
        }

        double IMediaSourceControl.MinSpeed {
            // velmevex allows variable reverse playback speed
            get { return -4; }
        }

        object IMediaSourceControl.GetParameter(string name) {

            object oValue = null;

            // Unknown names, and a mask lacking CAN_START, yield null; the start time is returned
            // converted to UTC.
            if (((IMediaSourceControl)this).IsCapable(MedSrcCaps.CAN_START) && IsValidParameter(name)) {

				if (name == "absStartPositionUTC")
				{
					return m_startTime.ToUniversalTime();
				}
            }
            return oValue;
        }

        bool IMediaSourceControl.IsCapable(MedSrcCaps cap) {

            // For example, asking for two flags together returns true only when both bits are set
            // in sm_caps.
            return (sm_caps & cap) == cap;
        }

        /// <summary>
        /// Together with MinSpeed this gives a speed range of -4 to 4, negative meaning reverse.
        /// </summary>
        double IMediaSourceControl.MaxSpeed {
            get { return 4; }
        }

        double IMediaSourceControl.Speed {
            get {
                double  nReturnSpeed;

                lock (SyncRoot) {
                    nReturnSpeed = m_nSpeed;
                }
                return nReturnSpeed;
            }
            set {
                
                // The sign picks the direction, so zero counts as FORWARD, but with speed 0 the
                // repositioning below is skipped and zero only pauses.
                ILDirection nDirection = (value < 0) ? ILDirection.BACKWARD : ILDirection.FORWARD;

                lock (SyncRoot) {
                    try {
                        m_nSpeed = value;

                        // Zero speed maps to pause and any other speed to resume; the Paused
                        // setter acts only from STREAMING or PAUSED, so in other states only
                        // m_nSpeed changes.
                        if (value != 0 && ((IMediaSourceControl)this).Paused) {
                            ((IMediaSourceControl)this).Paused = false;
                        } else if (value == 0 && ((IMediaSourceControl)this).Paused == false) {
                            ((IMediaSourceControl)this).Paused = true;
                        }
                        // A direction change restarts the session at the last forwarded position
                        // in the new direction: 2 to -1 calls GotoPos, while -1 to -3 only changes
                        // the stored speed.
                        if (m_nSpeed != 0 && nDirection != m_nDirection) {
                            m_nDirection = nDirection;
                            m_session.GotoPos(m_currentPosition, m_nDirection);
                        }
                    } finally {
                        // Notify sink
                        ControlSinks(MediaSnkCtrl.SPEED_CHANGED, m_nSpeed);
                    }
                }
            }
        }

        object IMediaSourceControl.Control(string name, object value) {

            switch(name) {
            case "playSkipOneFrameFW":// play skip on frame forward
                break;
            case "playSkipOneIFrameBW":// play skip iframe backward
                break;
            }
            return null;
        }

        TimeSpan IMediaSourceControl.RelPosition {
            set{
                throw new NotSupportedException();
            }
        }

        string[] IMediaSourceControl.ListControls() {
            return new string[0];
        }

        bool IMediaSourceControl.Paused {
            get {
                bool fRet;
                lock(SyncRoot) {
                    fRet = (m_sessionState == VelmevexSessionState.PAUSED);
                }
                return fRet;
            }
            // Only STREAMING to PAUSED on true and PAUSED to STREAMING on false change anything,
            // so repeated values send no duplicate PAUSED or UNPAUSED notifications.
            set {
                lock (SyncRoot) {
                    if (m_sessionState == VelmevexSessionState.STREAMING) {
                        if (value) {
                            m_sessionState = VelmevexSessionState.PAUSED;
                            m_evUnPaused.Reset();
                            ControlSinks(MediaSnkCtrl.PAUSED, null);
                        }
                    } else if (m_sessionState == VelmevexSessionState.PAUSED) {
                        if (!value) {
                            m_sessionState = VelmevexSessionState.STREAMING;
                            m_evUnPaused.Set();
                            ControlSinks(MediaSnkCtrl.UNPAUSED, null);
                        }
                    }
                }
            }
        }

        void IMediaSourceControl.KeyFrame() {

        }

        string[] IMediaSourceControl.ListParameters() {
            return (string[])m_arrParameters.ToArray(typeof(string));
        }

        bool IMediaSourceControl.Stopped {
            get {
                bool fRet;
                lock (SyncRoot) {
                    fRet = (m_sessionState == VelmevexSessionState.STOPPED);
                }
                return fRet;
            }
        }

        TimeSpan IMediaSourceControl.TotalLength {
            get {
                // For an open-ended range the length grows with time: the recorder's current time,
                // converted by DVRTimeToPCTime, minus the start, e.g. about ten minutes for a
                // start ten minutes ago.
                if (DateTimeUtil.IsMaxDateTime(m_endTime)) {
                    return m_session.DVRTimeToPCTime(DateTime.UtcNow) - m_startTime;
                } else {
                    return m_endTime - m_startTime;
                }
            }
        }

        void IMediaSourceControl.SetParameter(string name, object value) {

            throw new NotSupportedException();
        }

        void IMediaSourceControl.Stop() {

            // Dispose calls this only when the state is not already STOPPED.
            m_sessionState = VelmevexSessionState.STOPPED;
            ControlSinks(MediaSnkCtrl.STOPPED, null);
        }

        bool IMediaSourceControl.Running {
            get {
                bool fRet;
                lock (SyncRoot) {
                    // The states counted as running are STREAMING, PAUSED and RESTARTING_SOURCE.
                    fRet = (m_sessionState != VelmevexSessionState.IDLE && 
                            m_sessionState != VelmevexSessionState.STOPPED &&
                            m_sessionState != VelmevexSessionState.NEGOTIATING_CONNECTION && 
                            m_sessionState != VelmevexSessionState.OPENING_MEDIA_STREAM);
                }
                return fRet;
            }
        }

        MedSrcCaps IMediaSourceControl.GetCapabilities() {
            return sm_caps;
        }

        int IMediaSourceControl.IFrameOffset {
            set { throw new NotSupportedException(); }
        }

        TimeSpan IMediaSourceControl.AbsPosition {
            get {
                TimeSpan curTime;

                lock(SyncRoot) {
                    // Before running this reports zero; afterwards it is the offset of the last
                    // forwarded packet from m_startTime.
                    if(!((IMediaSourceControl)this).Running) {
                        return TimeSpan.Zero;
                    }
                    curTime = m_currentPosition - m_startTime;
                }
                return curTime;
            }
            set {
                lock(SyncRoot) {
                    // The value is an offset from m_startTime; this GotoPos call passes no
                    // direction, and sinks get POSITION_CHANGED afterwards.
                    m_session.GotoPos(m_startTime + value);
                    ControlSinks(MediaSnkCtrl.POSITION_CHANGED, null);
                }
            }
        }

        /// <summary>
        /// Changes state and the pause event without notifying sinks, and returns true on both
        /// paths.
        /// </summary>
        private bool PausePlayback(bool fResume) {

            lock(SyncRoot) {
                if(fResume) {
                    m_sessionState = VelmevexSessionState.STREAMING;
                    m_evUnPaused.Set();
                } else {
                    m_sessionState = VelmevexSessionState.PAUSED;
                    m_evUnPaused.Reset();
                }
            }
            return true;
        }

        /// <summary>
        /// Dispose joins the dequeue thread, so when that thread reaches the end time it queues
        /// this on the thread pool instead of calling Dispose, which would make it wait for itself
        /// forever.
        /// </summary>
        private void AsyncDispose(object objState) {
            Dispose();
        }

        /// <summary>
        /// Takes an object state so its signature matches WaitCallback, like AsyncDispose.
        /// </summary>
        private void StopStreaming(object objState) {
            ((IMediaSourceControl)this).Stop();
        }

        private void DeQPackets() {

            while(!m_fIsDisposing) {
                // The "as" cast turns Dispose's wake-up object into null, so the loop skips it and
                // rechecks m_fIsDisposing.
                MediaPacket oPacket = m_qPacket.Dequeue() as MediaPacket;
                
                if(oPacket != null) {
                    // The wait comes after the dequeue, so while paused one packet is held here
                    // rather than in the queue.
                    m_evUnPaused.WaitOne();
                    m_currentPosition = (DateTime)oPacket.MediaParameters["absDateTime"];
                    // The end test uses one second before m_endTime: with an end of 12:00:10, a
                    // packet stamped 12:00:09.2 is marked PKT_SEG_LAST and then triggers disposal.
                    if (!DateTimeUtil.IsMaxDateTime(m_endTime) && m_currentPosition >= m_endTime.AddSeconds(-1)) {
                        oPacket.Type |= PacketType.PKT_SEG_LAST;
                    }
                    oPacket.ProfileInformation.Description.AddFormatParameter(
                        "StreamThrottle", true);
                    // Exceptions from the sinks are swallowed so one throwing sink does not end
                    // the dequeue loop.
                    try {
                        SendMediaToSinks(oPacket);
                    } catch {
                    }
                    if (!DateTimeUtil.IsMaxDateTime(m_endTime) && m_currentPosition >= m_endTime.AddSeconds(-1)) {
                        m_fIsDisposing = true; // prevent this thread from dequeueing the next packet
                        ThreadPool.QueueUserWorkItem(AsyncDispose);
                    }
                }
            }
        }

        private bool IsValidParameter(string strName) {            
            return m_arrParameters.Contains(strName);
        }

        #region VelmevexBaseSource Overloads
        protected override bool LiveSource {
            get {
                return false;
            }
        }
        #endregion

        #region IDisposable pattern
        /// <summary>
        /// The order matters: set the flag, stop, clear the queue, wake Dequeue with an item, set
        /// the event so WaitOne returns, join the thread, and close the event only after that
        /// thread has exited.
        /// </summary>
        protected override void Dispose(bool fDisposing) {

            lock(SyncRoot) {
                try {
                    if (!IsDisposed) {
                        if (fDisposing) {
                            m_fIsDisposing = true;
                            if (m_sessionState != VelmevexSessionState.STOPPED) {
                                ((IMediaSourceControl)this).Stop();
                            }
                            m_qPacket.Clear();
                            m_qPacket.Enqueue(new Object()); // we need an item to dequeue the thread
                            // Without this a thread paused in WaitOne would never return and the
                            // Join would not finish.
                            m_evUnPaused.Set();
                            m_threadDeQPackets.Join();
                            m_evUnPaused.Close();
                            m_qPacket.Clear();
                        }
                    }
                } finally {
                    base.Dispose(fDisposing);
                }
            }
        }
        #endregion

        #region Socket functions
        public override void SendMediaPacket(MediaPacket mPacket, DateTime streamTime) {
            // DeQPackets reads absDateTime back as the current position; speed is stored as a
            // magnitude only, so direction is not carried on the packet.
            mPacket.MediaParameters["absDateTime"] = streamTime;
            mPacket.MediaParameters["speed"] = Math.Abs(m_nSpeed);
            m_qPacket.Enqueue(mPacket);
        }
        /// <summary>
        /// Drops packets not yet dequeued; a packet already taken by DeQPackets and waiting on the
        /// pause event is still forwarded.
        /// </summary>
        public void ClearQueue() {
            m_qPacket.Clear();
        }
        #endregion
    }
}
