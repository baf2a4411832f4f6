/*
 * Base for Taldazo media sources that talk to a unit over one TCP message transport:
 * StartStreaming connects, logs in and then calls the subclass's ConnectToUnit, and any failing
 * step fails the start. Login and stop requests are recorded in m_PendingRequests, keyed by
 * command code, and sent under CommandLock. OnTransportMessage, running as the transport's
 * ITransportUser, matches each reply to its waiter, completes it and advances the m_sessionState
 * state machine. Media packets skip that path and reach the subclass's OnMedia only while m_fValid
 * is set. Disposal, which also follows the last sink detaching, stops the stream, closes the
 * transport and releases waiters still pending.
 */
using System;
using System.Net;
using System.Collections;
using System.Threading;
using Galvoza.Core.Logging;
using Galvoza.Core.DataConn;
using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;
using Galvoza.Core.Media;

namespace Galvoza.Taldazo
{
    abstract class TaldazoBaseSource : BaseMedSrc, ITransportUser
    {
        #region Constants
        /// <summary>
        /// The constructor forces this port onto the remote endpoint, so whatever port the caller's
        /// node carried is replaced.
        /// </summary>
        protected const int COM_PORT = 12000;
        /// <summary>
        /// Default wait that the shorter WaitForServerResponse overloads pass to WaitForResponse.
        /// </summary>
        protected const int RESPONSE_TIMEOUT = 8000;

        /// <summary>
        /// Set once from the constructor's queue size and passed to the TcpConn when streaming
        /// starts.
        /// </summary>
        protected readonly int RECV_Q_SIZE;
        #endregion

        #region Fields
        protected MessageTransport m_msgTransport;          // comms with Taldazo client

        /// <summary>
        /// Written by Login and by the reply handler on the transport callback; it moves only on
        /// replies whose result is OK.
        /// </summary>
        protected TaldazoSessionState m_sessionState;     // session state
        /// <summary>
        /// Taken from the login reply content when authentication succeeds.
        /// </summary>
        protected NDGUID m_sessionPassport;
        /// <summary>
        /// Volatile because command and dispose paths write it while the transport callback reads
        /// it for every media packet; while it is false, incoming packets are dropped.
        /// </summary>
        protected volatile bool m_fValid = true;

        protected NetNode m_remoteEndPoint;                 // unit IP address
        protected NetNode m_localEndPoint;                  // machine IP address

        /// <summary>
        /// Stored as a byte; StopStream turns it into a one-bit channel mask.
        /// </summary>
        protected byte m_nCameraNumber;                     // for multi-lens cameras, currently only used for recording

        protected string m_strUserName;                     // CMSv7 user name
        protected string m_strPassword;                     // CMSv7 password
        #endregion

        #region Synchronisation
        /// <summary>
        /// Maps a command code to the LGRMsgResponse waiting for its reply. The key must equal the
        /// reply's CCCommand so OnTransportMessage can find it, and Hashtable.Add throws if that
        /// code is already pending, so at most one request per code can be outstanding.
        /// </summary>
        protected Hashtable m_PendingRequests = Hashtable.Synchronized(new Hashtable());
        /// <summary>
        /// Serialises building, registering and sending requests; the wait for each reply happens
        /// outside this lock.
        /// </summary>
        protected object m_cmdLock = new object();
        #endregion

        #region Constructors
        public TaldazoBaseSource(string strSourceID, NetNode remoteAddress, int nCameraNumber, string strUsername, string strPassword, MediaDescription medDesc, int nQSize)
            : base(strSourceID, medDesc)
        {
            this.InitTimeout    =   -1;
            this.CleanUp        =   false;

            RECV_Q_SIZE         =   nQSize;

            m_remoteEndPoint    =   remoteAddress;
            m_nCameraNumber       =   (byte)nCameraNumber;
            // Setting the port after storing the node means the unit is always contacted on
            // COM_PORT.
            m_remoteEndPoint.Port = COM_PORT;

            m_strUserName       =   strUsername;
            m_strPassword       =   strPassword;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Null before start, after a failed start and after disposal.
        /// </summary>
        internal MessageTransport LiveTransport
        {
            get 
            { 
                return m_msgTransport; 
            }
        }
        #endregion

        protected object CommandLock
        {
            get { return m_cmdLock; }
        }

        protected override bool IsStarted
        {
            get
            {
                lock (SyncRoot)
                {
                    // Started means a transport exists and is enabled; a failed start nulls the
                    // transport, so this reads false again.
                    return m_msgTransport != null && m_msgTransport.IsEnabled;
                }
            }
        }

        protected override void StartStreaming()
        {
            try
            {
                if (IsStarted)
                    throw new InvalidOperationException("TaldazoSource has already been started");

                // The connection is wrapped in a MessageTransport with this object as its
                // ITransportUser before connecting, so incoming messages are delivered to
                // OnTransportMessage.
                TcpConn conn = new TcpConn(null, SourceName, null, RECV_Q_SIZE);

                // init message transport
                m_msgTransport = new MessageTransport(conn, this);

                conn.Connect(m_remoteEndPoint);

                // update local address in case port is 0
                m_localEndPoint = new NetNode((IPEndPoint)conn.LocalAddr);


                // The transport must be enabled before Login, because Login blocks until
                // OnTransportMessage completes its reply.
                m_msgTransport.IsEnabled = true;


                // login
                if (!Login())
                {
                    throw new InvalidOperationException(string.Format("Failed to connect to {0} for source {1}", m_remoteEndPoint.ToString(), this.SourceName));
                }

                // ConnectToUnit runs only after a successful login, and a false result fails the
                // start the same way a failed login does.
                if(!ConnectToUnit())
                {
                    throw new InvalidOperationException(string.Format("Failed to connect to {0} for source {1}", m_remoteEndPoint.ToString(), this.SourceName));
                }
            }
            catch (Exception e)
            {
                // Any failure disposes and clears the transport, so IsStarted reads false
                // afterwards, and the exception is passed on to the caller.
                if (m_msgTransport != null)
                {
                    m_msgTransport.Dispose();
                    m_msgTransport = null;
                }
                throw e;
            }

            // The base start runs only after the login and the unit connection have both
            // succeeded.
            base.StartStreaming();
        }

        protected bool Login()
        {
            LGRMsgResponse respMsg = new LGRMsgResponse();

            LGRLoginMessage msg;

            // Only building, registering and sending happen under CommandLock; the wait below is
            // outside it, so other commands are not held up for the timeout.
            lock (CommandLock)
            {
                msg = new LGRLoginMessage();

                msg.UserID = m_strUserName;
                msg.Password = m_strPassword;

                msg.VersionMajor = 1;
                msg.VersionMinor = 0;
                msg.OemModel = 0x2; // OEMModel  : M

                msg.ProjectType = 2;   /*PlatformType : PLATFORM_WEBSERVICE2*/
                msg.EditionType = 2;   /*EditionType  : EDITION_FULL*/
                msg.ApplicationType = 1;   /*ApplicationType  : APPLICATION_VIEWER*/

                // The state is set before sending so the login reply is handled by the
                // AUTHENTICATING branch, which stores the passport.
                m_sessionState = TaldazoSessionState.AUTHENTICATING;

                respMsg.MessageRequest = msg;

                // Registered under key 0 before sending, so a reply that arrives immediately
                // already finds its waiter; a send failure removes the entry again.
                m_PendingRequests.Add((uint)0, respMsg);

                try
                {
                    m_msgTransport.SendMessage(msg, true);
                }
                catch (Exception e)
                {
                    m_PendingRequests.Remove(((uint)0));
                    throw e; 
                }
            }

            try
            {
                // Waits without disposing so the result code can still be read, and the finally
                // block disposes afterwards. Login succeeds only when a reply arrived and its
                // result code equals OK.
                if (WaitForServerResponse(respMsg, false))
                {
                    if (respMsg.MessageResponse != null)
                    {
                        return (respMsg.MessageResponse.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK));
                    }
                }
            }
            finally
            {
                respMsg.Dispose();
            }

            return (false);
        }

        protected virtual bool StopStream()
        {
            LGRMsgResponse respMsg = new LGRMsgResponse();

            LGRStopMessage msg;

            lock (CommandLock)
            {
                msg = new LGRStopMessage();

                // One bit per camera: camera 3 gives 1 << 3 = 8.
                msg.ChannelBits = (ulong)(1 << m_nCameraNumber);

                respMsg.MessageRequest = msg;

                // Key 4 must match the stop reply's command code, and a second StopStream while
                // this one is still pending makes Add throw.
                m_PendingRequests.Add((uint)4, respMsg);

                // stop transmission
                m_fValid = false;

                // m_fValid was cleared just above, so OnTransportMessage drops media packets that
                // arrive while the stop is in flight.
                try
                {
                    m_msgTransport.SendMessage(msg, true);
                }
                catch (Exception e)
                {
                    m_PendingRequests.Remove(((uint)4));
                    throw e;
                }
            }

            try
            {
                if (WaitForServerResponse(respMsg, false))
                {
                    if (respMsg.MessageResponse != null)
                    {
                        return(respMsg.MessageResponse.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK));
                    }
                }                
            }
            finally
            {
                // Media delivery is turned back on whether the stop succeeded, failed or timed
                // out.
                m_fValid = true;

                respMsg.Dispose();
            }

            return (false);
        }

        protected override void Dispose(bool fDisposing)
        {
            // Holding SyncRoot through StopStream means disposal can wait up to the response
            // timeout; the reply can still arrive because OnTransportMessage does not take this
            // lock.
            lock (this.SyncRoot)
            {
                // Must not be re-entrant
                try
                {
                    if (!this.IsDisposed)
                    {
                        if (fDisposing)
                        {
                            m_fValid = false;
                            
                            if (m_msgTransport != null)
                            {
                                try
                                {
                                    // The stop is best effort: its errors are ignored so the
                                    // transport and the pending waiters are still released.
                                    StopStream();
                                }
                                catch (Exception)
                                {
                                }

                                m_msgTransport.Dispose();
                                m_msgTransport = null;
                            }

                            // dispose all pending requests
                            if (m_PendingRequests != null)
                            {
                                // Each response still waiting is disposed, which releases its wait
                                // resources, before the table is cleared and dropped.
                                foreach (DictionaryEntry de in m_PendingRequests)
                                {
                                    LGRMsgResponse msgResp = (LGRMsgResponse)de.Value;

                                    msgResp.Dispose();
                                }

                                m_PendingRequests.Clear();
                                m_PendingRequests = null;
                            }
                        }
                    }
                }
                finally
                {
                    // The base disposal runs even if the cleanup above throws.
                    base.Dispose(fDisposing);
                }
            }
        }

        #region Response Handling
        /// <summary>
        /// Waits for response before disposing of response message
        /// </summary>
        protected bool WaitForServerResponse(LGRMsgResponse msgResp)
        {
            // Disposes the response after waiting; callers that still need to read the result use
            // the overload with false instead.
            return (WaitForServerResponse(msgResp, true));
        }

        /// <summary>
        /// Waits for response message with prespecified default timeout
        /// </summary>
        protected bool WaitForServerResponse(LGRMsgResponse msgResp, bool fDispose)
        {
            return (WaitForServerResponse(msgResp, fDispose, RESPONSE_TIMEOUT));
        }

        /// <summary>
        /// Waits for response message with specified timeout
        /// </summary>
        protected bool WaitForServerResponse(LGRMsgResponse msgResp, bool fDispose, int nTimeout)
        {
            bool fResponded = false;

            // On timeout the pending entry is removed by the request's command code, so a late
            // reply finds no waiter and is disposed as a plain message. True is returned only when
            // the wait succeeded and a reply was attached.
            if (!msgResp.WaitForResponse(nTimeout))
            {
                if (msgResp.MessageRequest != null)
                {
                    m_PendingRequests.Remove(msgResp.MessageRequest.CCCommand);
                }
            }
            else
            {
                if (msgResp.MessageResponse != null)
                {
                    fResponded = true;
                }
            }

            // Release response wait action object resources
            if (fDispose)
            {
                msgResp.Dispose(); 
            }

            return (fResponded);
        }
        #endregion

        #region ITransportUser methods
        public virtual void OnTransportEvent(MessageTransport msgTransport, TransportEvent evTransport)
        {
        }

        public virtual void OnTransportMessage(MessageTransport msgTransport, IMessage msg)
        {
            // A message is either a control message, answered through the pending table and the
            // state machine, or a media packet passed to OnMedia.
            LGRMessage ldgMsg = msg as LGRMessage;

            LGRMsgResponse msgResp = null;

            try
            {
                if (ldgMsg.LGRMessageType != LGRMsgType.LGR_MEDIADATA)
                {
                    LGRControlMessage ldgCtrlMsg = ldgMsg.LGRMsg as LGRControlMessage;

                    // if is response remove from hashtable
                    if (IsResponse(ldgCtrlMsg))
                    {
                        // The entry is taken out as soon as the reply arrives, so each waiter is
                        // completed at most once; a reply with no waiter stops here and the
                        // finally block disposes the message.
                        msgResp = m_PendingRequests[ldgCtrlMsg.CCCommand] as LGRMsgResponse;

                        m_PendingRequests.Remove(ldgCtrlMsg.CCCommand);

                        if (msgResp == null)
                        {
                            return;
                        }

                        // Attaching the reply hands the message to the waiter, which is why the
                        // finally block completes the response instead of disposing the message.
                        msgResp.MessageResponse = ldgCtrlMsg;
                    }

                    switch (ldgCtrlMsg.CCCommand)
                    {
                        case (uint)CCDM_COMMAND.CCDM_COMMAND_GET_TIMELINE:
                            // Timeline and recorded-day replies with an OK result carry a payload,
                            // parsed from the transport's current content offset and size and
                            // attached to the response for the waiter.
                            if (ldgCtrlMsg.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK))
                            {
                                LGRGetTimeLineRspMessage timeLineRspMsg = new LGRGetTimeLineRspMessage(ldgCtrlMsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);

                                msgResp.MessageResponse.ContentMessage = timeLineRspMsg;
                            }
                            break;

                        case (uint)CCDM_COMMAND.CCDM_COMMAND_GET_RECORDEDDAY:
                            if (ldgCtrlMsg.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK))
                            {
                                LGRGetRecordedDayRspMessage recDayRspMsg = new LGRGetRecordedDayRspMessage(ldgCtrlMsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);

                                msgResp.MessageResponse.ContentMessage = recDayRspMsg;
                            }
                            break;
                    }

                    // The state changes only on OK results; any other result, and any command not
                    // listed for the current state, leaves it as it is.
                    switch (m_sessionState)
                    {
                        case TaldazoSessionState.IDLE:
                            // do nothing
                            break;

                        case TaldazoSessionState.AUTHENTICATING:
                            switch (ldgCtrlMsg.CCCommand)
                            {
                                case (uint)CCDM_COMMAND.CCDM_COMMAND_LOGIN:
                                    // In AUTHENTICATING, an OK login reply moves the session to
                                    // AUTHENTICATED and reads the passport from the reply content.
                                    if (ldgCtrlMsg.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK))
                                    {
                                        m_sessionState = TaldazoSessionState.AUTHENTICATED;

                                        LGRLoginRespMessage loginRespMsg = new LGRLoginRespMessage(ldgCtrlMsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);

                                        m_sessionPassport = loginRespMsg.Passport;
                                    }
                                    break;

                                case (uint)CCDM_COMMAND.CCDM_COMMAND_STOP:
                                    if (ldgCtrlMsg.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK))
                                    {
                                        m_sessionState = TaldazoSessionState.STOPPED;
                                    }
                                    break;

                                default:
                                    break;
                            }
                            break;

                        case TaldazoSessionState.AUTHENTICATED:
                            switch (ldgCtrlMsg.CCCommand)
                            {
                                case (uint)CCDM_COMMAND.CCDM_COMMAND_STOP:
                                    if (ldgCtrlMsg.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK))
                                    {
                                        m_sessionState = TaldazoSessionState.STOPPED;
                                    }
                                    break;

                                default:
                                    break;
                            }
                            break;

                        case TaldazoSessionState.CONNECTING:
                            switch (ldgCtrlMsg.CCCommand)
                            {
                                case (uint)CCDM_COMMAND.CCDM_COMMAND_LOGIN:
                                    // While CONNECTING, an OK login reply moves the session to
                                    // CONNECTED rather than AUTHENTICATED.
                                    if (ldgCtrlMsg.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK))
                                    {
                                        m_sessionState = TaldazoSessionState.CONNECTED;
                                    }
                                    break;
                                case (uint)CCDM_COMMAND.CCDM_COMMAND_STOP:
                                    if (ldgCtrlMsg.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK))
                                    {
                                        m_sessionState = TaldazoSessionState.STOPPED;
                                    }
                                    break;
                                default:
                                    break;
                            }
                            break;

                        case TaldazoSessionState.CONNECTED:
                            switch (ldgCtrlMsg.CCCommand)
                            {
                                // CONTROL moves a CONNECTED, PAUSED or STOPPED session to
                                // STREAMING.
                                case (uint)CCDM_COMMAND.CCDM_COMMAND_CONTROL:
                                    if (ldgCtrlMsg.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK))
                                    {
                                        m_sessionState = TaldazoSessionState.STREAMING;
                                    }
                                    break;
                                case (uint)CCDM_COMMAND.CCDM_COMMAND_STOP:
                                    if (ldgCtrlMsg.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK))
                                    {
                                        m_sessionState = TaldazoSessionState.STOPPED;
                                    }
                                    break;
                                default:
                                    break;
                            }
                            break;

                        case TaldazoSessionState.PAUSED:
                            switch (ldgCtrlMsg.CCCommand)
                            {
                                case (uint)CCDM_COMMAND.CCDM_COMMAND_CONTROL:
                                    if (ldgCtrlMsg.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK))
                                    {
                                        m_sessionState = TaldazoSessionState.STREAMING;
                                    }
                                    break;
                                case (uint)CCDM_COMMAND.CCDM_COMMAND_STOP:
                                    if (ldgCtrlMsg.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK))
                                    {
                                        m_sessionState = TaldazoSessionState.STOPPED;
                                    }
                                    break;
                                case (uint)CCDM_COMMAND.CCDM_COMMAND_PLAY:
                                    if (ldgCtrlMsg.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK))
                                    {
                                        // A PLAY result received while paused triggers a stop.
                                        // StopStream waits for its own reply, which has to arrive
                                        // on the transport, so it runs off this callback thread.
                                        ThreadPool.QueueUserWorkItem(delegate(object state)
                                        {
                                            // Exceptions are swallowed because nothing awaits this
                                            // work item, and an unhandled exception on a pool
                                            // thread ends the process.
                                            try
                                            {
                                                this.StopStream();
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        });
                                    }
                                    break;
                                case (uint)CCDM_COMMAND.CCDM_COMMAND_SETDIRECTION:
                                    if (ldgCtrlMsg.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK))
                                    {
                                    }
                                    break;
                                default:
                                    break;
                            }
                            break;

                        case TaldazoSessionState.STREAMING:
                            switch (ldgCtrlMsg.CCCommand)
                            {
                                // While streaming, an OK stop reply pauses the session rather than
                                // stopping it.
                                case (uint)CCDM_COMMAND.CCDM_COMMAND_STOP:   // pause
                                    if (ldgCtrlMsg.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK))
                                    {
                                        m_sessionState = TaldazoSessionState.PAUSED;
                                    }
                                    break;
                                case (uint)CCDM_COMMAND.CCDM_COMMAND_PLAY:
                                    if (ldgCtrlMsg.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK))
                                    {
                                    }
                                    break;
                                default:
                                    break;
                            }
                            break;

                        case TaldazoSessionState.STOPPED:
                            switch (ldgCtrlMsg.CCCommand)
                            {
                                case (uint)CCDM_COMMAND.CCDM_COMMAND_CONTROL:
                                    if (ldgCtrlMsg.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK))
                                    {
                                        m_sessionState = TaldazoSessionState.STREAMING;
                                    }
                                    break;
                                default:
                                    break;
                            }
                            break;

                        default:
                            break;
                    }
                }
                else
                {
                    LGRImagePacket imgPkt = ldgMsg.LGRMsg as LGRImagePacket;

                    // Packets are passed on only while m_fValid is set and are disposed after
                    // OnMedia returns, so OnMedia must not keep them.
                    if (m_fValid)
                    {
                        OnMedia(imgPkt);
                    }

                    if (imgPkt != null)
                    {
                        imgPkt.Dispose(); 
                    }
                }
            }
            // release msg back to message pool if is response
            finally
            {
                // A message whose reply went to a waiter is not disposed here; Complete signals
                // the response instead, because the waiter still reads the attached message.
                if (msgResp == null)
                {
                    if (ldgMsg != null)
                    {
                        ldgMsg.Dispose();
                    }
                }
                else
                {
                    msgResp.Complete();
                }
            }
        }

        /// <summary>
        /// Through ITransportUser, the transport gets a new LGRMessage from each call.
        /// </summary>
        public IMessage CreateMessage()
        {
            return(new LGRMessage());
        }
        #endregion

        protected override void OnSinkDetach()
        {
            try
            {
                // When the last sink detaches, the source disposes itself, which stops the stream
                // and closes the transport; the base handler runs either way.
                if (this.SinkCount == 0)
                {
                    this.Dispose();
                }
            }
            finally
            {
                base.OnSinkDetach();
            }
        }

        protected bool IsResponse(LGRControlMessage ctrlMsg)
        {
            // True only for control messages typed as responses; other control messages skip the
            // pending-table lookup but still pass through the state machine.
            if (ctrlMsg.CCType == (uint)CC_TYPE.CCDM_TYPE_RESPONSE)
                return(true);
            else
                return(false);
        }

        /// <summary>
        /// Called by StartStreaming after a successful login; returning false fails the start.
        /// </summary>
        protected abstract bool ConnectToUnit();
        protected abstract bool StartStream();
        /// <summary>
        /// Receives each packet delivered while m_fValid is set; the packet is disposed once this
        /// returns.
        /// </summary>
        protected abstract void OnMedia(LGRImagePacket imgPkt);
    }
}
