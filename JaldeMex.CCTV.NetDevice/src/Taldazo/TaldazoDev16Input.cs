/*
 * Manages one network video recorder over a message transport: it connects and logs in, reads the
 * server's camera and alarm-input layout, subscribes to status notifications, and turns them into
 * platform events. Each request method follows the same pattern under SyncRoot. It stores a
 * response context in m_PendingRequests keyed by the command code, sends the message, and blocks
 * in WaitForServerResponse. OnTransportMessage, the transport callback, matches each incoming
 * response to that context by command code, parses its content according to m_sessionState, and
 * completes the context. The live, trigger and playback services are built from the last server
 * information and refreshed by ConnectToDVR on reconnect.
 */
namespace JaldeMex.CCTV.NetDevice.Taldazo {
    using System;
    using System.Web;
    using System.Threading;
    using System.Collections;

    using global::Galvoza.Core;
    using global::Galvoza.Core.DataConn;
    using global::Galvoza.Core.Messaging;
    using global::Galvoza.Core.Utilities;

    using JaldeMex.CCTV;

    using global::Galvoza.Shared;
    using global::Galvoza.Taldazo;

    /// <summary>
    /// This provides the functionality to manage a single 16x input device from Taldazo.
    /// </summary>
    [RCNetDevice("8100B605BB1B4A8EAB10806EBEB500CA", "PelviVel.Devices.SubType.DVR")]
    [RCDevConfigUsername(0, false)]
    [RCDevConfigPassword(1, false)]
    [RCDevConfigNetworkAddress(2)]
    internal sealed class TaldazoDev16Input : RCNetDeviceBase, ITransportUser {

        /// <summary>
        /// Holds one state change reported by the device: the UTC time it was seen, the camera or
        /// alarm input index, and whether the condition is now active. The Raise* methods read it
        /// to choose the event name and the target sub-device.
        /// </summary>
        private sealed class LRGAlarm {
            private DateTime m_timestamp;
            private int m_inputID;
            private bool m_fSignaled;

            public LRGAlarm(DateTime timestamp, int input, bool fSignaled) {
                m_timestamp = timestamp;
                m_inputID = input;
                m_fSignaled = fSignaled;
            }
            public DateTime Timestamp {
                get { return m_timestamp; }
            }
            public int InputID {
                get { return m_inputID; }
            }
            public bool IsSignaled {
                get { return m_fSignaled; }
            }
            /// <summary>
            /// True for any index of zero or more; a negative index means the change is not tied to
            /// an input.
            /// </summary>
            public bool IsAssociatedWithInput {
                get { return m_inputID >= 0; }
            }
        }
        public const uint DEV_EVENTS = 71;

        /// <summary>
        /// Matches the identifier and subtype given in the RCNetDevice attribute on the class.
        /// </summary>
        public const string DevTypeID = "8100B605BB1B4A8EAB10806EBEB500CA";
        public const string DevSubType = "PelviVel.Devices.SubType.DVR";

        /// <summary>
        /// Appended as the port when the configured network address has no colon.
        /// </summary>
        public const int COM_PORT = 12000;
        /// <summary>
        /// Default wait passed to the response context by the two shorter WaitForServerResponse
        /// overloads.
        /// </summary>
        public const int RESPONSE_TIMEOUT = 10000;

        /// <summary>
        /// Maps a request's CCCommand to its waiting LGRMsgResponse. It is a synchronized wrapper
        /// because both the request methods and OnTransportMessage add, read and remove entries.
        /// Since the key is the command code, only one request per command can be outstanding; a
        /// second Add with the same key throws.
        /// </summary>
        private Hashtable m_PendingRequests = Hashtable.Synchronized(new Hashtable());
        private MessageTransport m_msgTransport;
        /// <summary>
        /// Taken from the login response when the device accepts the credentials.
        /// </summary>
        private global::Galvoza.Taldazo.NDGUID m_sessionPassport;
        /// <summary>
        /// Controls which responses OnTransportMessage parses: nothing in IDLE, only the login
        /// reply in AUTHENTICATING, and all other commands only once AUTHENTICATED.
        /// </summary>
        private TaldazoSessionState m_sessionState;
        private NetNode m_remoteEndPoint, m_localEndPoint;
        /// <summary>
        /// Server information from the last successful GetSystemInformation; it stays null if the
        /// constructor could not reach or log in to the device.
        /// </summary>
        private LGRServerInfoRespMessage m_lastSrvInfo;
        private TaldazoLiveSvc m_liveSvc;
        private TaldazoTrigSvc m_trigSvc;
        private TaldazoPlaybackSvc m_playSvc;
        private RCPtzService m_ptzSvc;

        public TaldazoDev16Input(RCDevice device) : base(device) {

            //
            // Make sure we have required 'username' and 'password'
            //
            if(this.Username == null) {
                // A null username or password is replaced with an empty string, so that Login
                // always has a value to send.
                this.SetParam(RCParam.FromStringPair("PelviVel.Devices.Param.Username.String", String.Empty));
            }
            if(this.Password == null) {
                this.SetParam(RCParam.FromStringPair("PelviVel.Devices.Param.Password.String", String.Empty));
            }
            //
            // Normalize the network address to make sure we have a PORT number
            //
            TcpConn conn = new TcpConn(null, DeviceTypeID, null);
            m_msgTransport = new MessageTransport(conn, this);

            // Example: an address of host becomes host:12000, while host:9000 is used unchanged.
            string strRemoteEP = this.NetworkAddress;
            if(!strRemoteEP.Contains(":")) {
                strRemoteEP = strRemoteEP + ":" + COM_PORT.ToString();
            }
            m_remoteEndPoint = new NetNode(strRemoteEP);
            // Connection, login and server information must succeed in this order, because Login
            // needs an enabled transport and GetSystemInformation needs the AUTHENTICATED state
            // set by the login reply.
            try {
                conn.Connect(m_remoteEndPoint);
                m_localEndPoint = new NetNode(conn.LocalAddr);
                m_msgTransport.IsEnabled = true;
                //
                // Login to the device and retrieve all the system information.
                //
                if(!this.Login()) {
                    throw new System.InvalidOperationException(String.Format(
                        "Failed to login to complex device {0} Address {1}",
                        this.DeviceFriendlyName, m_remoteEndPoint
                    ));
                }
                if(!this.GetSystemInformation()) {
                    throw new System.InvalidOperationException(String.Format(
                        "Failed to get complex device {0} system information Address {1}",
                        this.DeviceFriendlyName, m_remoteEndPoint
                    ));
                }
            } catch {
                // Any failure is swallowed here, so the device is still created. m_lastSrvInfo
                // then stays null, and the else branch below registers empty services until a
                // later ConnectToDVR succeeds.
                DropTransport();
            }
            //
            // And finally register for the available event notifications
            //
            if(m_lastSrvInfo != null) {
                // Camera count, names, types and states from the server information size the live
                // and playback services; the alarm-input data sizes the trigger service.
                m_liveSvc = new TaldazoLiveSvc(
                    m_lastSrvInfo.CameraCount,
                    m_lastSrvInfo.CameraNames,
                    m_lastSrvInfo.CameraTypes,
                    m_lastSrvInfo.CameraStates
                );
                m_trigSvc = new TaldazoTrigSvc(
                    m_lastSrvInfo.AlarmInCount,
                    m_lastSrvInfo.AlarmInNames,
                    m_lastSrvInfo.AlarmInStates
                );
                m_playSvc = new TaldazoPlaybackSvc(
                    m_lastSrvInfo.CameraCount,
                    m_lastSrvInfo.CameraStates
                );
                //
                // Register for events...
                //
                try {
                    if(this.RegisterForEvents(
                        CMS_ASK_FLAGS.CAM_STATUS |
                        CMS_ASK_FLAGS.ARMIN_STATUS |
                        CMS_ASK_FLAGS.ARMOUT_STATUS |
                        CMS_ASK_FLAGS.EVENT_OCCUR
                        ) == false) {
                        // Unlike the login failures above, this exception escapes the
                        // constructor, after the transport is disposed.
                        throw new System.InvalidOperationException(String.Format(
                            "Failed to register for device events for {0} system information Address {1}",
                            this.DeviceFriendlyName, m_remoteEndPoint
                        ));
                    }
                } catch {
                    DropTransport();
                    throw;
                }
                // Creates one PTZ sink per reported camera; ConnectToDVR skips this once m_ptzSvc
                // exists.
                this.ConstructPtzService((int)m_lastSrvInfo.CameraCount);
            } else {
                // Empty services keep the registrations below valid when the device was
                // unreachable; ConnectToDVR later fills them through their Update methods.
                m_liveSvc = new TaldazoLiveSvc();
                m_trigSvc = new TaldazoTrigSvc();
                m_playSvc = new TaldazoPlaybackSvc();
            }
            // Registration happens on both branches, so the three services always exist after
            // construction.
            this.RegisterService(m_liveSvc);
            this.RegisterService(m_trigSvc);
            this.RegisterService(m_playSvc);

            // Uses the address as configured, without the port appended above.
            RCParam parCfgUrl = new JaldeMex.CCTV.RCParam(
                "PelviVel.Devices.Param.ConfigUrl.String", String.Format("http://{0}/", this.NetworkAddress));
            this.SetParam(parCfgUrl);
            //
            // Finally make sure to start up the keepalive checks here...
            //
            this.StartKeepaliveCheck();
        }
        /// <summary>
        /// Checks the link by asking the device for its remote connection count. It returns true
        /// only when an answer arrives within RESPONSE_TIMEOUT with an OK result code. Any
        /// exception, including a send on a transport cleared by DropTransport, falls through to
        /// false.
        /// </summary>
        protected internal override bool IsDeviceAlive {
            get {
                LGRMsgResponse respContext = new LGRMsgResponse();
                using(this.SyncRoot.Enter()) {
                    LGRGetRemoteConnectionCount msg = new LGRGetRemoteConnectionCount();

                    respContext.MessageRequest = msg;
                    // SyncRoot keeps this entry from meeting another request's entry with the same
                    // key; Add would throw on a duplicate.
                    m_PendingRequests.Add(msg.CCCommand, respContext);
                    try {
                        m_msgTransport.SendMessage(msg, false);
                        if ((this.WaitForServerResponse(respContext, false)) &&
                            (respContext.MessageResponse != null) &&
                            (respContext.MessageResponse.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK))) {
                            
                            return true;
                        }
                    } catch {
                        // Let the default case return
                    } finally {
                        // Runs on every path, so the context is disposed and the pending entry
                        // removed even when the wait timed out or the send threw.
                        respContext.Dispose();
                        m_PendingRequests.Remove(msg.CCCommand);
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Disposes the transport before the base class, and clears the field even if that disposal
        /// throws.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            try {
                if(m_msgTransport != null) {
                    m_msgTransport.Dispose();
                }
            }
            finally
            {
                // Later calls to DropTransport or ConnectToDVR then see null and do not dispose it
                // again.
                m_msgTransport = null;
            }
            base.Dispose(isDisposing);
        }
        /// <summary>
        /// Reconnection reuses the full connect, login, refresh and subscribe sequence; the result
        /// is true only when all of it succeeded.
        /// </summary>
        protected internal override bool DoDeviceReconnect() {
            return this.ConnectToDVR();
        }
        /// <summary>
        /// Rebuilds the connection from scratch and refreshes the services with the new server
        /// information. Any exception along the way, including the explicit throws for a failed
        /// login, failed information request or failed subscription, is turned into a false return.
        /// </summary>
        private bool ConnectToDVR() {

            try {
                m_PendingRequests.Clear(); // Abandon all outstanding requests...
                // A fresh connection and transport are made on each attempt; the old transport is
                // disposed first, ignoring its errors.
                TcpConn conn = new TcpConn(null, DeviceTypeID, null);
                if (m_msgTransport != null) {
                    try {
                        m_msgTransport.Dispose();
                    } catch {
                    }
                }
                m_msgTransport = new MessageTransport(conn, this);
                //
                // Reconnect and login again
                //
                conn.Connect(m_remoteEndPoint);
                m_localEndPoint = new NetNode(conn.LocalAddr);
                m_msgTransport.IsEnabled = true;
                //
                // Login to the device and retrieve all the system information.
                //
                if (!this.Login()) {
                    throw new System.InvalidOperationException(String.Format(
                        "Failed to login to complex device {0} Address {1}",
                        this.DeviceFriendlyName, m_remoteEndPoint
                    ));
                }
                if (!this.GetSystemInformation()) {
                    throw new System.InvalidOperationException(String.Format(
                        "Failed to get complex device {0} system information Address {1}",
                        this.DeviceFriendlyName, m_remoteEndPoint
                    ));
                }
                //
                // Now that we have the server information, we should now update our live service information
                // and register for additional events..
                //
                m_liveSvc.UpdateCameraInformation(
                    m_lastSrvInfo.CameraCount,
                    m_lastSrvInfo.CameraNames,
                    m_lastSrvInfo.CameraTypes,
                    m_lastSrvInfo.CameraStates
                );
                // Refreshes the trigger service with alarm input counts, names and states, as the
                // constructor does when it first builds the service.
                m_trigSvc.UpdateTriggerInformation(
                    m_lastSrvInfo.AlarmInCount,
                    m_lastSrvInfo.AlarmInNames,
                    m_lastSrvInfo.AlarmInStates
                );
                // The playback service receives only the camera count and states.
                m_playSvc.UpdateCameraInformation(
                    m_lastSrvInfo.CameraCount,
                    m_lastSrvInfo.CameraStates
                );
                if (this.RegisterForEvents(
                    CMS_ASK_FLAGS.CAM_STATUS |
                    CMS_ASK_FLAGS.ARMIN_STATUS |
                    CMS_ASK_FLAGS.ARMOUT_STATUS |
                    CMS_ASK_FLAGS.EVENT_OCCUR
                ) == false) {
                    throw new System.InvalidOperationException(String.Format(
                        "Failed to register for device events for {0} system information Address {1}",
                        this.DeviceFriendlyName, m_remoteEndPoint
                    ));
                }
                // Covers a device that was unreachable when it was constructed: the PTZ service is
                // built on the first successful reconnect, and DeviceUpdated tells listeners that
                // the device's services changed.
                if(m_ptzSvc == null) {
                    this.ConstructPtzService((int)m_lastSrvInfo.CameraCount);
                    //
                    // Tell the simpleservice manager that we need to be referenced
                    //
                    RCEvent evDevUpdated = new RCEvent(
                        "PelviVel.Devices.Event.DeviceUpdated",
                        this.DeviceFriendlyName, "UnknownLocation", "UnknownUsername",
                        this.DeviceID
                    );
                    this.RaiseEvent(evDevUpdated);
                }
            }
            catch
            {
                // Partial progress is not undone; a failed attempt can leave a new, unconnected
                // transport in m_msgTransport.
                return false;
            }
            return true;
        }
        /// <summary>
        /// Disposes the message transport, ignoring disposal errors, and clears it.
        /// </summary>
        private void DropTransport() {
            if(m_msgTransport != null) {
                try {
                    m_msgTransport.Dispose();
                } catch {
                }
                // Clearing the field lets Dispose and ConnectToDVR skip this transport afterwards.
                m_msgTransport = null;
            }
        }

        /// <summary>
        /// Registers the PTZ service with the device before calling Init.
        /// </summary>
        private void ConstructPtzService(int inputs) {
            //
            // Create our simple PTZ service and start it up...
            //
            m_ptzSvc = new RCPtzService(inputs);
            this.RegisterService(m_ptzSvc);
            // The path format has two placeholders, and a single serial protocol entry is offered.
            m_ptzSvc.Init(this, "/taldazo/{0}/ptz/sink/{1}", new RCDevPtzProtocol[] { new RCDevPtzProtocol("Direct", "Serial", "zrdhc1630") });
        }
        /// <summary>
        /// Both shorter overloads fill in defaults: disposal on, then RESPONSE_TIMEOUT. Every
        /// caller in this class passes false for disposal, so it can read MessageResponse before
        /// its own finally disposes the context.
        /// </summary>
        private bool WaitForServerResponse(LGRMsgResponse msgResp)
        {
            return this.WaitForServerResponse(msgResp, true);
        }
        private bool WaitForServerResponse(LGRMsgResponse msgResp, bool fDispose)
        {
            return this.WaitForServerResponse(msgResp, fDispose, RESPONSE_TIMEOUT);
        }
        /// <summary>
        /// Returns true only when the wait finished and a response is attached. The result code is
        /// left for the caller to check.
        /// </summary>
        private bool WaitForServerResponse(LGRMsgResponse msgResp, bool fDispose, int nTimeout)
        {
            bool fResult = false;
            // On timeout the pending entry is removed at once, so a late reply finds no context
            // and is dropped by OnTransportMessage.
            if (msgResp.WaitForResponse(nTimeout) == false)
            {
                // Timeout..
                if (msgResp.MessageRequest != null)
                {
                    m_PendingRequests.Remove(msgResp.MessageRequest.CCCommand);
                }
            }
            else if (msgResp.MessageResponse != null)
            {
                fResult = true;
            }
            // When fDispose is true, the context is disposed on both the success and the timeout
            // path.
            if (fDispose)
                msgResp.Dispose();
            return fResult;
        }
        /// <summary>
        /// Maps a recording change on one camera to Started when signaled, or to Stopped when not.
        /// The event is raised against the live service's sub-device ID for that camera.
        /// </summary>
        void RaiseRecordingEvent(TaldazoDev16Input.LRGAlarm alarm)
        {
            string strEvent;
            // Indexes outside the live service's camera count are logged and dropped. With 16
            // cameras, valid inputs are 0 to 15.
            if (alarm.InputID < 0 || alarm.InputID >= m_liveSvc.Count) {
                LOG.WARN(true, "Event from input '{0}' outside our range 0-{1}", alarm.InputID, m_liveSvc.Count - 1);
                return;
            }
            // Example: an alarm for input 3 with IsSignaled true selects the Started event name.
            strEvent = alarm.IsSignaled ? "PelviVel.Recording.Event.RCRecording.Started" : "PelviVel.Recording.Event.RCRecording.Stopped";
            // The live service can suppress the event per input and event name; suppressed events
            // are only logged.
            if (m_liveSvc.CanRaiseEvent(alarm.InputID, strEvent) == false) {
                LOG.INFO(true, "Ignoring alarm {0} for input {1}", strEvent, alarm.InputID);
                return;
            }
            // Events are addressed to the camera's own sub-device, not to this recorder.
            string strSVC_DevID = m_liveSvc.GetDeviceID(alarm.InputID);
            RCEvent evAlarm = new RCEvent(strEvent, this.DeviceFriendlyName, "UnknownLocation", "UnknownUsername", strSVC_DevID);
            this.RaiseEvent(evAlarm);
        }
        /// <summary>
        /// Signaled means MotionDetection and unsignaled means MotionStopped, using the same range
        /// check and gate as the recording events.
        /// </summary>
        void RaiseMDAlarm(TaldazoDev16Input.LRGAlarm alarm)
        {
            string strEvent;
            if (alarm.InputID < 0 || alarm.InputID >= m_liveSvc.Count) {
                LOG.WARN(true, "Event from input '{0}' outside our range 0-{1}", alarm.InputID, m_liveSvc.Count - 1);
                return;
            }
            strEvent = alarm.IsSignaled ? "PelviVel.Devices.Event.MotionDetection" : "PelviVel.Devices.Event.MotionStopped";
            if (m_liveSvc.CanRaiseEvent(alarm.InputID, strEvent) == false) {
                LOG.INFO(true, "Ignoring alarm {0} for input {1}", strEvent, alarm.InputID);
                return;
            }
            string strSVC_DevID = m_liveSvc.GetDeviceID(alarm.InputID);
            RCEvent evAlarm = new RCEvent(strEvent, this.DeviceFriendlyName, "UnknownLocation", "UnknownUsername", strSVC_DevID);
            this.RaiseEvent(evAlarm);
        }
        /// <summary>
        /// Range and sub-device lookup use the trigger service, so the index is an alarm input, not
        /// a camera.
        /// </summary>
        void RaiseTriggerAlarm(TaldazoDev16Input.LRGAlarm alarm) {
            string strEvent;
            if(alarm.InputID < 0 || alarm.InputID >= m_trigSvc.Count) {
                LOG.WARN(true, "Event from alarm '{0}' outside our range 0-{1}", alarm.InputID, m_trigSvc.Count - 1);
                return;
            }
            // IsSignaled is not consulted, so both a rise and a fall of an input raise
            // TriggerAlarm once CanRaiseEvent allows it.
            strEvent = "PelviVel.Devices.Event.TriggerAlarm";
            if(m_trigSvc.CanRaiseEvent(alarm.InputID, strEvent) == false) {
                LOG.INFO(true, "Ignoring alarm {0} for input {1}", strEvent, alarm.InputID);
                return;
            }
            string strSVC_DevID = m_trigSvc.GetDeviceID(alarm.InputID);
            RCEvent evAlarm = new RCEvent(strEvent, this.DeviceFriendlyName, "UnknownLocation", "UnknownUsername", strSVC_DevID);
            this.RaiseEvent(evAlarm);
        }
        /// <summary>
        /// Signaled means VideoLost and unsignaled means VideoRestored.
        /// </summary>
        void RaiseVideoAlarm(TaldazoDev16Input.LRGAlarm alarm) {
            string strEvent;
            if(alarm.InputID < 0 || alarm.InputID >= m_liveSvc.Count) {
                LOG.WARN(true, "Event from input '{0}' outside our range 0-{1}", alarm.InputID, m_liveSvc.Count - 1);
                return;
            }
            strEvent = (alarm.IsSignaled) ? "PelviVel.Devices.Event.VideoLost" : "PelviVel.Devices.Event.VideoRestored";
            if(m_liveSvc.CanRaiseEvent(alarm.InputID, strEvent) == false) {
                LOG.INFO(true, "Ignoring alarm {0} for input {1}", strEvent, alarm.InputID);
                return;
            }
            string strSVC_DevID = m_liveSvc.GetDeviceID(alarm.InputID);
            RCEvent evAlarm = new RCEvent(strEvent, this.DeviceFriendlyName, "UnknownLocation", "UnknownUsername", strSVC_DevID);
            this.RaiseEvent(evAlarm);
        }
        /// <summary>
        /// Sends the notification mask with AskMode 0. It returns true only when the device answers
        /// with OK. Unlike IsDeviceAlive, there is no catch, so a send failure reaches the caller
        /// after the finally cleans up.
        /// </summary>
        private bool RegisterForEvents(CMS_ASK_FLAGS wFlags) {
            LGRMsgResponse  respContext = new LGRMsgResponse();

            using (this.SyncRoot.Enter()) {
                LGRSetAskFlagMessage msg = new LGRSetAskFlagMessage();

                // The flags are combined by the callers; here they are only cast to the message's
                // uint field.
                msg.AskFlags = (uint)wFlags;
                msg.AskMode = 0;

                respContext.MessageRequest = msg;
                m_PendingRequests.Add(msg.CCCommand, respContext);
                try {
                    m_msgTransport.SendMessage(msg, true);
                    if(this.WaitForServerResponse(respContext, false) &&
                        (respContext.MessageResponse != null)) {

                        return (respContext.MessageResponse.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK));
                    }
                } finally {
                    respContext.Dispose();
                    m_PendingRequests.Remove(msg.CCCommand);
                }
            }
            return false;
        }
        /// <summary>
        /// Sends the stored username and password with fixed version and type fields. It returns
        /// true when the device replies with OK within the timeout.
        /// </summary>
        private bool Login() {
            LGRMsgResponse respContext = new LGRMsgResponse();

            using (this.SyncRoot.Enter()) {
                LGRLoginMessage loginReq = new LGRLoginMessage();
                loginReq.UserID = this.Username;
                loginReq.Password = this.Password;
                loginReq.VersionMajor = 1;
                loginReq.VersionMinor = 0;
                loginReq.OemModel = 2;
                loginReq.ProjectType = Convert.ToByte(2);
                loginReq.EditionType = Convert.ToByte(2);
                loginReq.ApplicationType = Convert.ToByte(1);
                // Set before sending, so the login reply (command 0) reaches the AUTHENTICATING
                // branch of OnTransportMessage, which stores the passport and moves to
                // AUTHENTICATED. If the login is rejected the state stays AUTHENTICATING, and
                // later responses are matched but their content is not parsed.
                m_sessionState = TaldazoSessionState.AUTHENTICATING;
                respContext.MessageRequest = loginReq;
                m_PendingRequests.Add(loginReq.CCCommand, respContext);
                try {
                    m_msgTransport.SendMessage(loginReq, true);

                    if(this.WaitForServerResponse(respContext, false) &&
                        (respContext.MessageResponse != null)) {

                        return (respContext.MessageResponse.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK));
                    }
                } finally {
                    respContext.Dispose();
                    m_PendingRequests.Remove(loginReq.CCCommand);
                }
            }
            return false;
        }
        /// <summary>
        /// Only a CCType of exactly 0x01000000 counts as a response; any other value is handled as
        /// a notification from the device.
        /// </summary>
        private bool IsResponse(LGRControlMessage ctrlMsg) {
            return (ctrlMsg.CCType == 0x01000000u);
        }
        /// <summary>
        /// Fetches the server description and caches it in m_lastSrvInfo. The content is parsed by
        /// OnTransportMessage under command 100, which only happens in the AUTHENTICATED state.
        /// </summary>
        public bool GetSystemInformation() {
            LGRMsgResponse  respContext = new LGRMsgResponse();

            using (this.SyncRoot.Enter()) {
                LGRGetServerInfoMessage msg = new LGRGetServerInfoMessage();

                respContext.MessageRequest = msg;
                m_PendingRequests.Add(msg.CCCommand, respContext);
                try {
                    m_msgTransport.SendMessage(msg, false);
                    if ((this.WaitForServerResponse(respContext, false)) &&
                        (respContext.MessageResponse != null) &&
                        (respContext.MessageResponse.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK))) {
                        
                        // The parsed content is attached to the response message before the
                        // context completes, so it is already set when the wait returns.
                        LGRServerInfoRespMessage refMsg = respContext.MessageResponse.ContentMessage as LGRServerInfoRespMessage;
                        m_lastSrvInfo = refMsg;
                        return true;
                    }
                } finally {
                    respContext.Dispose();
                    m_PendingRequests.Remove(msg.CCCommand);
                }
            }
            return false;
        }
        /// <summary>
        /// Delegates to the live service for the camera at this index.
        /// </summary>
        internal bool IsDeviceActive(int nIndex) {
            return m_liveSvc.IsDeviceActive(nIndex);
        }
        /// <summary>
        /// Resolves the camera's sub-device through its ID in the live service.
        /// </summary>
        internal RCDevice GetLiveEndpoint(int index) {
            string strSvcDevID = m_liveSvc.GetDeviceID(index);
            return RCNetDeviceBase.GetRCDevice(strSvcDevID);
        }
        /// <summary>
        /// Example: index 2 with play ID abc yields /taldazo/&lt;full
        /// address&gt;/video/source/mjpeg/2/&lt;ticks&gt;/abc, where ticks are those of
        /// startTimeUtc converted to local time.
        /// </summary>
        internal string GetPlaybackTarget(int index, string playID, DateTime startTimeUtc) {
            return String.Format("/taldazo/{0}/video/source/mjpeg/{1}/{2}/{3}",
                this.FullNetworkAddress, index, startTimeUtc.ToLocalTime().Ticks, playID);
        }
        /// <summary>
        /// Asks which days in the range have recordings for the cameras in wCameras, and returns
        /// them in recMonthDays only on an OK reply. The reply is parsed under command 251.
        /// </summary>
        internal bool GetRecordedMonthDays(DateTime startTime, DateTime endTime, UInt64 wCameras, out byte[] recMonthDays) {
            LGRMsgResponse respContext = new LGRMsgResponse();
            // Assigned first, so the out parameter is null on every failure path, including
            // timeouts and exceptions.
            recMonthDays = null;
            using (this.SyncRoot.Enter()) {
                LGRGetRecordedDay msg = new LGRGetRecordedDay();
                UTime startTimeMsec = new UTime(startTime);
                UTime endTimeMsec = new UTime(endTime);

                // The camera selection is passed through unchanged, and both ends of the range go
                // through UTime.
                msg.ChannelBits = wCameras;
                msg.StartTime = startTimeMsec.TimeVal;
                msg.EndTime = endTimeMsec.TimeVal;
                respContext.MessageRequest = msg;
                m_PendingRequests.Add(msg.CCCommand, respContext);
                try {
                    m_msgTransport.SendMessage(msg, true);
                    if ((this.WaitForServerResponse(respContext, false)) &&
                        (respContext.MessageResponse != null) &&
                        (respContext.MessageResponse.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK))) {
                        
                        LGRGetRecordedDayRspMessage refMsg = respContext.MessageResponse.ContentMessage as LGRGetRecordedDayRspMessage;
                        recMonthDays = refMsg.RecordedDays;
                        return true ;
                    }
                } finally {
                    respContext.Dispose();
                    m_PendingRequests.Remove(msg.CCCommand);
                }
            }
            return false;
        }
        /// <summary>
        /// Asks for the recording timeline of one calendar day, from startTime to the end of that
        /// day. The items are parsed under command 250, and camItems is null unless the reply is
        /// OK.
        /// </summary>
        internal bool GetRecordedDayEvents(DateTime startTime, UInt64 wCameras, out CAMITEM[] camItems) {
            // Example: a start at 08:15 gives an end of 23:59:59 on the same calendar day; the new
            // value keeps no DateTimeKind.
            DateTime endTime = new DateTime(startTime.Year, startTime.Month, startTime.Day, 23, 59, 59);

            camItems = null;
            LGRMsgResponse respContext = new LGRMsgResponse();
            using (this.SyncRoot.Enter()) {
                LGRGetTimeLine msg = new LGRGetTimeLine();
                UTime startTimeMsec = new UTime(startTime);
                UTime endTimeMsec = new UTime(endTime);

                msg.ChannelBits = wCameras;
                msg.StartTime = startTimeMsec.TimeVal;
                msg.EndTime = endTimeMsec.TimeVal;
                respContext.MessageRequest = msg;
                m_PendingRequests.Add(msg.CCCommand, respContext);
                try {
                    m_msgTransport.SendMessage(msg, true);
                    if ((this.WaitForServerResponse(respContext, false)) &&
                        (respContext.MessageResponse != null) &&
                        (respContext.MessageResponse.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK))) {

                        LGRGetTimeLineRspMessage refMsg = respContext.MessageResponse.ContentMessage as LGRGetTimeLineRspMessage;
                        camItems = refMsg.CameraTimeItems;
                        return true;
                    }
                } finally {
                    respContext.Dispose();
                    m_PendingRequests.Remove(msg.CCCommand);
                }
            }
            return false;
        }
        #region ITransportUser Members

        /// <summary>
        /// Transport events are ignored.
        /// </summary>
        public void OnTransportEvent(MessageTransport msgTransport, TransportEvent evTransport) {
        }
        /// <summary>
        /// Called by the transport for each received message. A response is matched to its pending
        /// context by command code and removed from the table, then parsed according to the session
        /// state. A notification from the device is parsed and raised as a platform event. The
        /// finally block either completes the matched context or disposes the message.
        /// </summary>
        public void OnTransportMessage(MessageTransport msgTransport, IMessage msg) {
            LGRMessage lgrMsg = msg as LGRMessage;
            LGRMsgResponse respContext = null;
            try {
                //
                // If this is not X_MEDIADATA, then we should process it as a LGR_CONTROL message type...
                //
                if(lgrMsg.LGRMessageType != LGRMsgType.LGR_MEDIADATA) {
                    //
                    // We received a control message so, we need to decide if it is a 'Response', in which case
                    // we need to see if there is a matching request for it<process it> or is a request in which case
                    // we need to respond..
                    //
                    LGRControlMessage ctrlMsg = lgrMsg.LGRMsg as LGRControlMessage;
                    // A response with no pending request, for example one that arrived after a
                    // timeout, is dropped. The return still runs the finally, which disposes it.
                    if(this.IsResponse(ctrlMsg)) {
                        //
                        // Make sure that there is an outstanding request for it..
                        //
                        respContext = m_PendingRequests[ctrlMsg.CCCommand] as LGRMsgResponse;
                        if(respContext != null) {
                            m_PendingRequests.Remove(ctrlMsg.CCCommand);
                            // The control message itself becomes the response, so ContentMessage
                            // set below lands on this same object.
                            respContext.MessageResponse = ctrlMsg;
                        } else {
                            // We got something that is unexpected ...
                            return;
                        }
                    }
                    //
                    // Based on the current session state, we will need to decide what to do with the response
                    // (including dispatching it)..
                    //
                    switch(m_sessionState) {
                        // In IDLE, nothing is parsed; a matched response is still completed in the
                        // finally, but without content.
                        case TaldazoSessionState.IDLE:
                            break;
                        case TaldazoSessionState.AUTHENTICATING:
                            //
                            // Now process the message based on the message type..
                            //
                            switch (ctrlMsg.CCCommand) {
                                // Command 0 is the login reply; only an OK result changes the
                                // state.
                                case 0:
                                    if (ctrlMsg.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK)) {
                                        // We are authenticated now..
                                        m_sessionState = TaldazoSessionState.AUTHENTICATED;
                                        // The content is read from the received buffer, at the
                                        // offset and size the transport reports for the current
                                        // message.
                                        LGRLoginRespMessage loginMsg = new LGRLoginRespMessage(
                                            ctrlMsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize
                                        );
                                        m_sessionPassport = loginMsg.Passport;
                                    }
                                    break;
                            }
                            break;
                        case TaldazoSessionState.AUTHENTICATED:
                            switch (ctrlMsg.CCCommand) {
                                // Commands 100, 201, 251 and 250 answer the requests above. Each
                                // attaches its parsed content to the matched response for the
                                // waiting caller.
                                case 100:
                                    if(ctrlMsg.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK)) {
                                        LGRServerInfoRespMessage infoMsg = new LGRServerInfoRespMessage(
                                            ctrlMsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize
                                        );
                                        respContext.MessageResponse.ContentMessage = infoMsg;
                                    }
                                    break;
                                case 201:
                                    if(ctrlMsg.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK)) {
                                        LGRGetRemoteCountRespMessage countMsg = new LGRGetRemoteCountRespMessage(
                                            ctrlMsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize
                                        );
                                        respContext.MessageResponse.ContentMessage = countMsg;
                                    }
                                    break;
                                case 251:
                                    if (ctrlMsg.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK)) {
                                        LGRGetRecordedDayRspMessage daysMsg = new LGRGetRecordedDayRspMessage(
                                            ctrlMsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize
                                        );
                                        respContext.MessageResponse.ContentMessage = daysMsg;
                                    }
                                    break;
                                case 250:
                                    if (ctrlMsg.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK)) {
                                        LGRGetTimeLineRspMessage daysMsg = new LGRGetTimeLineRspMessage(
                                            ctrlMsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize
                                        );
                                        respContext.MessageResponse.ContentMessage = daysMsg;
                                    }
                                    break;
                                // Command 1105 is an alarm input change: it updates the trigger
                                // service's stored state, then raises the trigger event. A state
                                // value of 1 counts as signaled.
                                case 1105:
                                    if (ctrlMsg.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK)) {
                                        LGRAlarmInStateChanged aisc = new LGRAlarmInStateChanged(
                                            ctrlMsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize
                                        );
                                        m_trigSvc.UpdateAIState(aisc.AlarmID, aisc.AlarmInputState);
                                        TaldazoDev16Input.LRGAlarm alarm = new TaldazoDev16Input.LRGAlarm(
                                            DateTime.UtcNow, (int)aisc.AlarmID, (aisc.AlarmInputState == 1)
                                        );
                                        this.RaiseTriggerAlarm(alarm);
                                    }
                                    break;
                                // Command 1104 is a camera state change. The live service state is
                                // updated before the alarm is chosen, so it is updated even for
                                // states that raise nothing.
                                case 1104:
                                    if (ctrlMsg.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK)) {
                                        LGRCameraStateChanged csc = new LGRCameraStateChanged(
                                            ctrlMsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize
                                        );
                                        m_liveSvc.UpdateCameraState(csc.CamID, csc.CameraState);

                                        TaldazoDev16Input.LRGAlarm alarm = null;
                                        // Example: a camera that reports DISABLED or NOSIGANL
                                        // raises VideoLost, and one that reports SIGNAL raises
                                        // VideoRestored.
                                        switch ((CMS_CMASTATE)csc.CameraState) {
                                            case CMS_CMASTATE.DISABLED:
                                            case CMS_CMASTATE.NOSIGANL:
                                                alarm = new TaldazoDev16Input.LRGAlarm(DateTime.UtcNow, (int)csc.CamID, true);
                                                break;
                                            case CMS_CMASTATE.SIGNAL:
                                                alarm = new TaldazoDev16Input.LRGAlarm(DateTime.UtcNow, (int)csc.CamID, false);
                                                break;
                                            // Returning here still runs the finally, which
                                            // disposes the message.
                                            default:
                                                // Skip the ones we don't understand..
                                                return;
                                        }
                                        this.RaiseVideoAlarm(alarm);
                                    }
                                    break;
                                // Command 1103 is a recording type change, mapped to recording and
                                // related camera events without updating any service state.
                                case 1103:
                                    if (ctrlMsg.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK)) {
                                        LGRRecordStateChanged csc = new LGRRecordStateChanged(
                                            ctrlMsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize
                                        );
                                        TaldazoDev16Input.LRGAlarm alarm = null;
                                        // NONE stops recording. VIDEOLOSS raises VideoLost and
                                        // then stops recording. MOTION raises motion detection and
                                        // starts recording. The other four listed types only start
                                        // recording.
                                        switch ((CMS_RECTYPE)csc.RecordingType) {
                                            case CMS_RECTYPE.NONE:
                                                alarm = new TaldazoDev16Input.LRGAlarm(DateTime.UtcNow, (int)csc.CamID, false);
                                                this.RaiseRecordingEvent(alarm);
                                                break;
                                            case CMS_RECTYPE.VIDEOLOSS:
                                                alarm = new TaldazoDev16Input.LRGAlarm(DateTime.UtcNow, (int)csc.CamID, true);
                                                this.RaiseVideoAlarm(alarm);
                                                alarm = new TaldazoDev16Input.LRGAlarm(DateTime.UtcNow, (int)csc.CamID, false);
                                                this.RaiseRecordingEvent(alarm);
                                                break;

                                            case CMS_RECTYPE.MOTION:
                                                alarm = new TaldazoDev16Input.LRGAlarm(DateTime.UtcNow, (int)csc.CamID, true);
                                                this.RaiseMDAlarm(alarm);
                                                this.RaiseRecordingEvent(alarm);
                                                break;
                                            case CMS_RECTYPE.NORMAL:
                                            case CMS_RECTYPE.ALARM:
                                            case CMS_RECTYPE.INSTANT:
                                            case CMS_RECTYPE.OBJ_WATCH:
                                                alarm = new TaldazoDev16Input.LRGAlarm(DateTime.UtcNow, (int)csc.CamID, true);
                                                this.RaiseRecordingEvent(alarm);
                                                break;

                                            default:
                                                // Skip the ones we don't understand..
                                                return;
                                        }
                                    }
                                    break;
                                // Command 1550 reports camera events; it is parsed only in the
                                // AUTHENTICATED state, because this switch sits inside that case.
                                case 1550:
                                    //
                                    // We should only process this when we are in the AUTHENTICATED state...
                                    //
                                    if (ctrlMsg.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK)) {
                                        LGREventOccurred eo = new LGREventOccurred(
                                            ctrlMsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize
                                        );
                                        // Only event 1 raises an event, MotionDetection for that
                                        // camera; event 2 and any other value produce nothing
                                        // here.
                                        switch (eo.CamEvent) {
                                            case 1:     // Motion Detected...
                                                TaldazoDev16Input.LRGAlarm alarm = new TaldazoDev16Input.LRGAlarm(
                                                    DateTime.UtcNow, (int)eo.CamID, true
                                                );
                                                this.RaiseMDAlarm(alarm);
                                                break;
                                            case 2:     // Motion Ended...
                                                break;
                                        }
                                    }
                                    break;
                            }
                            break;
                    }
                }
            } finally {
                // The response context takes ownership of a matched message, and completing it
                // releases the caller waiting in WaitForServerResponse. Every other message is
                // disposed here.
                if(respContext != null) {
                    respContext.Complete();
                } else
                if(lgrMsg != null) {
                    lgrMsg.Dispose();
                }
            }
        }
        /// <summary>
        /// Returns a new, empty LGRMessage on each call.
        /// </summary>
        public IMessage CreateMessage() {
            return new LGRMessage();
        }
        #endregion
    }
}
