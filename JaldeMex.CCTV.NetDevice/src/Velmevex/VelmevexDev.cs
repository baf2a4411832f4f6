/*
 * Drives a networked recorder over a request/response message protocol. The constructor resolves
 * the endpoint, creates and registers the live, trigger, library, state, output and PTZ services,
 * then connects. ConnectToDVR opens a TCP control connection wrapped in a MessageTransport. Login
 * then runs connect, login and time zone exchanges and opens a second TCP connection for media.
 * Every tracked request passes through SendControlMessage, which parks a single handler in
 * m_PendingRequest; OnTransportMessage, called back by the transport, parses the reply by the
 * request's type and completes that handler, while device-initiated messages go to ProcessEvent or
 * GetAlarmChanges and are acknowledged. A keepalive timer polls during silence, IsDeviceAlive
 * turns message timestamps into comms lost/restored events, and DoDeviceReconnect reruns the whole
 * connect sequence.
 */
using System;
using JaldeMex.CCTV;
using Galvoza.Core;
using Galvoza.Core.DataConn;
using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;

namespace JaldeMex.CCTV.NetDevice.Velmevex
{
    using System.Threading;

    /// <summary>
    /// The class passes itself as the ITransportUser of each MessageTransport it creates, so the
    /// transport delivers received messages to OnTransportMessage and transport events to
    /// OnTransportEvent on this instance.
    /// </summary>
    [RCDevConfigNetworkAddress(2)]
    [RCDevConfigUsername(0, false)]
    [RCDevConfigPassword(1, false)]
    internal class VelmevexDev : RCNetDeviceBase, ITransportUser
    {
		#region Variables

        /// <summary>
        /// Keepalive period in milliseconds. Because OnTransportMessage restarts the timer on every
        /// received message, a poll is only sent after 30 s of silence; IsDeviceAlive treats more
        /// than twice this, 60 s, as lost.
        /// </summary>
        private static readonly int KEEPALIVE_TIMEOUT = 30000;

        /// <summary>
        /// Default control port. It is appended only when the configured address has no colon, so
        /// "host" becomes "host:6100" while "host:7000" is used unchanged.
        /// </summary>
        public const int COM_PORT = 6100;
        public const string DevSubType = "PelviVel.Devices.SubType.DVR";

        /// <summary>
        /// Set on every received message. Starting at MinValue makes IsDeviceAlive report not alive
        /// until the first message arrives.
        /// </summary>
        private DateTime m_dtLastMessage = DateTime.MinValue;

        private VelmevexLiveSvc m_liveSvc = null;
        private VelmevexLibrary m_library = null;
        private VelmevexTrigSvc m_trigSvc = null;
        private RCPtzService m_ptzSvc = null;
        private VelmevexStateService m_stateSvc = null;
        private VelmevexOutService m_outSvc = null;

        private MessageTransport m_msgTransport = null;
        /// <summary>
        /// The one handler awaiting a reply. SendControlMessage stores it, OnTransportMessage takes
        /// and clears it when a response arrives, and OnKeepAliveTimeout skips its poll while it is
        /// set.
        /// </summary>
        private MsgRspHandler m_PendingRequest = null;

        /// <summary>
        /// Opened by each Login and disposed both before it is replaced and in Dispose.
        /// </summary>
        private IpConn m_mediaConn = null;

        private NetNode m_remoteEndPoint = null;
        private NetNode m_localEndPoint = null;

        private int m_vidInputs = 0;
        private int m_trigInputs = 0;

        /// <summary>
        /// Key from the first CONNECT reply, sent back in the CONNECT written to the media
        /// connection.
        /// </summary>
        protected uint m_nControlKey;
        /// <summary>
        /// Taken from the CONNECT reply. It decides IsHTR, and with it the event format
        /// ProcessEvent parses, and it is passed to every ILMessage built by CreateMessage.
        /// </summary>
        protected ILProductVersion m_nProductVersion;
        protected ushort m_nProtocolVersion;
        /// <summary>
        /// Hours offset set by SetTimezoneOffset; it is only written when the time zone reply
        /// carries no error.
        /// </summary>
        protected TimeSpan m_tsTimeZoneOffset;
        private Timer m_timerKeepAlive;
		#endregion

		#region Constructor

        /// <summary>
        /// The order matters: services exist and are registered before ConnectToDVR, because Login
        /// ends by queuing GetAlarmChanges, which reads m_outSvc. The result of ConnectToDVR is not
        /// checked, so construction completes even when the device cannot be reached, and
        /// DoDeviceReconnect repeats the connection later.
        /// </summary>
        public VelmevexDev(RCDevice device, int nVideoInputs, int nTriggerInput, int nOutputs) :
            base(device)
        {
            m_vidInputs = nVideoInputs;
            m_trigInputs = nTriggerInput;

            string strNetwork = this.FullNetworkAddress;
            if (!strNetwork.Contains(":")) strNetwork += ":" + COM_PORT.ToString();
            m_remoteEndPoint = new NetNode(strNetwork);

            m_liveSvc = new VelmevexLiveSvc(m_vidInputs);
            m_trigSvc = new VelmevexTrigSvc(m_trigInputs);
            m_library = new VelmevexLibrary();
            m_stateSvc = new VelmevexStateService();
            m_outSvc = new VelmevexOutService(nOutputs);

            // ConstructPtzService registers the PTZ service itself, which is why it is absent from
            // the registrations below.
            ConstructPtzService(m_vidInputs);

            RegisterService(m_liveSvc);
            RegisterService(m_library);
            RegisterService(m_stateSvc);
            RegisterService(m_trigSvc);
            RegisterService(m_outSvc);

            ConnectToDVR();

            this.SetParam(new RCParam("PelviVel.Devices.Param.ConfigUrl.String", String.Format("http://{0}/", this.NetworkAddress)));

            StartKeepaliveCheck();
        }

        /// <summary>
        /// Returns true only if the TCP connect and Login both succeed; any exception, including
        /// the one thrown here for a failed login, is swallowed and turned into false. Called by
        /// the constructor and again by DoDeviceReconnect, so each call builds a fresh connection
        /// and transport.
        /// </summary>
        private bool ConnectToDVR()
        {
            // A new connection per attempt; the previous transport is disposed before being
            // replaced, with any error from that disposal ignored.
            TcpConn conn = new TcpConn(DeviceTypeID);

            if ( m_msgTransport != null)
                try { m_msgTransport.Dispose(); } catch { }

            m_msgTransport = new MessageTransport(conn, this);
            LOG.INFO(true, "Creating new Control connection for {0}", m_remoteEndPoint.ToString());
            try
            {
                conn.Connect(m_remoteEndPoint);
                m_localEndPoint = new NetNode((System.Net.IPEndPoint)conn.LocalAddr);
                // The transport is enabled before Login because every login request is sent
                // through it and its replies come back through OnTransportMessage.
                m_msgTransport.IsEnabled = true;

                if (!Login())
                {
                    throw new InvalidOperationException(String.Format("Failed to login to complex device {0} Address {1}", DeviceFriendlyName, m_remoteEndPoint.ToString()));
                }

                // create the keepalive timer
                if (m_timerKeepAlive != null) m_timerKeepAlive.Dispose();
                // Created only after a successful login, replacing any earlier timer. The first
                // callback fires after 30000 ms and then every 30000 ms unless OnTransportMessage
                // pushes it back; the Name state argument is not read by the callback.
                m_timerKeepAlive = new Timer(new TimerCallback(OnKeepAliveTimeout), Name, KEEPALIVE_TIMEOUT, KEEPALIVE_TIMEOUT);

                if (m_ptzSvc == null)
                {
                    ConstructPtzService(m_vidInputs);
                    RCEvent ev = new RCEvent("PelviVel.Devices.Event.DeviceUpdated", DeviceFriendlyName, "UnknownLocation", "UnknownUsername", DeviceID);
                    RaiseEvent(ev);
                }
            }
            catch
            {
                // Any failure, including a refused connect or failed login, ends here;
                // m_msgTransport stays assigned to the new transport.
                return false;
            }

            return true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs on a timer thread. The time request is passed with no handler, but as a request
        /// SendControlMessage gives it one and waits for the reply; that reply, like any message,
        /// refreshes m_dtLastMessage and keeps IsDeviceAlive true.
        /// </summary>
        private void OnKeepAliveTimeout(object state)
        {
            // if another control request is pending, we don't need to bother
            if (m_PendingRequest == null)
                this.SendControlMessage(new ILGetCurrentTimeRequest(), null);
        }

        /// <summary>
        /// Builds one PTZ sink per video input and registers the service; the path template takes
        /// the device address and input index as its two arguments.
        /// </summary>
        private void ConstructPtzService(int inputs)
        {
            m_ptzSvc = new RCPtzService(inputs);
            RegisterService(m_ptzSvc);
            m_ptzSvc.Init(this, "/velmevex/{0}/ptz/sink/{1}", new RCDevPtzProtocol("Direct", "Serial", "digimaster"));
        }
        
        // authenticates the connection - we *must* complete the login-in process and validate against the device
        // we cannot just do it and assume all is well
        bool Login()
        {
            // The lock covers the whole login sequence; SetOutput takes the same lock, but the
            // playback, event log and alarm status queries do not.
            using (SyncRoot.Enter())
            {
                // The handler variable is reassigned for each step; earlier handlers are disposed
                // explicitly and the finally below disposes whichever one is current.
                MsgRspHandler handler = new MsgRspHandler();
                // connect message
                ILConnectionRequest ctrlMsg = new ILConnectionRequest();
                try
                {
                    // A send failure, a missing reply or an error code here returns false directly
                    // instead of throwing, still passing through the finally.
                    if (!SendControlMessage(ctrlMsg, handler))
                        return false;

                    // OnTransportMessage stores a plain ILResponse when parsing failed, so this
                    // cast yields null and the login is refused.
                    ILConnectionRequestReply rspMsg = handler.ResponseMessage as ILConnectionRequestReply;
                    if (rspMsg == null || rspMsg.ErrorCode != ILMsgError.NOERROR)
                        return false;

                    m_nControlKey = rspMsg.ConnectionKey;
                    m_nProductVersion = rspMsg.ProductVersion;
                    m_nProtocolVersion = rspMsg.ProtocolVersion;
                    handler.Dispose();

                    // NOTE - using TCP for media so session handling gets out of the way
                    // need to establish a media connection
                    if (m_mediaConn is IDisposable)
                        try { ((IDisposable)m_mediaConn).Dispose(); } catch { }
                    // The media connection goes to the same remote endpoint as the control
                    // connection.
                    m_mediaConn = new TcpConn(null, "VELMEVEX_MEDIA", m_remoteEndPoint);

                    // next we send a Connect using TCP
                    ctrlMsg = new ILConnectionRequest(m_nControlKey);
                    // This CONNECT carries the key from the first reply and is written straight to
                    // the media socket, not through the transport, so no reply is awaited for it.
                    byte[] msgBytes = ctrlMsg.Serialise(true);
                    (m_mediaConn as TcpConn).Send(msgBytes, 0, msgBytes.Length);

                    // now login
                    handler = new MsgRspHandler();
                    // Credentials come from the configured Username and Password.
                    ILLoginRequest loginMsg = new ILLoginRequest(Username, Password);
                    if (!SendControlMessage(loginMsg, handler))
                    {
                        throw new Exception("Failed to send " + loginMsg.MessageType);
                    }

                    // validate the login response
                    ILResponse loginRsp = handler.ResponseMessage as ILResponse;
                    if (loginRsp == null)
                    {
                        throw new Exception("Velmevex LOGIN did not send a response");
                    }
                    // On success the reply is cast to ILLoginRequestReply only to log the user
                    // group; any other error code is logged and thrown, which the catch below
                    // turns into false.
                    if (loginRsp.ErrorCode == ILMsgError.NOERROR)
                        LOG.INFO(false, "Velmevex LOGIN success, Group code : " + (loginRsp as ILLoginRequestReply).UserGroup);
                    else
                    {
                        LOG.ERROR(false, "Velmevex LOGIN failed : " + loginRsp.ErrorCode.ToString());
                        throw new Exception("Login Failed : " + loginRsp.ErrorCode.ToString());
                    }
                    handler.Dispose();

                    // next get the time zone setting
                    handler = new MsgRspHandler();
                    // A time zone reply with an error code leaves the offset unchanged and does
                    // not fail the login; only a send failure or a missing reply does.
                    ILGetTimezoneRequest timezoneMsg = new ILGetTimezoneRequest();
                    if (!SendControlMessage(timezoneMsg, handler))
                    {
                        throw new Exception("Failed to send " + timezoneMsg.MessageType);
                    }

                    // validate the response
                    ILGetTimezoneRequestReply timezoneReply = handler.ResponseMessage as ILGetTimezoneRequestReply;
                    if (timezoneReply == null)
                    {
                        throw new Exception("Velmevex Get Time Zone did not send a response");
                    }
                    if (timezoneReply.ErrorCode == ILMsgError.NOERROR)
                        SetTimezoneOffset(timezoneReply.Timezone, timezoneReply.DST);

                    // The initial output states are read on a pool thread. GetAlarmChanges sends
                    // its own tracked request, which shares the single pending slot with the other
                    // requests.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(GetAlarmChanges));
                }
                catch (Exception ex)
                {
                    // Every exception thrown by the login and time zone steps, and any from the
                    // media connection, ends here as a false result.
                    LOG.ERROR(false, "Connect error: {0}", ex.Message);
                    return false;
                }
                finally
                {
                    handler.Dispose();
                }
            }

            return true;
        }
		#endregion

		#region Playback - Used by the PlayBackService
        /// <summary>
        /// Asks for one day element per calendar day in the range. The count is the whole-day
        /// difference plus one, truncated by the cast: 1 March 00:00 to 31 March 00:00 gives 30 + 1
        /// = 31, and 1 March 00:00 to 3 March 12:00 gives 2.5 + 1 = 3.5, so 3. Throws if the
        /// request cannot be sent or gets no reply, and returns false on a device error.
        /// </summary>
        internal bool GetRecordedDays(DateTime dtStart, DateTime dtEnd, uint nChannelMask, out ILTimelineElement[] recMonthDays)
        {
            MsgRspHandler handler = new MsgRspHandler();
            ushort nElCount = (ushort)((dtEnd - dtStart).TotalDays + 1);
            // The video input count is sent as the channel count, and the reply is awaited for up
            // to 5000 ms.
            ILGetTimeLineHTR16Request findMsg = new ILGetTimeLineHTR16Request(dtStart, ILTimelineResolution.SPLIT_DAY, nElCount, (byte)m_vidInputs, true, nChannelMask);
            if (!SendControlMessage(findMsg, handler, 5000))
            {
                throw new Exception("Failed to send " + findMsg.MessageType);
            }

            ILGetTimeLineRequestReply tlineReply = handler.ResponseMessage as ILGetTimeLineRequestReply;
            if (tlineReply == null)
            {
                throw new Exception("Velmevex Get TimeLine did not send a response");
            }
            if (tlineReply.ErrorCode == ILMsgError.NOERROR)
            {
                recMonthDays = tlineReply.TimelineElements;
                return true;
            }
            else
            {
                // On a device error the caller still receives a non-null array, one element long.
                recMonthDays = new ILTimelineElement[1];
                return false;
            }
        }

        /// <summary>
        /// Picks a default element count for the resolution: 24 hours for SPLIT_HOUR, 60 for
        /// SPLIT_MINUTE and SPLIT_SECOND, 31 for SPLIT_DAY. Any other value leaves the count at 0.
        /// </summary>
        internal bool GetRecordedElements(ILTimelineResolution nResolution, DateTime dtRecDateTime, out ILTimelineElement[] aRecEls)
        {
            int nElCount = 0;
            switch (nResolution)
            {
                case ILTimelineResolution.SPLIT_HOUR: nElCount = 24; break;
                case ILTimelineResolution.SPLIT_MINUTE:
                case ILTimelineResolution.SPLIT_SECOND: nElCount = 60; break;
                case ILTimelineResolution.SPLIT_DAY: nElCount = 31; break;
            }
            return GetRecordedElements(nResolution, dtRecDateTime, nElCount, out aRecEls);
        }

        /// <summary>
        /// The start time is aligned to the resolution. For SPLIT_MINUTE it moves to the top of the
        /// hour, so 10:37:12 becomes 10:00:00. For SPLIT_SECOND only the seconds are removed, giving
        /// 10:37:00. For SPLIT_HOUR it moves to midnight. SPLIT_DAY is sent unchanged.
        /// </summary>
        internal bool GetRecordedElements(ILTimelineResolution nResolution, DateTime dtRecDateTime, int nElCount, out ILTimelineElement[] aRecEls)
        {
            switch (nResolution)
            {
                case ILTimelineResolution.SPLIT_MINUTE: dtRecDateTime = dtRecDateTime.Date.AddHours(dtRecDateTime.Hour); break;
                case ILTimelineResolution.SPLIT_SECOND: dtRecDateTime = dtRecDateTime.AddSeconds(-dtRecDateTime.Second); break;
                case ILTimelineResolution.SPLIT_HOUR: dtRecDateTime = dtRecDateTime.Date; break;
            }
            MsgRspHandler handler = new MsgRspHandler();
            // 0xffff takes the place of the caller-supplied channel mask in GetRecordedDays, so
            // every channel in the low 16 bits is included.
            ILGetTimeLineHTR16Request findMsg = new ILGetTimeLineHTR16Request(dtRecDateTime, nResolution, (ushort)nElCount, (byte)m_vidInputs, true, 0xffff);
            LOG.DEBUG(false, "Query Rec Els - Res: {0}, DT: {1}, Count: {2}", nResolution.ToString(), dtRecDateTime.ToString(), nElCount);
            // Waits up to 10000 ms. The throw/false pattern below matches GetRecordedDays.
            if (!SendControlMessage(findMsg, handler, 10000))
            {
                throw new Exception("Failed to send " + findMsg.MessageType);
            }

            ILGetTimeLineRequestReply tlineReply = handler.ResponseMessage as ILGetTimeLineRequestReply;
            if (tlineReply == null)
            {
                throw new Exception("Velmevex Get TimeLine did not send a response");
            }
            if (tlineReply.ErrorCode == ILMsgError.NOERROR)
            {
                aRecEls = tlineReply.TimelineElements;
                return true;
            }
            else
            {
                aRecEls = new ILTimelineElement[1];
                return false;
            }
        }
		#endregion

		#region Event Log
        /// <summary>
        /// The filter, direction and maximum count are passed to the request unchanged. Waits up to
        /// 10000 ms, throws when the request cannot be sent or has no reply, and returns false with
        /// a one-element array on a device error.
        /// </summary>
        internal bool GetEventLog(DateTime dtStartTime, DateTime dtEndTime, ushort nFilter, ILDirection nDirection, ushort nMaxCount, out ILEventLog[] aRecEls)
        {
            MsgRspHandler handler = new MsgRspHandler();

            ILGetEventLogRequest findMsg = new ILGetEventLogRequest(dtStartTime, dtEndTime, nFilter, nDirection, nMaxCount);
            LOG.DEBUG(false, "GetEventLog - Start: {0}, End: {1}, Filter: {2}", dtStartTime.ToString(), dtEndTime.ToString(), nFilter);

            if (!SendControlMessage(findMsg, handler, 10000))
            {
                throw new Exception("Failed to send " + findMsg.MessageType);
            }

            ILGetEventLogRequestReply tlineReply = handler.ResponseMessage as ILGetEventLogRequestReply;
            if (tlineReply == null)
            {
                throw new Exception("Velmevex Get TimeLine did not send a response");
            }

            if (tlineReply.ErrorCode == ILMsgError.NOERROR)
            {
                aRecEls = tlineReply.Events;
                return true;
            }
            else
            {
                aRecEls = new ILEventLog[1];
                return false;
            } 
        }
		#endregion
		
		#region Protocol Handling
        /// <summary>
        /// The hour offset comes from the ILTimezoneOffsets lookup for the zone alone; the DST flag
        /// is only logged and does not change the offset.
        /// </summary>
        void SetTimezoneOffset(ILTimeZone nTZ, bool fDST)
        {
            m_tsTimeZoneOffset = TimeSpan.FromHours(ILTimezoneOffsets.Offset(nTZ));
            LOG.DEBUG(false, "Digimaster TIMEZONE : {0}, {1} hours offset, DST : {2}", nTZ, m_tsTimeZoneOffset, fDST);
        }
		
        /// <summary>
        /// A timeout of 0 makes SendControlMessage call WaitForResponse without a timeout argument.
        /// </summary>
        bool SendControlMessage(ILMessage ctrlMsg, MsgRspHandler rspHandler)
        {
            return SendControlMessage(ctrlMsg, rspHandler, 0);
        }
        
        /// <summary>
        /// Messages whose direction is REQUEST always get a handler and are awaited, even when the
        /// caller passes null. Other messages with no handler, such as acknowledgements, are sent
        /// without waiting. Returns false when the send throws or the wait fails or throws; on true
        /// the caller reads the reply from the handler's ResponseMessage.
        /// </summary>
        bool SendControlMessage(ILMessage ctrlMsg, MsgRspHandler rspHandler, int nTimeout)
        {
            // check for a missing response parser
            if (rspHandler == null && ctrlMsg.MessageDirection == ILMsgDirection.REQUEST)
                rspHandler = new MsgRspHandler();

            // if tracking a response, set a pending request
            if (rspHandler != null)
            {
                rspHandler.RequestMessage = ctrlMsg;
                // The handler is stored before sending, so a reply handled before SendMessage
                // returns still finds it.
                m_PendingRequest = rspHandler;
            }

            // send control message
            try { m_msgTransport.SendMessage(ctrlMsg, true); }
            catch
            {
                // Cleared so that a later response is not matched to a request that was never
                // sent.
                m_PendingRequest = null;
                return false;
            }

            if (rspHandler != null)
            { 
                try // need this for the finally() which is guaranteed to run
                {
                    try // need to catch WaitForResponse exceptions
                    {
                        // wait for the response
                        if (nTimeout == 0 && !MsgRspHandler.WaitForResponse(rspHandler, false) ||
                            nTimeout > 0 && !MsgRspHandler.WaitForResponse(rspHandler, false, nTimeout))
                        {
                            // A negative timeout matches neither wait condition, so no wait
                            // happens and true is returned at once.
                            LOG.WARN(false, "Velmevex Session timed out waiting for msg response: " + ctrlMsg.MessageType.ToString());
                            m_PendingRequest = null;
                            return false;
                        }
                    }
                    catch
                    {
                        return false;
                    }
                }
                finally { m_PendingRequest = null; }
            }
            return true;
        }

		#endregion

        #region ITransportUser
        /// <summary>
        /// Transport events are ignored; loss of contact is detected by IsDeviceAlive instead.
        /// </summary>
        public void OnTransportEvent(MessageTransport msgTransport, TransportEvent evTransport)
        {
        }

        /// <summary>
        /// Every received message refreshes the keepalive state. Responses are paired with the
        /// single pending handler and parsed according to the type of the request that handler
        /// holds. Messages from the device are dispatched by type and each is answered with a
        /// simple response.
        /// </summary>
        public void OnTransportMessage(MessageTransport msgTransport, IMessage msg)
        {
            ILMessage ilMsg = msg as ILMessage;
            MsgRspHandler rspHandler = null;

            // ignore any received message as far as "device alive" is concerned
            m_dtLastMessage = DateTime.Now;
            // Change pushes the next keepalive poll to a full period from now, so polls only go
            // out after 30 s without traffic.
            if (m_timerKeepAlive != null) m_timerKeepAlive.Change(KEEPALIVE_TIMEOUT, KEEPALIVE_TIMEOUT);

            // handle responses
            if (ILMessage.IsResponse(ilMsg))
            {
                // if we threw away the request handler, it should be because we dumped the
                // connection. Just ingore and return - we need to reconnect
                if (m_PendingRequest == null) return;

                // we have a pending request to complete
                // record then nullify it as soon as possible
                rspHandler = m_PendingRequest;
                // Cleared before parsing, so a second response arriving before the next request
                // finds no handler and is dropped.
                m_PendingRequest = null;

                // receive message can flag an error and say its a response
                // in "response" to a failed parse
                if (ilMsg.MessageError != ILMsgError.NOERROR || rspHandler.RequestMessage == null)
                {
                    // A failed parse or a handler with no request gets a plain ILResponse carrying
                    // the message's error code; callers that cast to a specific reply type then
                    // get null.
                    rspHandler.ResponseMessage = new ILResponse();
                    (rspHandler.ResponseMessage as ILResponse).ErrorCode = ilMsg.MessageError;
                }
                else
                {
                    // The reply class is chosen by the request's type, not by anything in the
                    // response. Each class parses the message buffer using the transport's current
                    // content offset and size, and request types not listed get an empty
                    // ILResponse.
                    switch ((rspHandler.RequestMessage as ILMessage).MessageType)
                    {
                        case ILMsgType.CONNECT:
                            rspHandler.ResponseMessage = new ILConnectionRequestReply(ilMsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);
                            break;
                        case ILMsgType.LOGIN:
                            rspHandler.ResponseMessage = new ILLoginRequestReply(ilMsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);
                            break;
                        case ILMsgType.GETCURRENTTIME:
                            rspHandler.ResponseMessage = new ILGetCurrentTimeRequestReply(ilMsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);
                            break;
                        case ILMsgType.GETEVENTLOG:
                            rspHandler.ResponseMessage = new ILGetEventLogRequestReply(ilMsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);
                            break;
                        case ILMsgType.GETTIMEZONE:
                            rspHandler.ResponseMessage = new ILGetTimezoneRequestReply(ilMsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);
                            break;
                        case ILMsgType.GETTIMELINE_HTR16:
                            rspHandler.ResponseMessage = new ILGetTimeLineRequestReply(ilMsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);
                            break;
                        case ILMsgType.GETALARMSTATUS:
                            rspHandler.ResponseMessage = new ILGetAlarmStatusRequestReply(ilMsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);
                            break;
                        default:
                            rspHandler.ResponseMessage = new ILResponse();
                            break;
                    }
                }

                if (rspHandler != null)
                    rspHandler.Complete();
            }
            else
            {
                // handle incoming requests, then send a default response
                switch (ilMsg.MessageType)
                {
                    case ILMsgType.SENDEVENT:
                        // Events are parsed and raised here, before the acknowledgement below is
                        // sent.
                        ProcessEvent(ilMsg);
                        break;
                    case ILMsgType.CHANGEALARM:
                        LOG.DEBUG(false, "AlarmChanged: {0}", ilMsg.MessageType);
                        // Queued rather than called here because GetAlarmChanges waits for a reply
                        // that is itself delivered through this method.
                        ThreadPool.QueueUserWorkItem(new WaitCallback(GetAlarmChanges));
                        break;
                    case ILMsgType.KEEPALIVE:
                        break;
                    default:
                        LOG.DEBUG(false, "ignoring message: {0}", ilMsg.MessageType);
                        break;
                }

                // Every device-initiated message, whether handled or ignored, is acknowledged with
                // an ILSimpleResponse.
                this.SendControlMessage(new ILSimpleResponse(), null);
            }
        }
		#endregion
		
		#region ProcessEvents
        /// <summary>
        /// The event layout depends on the product version. HTR events carry the channel number in
        /// Param1. The other layout carries a channel bit in ChannelID and encodes the sub-type in
        /// Param1. Each mapped event is raised against the channel's device ID only if the owning
        /// service's CanRaiseEvent allows it, and each event, mapped or not, is logged.
        /// </summary>
        private void ProcessEvent(ILMessage VelmevexMsg)
        {
            if (this.IsHTR)
            {
                // process HTR evene
                ILSendEventHTR16Message velmevexEvent = new ILSendEventHTR16Message(VelmevexMsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);
                for (int idx = 0; idx < velmevexEvent.Count; ++idx)
                {
                    string strParam1 = velmevexEvent.Events[idx].Param1.ToString();
                    string strParam2 = velmevexEvent.Events[idx].Param2.ToString();
                    string profileID = "";
                    int nCh = 0;
                    switch (velmevexEvent.Events[idx].EventType)
                    {
                        case ILHTR16EventLogType.MOTION_DETECTION:
                            // Param2 of 1 means motion started; any other value, for example 0, is
                            // treated as stopped.
                            nCh = velmevexEvent.Events[idx].Param1;
                            if (velmevexEvent.Events[idx].Param2 == 1)
                                profileID = "PelviVel.Devices.Event.MotionDetection";
                            else
                                profileID = "PelviVel.Devices.Event.MotionStopped";
                            if (!String.IsNullOrEmpty(profileID))
                                if (m_liveSvc.CanRaiseEvent(nCh, profileID))
                                    RaiseEvent(m_liveSvc.GetDeviceID(nCh), profileID);
                            break;
                        // A sensor input always maps to TriggerAlarm, whatever Param2 holds, and
                        // is routed through the trigger service.
                        case ILHTR16EventLogType.SENSOR_INPUT:
                            nCh = velmevexEvent.Events[idx].Param1;
                            profileID = "PelviVel.Devices.Event.TriggerAlarm";
                            if (!String.IsNullOrEmpty(profileID))
                                if (m_trigSvc.CanRaiseEvent(nCh, profileID))
                                    RaiseEvent(m_trigSvc.GetDeviceID(nCh), profileID);
                            break;
                        case ILHTR16EventLogType.VIDEO_LOSS:
                            nCh = velmevexEvent.Events[idx].Param1;
                            // As with motion, Param2 of 1 reports loss and any other value reports
                            // restoration.
                            if (velmevexEvent.Events[idx].Param2 == 1)
                                profileID = "PelviVel.Devices.Event.VideoLost";
                            else
                                profileID = "PelviVel.Devices.Event.VideoRestored";
                            if (!String.IsNullOrEmpty(profileID))
                                if (m_liveSvc.CanRaiseEvent(nCh, profileID))
                                    RaiseEvent(m_liveSvc.GetDeviceID(nCh), profileID);
                            break;
                        // Disk, recording and system events raise nothing and are only logged
                        // below.
                        case ILHTR16EventLogType.HDD_F_ERR:
                            break;
                        case ILHTR16EventLogType.HDD_W_ERR:
                            break;
                        case ILHTR16EventLogType.HDD_DELETE:
                            break;
                        case ILHTR16EventLogType.RECORD_STARTED:
                        case ILHTR16EventLogType.RECORD_STOPPED:
                        case ILHTR16EventLogType.SYSTEM_STARTED:
                        case ILHTR16EventLogType.SYSTEM_SHUTDOWN:
                            break;
                    }
                    LOG.DEBUG(false, "HTR16Event Received: {0} CH:{1} P1:{2} P2:{3}",
                        velmevexEvent.Events[idx].EventType, nCh, strParam1, strParam2);
                }
            }
            else
            {
                // process HTL event
                ILSendEventMessage velmevexEvent = new ILSendEventMessage(VelmevexMsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);
                for (int idx = 0; idx < velmevexEvent.Count; ++idx)
                {
                    int nCh = 0;
                    // Turns the channel bit into an index by counting right shifts until the value
                    // is 1 or less: ChannelID 8 (1000 in binary) shifts 8→4→2→1, giving channel 3,
                    // and 1 gives 0. When several bits are set the highest one wins, so 6 gives 2,
                    // and 0 also gives 0.
                    for (int bitVal = velmevexEvent.Events[idx].ChannelID; bitVal > 1; bitVal >>= 1) nCh++;
                    string strParam1 = velmevexEvent.Events[idx].Param1.ToString();
                    string strParam2 = velmevexEvent.Events[idx].Param2.ToString();
                    string profileID = "";
                    switch (velmevexEvent.Events[idx].EventType)
                    {
                        case IlEventLogType.LOG_ALARM:
                            strParam1 = ((ILEventLogAlarmType)velmevexEvent.Events[idx].Param1).ToString();
                            switch ((ILEventLogAlarmType)velmevexEvent.Events[idx].Param1)
                            {
                                // Only LOG_ALARM_IN_START raises an event; the other alarm
                                // sub-types leave profileID empty and are just logged.
                                case ILEventLogAlarmType.LOG_ALARM_IN_START: profileID = "PelviVel.Devices.Event.TriggerAlarm"; break;
                                case ILEventLogAlarmType.LOG_ALARM_OUT_START:
                                case ILEventLogAlarmType.VIDEO_LOSS:
                                case ILEventLogAlarmType.MOTION_START:
                                case ILEventLogAlarmType.MOTION_STOP:
                                    break;
                            }
                            if (!String.IsNullOrEmpty(profileID))
                                if (m_trigSvc.CanRaiseEvent(nCh, profileID))
                                    RaiseEvent(m_trigSvc.GetDeviceID(nCh), profileID);
                            break;
                        case IlEventLogType.LOG_HDD:
                            strParam1 = ((ILEventLogHDDType)velmevexEvent.Events[idx].Param1).ToString();
                            break;
                        case IlEventLogType.LOG_RECORD:
                            strParam1 = ((ILEventLogRecordType)velmevexEvent.Events[idx].Param1).ToString();
                            break;
                        case IlEventLogType.LOG_SCHEDULE:
                            strParam1 = ((ILEventLogScheduleType)velmevexEvent.Events[idx].Param1).ToString();
                            break;
                        case IlEventLogType.LOG_SYSTEM:
                            strParam1 = ((ILEventLogSystemType)velmevexEvent.Events[idx].Param1).ToString();
                            switch ((ILEventLogSystemType)velmevexEvent.Events[idx].Param1)
                            {
                                case ILEventLogSystemType.LOG_SYSTEM_VIDEO_SIGNAL_IN: profileID = "PelviVel.Devices.Event.VideoRestored"; break;
                                case ILEventLogSystemType.LOG_SYSTEM_VIDEO_SIGNAL_OUT: profileID = "PelviVel.Devices.Event.VideoLost"; break;
                                // Here continue applies to the for loop, so system events other
                                // than video signal in or out skip the debug log as well.
                                default: continue;
                            }
                            if (!String.IsNullOrEmpty(profileID))
                                if (m_liveSvc.CanRaiseEvent(nCh, profileID))
                                    RaiseEvent(m_liveSvc.GetDeviceID(nCh), profileID);
                            break;
                        case IlEventLogType.LOG_VIDEO:
                            strParam1 = ((ILEventLogVideoType)velmevexEvent.Events[idx].Param1).ToString();
                            switch ((ILEventLogVideoType)velmevexEvent.Events[idx].Param1)
                            {
                                // Only motion on and off raise events; record start and stop are
                                // just logged.
                                case ILEventLogVideoType.LOG_VIDEO_MOTION_DETECTION_ON: profileID = "PelviVel.Devices.Event.MotionDetection"; break;
                                case ILEventLogVideoType.LOG_VIDEO_MOTION_DETECTION_OFF: profileID = "PelviVel.Devices.Event.MotionStopped"; break;
                                case ILEventLogVideoType.RECORD_START:
                                case ILEventLogVideoType.RECORD_STOP:
                                    break;
                            }
                            if (!String.IsNullOrEmpty(profileID))
                                if (m_liveSvc.CanRaiseEvent(nCh, profileID))
                                    RaiseEvent(m_liveSvc.GetDeviceID(nCh), profileID);
                            break;
                        // These categories are logged only.
                        case IlEventLogType.CAM_PTZ:
                        case IlEventLogType.STATUS:
                        case IlEventLogType.BEEP:
                        case IlEventLogType.USER:
                        case IlEventLogType.NETWORK:
                        case IlEventLogType.OTHERS:
                            break;
                    }
                    LOG.DEBUG(false, "Event Received: {0} CH:{1} P1:{2} P2:{3}",
                        velmevexEvent.Events[idx].EventType, nCh, strParam1, strParam2);
                }
            }
        }
		#endregion
		
		#region Outputs

        /// <summary>
        /// Reads the device's alarm output bitmask and compares bit n with the cached state of
        /// output n. Only outputs whose state changed are updated and reported with an
        /// OutputUpdated event: with three outputs and mask 101 in binary, outputs 0 and 2 are on
        /// and output 1 is off. All failures are swallowed, leaving the cached states unchanged.
        /// </summary>
        private void GetAlarmChanges(object objState)
        {
            MsgRspHandler handler = new MsgRspHandler();
            try
            {
                if (!SendControlMessage(new ILGetAlarmStatusRequest(), handler))
                    throw new Exception("Failed to send " + ILMsgType.GETALARMSTATUS);

                ILResponse rspMsg = handler.ResponseMessage as ILResponse;
                if (rspMsg == null)
                    throw new Exception("Velmevex GETALARMSTATUS did not send a response");
                if (rspMsg.ErrorCode != ILMsgError.NOERROR)
                    throw new Exception("Velmevex GETALARMSTATUS failed : " + rspMsg.ErrorCode.ToString());
                uint nAlarmState = (rspMsg as ILGetAlarmStatusRequestReply).AlarmStatus;

                for (int idx = 0; idx < m_outSvc.Count; ++idx)
                {
                    // Bit idx set means on: mask 4 (100 in binary) is on only for idx 2.
                    bool fState = (nAlarmState & (1 << idx)) > 0;
                    if (fState != m_outSvc.GetState(idx))
                    {
                        m_outSvc.SetState(idx, fState);
                        RaiseEvent(new RCEvent("PelviVel.Devices.Event.OutputUpdated", DeviceFriendlyName, "UnknownLocation", "UnknownUsername", m_outSvc.GetDeviceID(idx),
                            new RCParam("PelviVel.Devices.Param.EventState.Bool", fState)));
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Builds a new whole-device mask from the cached states with one bit changed, so StateMask
        /// 0010 with output 0 switched on sends 0011. The cache is not updated here; after a
        /// successful reply GetAlarmChanges is queued to read back the device, update the cache and
        /// raise the events. Any failure is silently ignored.
        /// </summary>
        public void SetOutput(int output, bool fState)
        {
            using (SyncRoot.Enter())
            {
                try
                {
                    uint nAlarmState = m_outSvc.StateMask;
                    if (fState) nAlarmState |= ((uint)1 << output);
                    else nAlarmState &= ~((uint)1 << output);

                    MsgRspHandler rspHandler = new MsgRspHandler();
                    if (!SendControlMessage(new ILSetAlarmStatusRequest(nAlarmState), rspHandler))
                    {
                        throw new Exception("Failed to send " + ILMsgType.SETALARMSTATUS);
                    }

                    // validate the response
                    ILResponse rspAlarmState = rspHandler.ResponseMessage as ILResponse;
                    if (rspAlarmState == null)
                    {
                        throw new Exception("Velmevex GETALARMSTATUS did not send a response");
                    }

                    if (rspAlarmState.ErrorCode != ILMsgError.NOERROR)
                    {
                        throw new Exception("Velmevex GETALARMSTATUS failed : " + rspAlarmState.ErrorCode.ToString());
                    }
                    ThreadPool.QueueUserWorkItem(new WaitCallback(GetAlarmChanges));
                }
                catch { }
            }
        }
		#endregion

		#region Properties

        
        /// <summary>
        /// Messages carry the product version from the last login; before any login it is the
        /// field's default value.
        /// </summary>
        public IMessage CreateMessage()
        {
            return new ILMessage(m_nProductVersion);
        }

        /// <summary>
        /// Maps a live channel index to its device ID and resolves that ID through the static
        /// device lookup.
        /// </summary>
        internal RCDevice GetLiveEndpoint(int index)
        {
            string devID = m_liveSvc.GetDeviceID(index);
            return RCNetDeviceBase.GetRCDevice(devID);
        }

        /// <summary>
        /// Builds a playback path from the full network address, the channel index, the start time
        /// converted from UTC to local ticks, and the play ID; channel 2 and play ID "p1" give
        /// "/velmevex/&lt;address&gt;/video/source/mpeg4/2/&lt;ticks&gt;/p1".
        /// </summary>
        internal string GetPlaybackTarget(int index, string playID, DateTime startTimeUtc)
        {
            string url = String.Format("/velmevex/{0}/video/source/mpeg4/{1}/{2}/{3}",
                 this.FullNetworkAddress, index, startTimeUtc.ToLocalTime().Ticks, playID);
            return url;
        }

        /// <summary>
        /// The video input count passed to the constructor, also used as the channel count in
        /// timeline queries.
        /// </summary>
        internal int VidInputCount
        {
            get { return m_vidInputs; }
        }

        /// <summary>
        /// This getter has side effects. If more than 60000 ms have passed since the last message,
        /// it returns false and raises CommsLost, but only on the change from connected to
        /// disconnected. Otherwise it returns true and raises CommsRestored only on the change
        /// back. The connected flag lives in the state service, so repeated calls raise each event
        /// once per transition.
        /// </summary>
        protected internal override bool IsDeviceAlive
        {
            get
            {
                // if I haven't had any messages for lots of keepalives...
                if (DateTime.Now.Subtract(m_dtLastMessage).TotalMilliseconds > (2 * KEEPALIVE_TIMEOUT))
                {
                    if (m_stateSvc.GetState("PelviVel.Devices.States.Connected"))
                    {
                        // the device's state has changed to not alive
                        m_stateSvc.SetState("PelviVel.Devices.States.Connected", false);
                        RaiseEvent(this.DeviceID, "PelviVel.Devices.Event.CommsLost");
                    }
                    return false;
                }

                // only send the event if it has gone back alive
                if (!m_stateSvc.GetState("PelviVel.Devices.States.Connected"))
                {
                    // the device's state has changed to alive
                    m_stateSvc.SetState("PelviVel.Devices.States.Connected", true);
                    RaiseEvent(this.DeviceID, "PelviVel.Devices.Event.CommsRestored");
                }

                return true;
            }
        }

        /// <summary>
        /// A reconnect reruns the full sequence: new transport, login, media connection and
        /// keepalive timer.
        /// </summary>
        protected internal override bool DoDeviceReconnect()
        {
            return ConnectToDVR();
        }

        /// <summary>
        /// The timer is disposed first, so no keepalive poll runs while the transport and media
        /// connection are torn down; each field is set to null in a finally block as it is
        /// released.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            try { if (m_timerKeepAlive != null) m_timerKeepAlive.Dispose(); }
            finally { m_timerKeepAlive = null; }
            try { if (m_msgTransport != null) m_msgTransport.Dispose(); }
            finally { m_msgTransport = null; }
            try { if (m_mediaConn is IDisposable) ((IDisposable)m_mediaConn).Dispose(); }
            finally { m_mediaConn = null; }

            base.Dispose(isDisposing);
        }

        public ILProductVersion ProductVersion { get { return m_nProductVersion; } }
        public int ProtocolVersion { get { return m_nProtocolVersion; } }
        /// <summary>
        /// Decides which event layout ProcessEvent parses; it is only meaningful after a login has
        /// set ProductVersion.
        /// </summary>
        public bool IsHTR { get { return ProductVersion == ILProductVersion.HTR1648 || ProductVersion == ILProductVersion.HTR0824; } }
        public bool IsHTL { get { return ProductVersion == ILProductVersion.HTL1612 ||
                ProductVersion == ILProductVersion.HTL1624 ||
                ProductVersion == ILProductVersion.HTL1624 ||
                ProductVersion == ILProductVersion.HTL0412 ||
                ProductVersion == ILProductVersion.HTL0812; } }
		#endregion
    }
}
