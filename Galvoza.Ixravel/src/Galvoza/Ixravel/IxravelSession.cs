/*
 * Keeps one TCP control connection to a live or playback unit and turns its image replies into
 * timed media packets for a set of per-camera sources. Connect opens the connection, runs the
 * connection handshake and bandwidth setup, and leaves the session CONNECTED. Sources are created
 * through the Get...Source methods and stored by key in m_tblSources. Starting one sends the
 * camera mask and moves the session to STREAMING, where a dedicated thread keeps asking the unit
 * for the next or previous image. Each request waits on the single pending-response slot that
 * OnTransportMessage fills on the transport thread, and SendMediaToSource stamps the image and
 * passes it to its camera's source. Speed, pause, frame step and seek change fields under SyncRoot
 * that the request thread reads on every pass.
 */
using System;
using System.Threading;
using System.Net.Sockets;
using System.Collections.Generic;
using Galvoza.Core;
using Galvoza.Core.Media;
using Galvoza.Core.Utilities;
using Galvoza.Core.Logging;
using Galvoza.Core.Messaging;
using Galvoza.Core.DataConn;

namespace Galvoza.Ixravel {
    // Lists the types of device sessions. Used to set the connection type
    // of streaming images
    internal enum IxravelSessionType {
        // This session operating on a live unit
        LIVE    = 0,

        // This session operating on a playback unit
        CONTROL = 1
    }

    // Lists the state of the session
    internal enum IxravelSessionState {
        // The session is disposed.
        IDLE       = 0,

        // The session is connected
        CONNECTED  = 1,

        // The session is connected and sending streaming images
        STREAMING  = 2,

        // The session is connected with stream paused
        PAUSED     = 3
    }

    // Represents a session to a device over Ixravel protocol. Implements the logic
    // for connecting, managing and issuing commands to the device.  One session
    // will serve multiple channels that the device can produce.
    internal class IxravelSession : ITransportUser, ISessionControl, IDisposable, IMediaSourceControl {

        //////////////////////////////////////////////////////////////////////////
        // Const values used in this class
        //////////////////////////////////////////////////////////////////////////

        // Default communication port
        private const int DEF_COM_PORT           = 1024;

        // Max frame rate a unit can provide.
        private const int MAX_FRAME_RATE = 6;

        // Type of session
        private IxravelSessionType         m_nSessionType;

        // Name of the session
        private string                      m_strSessionName;

        // Message transport protocol attached to control connection
        private MessageTransport            m_msgTransport;

        // Message pending response
        private MsgRspHandler               m_msgPending;

        // Remote control connection end-point
        private NetNode                     m_remoteControlEndPoint;

        // Local control connection end-point
        private NetNode                     m_localEndPoint;

        // Thread for requesting images
        private Thread                      m_reqThread;

        // Used to sync access to seession
        private object                      m_objSyncRoot = new object();

        // State of the session
        private IxravelSessionState        m_sessionState;

        // Is disposed flag
        private bool                        m_fIsDisposed;

        // Unit connected
        private KTUnitID                    m_nUnitType;

        // Time to wait between request
        private int                         m_nWaitTime;

        // Is streaming
        private bool                        m_fActive;

        // Speed value
        private double                      m_nSpeed = 1;

        // Speed value in ixravel format
        private byte                        m_nSpeedVal;

        // Direction
        private byte                        m_nDirection;

        /// <summary>
        /// Set whenever pacing or the camera set changes; the request thread then restarts its
        /// schedule from the current time and cuts short any wait already in progress.
        /// </summary>
        private bool                        m_fResync;
        /// <summary>
        /// True until the first playback image of a run arrives; that image fixes the start time
        /// reported to sinks. StopImageStreaming sets it back to true.
        /// </summary>
        private bool                        m_fInitial = true;
        /// <summary>
        /// Guards the one-time close of all sources when playback passes the end of the requested
        /// period.
        /// </summary>
        private bool                        m_fDisposing;
        /// <summary>
        /// Start of the playback period; packet times and AbsPosition are measured from it.
        /// </summary>
        private DateTime                    m_startTime = DateTime.MinValue;
        /// <summary>
        /// End of the playback period; DateTime.MaxValue means open-ended, which turns off both the
        /// export shift and the end-of-period close.
        /// </summary>
        private DateTime                    m_endTime   = DateTime.MaxValue;
        /// <summary>
        /// Timestamp of the latest playback image received, or the start time after a stop.
        /// </summary>
        private DateTime                    m_currentPosition;

        // Hash table of all sources
        private Dictionary<string, BaseMedSrc> m_tblSources = new Dictionary<string, BaseMedSrc>();

        // Current img request being processed
        private MsgRspHandler               m_imgRequest;

        // True if currently exporting. Only
        // works with playback
        private bool                        m_fExport = false;

        // Session capabilities
        static private MedSrcCaps sm_caps = MedSrcCaps.CAN_SET_POS_REL |
                                            MedSrcCaps.CAN_START |
                                            MedSrcCaps.CAN_SET_SPEED | MedSrcCaps.CAN_GET_SPEED;

        /// <summary>
        /// A port of 0 means no port was given, so the default control port is used. The first wait
        /// time is 1000 / 6 in integer arithmetic, which is 166 ms; UdpateCameraMask replaces it
        /// once sources are counted.
        /// </summary>
        internal IxravelSession(IxravelSessionType nSessionType, NetNode remoteControlAddress, string strControlName) {
            m_remoteControlEndPoint = remoteControlAddress;

            if (m_remoteControlEndPoint.Port == 0) {
                m_remoteControlEndPoint.Port = DEF_COM_PORT;
            }

            m_strSessionName  = strControlName;
            m_nSessionType = nSessionType;
            m_nWaitTime    = (1 * 1000 / MAX_FRAME_RATE);
        }

        //////////////////////////////////////////////////////////////////////
        // Attributes
        //////////////////////////////////////////////////////////////////////
        private void CheckDisposed() {
            // Throws once InternalDispose has run. IsStarted calls it, so after a failed connect
            // (which disposes the session) a later Connect throws ObjectDisposedException instead
            // of opening a new connection.
            lock (SyncRoot) {
                if (m_fIsDisposed) {
                    throw new ObjectDisposedException(null);
                }
            }
        }

        // Redef of SyncRoot
        private object SyncRoot { get { return m_objSyncRoot; } }

        // Is device connection started
        public bool IsStarted {
            // Only PAUSED and STREAMING count as started; a CONNECTED session whose request thread
            // is not running reports false.
            get {
                lock (SyncRoot) {
                    CheckDisposed();
                    return m_sessionState == IxravelSessionState.PAUSED ||
                           m_sessionState == IxravelSessionState.STREAMING;
                }
            }
        }

        // Get name of session
        public string ControlName {
            get {
                return m_strSessionName;
            }
        }

        //////////////////////////////////////////////////////////////////////
        // Interface implementations
        //////////////////////////////////////////////////////////////////////

        // Handlers for sent messages
        public event OnMessage OnMessageHandler;

        /// <summary>
        /// Passes no response handler, so this returns as soon as the transport has sent the
        /// message and never waits for a reply.
        /// </summary>
        internal bool SendControlMessage(IMessage ctrlMsg) {
            return SendControlMessage(ctrlMsg, null, 0);
        }

        /// <summary>
        /// Writes the bytes straight to the underlying connection, bypassing message framing. Any
        /// send failure is logged and reported as false instead of being thrown.
        /// </summary>
        public bool SendRawMessage(byte[] data, int offset, int count) {
            lock (SyncRoot) {
                bool fRetval = false;

                try {
                    m_msgTransport.ProtocolConnection.Send(data, offset, count);
                    fRetval = true;
                }
                catch (Exception exSend) {
                    LOG.WARN(string.Format("Failed to send raw ixravel message:{0}", exSend.Message));
                    fRetval = false;
                }

                return fRetval;
            }
        }

        /// <summary>
        /// The handler goes into the single m_msgPending slot before the send, so a fast reply
        /// arriving on the transport thread already finds it. SyncRoot stays held while
        /// WaitForResponse blocks, which allows one request-reply exchange at a time.
        /// OnTransportMessage takes no lock, so it can still complete the handler during that wait.
        /// </summary>
        public bool SendControlMessage(IMessage ctrlMsg, MsgRspHandler rspHandler, int nCtrlMsgID) {
            lock (SyncRoot) {
                if (rspHandler != null) {
                    rspHandler.RequestMessage = ctrlMsg;
                    m_msgPending = rspHandler;
                }

                try {
                    m_msgTransport.SendMessage(ctrlMsg, true);
                }
                catch (Exception exp) {
                    // Clearing the slot here stops a later reply from being matched to a request
                    // that was never sent.
                    m_msgPending = null;
                    throw exp;
                }

                // After a failed wait the slot is cleared, so a reply that arrives late is dropped
                // by OnTransportMessage.
                if (rspHandler != null && !MsgRspHandler.WaitForResponse(rspHandler, false)) {
                    m_msgPending = null;
                    return false;
                }
            }

            return true;
        }

        public void OnTransportEvent(MessageTransport msgTransport,
                                     TransportEvent    evTransport) {

            // Only network errors are acted on. Streaming stops and playback state resets to
            // CONNECTED; all other transport events are ignored.
            if (evTransport == TransportEvent.TE_NETWORK_ERROR) {
                StopImageStreaming();
            }
        }

        public void OnTransportMessage(MessageTransport msgTransport,
                                       IMessage         msg) {
            KTMessage    ktMsg          = msg as KTMessage;
            MsgRspHandler pendingMessage = null;

            // A reply is matched to whatever request sits in the one pending slot. With no request
            // pending, the reply is dropped.
            if (KTMessage.IsResponse(ktMsg)) {
                // Response
                if (m_msgPending == null) {
                    return;
                }

                // Remove pending message
                pendingMessage = m_msgPending;
                // Clearing the slot before parsing means a second reply for the same request finds
                // no pending handler and is dropped.
                m_msgPending = null;

                try {
                    if (pendingMessage.RequestMessage == null) {
                        return;
                    }

                    // The reply class is chosen by the type of the request, not of the reply, and
                    // is built from the content span the transport reports for the current
                    // message. Request types not listed here leave ResponseMessage unset, so the
                    // waiter wakes with null, and callers treat that as failure.
                    switch ((pendingMessage.RequestMessage as KTMessage).MessageType) {

                        case KTMsgType.BANDWIDTH_SETTING_REQUEST:
                            // The bandwidth reply is kept unparsed; InitialiseConnection only
                            // checks that one arrived.
                            pendingMessage.ResponseMessage = ktMsg;
                            break;

                        case KTMsgType.CAMERA_TITLE_REQUEST:
                            pendingMessage.ResponseMessage =
                                new KTCameraTitleRequestReply(ktMsg.Content.GetBuffer(),
                                                              m_msgTransport.ContentOffset,
                                                              m_msgTransport.ContentSize);
                            break;

                        case KTMsgType.CONNECTION_REQUEST: {
                            pendingMessage.ResponseMessage =
                                new KTConnectionRequestReply(ktMsg.Content.GetBuffer(),
                                                             m_msgTransport.ContentOffset,
                                                             m_msgTransport.ContentSize);
                            break;
                        }

                        case KTMsgType.SEND_NEXT_WAVELET:
                        case KTMsgType.SEND_PREV_WAVELET: {
                            // Both image directions parse with m_nUnitType, which the connection
                            // handshake sets, so the handshake must finish before any image is
                            // requested.
                            pendingMessage.ResponseMessage =
                                new KTMultiVolume2MBExMessage(m_nUnitType,
                                                              ktMsg.Content.GetBuffer(),
                                                              m_msgTransport.ContentOffset,
                                                              m_msgTransport.ContentSize);
                            break;
                        }

                        case KTMsgType.MULTI_VOLUME_INFO_REQ: {
                            pendingMessage.ResponseMessage =
                                new KTMultiVolumeInformationReply(ktMsg.Content.GetBuffer(),
                                                                  m_msgTransport.ContentOffset,
                                                                  m_msgTransport.ContentSize);
                            break;
                        }

                        case KTMsgType.MULTI_VOLUME_MINIHEADER_REQ: {
                            pendingMessage.ResponseMessage =
                                new KTMiniHeaderBlockDataReply(ktMsg.Content.GetBuffer(),
                                                               m_msgTransport.ContentOffset,
                                                               m_msgTransport.ContentSize);
                            break;
                        }

                        case KTMsgType.MULTI_VOLUME_SEND_2MB_BLOCK: {
                            pendingMessage.ResponseMessage =
                                new KTMultiVolume2MBMessage(ktMsg.Content.GetBuffer(),
                                                            m_msgTransport.ContentOffset,
                                                            m_msgTransport.ContentSize);
                            break;
                        }
                    }
                }
                finally {
                    // Complete runs even if parsing throws, so the thread blocked in
                    // SendControlMessage is always released.
                    pendingMessage.Complete();
                }
            }
            else {
                // Unsolicited messages from the unit take this branch.
                try {
                    // Request
                    switch (ktMsg.MessageType) {
                        default:
                            break;
                    }
                }
                finally {
                    try {
                        // Exceptions from subscribers are swallowed. The message is disposed right
                        // after the handler returns, so subscribers must copy anything they keep.
                        if (OnMessageHandler != null) {
                            OnMessageHandler(ktMsg);
                        }
                    }
                    catch { }

                    ktMsg.Dispose();
                }

            }
        }

        /// <summary>
        /// Returns an empty KTMessage, the concrete type that OnTransportMessage casts every
        /// incoming message to.
        /// </summary>
        public IMessage CreateMessage() {
            return new KTMessage();
        }

        /// <summary>
        /// Looks up the source by camera number, derives the packet time and the payload span,
        /// attaches stream parameters, and sends the packet. In playback it also moves the current
        /// position forward and closes all sources once the requested period is over. Images for
        /// cameras without a source are dropped.
        /// </summary>
        private void SendMediaToSource(KTMultiVolume2MBExMessage imgMsg, DateTime dtRecv) {
            // Fetch source
            IxravelBaseSrc pBaseSrc = null;

            lock (m_tblSources) {
                // If there is no source for this camera, drop the image.
                if (m_tblSources.Count == 0 || !m_tblSources.ContainsKey(imgMsg.CameraNumber.ToString())) {
                    return;
                }

                pBaseSrc = m_tblSources[imgMsg.CameraNumber.ToString()] as IxravelBaseSrc;
            }

            // Convert to appropriate time
            ulong packetTime = 0;

            // Playback packets are timed from the image's own camera timestamp relative to the
            // period start. Live packets use the time the reply was received.
            if (m_nSessionType == IxravelSessionType.CONTROL) {
                DateTime camTime = imgMsg.KTDateTime.ActualDateTime;

                if (m_fInitial) {

                    // An export keeps its length but moves its start to the first image actually
                    // returned. For a period of 10:00 to 10:05 whose first image is stamped
                    // 10:00:03, the period becomes 10:00:03 to 10:05:03.
                    if (m_fExport) {
                        TimeSpan span = m_endTime - m_startTime;
                        m_startTime   = camTime;
                        m_endTime     = camTime.Add(span);
                    }

                    // Tell sink of new start time
                    SendControlToSourceSinks(MediaSnkCtrl.SET_UTC_STARTTIME, m_startTime.ToUniversalTime());
                    m_fInitial = false;
                }

                m_currentPosition = camTime;

                TimeSpan sessionPosition = m_currentPosition - m_startTime;

                // TotalLength runs from the start time to the local clock, so this condition holds
                // once playback catches up with the present. Only m_nSpeed is reset, which puts
                // the request thread back to 1x pacing; the speed byte and direction sent to the
                // unit stay as they were.
                if (sessionPosition >= ((IMediaSourceControl)this).TotalLength) {
                    m_nSpeed = 1;
                }

                TimeSpan fromStart = (m_currentPosition - m_startTime);

                // Images stamped before the start time are placed at the start of the media clock.
                if (fromStart < TimeSpan.Zero) {
                    fromStart = TimeSpan.Zero;
                }
                // DateTime ticks run at 10,000,000 per second, which is the source rate passed
                // here; 90,000 is the target clock rate.
                packetTime = MediaTime.ConvertTime((ulong)fromStart.Ticks, 10000000, 90000);
            }
            else {
                // In live mode the UTC receive time, in ticks, is converted to the same clock.
                packetTime = MediaTime.ConvertTime((ulong)dtRecv.Ticks, 10000000, 90000);
            }

            SrcProfInfo proInfo = new SrcProfInfo(pBaseSrc.Description,
                                                  packetTime,
                                                  0,
                                                  0);

            int unExtHeaderOffset = 0;

            // The image payload begins after a header whose size depends on the codec. Any format
            // other than JPEG 2000 uses the ADV offset, and the packet covers BlockDataOffset plus
            // that header offset for BlockDataLen minus the header size.
            if(pBaseSrc.Description.MinorType == MediaMinorType.MMT_VIDEO_JPEG2000) {
                unExtHeaderOffset = KTMultiVolume2MBExMessage.J2K_IMAGE_DATA_OFFSET;
            } else {
                // Assume ADV
                unExtHeaderOffset = KTMultiVolume2MBExMessage.ADV_IMAGE_DATA_OFFSET;
            }

            // Create and add to packet queue.
            MediaPacket packet = new MediaPacket(proInfo,
                                                 imgMsg.BlockData,
                                                 (uint)(unExtHeaderOffset + imgMsg.BlockDataOffset),
                                                 (uint)(imgMsg.BlockDataLen - unExtHeaderOffset),
                                                 null);

            // Each reply carries one whole image, so every packet is marked as a key frame that
            // both starts and ends its frame.
            packet.Type |= PacketType.PKT_KEYFRAME | PacketType.PKT_ENDOFFRAME |
                           PacketType.PKT_STARTOFFRAME| PacketType.Normal;

            // These parameters travel on every packet: the video standard, the period start in
            // UTC, and the image's own timestamp.
            packet.AddMediaParameter("sigformat", imgMsg.VideoStandard);
            packet.AddMediaParameter("mediastarttime", m_startTime.ToUniversalTime());
            packet.AddMediaParameter("absDateTime", imgMsg.KTDateTime.ActualDateTime);

            // AbsPosition is the offset of this image from the period start. As whole milliseconds
            // rescaled by 90000/1000, an offset of 2,500 ms becomes 225,000.
            TimeSpan relTime = ((IMediaSourceControl)this).AbsPosition;
            ulong absTime = MediaTime.ConvertTime((ulong)relTime.TotalMilliseconds, 1000, 90000);

            packet.AddMediaParameter("absTime", absTime);

            try {
                // The period counts as over one minute after its end time. For an end of 10:05,
                // images stamped 10:06 or later are marked as the last of the segment. Open-ended
                // periods are never marked.
                if (!DateTimeUtil.IsMaxDateTime(m_endTime) &&
                    m_currentPosition >= m_endTime.AddMinutes(1)) {
                    packet.Type |= PacketType.PKT_SEG_LAST;
                }

                try {
                    // A failing source does not stop the end-of-period check below it.
                    pBaseSrc.SendMediaPacket(packet, dtRecv);
                }
                catch { }

                // The sources are closed on a thread-pool thread and only once, guarded by
                // m_fDisposing. The last packet, marked PKT_SEG_LAST, is still delivered before
                // they close.
                if (!DateTimeUtil.IsMaxDateTime(m_endTime) &&
                    m_currentPosition >= m_endTime.AddMinutes(1) &&
                    !m_fDisposing) {
                    m_fDisposing = true;
                    ThreadPool.QueueUserWorkItem(new WaitCallback(CloseSources));
                }
            }
            catch { }
        }

        /// <summary>
        /// Copies the sources under the table lock and disposes them after releasing it, so Dispose
        /// code that reaches back into the table does not run while the lock is held. Errors are
        /// swallowed so each source gets its turn. Entries stay in the table; GetLiveSource and the
        /// other Get methods replace disposed entries on their next call.
        /// </summary>
        private void CloseSources(object objState) {
            BaseMedSrc[] lstSources = null;

            lock (m_tblSources) {
                lstSources = new BaseMedSrc[m_tblSources.Values.Count];
                m_tblSources.Values.CopyTo(lstSources, 0);
            }

            for (int i = 0; i < lstSources.Length; i++) {
                try {
                    lstSources[i].Dispose();
                }
                catch { }
            }
        }

        /// <summary>
        /// Opens the TCP connection, runs the handshake for the session type, then the setup shared
        /// by both types. Only a full success leaves the session CONNECTED; a false return leaves
        /// the state as it was.
        /// </summary>
        public bool Connect() {
            lock (SyncRoot) {
                CreateDeviceConnection();

                if (m_nSessionType == IxravelSessionType.LIVE) {
                    if (!ConnectToUnitInLiveMode()) {
                        return false;
                    }

                }
                else {
                    if (!ConnectToUnitInRecordMode()) {
                        return false;
                    }
                }

                // Perform additional initialization which is common between
                // Live and playback.
                return InitialiseConnection();
            }
        }

        /// <summary>
        /// Brings streaming in line with the current set of sources, acting according to state. In
        /// every state except IDLE the camera mask is sent first, and a false return means the mask
        /// could not be sent or no sources exist.
        /// </summary>
        private bool StartVideoStream() {
             lock (SyncRoot) {
                switch (m_sessionState) {
                    case IxravelSessionState.IDLE:
                        return false;

                    // Already streaming: only the camera mask changes, and the running thread
                    // picks up the new pacing through m_fResync.
                    case IxravelSessionState.STREAMING: {
                        // Update camera mask to reflect new sessions
                        if (!UdpateCameraMask()) {
                            return false;
                        }
                        break;
                    }

                    // Resuming from pause keeps the unit's read position where it stopped.
                    case IxravelSessionState.PAUSED: {
                        if (!UdpateCameraMask()) {
                            return false;
                        }

                        StartImageStreaming();
                        break;
                    }

                    case IxravelSessionState.CONNECTED: {

                        if (!UdpateCameraMask()) {
                            return false;
                        }

                        // Playback begins by moving the unit's read pointer to the period start
                        // before the first image is requested.
                        if (m_nSessionType == IxravelSessionType.CONTROL) {
                            if (!RepositionPlaybackPointer(new Galvoza.Core.Messaging.WelbevelDateTime(m_startTime.Ticks))) {
                                return false;
                            }
                        }

                        StartImageStreaming();
                        break;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Sends the seek without a response handler, so success only means the message was sent,
        /// not that the unit moved.
        /// </summary>
        private bool RepositionPlaybackPointer(WelbevelDateTime ktMsg) {
            KTPositionReadPointerRequest msgUpdate = new KTPositionReadPointerRequest();

            msgUpdate.Position = ktMsg;

            try {
                if (!SendControlMessage(msgUpdate)) {
                    return false;
                }
            }
            finally {
                msgUpdate.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Removes the source, then either re-sends the camera mask for the cameras that are left
        /// or stops streaming when no numeric camera keys remain.
        /// </summary>
        public void RemoveSource(string strSrcID) {
            int nNumSrcs = 0;

            lock (m_tblSources) {
                if (!m_tblSources.ContainsKey(strSrcID)) {
                    return;
                }

                if (m_tblSources.Count == 0) {
                    return;
                }

                m_tblSources.Remove(strSrcID);
                // Counted while still holding the table lock, since GetStreamSourceCount
                // enumerates the table without locking it.
                nNumSrcs = GetStreamSourceCount();
            }

            if (nNumSrcs > 0) {
                StartVideoStream();
            }
            else {
                StopImageStreaming();
            }
        }

        /// <summary>
        /// Live sessions start the given source directly. Playback sessions are started through
        /// IMediaSourceControl.Start, so here they only re-send the camera mask when already
        /// running with more than one source, and otherwise report success without doing anything.
        /// </summary>
        public bool Start(string strSrcID) {
            if (m_nSessionType == IxravelSessionType.LIVE) {
                return StartSource(strSrcID);
            }
            else {
                // Session already started for playback
                if (((IMediaSourceControl)this).Running && m_tblSources.Count > 1) {
                    StartVideoStream();
                }

                return true;
            }
        }

        /// <summary>
        /// Only keys already registered through a Get...Source method can be started. The stream
        /// itself is shared, so starting any one source sends the mask for all of them.
        /// </summary>
        private bool StartSource(string strSrcID) {
            lock (m_tblSources) {
                if (!m_tblSources.ContainsKey(strSrcID)) {
                    return false;
                }

                if (m_tblSources.Count == 0) {
                    return false;
                }
            }

            return StartVideoStream();
        }

        // Monitor management
        public BaseMedSrc GetLiveSource(string strTarget, MediaDescription medDesc, ISourceTable srcTable, string strCamNo) {
            // An entry is reused unless it is missing, disposed or being disposed, in which case a
            // new live source replaces it under the same camera key.
            lock (m_tblSources) {
                if (!m_tblSources.ContainsKey(strCamNo) ||
                    m_tblSources[strCamNo].IsDisposed ||
                    m_tblSources[strCamNo].IsDisposing) {
                    m_tblSources[strCamNo] = new IxravelLvSrc(medDesc, strTarget, strCamNo, this, srcTable);
                }

                return m_tblSources[strCamNo];
            }
        }

        // PTZ source management
        public BaseMedSrc GetPtzSource(string target, MediaDescription medDesc, ISourceTable srcTable, string expID) {
            // Uses the same reuse rule as the live sources, keyed by the given ID.
            lock (m_tblSources) {
                if (!m_tblSources.ContainsKey(expID) ||
                    m_tblSources[expID].IsDisposed ||
                    m_tblSources[expID].IsDisposing) {
                    m_tblSources[expID] = new IxravelPtzSrc(target,
                                                             expID,
                                                             this,
                                                             srcTable);
                }

                return m_tblSources[expID];
            }
        }


        // Playback management
        public BaseMedSrc GetRecordSource(string strTarget, MediaDescription medDesc, ISourceTable srcTable, string strCamNo, DateTime dtStartTime, DateTime dtEndTime) {
            // A new recording source also sets the playback period. Before streaming, the period
            // is simply stored, and a finite end marks the session as an export. While streaming
            // or paused, a finite end closes the existing sources first and tells the sinks the
            // new start time. An open-ended request made during streaming keeps the current
            // period.
            lock (m_tblSources) {
                if (!m_tblSources.ContainsKey(strCamNo) ||
                    m_tblSources[strCamNo].IsDisposed ||
                    m_tblSources[strCamNo].IsDisposing) {

                    // Only allow single source when not streaming.
                    // Notify session of new playback period
                    if (m_sessionState == IxravelSessionState.CONNECTED) {
                        // Change current session to reflect new playback period.
                        m_startTime       = dtStartTime;
                        m_endTime         = dtEndTime;
                        m_currentPosition = m_startTime;

                        // With the export flag set, the first image received moves the whole
                        // period to its own timestamp; see SendMediaToSource.
                        if (m_endTime != DateTime.MaxValue) {
                            m_fExport = true;
                        }
                    }
                    else if (!DateTimeUtil.IsMaxDateTime(dtEndTime)) {
                        // Close sources before updating start time, since
                        // old sources will have wrong end time.
                        CloseSources(null);

                        m_startTime       = dtStartTime;
                        m_endTime         = dtEndTime;
                        m_currentPosition = m_startTime;

                        SendControlToSourceSinks(MediaSnkCtrl.SET_UTC_STARTTIME,
                                                 m_startTime.ToUniversalTime());
                    }

                    // The new source is added only after the period has been set, so it is not
                    // among the sources closed above.
                    m_tblSources[strCamNo] = new IxravelRecSrc(medDesc, strTarget, strCamNo, this, srcTable);
                }

                return m_tblSources[strCamNo];
            }
        }

        // Export source management.
        // Only available when session is in Playback mode
        public BaseMedSrc GetExportSource(string strTarget, ISourceTable srcTable, string strExpID, DateTime dtStartTime, DateTime dtEndTime) {
            // Uses the same reuse rule as the other sources; the period is passed to the export
            // source itself, and the session's own period is not changed here.
            lock (m_tblSources) {
                if (!m_tblSources.ContainsKey(strExpID) ||
                    m_tblSources[strExpID].IsDisposed ||
                    m_tblSources[strExpID].IsDisposing) {
                    m_tblSources[strExpID] = new IxravelExportSrc(strTarget,
                                                                   strExpID,
                                                                   this,
                                                                   dtStartTime,
                                                                   dtEndTime,
                                                                   srcTable);
                }

                return m_tblSources[strExpID];
            }
        }

        // Finish connecting to the unit by perfoming any additional transactions
        // with the message transport.
        private bool InitialiseConnection() {
            // Start the data flow.
            MsgRspHandler msgRsp = new MsgRspHandler();

            // Signal unit to prepare to send multicast data.
            KTBandwidthSettingRequest r0 = new KTBandwidthSettingRequest();
            r0.MaxChunkSize = 50;  // Must always be 50 for welbevel protocol

            try {
                // Send some message
                if (!(SendControlMessage(r0, msgRsp, (int)KTMsgType.BANDWIDTH_SETTING_REPLY))) {
                    return false;
                }

                // A null reply means the transport returned something the session could not use.
                if (msgRsp.ResponseMessage == null) {
                    return false;
                }
            }
            finally {
                msgRsp.Dispose();
            }

            // Update Image transmission size.
            KTSetImageQualityRequest r2 = new KTSetImageQualityRequest();
            r2.ImageResolution = ImageSize.LARGE; // HALF_IMAGE or FULL_IMAGE

            // The image quality request is not waited on. The session counts as CONNECTED as soon
            // as it has been sent.
            try {
                if (!SendControlMessage(r2)) {
                    return false;
                }
            }
            finally {
                r2.Dispose();
            }

            // Change state to connected
            m_sessionState = IxravelSessionState.CONNECTED;
            return true;
         }

        // Return number of sources which are streaming
        private int GetStreamSourceCount() {
            return GetStreamSourceCount(null);
        }

        /// <summary>
        /// Counts the keys that parse as camera numbers and, when given a mask request, adds each
        /// one to it. Keys that are not integers are skipped, so the count can be lower than the
        /// table size. Callers must hold the m_tblSources lock.
        /// </summary>
        private int GetStreamSourceCount(KTSetCameraMaskRequest multiMsg) {
            int nNumSrcs = 0;

            foreach (string CamNo in m_tblSources.Keys) {
                int nCamNo = 0;

                if (!int.TryParse(CamNo, out nCamNo))
                    continue;

                nNumSrcs++;

                if (multiMsg != null) {
                    multiMsg.AddCamera(nCamNo);
                }
            }

            return nNumSrcs;
        }

        // Update the current device session depending on the
        // number of sources that are active.
        private bool UdpateCameraMask() {
            // Rebuilds the camera mask from the table, sets the request interval from the number
            // of cameras and the unit type, and sends the mask.
            KTSetCameraMaskRequest updateMsg = new KTSetCameraMaskRequest();

            try {
                int nNumSrcs = 0;

                lock (m_tblSources) {
                    // An empty table fails here, before anything is sent.
                    if (m_tblSources.Count == 0) {
                        return false;
                    }

                    nNumSrcs = GetStreamSourceCount(updateMsg);

                    // Compensate for late responses from DVRs when multicasting.
                    switch (nNumSrcs) {
                        // The interval shortens as cameras are added. Three or four cameras on a
                        // non-J2K unit give 83 ms between requests, and on a J2K unit 125 ms. For
                        // more than 16 cameras no case matches, and the previous interval stays.
                        case 0:
                        case 1:
                        case 2: {
                            if (m_nUnitType == KTUnitID.J2K) {
                                m_nWaitTime = 500;
                            }
                            else {
                                m_nWaitTime = 250;
                            }
                            break;
                        }

                        case 3:
                        case 4: {
                            if (m_nUnitType == KTUnitID.J2K) {
                                m_nWaitTime = 125;
                            }
                            else {
                                m_nWaitTime = 83;
                            }
                            break;
                        }

                        case 5:
                        case 6: {
                            if (m_nUnitType == KTUnitID.J2K) {
                                m_nWaitTime = 62;
                            }
                            else {
                                m_nWaitTime = 50;
                            }
                            break;
                        }

                        case 7:
                        case 8: {
                            if (m_nUnitType == KTUnitID.J2K) {
                                m_nWaitTime = 41;
                            }
                            else {
                                m_nWaitTime = 35;
                            }
                            break;
                        }

                        case 9:
                        case 10: {
                            if (m_nUnitType == KTUnitID.J2K) {
                                m_nWaitTime = 31;
                            }
                            else {
                                m_nWaitTime = 27;
                            }
                            break;
                        }

                        case 11:
                        case 12: {
                            if (m_nUnitType == KTUnitID.J2K) {
                                m_nWaitTime = 25;
                            }
                            else {
                                m_nWaitTime = 22;
                            }
                            break;
                        }

                        case 13:
                        case 14: {
                            if (m_nUnitType == KTUnitID.J2K) {
                                m_nWaitTime = 20;
                            }
                            else {
                                m_nWaitTime = 19;
                            }
                            break;
                        }

                        case 15:
                        case 16: {
                            if (m_nUnitType == KTUnitID.J2K) {
                                m_nWaitTime = 17;
                            }
                            else {
                                m_nWaitTime = 16;
                            }
                            break;
                        }
                    }
                }

                // When no key is a camera number, nothing is sent and the call still reports
                // success.
                if (nNumSrcs > 0) {
                    if (!SendControlMessage(updateMsg)) {
                        return false;
                    }

                    // Makes the request thread adopt the new interval from now instead of
                    // finishing its current wait.
                    m_fResync = true;
                }

            }
            finally {
                updateMsg.Dispose();
            }

            return true;
        }

        // Init the connection to the unit.
        private bool ConnectToUnitInRecordMode() {
            // Sends the connection request and waits for the reply. The unit must answer ACCEPTED,
            // and its unit ID is kept for parsing image replies and for choosing intervals.
            MsgRspHandler msgRsp = new MsgRspHandler();
            KTConnectionRequest r0 = new KTConnectionRequest();
            r0.ConnectionType = KTConnectionType.NORMAL_TYPE_MEDIUM_PRIORITY;

            try {
                bool fResult = SendControlMessage(r0, msgRsp, (int)KTMsgType.CONNECTION_REQUEST_REPLY);

                if (!fResult) {
                    return false;
                }

                KTConnectionRequestReply rspConnection = msgRsp.ResponseMessage as KTConnectionRequestReply;

                if (rspConnection == null) {
                    return false;
                }

                KTConnectionResult enResult = rspConnection.ConnectionResult;

                if (enResult != KTConnectionResult.ACCEPTED) {
                    return false;
                }

                // Later image replies are parsed with this unit ID, and it selects between the J2K
                // and non-J2K interval tables.
                m_nUnitType = rspConnection.UnitID;
            }
            finally {
                msgRsp.Dispose();
            }

            return true;
        }

        // Init the connection to the unit.
        private bool ConnectToUnitInLiveMode() {
            // Runs the same handshake as the record-mode path, with the same connection type.
            MsgRspHandler msgRsp = new MsgRspHandler();
            KTConnectionRequest r0 = new KTConnectionRequest();
            r0.ConnectionType = KTConnectionType.NORMAL_TYPE_MEDIUM_PRIORITY;

            try {
                bool fResult = SendControlMessage(r0, msgRsp, (int)KTMsgType.CONNECTION_REQUEST_REPLY);

                if (!fResult) {
                    return false;
                }

                KTConnectionRequestReply rspConnection = msgRsp.ResponseMessage as KTConnectionRequestReply;

                if (rspConnection == null) {
                    return false;
                }

                KTConnectionResult enResult = rspConnection.ConnectionResult;

                if (enResult != KTConnectionResult.ACCEPTED) {
                    return false;
                }

                m_nUnitType = rspConnection.UnitID;
            }
            finally {
                msgRsp.Dispose();
            }

            return true;
        }

        // Creates an initilizes the device connection.
        private void CreateDeviceConnection() {
            // Refuses to connect over a session that is streaming or paused. Through CheckDisposed
            // it also refuses a disposed session.
            if (IsStarted) {
                throw new InvalidOperationException("Session is already connected!");
            }

            try {
                // Set up control connection.
                TcpConn ctrlConn = new TcpConn(m_strSessionName);
                // Control messages are small, so sending them without Nagle batching keeps
                // request-reply round trips short.
                ctrlConn.NoDelay = true;

                // Create transport.
                m_msgTransport = new MessageTransport(ctrlConn, this);
                // The transport is created and bound to this session before the connect, but it is
                // enabled only after the local end-point is known.
                m_msgTransport.TransportUser = this;

                // Connect to the device.
                ctrlConn.Connect(m_remoteControlEndPoint);

                // Init local handle
                m_localEndPoint  = new NetNode(ctrlConn.LocalAddr);
                m_msgTransport.IsEnabled = true;
            }
            catch (Exception exp) {
                // Any failure disposes the whole session, so it cannot be connected again; the
                // exception is then rethrown to the caller.
                Dispose();
                throw exp;
            }
        }

        // Starts streaming images
        protected void StartImageStreaming() {
            // Starts a new request thread only from CONNECTED or PAUSED. From STREAMING or IDLE it
            // does nothing, so a second thread is never started.
            lock (SyncRoot) {
                switch (m_sessionState) {
                    case IxravelSessionState.CONNECTED:
                    case IxravelSessionState.PAUSED: {
                        // Change to the requested state
                        m_fActive = true;
                        m_sessionState = IxravelSessionState.STREAMING;

                        // Create image request thread.
                        m_reqThread = new Thread(new ThreadStart(ImageRequestThread));
                        // A new thread is created on every start because pausing and stopping
                        // abort the previous one.
                        m_reqThread.Priority = ThreadPriority.AboveNormal;
                        m_reqThread.Start();

                        break;
                    }
                }
            }
        }

        // Pauses streaming image
        protected void PauseImageStreaming() {
            // Stops requesting images but keeps the playback position and speed, so the unit
            // resumes from where it stopped. Calling it from CONNECTED also leads to PAUSED.
            lock (SyncRoot) {
                switch (m_sessionState) {
                    case IxravelSessionState.PAUSED:
                        return;

                    case IxravelSessionState.CONNECTED:
                    case IxravelSessionState.STREAMING: {
                        // Stop the image requests
                        m_fActive = false;

                        // The loop flag is cleared first, and the thread is then aborted so that a
                        // sleep or wait in progress ends at once.
                        if (m_reqThread != null) {
                            m_reqThread.Abort();
                            m_reqThread = null;
                        }

                        // Change to the requested state
                        m_sessionState = IxravelSessionState.PAUSED;

                        break;
                    }
                }
            }
        }

        // Stops streaming images
        protected void StopImageStreaming() {
            // Ends the request thread and returns to CONNECTED from any active state; an IDLE
            // session is left alone.
            lock (SyncRoot) {
                switch (m_sessionState) {
                    case IxravelSessionState.CONNECTED:
                    case IxravelSessionState.STREAMING:
                    case IxravelSessionState.PAUSED: {
                        // Ends the request thread.
                        m_fActive = false;

                        if (m_reqThread != null) {
                            m_reqThread.Abort();
                            m_reqThread = null;
                        }
                        
                        // Completing the outstanding image request releases a thread still waiting
                        // for its reply.
                        if (m_imgRequest != null) {
                            m_imgRequest.Complete();
                            m_imgRequest = null;
                        }

                        // Change to the requested state.
                        m_nDirection   = 0;
                        // Speed, direction, export mode and position go back to their defaults, so
                        // the next start begins a new run at the period start.
                        m_nSpeed       = 1;
                        m_nSpeedVal    = 0;
                        m_fInitial     = true;
                        m_fExport      = false;
                        m_currentPosition = m_startTime;

                        m_sessionState = IxravelSessionState.CONNECTED;

                        break;
                    }
                }
            }
        }

        // Parses and handles the image received from the device.
        protected void RequestImage() {
            // Asks the unit for one image in the current direction and speed, waits for the reply,
            // and forwards it. It runs on the request thread, and also directly on the caller's
            // thread for frame steps and seeks while paused. Any failure just skips this image.
            MsgRspHandler msgImgReq = new MsgRspHandler();
            KTMessage     imgMsg;

            // Build the request
            // (xxxxxx1b) Enable multi-screen mode
            if (m_nDirection > 0) {
                // A nonzero direction means reverse and requests the previous image; zero requests
                // the next.
                KTSendPreviousWavelet rewind = new KTSendPreviousWavelet();
                rewind.MultiScreenMode = true;
                rewind.Speed           = m_nSpeedVal;
                imgMsg = rewind;
            }
            else {
                KTSendNextWavelet play = new KTSendNextWavelet();
                play.MultiScreenMode = true;
                play.Speed           = m_nSpeedVal;
                imgMsg = play;
            }

            try {
                // Published so that StopImageStreaming can complete this request while it is still
                // waiting.
                m_imgRequest = msgImgReq;

                if(!SendControlMessage(imgMsg, msgImgReq, (int)KTMsgType.MULTI_VOLUME_DATA_2MB_EX)) {
                    return;
                }

                // OnTransportMessage builds this reply type for both image request types, so a
                // null here means no usable reply arrived.
                KTMultiVolume2MBExMessage rspImg = msgImgReq.ResponseMessage as KTMultiVolume2MBExMessage;

                if(rspImg == null) {
                    return;
                }

                // Send buffer to respective source
                SendMediaToSource(rspImg, DateTime.UtcNow);
            }
            finally {
                msgImgReq.Dispose();
                m_imgRequest = null;
            }
        }

        // Thread function used to continually request new images from the
        // device.
        protected void ImageRequestThread() {
            // Paces requests against an absolute schedule. Each pass moves the target time forward
            // by one interval, so time spent in the request does not add to the spacing. If a
            // request takes longer than an interval, the next pass skips waiting until the
            // schedule has caught up.
            DateTime reqTime = DateTime.UtcNow.AddMilliseconds(m_nWaitTime);

            try {

                // Loop till Image Request Thread is stopped
                while (m_fActive) {
                    // The interval divides by the absolute speed, and zero is treated as 1x. A 250
                    // ms interval at speed -2 becomes 125 ms.
                    double nSpeed = Math.Abs(m_nSpeed);
                    nSpeed = nSpeed == 0 ? 1 : nSpeed;
                    double nTime  = m_nWaitTime / nSpeed;

                    // After a resync, timing restarts one interval from now instead of continuing
                    // the old schedule.
                    if (m_fResync) {
                        reqTime = DateTime.UtcNow.AddMilliseconds(nTime);
                        m_fResync = false;
                    }

                    // Request and display image
                    RequestImage();

                    // Wait a little bit.
                    while (!m_fResync) {
                        // Waits in 1 ms steps so that a resync set by another thread ends the wait
                        // within about a millisecond.
                        TimeSpan span = reqTime - DateTime.UtcNow;

                        if (span.TotalMilliseconds <= 1) {
                            break;
                        }

                        Thread.Sleep(1);
                    }

                    // The next target time is based on the previous target time, not on the
                    // current time.
                    reqTime = reqTime.AddMilliseconds(nTime);
                }

            }
            catch (ThreadAbortException) {  }
            catch (Exception exReq) {
                LOG.WARN(string.Format("Ixravel image request thread ended:{0}", exReq.Message));
            }
        }

        /// <summary>
        /// During finalization only the disposed flag is set; owned objects are released only by
        /// Dispose.
        /// </summary>
        ~IxravelSession() {
            InternalDispose(false);
        }

        /// <summary>
        /// Finalization is suppressed before cleanup, since Dispose releases everything the
        /// finalizer would.
        /// </summary>
        public void Dispose() {
            GC.SuppressFinalize(this);
            InternalDispose(true);
        }

        /// <summary>
        /// Runs its cleanup only once, under SyncRoot. It stops streaming, closes the transport,
        /// disposes and forgets the sources, and drops any pending reply handler.
        /// </summary>
        protected void InternalDispose(bool fDisposing) {
            lock (SyncRoot) {
                if (!m_fIsDisposed) {
                    if (fDisposing) {
                        StopImageStreaming();

                        if (m_msgTransport != null) {
                            m_msgTransport.Dispose();
                            m_msgTransport = null;
                        }

                        CloseSources(null);
                        m_tblSources.Clear();
                        m_msgPending = null;
                    }

                    m_fIsDisposed = true;
                }
            }
        }

        /// <summary>
        /// Sends a control notice to the sinks of every source built on IxravelBaseSrc. It works
        /// from a snapshot taken under the table lock, and a failing source does not stop the
        /// others.
        /// </summary>
        private void SendControlToSourceSinks(MediaSnkCtrl snkCtrl, object objState) {
            BaseMedSrc[] lstSources = null;

            lock (m_tblSources) {
                lstSources = new BaseMedSrc[m_tblSources.Values.Count];
                m_tblSources.Values.CopyTo(lstSources, 0);
            }

            for (int i = 0; i < lstSources.Length; i++) {
                if ((lstSources[i] as IxravelBaseSrc) == null) {
                    continue;
                }

                try {
                    (lstSources[i] as IxravelBaseSrc).SendSnkCtrl(snkCtrl, objState);
                }
                catch { }
            }
        }

        /// <summary>
        /// Starts streaming, then applies the speed. Because a speed of zero pauses, Start(0)
        /// leaves the stream paused.
        /// </summary>
        void IMediaSourceControl.Start(double nSpeed) {
            lock (SyncRoot) {
                // Ensure session is connected
                ((IMediaSourceControl)this).Start();
                ((IMediaSourceControl)this).Speed = nSpeed;
            }
        }

        /// <summary>
        /// STARTED is sent to sinks even when StartVideoStream returns false.
        /// </summary>
        void IMediaSourceControl.Start() {
            StartVideoStream();
            SendControlToSourceSinks(MediaSnkCtrl.STARTED, null);
        }

        /// <summary>
        /// Speeds are limited to the range -4 to 4; negative values play in reverse.
        /// </summary>
        double IMediaSourceControl.MinSpeed {
            get {
                return -4;
            }
        }

        /// <summary>
        /// Only "mediastarttime" is recognised, and it is given in UTC; any other name returns
        /// null.
        /// </summary>
        object IMediaSourceControl.GetParameter(string name) {
            switch (name) {
                case "mediastarttime":
                    return m_startTime.ToUniversalTime();
            }

            return null;
        }


        /// <summary>
        /// Every bit of the requested value must be present, so a combined request such as
        /// CAN_START with CAN_SET_POS_REL is true only if both flags are set.
        /// </summary>
        bool IMediaSourceControl.IsCapable(MedSrcCaps cap) {
            return (sm_caps & cap) == cap;
        }

        double IMediaSourceControl.MaxSpeed {
            get {
                return 4;
            }
        }

        /// <summary>
        /// The setter turns a signed speed into a direction byte and a device speed byte, pauses at
        /// zero, and resumes at any other value.
        /// </summary>
        double IMediaSourceControl.Speed {
            get {
                return m_nSpeed;
            }

            set {
                lock (SyncRoot) {
                    try {
                        // Zero counts as forward; only negative speeds select reverse.
                        m_nDirection = value >= 0 ? (byte)0 : (byte)1;

                        m_nSpeed   = value;

                        // A nonzero speed resumes a paused stream before the new speed byte is
                        // computed.
                        if (m_nSpeed != 0 && ((IMediaSourceControl)this).Paused) {
                            ((IMediaSourceControl)this).Paused = false;
                        }

                        // The byte is the rounded magnitude minus one. Speed 1 or -1 gives 0,
                        // speed 2 gives 1, and speed -3 gives 2. Speed 0 keeps the previous byte
                        // and pauses instead.
                        if (m_nSpeed > 0) {
                            m_nSpeedVal = (byte)(Math.Abs(Math.Round(m_nSpeed - 1)));
                        }
                        else if (m_nSpeed < 0) {
                            m_nSpeedVal = (byte)(Math.Abs(Math.Round(m_nSpeed + 1)));
                        }
                        else {
                            if (!((IMediaSourceControl)this).Paused) {
                                ((IMediaSourceControl)this).Paused = true;
                            }
                        }
                    }
                    finally {
                        // Even if something above throws, the request thread is resynced and sinks
                        // learn the new speed.
                        m_fResync = true;
                        SendControlToSourceSinks(MediaSnkCtrl.SPEED_CHANGED, m_nSpeed);
                    }
                }
            }
        }

        /// <summary>
        /// Frame steps pause the stream, then fetch exactly one image on the caller's thread in the
        /// chosen direction. The previous direction is put back afterwards so that resuming keeps
        /// its original direction. Unknown names do nothing and return null.
        /// </summary>
        object IMediaSourceControl.Control(string name, object value) {
            switch (name) {
                case "playSkipOneIFrameBW": {
                    ((IMediaSourceControl)this).Paused = true;
                    byte nDirection   = m_nDirection;
                    m_nDirection = 1;
                    RequestImage();
                    m_nDirection = nDirection;
                    break;
                }
                case "playSkipOneFrameFW": {
                    ((IMediaSourceControl)this).Paused = true;
                    byte nDirection   = m_nDirection;
                    m_nDirection = 0;
                    RequestImage();
                    m_nDirection = nDirection;
                    break;
                }
            }

            return null;
        }

        TimeSpan IMediaSourceControl.RelPosition {
            set {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// These are the two names that Control acts on.
        /// </summary>
        string[] IMediaSourceControl.ListControls() {
            return new string[] { "playSkipOneIFrameBW", "playSkipOneFrameFW" };
        }

        /// <summary>
        /// The getter reads state without locking. The setter only acts on a real change, and it
        /// notifies sinks only after the request thread has been stopped or started.
        /// </summary>
        bool IMediaSourceControl.Paused {
            get {
                return m_sessionState == IxravelSessionState.PAUSED;
            }

            set {
                lock (SyncRoot) {
                    // Setting true while not paused pauses the stream, including from CONNECTED.
                    // Setting false only has an effect when the stream is currently paused.
                    if (m_sessionState != IxravelSessionState.PAUSED) {
                        if (value) {
                            PauseImageStreaming();
                            SendControlToSourceSinks(MediaSnkCtrl.PAUSED, null);
                        }
                    }
                    else {
                        if (!value) {
                            StartImageStreaming();
                            SendControlToSourceSinks(MediaSnkCtrl.UNPAUSED, null);
                        }
                    }
                }
            }
        }

        void IMediaSourceControl.KeyFrame() {
        }

        string[] IMediaSourceControl.ListParameters() {
            return new string[] { "mediastarttime" };
        }

        /// <summary>
        /// Only CONNECTED counts as stopped; an IDLE session reports false.
        /// </summary>
        bool IMediaSourceControl.Stopped {
            get {
                lock (SyncRoot) {
                    return m_sessionState == IxravelSessionState.CONNECTED;
                }
            }
        }

        /// <summary>
        /// Measured from the period start to the local clock, so it grows while playback runs and
        /// is not fixed by the period end.
        /// </summary>
        TimeSpan IMediaSourceControl.TotalLength {
            get {
                return DateTime.Now - m_startTime;
            }
        }

        void IMediaSourceControl.SetParameter(string name, object value) {
            throw new NotSupportedException();
        }

        void IMediaSourceControl.Stop() {
            StopImageStreaming();
            SendControlToSourceSinks(MediaSnkCtrl.STOPPED, null);
        }

        bool IMediaSourceControl.Running {
            get {
                lock (SyncRoot) {
                    return m_sessionState == IxravelSessionState.STREAMING ||
                           m_sessionState == IxravelSessionState.PAUSED;
                }
            }
        }

        MedSrcCaps IMediaSourceControl.GetCapabilities() {
            return sm_caps;
        }

        int IMediaSourceControl.IFrameOffset {
            set {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The getter gives the offset of the latest image from the period start. The setter clamps
        /// the target, sends a seek, and reports the new position to sinks.
        /// </summary>
        TimeSpan IMediaSourceControl.AbsPosition {
            get {
                return m_currentPosition - m_startTime;
            }

            set {
                // Seeks may go no later than five minutes before now. With a 09:00 start and a
                // time of 10:00, a 58-minute request becomes 55 minutes, which is a seek to 09:55.
                TimeSpan maxTime   = DateTime.Now.Subtract(TimeSpan.FromMinutes(5)) - m_startTime;

                if (value > maxTime) {
                    value = maxTime;
                }

                DateTime repositionTo = m_startTime + value;

                // Tell device to reposition to new seek position
                KTPositionReadPointerRequest msgUpdate = new KTPositionReadPointerRequest();

                msgUpdate.Position = new WelbevelDateTime(repositionTo.Ticks);

                lock (SyncRoot) {
                    try {
                        if (!SendControlMessage(msgUpdate)) {
                            return;
                        }
                    }
                    finally {
                        msgUpdate.Dispose();
                    }

                    // While paused, one image is fetched right away so that the displayed frame
                    // and m_currentPosition follow the seek.
                    if (m_sessionState == IxravelSessionState.PAUSED) {
                        RequestImage();
                    }

                    // Sinks are told the position of the latest image received, which is not
                    // necessarily the requested value when the stream is not paused.
                    SendControlToSourceSinks(MediaSnkCtrl.POSITION_CHANGED, m_currentPosition - m_startTime);
                }
            }
        }
    }
}
