/*
 * Serves one RTSP client connection. Requests from the message transport are dispatched by method
 * to handlers that describe the source in SDP, negotiate a transport, start, pause and stop the
 * media session, and reply with a status or with data. On a bare connection DESCRIBE must come
 * first, because it creates the media session, registers the tracks and fixes the aggregate URL
 * that later requests are checked against. As a media sink it forwards packets over the connection
 * only in PLAY state and reports stream events back to the client as SET_PARAMETER requests. UDP
 * ports come from a bitmap shared by the whole process, while payload numbers are kept per
 * session.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Data;
using System.Collections;
using System.Collections.Generic;

using Galvoza.Core.Logging;
using Galvoza.Core.Utilities;
using Galvoza.Core.DataConn;
using Galvoza.Core.Messaging;
using Galvoza.Core.Data;
using Galvoza.Core.Access;

namespace Galvoza.Core.Media.RTSP
{
    /// <summary>
    /// One instance is both the RTSP request handler for a connection and the sink that receives
    /// packets for the source described on it.
    /// </summary>
    public class RtspServerSession : IDisposable, ITransportUser, ISession, IMediaSink
    {
        #region Private Members
        /// <summary>
        /// Carries RTSP messages in both directions and also the media packets written by
        /// SendMedia; it is set to null when the session is disposed without a stop.
        /// </summary>
        private MessageTransport m_msgTransport;
        /// <summary>
        /// A fresh GUID string for each instance. Clients must echo it in the Session header for
        /// PLAY and TEARDOWN, and ValidateSessionID compares it ordinally.
        /// </summary>
        private string m_SessionID;
        /// <summary>
        /// Starts at the enum default. It becomes READY after a SETUP reply, PLAY after PLAY or a
        /// begin/play event, PAUSED after PAUSE or a buffering event, and INIT after teardown,
        /// stream end, timeout or a send failure. SendMedia forwards packets only in PLAY.
        /// </summary>
        private RtspSessionState m_SessionState;
        /// <summary>
        /// Owner that receives abort and teardown events through PostMessage, and that is handed
        /// the replacement session after a stop teardown.
        /// </summary>
        private RtspServer m_rtspServer;
        /// <summary>
        /// Set once by InternalDispose; it blocks a second release and makes SendMedia drop every
        /// packet.
        /// </summary>
        private bool m_fIsDisposed;
        private string m_strName;
        /// <summary>
        /// Null for a session built from a connection until the first DESCRIBE creates it; after a
        /// stop teardown it is shared with the replacement session.
        /// </summary>
        private ServerMediaSession m_srvSession;
        /// <summary>
        /// Aggregate URL path set by DESCRIBE. Requests for other paths are answered 460 or 400, it
        /// prefixes the payload table keys, and it is the target of async SET_PARAMETER requests.
        /// </summary>
        private string m_strRequestURI;
        private IPEndPoint m_localEndPoint;
        private IPEndPoint m_remoteEndPoint;
        
        //Streams
        private ArrayList m_arrUsedPayloads = ArrayList.Synchronized(new ArrayList());
        
        // Pending request callbacks
        private Hashtable m_PendingRequests = Hashtable.Synchronized(new Hashtable());
        /// <summary>
        /// Maps a track key built from the request URI and the control string to the dynamic
        /// payload number allocated for it, so InternalDispose can hand every number back.
        /// </summary>
        private Hashtable m_payloadTable = Hashtable.Synchronized(new Hashtable());
        // stream mapping tables
        
        // Sync root
        private object m_objSyncRoot = new object();
        /// <summary>
        /// Lock object taken by RemoteInterface and InternalDispose, so disposal cannot interleave
        /// with reading the remote address.
        /// </summary>
        public  object SyncRoot
        {
            get
            {
                return m_objSyncRoot;
            }
        }

        /// <summary>
        /// Guards only the state changes made by ControlSink; the other writes of the session state
        /// happen without it.
        /// </summary>
        private object m_objStateLock = new object();
        #region Utility Variables
        // section 4.2 subclause - Port Allocation Subclause
        //
        // the even RTP port numbers in the range 20000 to (21024 - 2)
        private const int RTP_PORT_RANGE = 1024;
        /// <summary>
        /// Lowest port handed out. Slot index n maps to port RTP_PORT_MIN + 2n, so each slot covers
        /// an even RTP port and the odd port above it.
        /// </summary>
        private const int RTP_PORT_MIN =   20000;
        private const int RTP_PORT_MAX =   RTP_PORT_MIN + RTP_PORT_RANGE;
        private const int RTP_PORT_MASK = 1022;

        // constants to range between
        private const double MIN_MLPY = -10;
        private const double MAX_MLPY = 10;

        /// <summary>
        /// Number of port-pair slots in the bitmap: 512 slots of two ports each cover the 1024-port
        /// range starting at RTP_PORT_MIN.
        /// </summary>
        private const int RTP_PORT_ALLOC_RANGE = 512;
        /// <summary>
        /// Equals 511; it folds a random value into a valid slot index.
        /// </summary>
        private const int RTP_PORT_ALLOC_MASK = RTP_PORT_ALLOC_RANGE - 1;

        
        // port numbers allocated
        // 1 bit per port pair
        static private int sg_nPortAllocPrev = -1;       
        /// <summary>
        /// Static, so every session in the process shares it. It packs 512 bits into 16 words, with
        /// bit n of word n/32 standing for slot n. The array itself serves as the lock.
        /// </summary>
        static private uint[] sg_awPortAllocs = new uint[RTP_PORT_ALLOC_RANGE / (sizeof(uint) << 3)];
        #endregion
        #endregion

        /// <summary>
        /// Builds a session over a transport and media session that are already open, as a stop
        /// teardown does. Assigning TransportUser routes later messages on that transport to this
        /// new instance instead of the old one.
        /// </summary>
        public RtspServerSession(MessageTransport msgTransport, 
            ServerMediaSession srvSession, 
            string strURI,
            RtspServer rtspServer)
        {
            m_msgTransport = msgTransport;
            m_srvSession = srvSession;
            m_strRequestURI = strURI;

            msgTransport.TransportUser = this;
            m_strName = rtspServer.ServerName;
            m_localEndPoint = msgTransport.LocalEndPoint;
            this.m_rtspServer = rtspServer;
            
            // Each instance gets a new ID, so a replacement session never carries the ID of the
            // session it replaces.
            m_SessionID = Guid.NewGuid().ToString();

            // The transport is switched on only when it is not already enabled.
            if(!m_msgTransport.IsEnabled)
                m_msgTransport.IsEnabled = true;
            // Captured once here; SendAsyncState uses it as the target of its requests.
            m_remoteEndPoint = m_msgTransport.ProtocolConnection.RemoteAddr as IPEndPoint;
        }
        /// <summary>
        /// Builds a session for a newly accepted connection by wrapping it in a transport that
        /// parses WebMessage objects. The media session and the request URI stay null until
        /// DESCRIBE.
        /// </summary>
        public RtspServerSession(IpConn netConnection, RtspServer rtspServer)
        {
            m_msgTransport = 
                new MessageTransport(netConnection, typeof(WebMessage));
            
            // From here on, messages on this connection are delivered to OnTransportMessage of
            // this instance.
            m_msgTransport.TransportUser = this;
            m_strName = rtspServer.ServerName;
            this.m_localEndPoint = (IPEndPoint)netConnection.LocalAddr;
            this.m_rtspServer = rtspServer;
            
            m_SessionID = Guid.NewGuid().ToString();

            m_msgTransport.IsEnabled = true;
            m_remoteEndPoint = m_msgTransport.ProtocolConnection.RemoteAddr as IPEndPoint;
        }

        #region Properties
        public ServerMediaSession MediaSession
        {
            get
            {
                return m_srvSession;
            }
        }
        public MessageTransport RtspMessageTransport
        {
            get
            {
                return m_msgTransport;
            }
        }
        public IPAddress LocalInteface
        {
            get
            {
                return m_localEndPoint.Address;
            }
        }
        public IPAddress RemoteInterface
        {
            get
            {
                // Locks on SyncRoot so disposal, which nulls the transport, cannot run between the
                // null checks and the read. After disposal IPAddress.None is returned.
                lock(SyncRoot)
                {
                    if ((m_msgTransport != null) && (m_msgTransport.ProtocolConnection != null))
                    {
                        IPEndPoint endPt = m_msgTransport.ProtocolConnection.RemoteAddr as IPEndPoint;
                        return endPt.Address;
                    }
                }
                return IPAddress.None;
            }
        }
        public object SessionID
        {
            get
            {
                return m_SessionID;
            }
        }
        public string RequestURI
        {
            get { return m_strRequestURI; }
        }
        #endregion

        #region RTP Port Management Methods
        /// <summary>
        /// Tests one bit of the shared bitmap. nPort is a slot index, not a port number; for
        /// example, slot 37 reads word 1, bit 5.
        /// </summary>
        private bool IsPortAllocated(uint nPort)
        {
            bool fRet = false;
            
            lock(sg_awPortAllocs)
            {
                fRet = ((sg_awPortAllocs[nPort >> 5] & (1 << (byte)(nPort & 31))) != 0);
            }
            
            return fRet;
        }
        
        /// <summary>
        /// Sets the bit for a slot. It is called from inside ChooseRTPBasePort's lock, and that
        /// works because a Monitor lock can be taken again by the thread that holds it.
        /// </summary>
        private void AllocatePort(uint nPort)
        {
            lock(sg_awPortAllocs)
            {
                sg_awPortAllocs[nPort >> 5] |= (1U << (byte)(nPort & 31));
            }
        }
        
        /// <summary>
        /// Takes a real port number, converts it to its slot and clears that bit. For example, port
        /// 20074 gives slot 37, which clears word 1, bit 5.
        /// </summary>
        public void DeallocatePort(uint nPortA)
        {
            lock(sg_awPortAllocs)
            {
                uint nPort = PortAllocated(nPortA);
                sg_awPortAllocs[nPort >> 5] &= ~(1U << (byte)(nPort & 31));
            }
        }

        /// <summary>
        /// Maps a port to its slot index. The right shift sends the odd port of a pair to the same
        /// slot as its even port, so 20074 and 20075 both give 37.
        /// </summary>
        private uint PortAllocated(uint nPort)
        {
            return (nPort - RTP_PORT_MIN) >> 1;
        }
        
        /// <summary>
        /// Picks the next free slot after the one chosen last, scanning upward and wrapping from
        /// 511 to 0, marks it taken and returns its even base port. For example, with slot 510 last
        /// chosen and slot 511 free, it returns 20000 + 1022 = 21022; if 511 is taken, the scan
        /// wraps to slot 0 and returns 20000 when that is free.
        /// </summary>
        private int ChooseRTPBasePort()
        {
            int nRandRet = 0;

            // The seed is used only the first time, to pick a random starting slot when none has
            // been chosen yet.
            Random rn = new Random(System.DateTime.Now.Second);
            
            lock(sg_awPortAllocs)
            {
                if (sg_nPortAllocPrev < 0)
                    sg_nPortAllocPrev = rn.Next() & RTP_PORT_ALLOC_MASK;
                
                // We will step through the port allocation array and try to choose an open port
                nRandRet = sg_nPortAllocPrev;
        
                do
                {
                    nRandRet++;
                    if (nRandRet >= RTP_PORT_ALLOC_RANGE)
                        nRandRet = 0;
                }
                while (IsPortAllocated((uint)nRandRet) && (nRandRet != sg_nPortAllocPrev)); 
                
                // If the scan has come back to the slot chosen last, every other slot was taken,
                // and -1 is returned below.
                if (nRandRet != sg_nPortAllocPrev)
                {
                    sg_nPortAllocPrev = nRandRet;
                    AllocatePort((uint)nRandRet);
                    return RTP_PORT_MIN + (nRandRet << 1);
                }
            }
                        
            return -1;
        }
        #endregion

        /// <summary>
        /// Replies with a bare status code built from the request. A send failure is posted to the
        /// server as an abort for this session instead of being thrown, so handlers can call this
        /// method from their own catch blocks.
        /// </summary>
        private void SendStatusResponse(WebMessage ReqMsg, int Status)
        {
            WebMessage RspMsg = null;
            try
            {
                RspMsg = new WebMessage(ReqMsg, (uint)Status, m_strName);
                m_msgTransport.SendMessage(RspMsg, false);    
            }
            catch(Exception) 
            {
                RtspNodeMsg evtMsg = new RtspNodeMsg(SessionEvent.SE_ABORT, this.m_SessionID);
                this.m_rtspServer.PostMessage(evtMsg);
            }
        }

        #region Dispose and Destructor
        /// <summary>
        /// Releases everything, including the transport and the media session, after suppressing
        /// finalization.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            this.InternalDispose(true, false);
        }
        /// <summary>
        /// With fStop true, the transport and media session stay alive and the media is only
        /// stopped and reset, because a replacement session has taken them over.
        /// </summary>
        public void SessionDispose(bool fStop)
        {
            GC.SuppressFinalize(this);
            this.InternalDispose(true, fStop);
        }
        /// <summary>
        /// Runs once under SyncRoot. It returns the dynamic payload numbers, empties the payload
        /// lists and disposes pending response handlers, then either stops and resets the media
        /// session or disposes it along with the transport. With fDisposing false, nothing is
        /// released but the disposed flag is still set.
        /// </summary>
        public virtual void InternalDispose(bool fDisposing, bool fStop)
        {
            lock(SyncRoot)
            {
                if(!m_fIsDisposed)
                {
                    if(fDisposing)
                    {
                        // Release allocated rtp payload numbers
                        // The value of this table is a 
                        // 2 byte payload channel number
                        lock(m_payloadTable.SyncRoot)
                        {
                            // Each value is a payload number stored as an object; Convert turns it
                            // back into a ushort before it is released.
                            foreach (DictionaryEntry pair in this.m_payloadTable)
                            {
                                ushort nPayloadChannel = Convert.ToUInt16(pair.Value);
                                DeallocateRTPPayloadNumber(nPayloadChannel);
                            }

                            if(this.m_payloadTable != null)
                            {
                                this.m_payloadTable.Clear();
                                this.m_payloadTable = null;
                            }
                        }
                        lock(m_arrUsedPayloads.SyncRoot)
                        {
                            if(this.m_arrUsedPayloads != null)
                            {
                                this.m_arrUsedPayloads.Clear();
                                this.m_arrUsedPayloads = null;
                            }
                        }

                        // Clear all pending requests
                        if (m_PendingRequests != null)
                        {
                            // Handlers are disposed one by one and any exception is ignored, so
                            // one failing handler cannot stop the others or the release of the
                            // media session.
                            lock(m_PendingRequests.SyncRoot)
                            {
                                foreach (DictionaryEntry pair in m_PendingRequests)
                                {
                                    MsgRspHandler Handler = pair.Value as MsgRspHandler;

                                    try
                                    {
                                        Handler.Dispose();
                                    }
                                    catch
                                    {
                                    }
                                }

                                m_PendingRequests.Clear();
                            }
                        }

                        if(this.m_srvSession != null)
                        {
                            // After a stop teardown the replacement session still uses the same
                            // media session and transport, so disposing either of them here would
                            // break it; only the media is stopped and reset.
                            if(fStop)
                            {
                                this.m_srvSession.StopMediaSession();
                                this.m_srvSession.ResetSession(true);
                            }
                            else
                            {
                                if(this.m_srvSession != null)
                                {
                                    try
                                    {
                                        this.m_srvSession.Dispose();
                                    }
                                    catch
                                    {}
                                    this.m_srvSession = null;
                                }
                                // The transport is disposed only on the non-stop path, because on
                                // the stop path it belongs to the replacement session.
                                if(this.m_msgTransport != null)
                                {
                                    try
                                    {
                                        this.m_msgTransport.Dispose();
                                    }
                                    catch
                                    {}
                                    this.m_msgTransport = null;
                                }
                            }
                            // The reference is dropped on both paths, so this instance no longer
                            // reaches the media session.
                            this.m_srvSession = null;
                        }
                    }
                    m_fIsDisposed = true;
                }
            }
        }
        #endregion

        #region Control Message Handling
        /// <summary>
        /// Uses 8000 as the default timeout for the response wait.
        /// </summary>
        private bool SendControlMessage(WebMessage ctrlMsg,
            MsgRspHandler rspHandler)
        {
            return SendControlMessage(ctrlMsg, rspHandler, 8000);
        }

        /// <summary>
        /// Registers the handler under the message's CSeq before sending, so a response that
        /// arrives before the wait starts is still matched in OnServerMessage. A send failure
        /// removes the entry and rethrows. A timed-out wait removes it and returns false, so a late
        /// response finds no handler and is dropped. Without a handler, the method returns true
        /// right after sending.
        /// </summary>
        private bool SendControlMessage(WebMessage ctrlMsg,
            MsgRspHandler rspHandler, int nTimeout)
        {
            if(rspHandler!=null)
            {
                rspHandler.RequestMessage = ctrlMsg;
                // Hashtable.Add throws if a request with the same CSeq is still pending.
                m_PendingRequests.Add(ctrlMsg.CSequence,rspHandler);
            }

            try
            {
                m_msgTransport.SendMessage(ctrlMsg, true);
            }
            catch(Exception e)
            {
                m_PendingRequests.Remove(ctrlMsg.CSequence);
                throw e;
            }

            if((rspHandler!=null) && !MsgRspHandler.WaitForResponse(rspHandler, false, nTimeout))
            {
                m_PendingRequests.Remove(ctrlMsg.CSequence);
                return false;
            }
            return true;
        }

        #endregion

        #region Real Time Payload Handling
        private void DeallocateRTPPayloadNumber(ushort nPayloadNbr)
        {
            this.m_arrUsedPayloads.Remove(nPayloadNbr);
        }
        /// <summary>
        /// Returns the lowest dynamic RTP payload number from 96 to 127 not yet used in this
        /// session, and records it. For example, with 96 and 97 in use it returns 98. When all 32
        /// numbers are used, InvalidOperationException is thrown. Numbers are tracked per session,
        /// so two sessions may hand out the same value.
        /// </summary>
        private ushort AllocRTPPayloadNumber()
        {
            int nRange, nIndex;
            
            // The search and the add happen under one lock, so two concurrent calls cannot return
            // the same number.
            lock(this.m_arrUsedPayloads.SyncRoot)
            {
                for(nRange = 96; 
                    nRange < 128;
                    nRange++)
                {
                    for(nIndex = 0; nIndex < this.m_arrUsedPayloads.Count; nIndex++)
                    {
                        if(nRange == (int)m_arrUsedPayloads[nIndex])
                            break;
                    }
                    // The inner loop ran to the end without a match, so nRange is free.
                    if(nIndex == this.m_arrUsedPayloads.Count) // not found
                        break;
                }
                if(nRange >= 128)
                    throw new InvalidOperationException("AllocRTPPayloadNumber: No more dynamic playload numbers available");
                this.m_arrUsedPayloads.Add(nRange);
            }
            
            return (ushort)nRange;
        }
        #endregion

        #region RTSP Command and Response Handling
        /// <summary>
        /// Checks the SETUP against the described session, parses the client's Transport header and
        /// picks one offered transport in order of preference: RTP over TCP, then unicast RTP over
        /// UDP, then multicast RTP. The chosen entry is stored on the media stream for the
        /// requested URL, and SendSetupResponse builds the reply.
        /// </summary>
        private void ProcessSetupCommand(WebMessage RtspMsg)
        {
            string strTransport = (string)RtspMsg[WebMessage.WebHeaderType.WHT_TRANSPORT];
            ArrayList arrTransParams = null;
            ConnectionProtocol nProto = ConnectionProtocol.UDPM;
            int nIndex = 0;
            
            bool fFound = false;
            
            // A missing Transport header, or a session with no DESCRIBE yet, is answered 461.
            if ((strTransport == null) || (m_srvSession == null))
            {
                this.SendStatusResponse(RtspMsg, 461); // Unsupported Transport
                return;
            }
            // SETUP on the aggregate URL is allowed only when the session has a single stream;
            // with more streams, each track must be set up by its own URL.
            if ((m_strRequestURI == RtspMsg.UrlPath) && (m_srvSession.StreamCount > 1))
            {
                this.SendStatusResponse(RtspMsg, 459); // Aggregate operation not supported
                return;
            }
            // A track URL is accepted only if DESCRIBE registered it.
            if ((m_strRequestURI != RtspMsg.UrlPath) && (!m_srvSession.IsValidMediaStream(RtspMsg.UrlPath)))
            {
                this.SendStatusResponse(RtspMsg, 461); // Unsupported Transport
                return;
            }
            arrTransParams = RtspUtils.ParseTransportParams(strTransport);

            if (arrTransParams.Count == 0)
            {
                this.SendStatusResponse(RtspMsg, 461); // Unsupported Transport
                return;
            }

            MediaTransportParams nParams = null;

            // nIndex keeps the position of the match after the break, and the assignment of
            // transport parameters below uses it. For example, offers of multicast RTP followed by
            // unicast RTP fail the TCP pass; the second offer wins the UDP pass, leaving nIndex at
            // 1.
            for (nIndex = 0; nIndex < arrTransParams.Count; nIndex++ )
            {
                nParams = (MediaTransportParams)arrTransParams[nIndex];

                // The TCP pass requires IsTCPSupported and RTP and ignores the multicast flag.
                if ((nParams.IsTCPSupported) && (nParams.TransportType == TransportProtocol.RTP))
                {
                    nProto = ConnectionProtocol.TCP;
                    fFound = true;
                    break;
                }
            }

            // Each later pass runs only when the passes before it found nothing.
            if (!fFound)
            {
                for (nIndex = 0; nIndex < arrTransParams.Count; nIndex++)
                {
                    nParams = (MediaTransportParams)arrTransParams[nIndex];

                    if ((nParams.TransportType == TransportProtocol.RTP) && (!nParams.Multicast))
                    {
                        nProto = ConnectionProtocol.UDP;
                        fFound = true;
                        break;
                    }
                }
            }

            if (!fFound)
            {
                for (nIndex = 0; nIndex < arrTransParams.Count; nIndex++)
                {
                    nParams = (MediaTransportParams)arrTransParams[nIndex];

                    if ((nParams.TransportType == TransportProtocol.RTP) && (nParams.Multicast))
                    {
                        nProto = ConnectionProtocol.UDPM;
                        fFound = true;
                        break;
                    }
                }
            }

            // When no entry in the list is RTP, the reply is 461.
            if (!fFound)
            {
                this.SendStatusResponse(RtspMsg, 461); // Unsupported Transport
                return;
            }

            MediaStream ms = m_srvSession.GetMediaStream(RtspMsg.UrlPath);
            // The stream keeps the chosen entry, and SendSetupResponse reads it back from there.
            ms.TransportParameters = (MediaTransportParams)arrTransParams[nIndex];
            SendSetupResponse(RtspMsg, nProto, ms);
        }

        /// <summary>
        /// Answers a SETUP with 200, the session ID and a Transport header that echoes the chosen
        /// transport string. It adds server ports for UDP, or a destination address and ports for
        /// multicast. The media stream is created before the reply is sent, and the state becomes
        /// READY only after sending.
        /// </summary>
        private void SendSetupResponse(WebMessage rtspMsg, 
            ConnectionProtocol connProtocol, MediaStream medStr)
        {
            MediaTransportParams mtParams = medStr.TransportParameters;
            string strTransportParams = mtParams.TransportString;
            
            WebMessage RspMsg = new WebMessage(rtspMsg, 200u, m_strName);
            RspMsg.AddHeaderField(WebMessage.WebHeaderType.WHT_SESSION, this.m_SessionID);
            RspMsg.AddHeaderField(WebMessage.WebHeaderType.WHT_DATE, System.DateTime.UtcNow.ToLongDateString());
            int nPort;
            PortPair ppair;
            IPAddress ipMcast;

            switch (connProtocol)
            {
                case ConnectionProtocol.TCP:
                case ConnectionProtocol.DEDICATED_TCP:
                    // Over TCP no ports are allocated, and the client's transport string goes back
                    // unchanged.
                    RspMsg.AddHeaderField(WebMessage.WebHeaderType.WHT_TRANSPORT, strTransportParams);
                    break;
                case ConnectionProtocol.UDP:
                    // Takes one slot from the shared bitmap for this stream. For example, base
                    // 20004 with a client_port end above 0 appends ";server_port=20004-20005";
                    // with no end port, only ";server_port=20004" is appended.
                    nPort = ChooseRTPBasePort();
                    ppair = new PortPair();
                    ppair.StartPort = (uint)nPort;
                    strTransportParams = strTransportParams + ";server_port=" + ppair.StartPort.ToString();
                    if ((mtParams.ClientPorts != null) && (mtParams.ClientPorts.EndPort > 0))
                    {
                        ppair.EndPort = (uint)nPort + 1;
                        strTransportParams = strTransportParams + "-" + ppair.EndPort.ToString();
                    }
                    // Stored on the transport parameters, so the media stream knows its server
                    // ports.
                    mtParams.ServerPorts = ppair;
                    RspMsg.AddHeaderField(WebMessage.WebHeaderType.WHT_TRANSPORT, strTransportParams);
                    break;
                case ConnectionProtocol.UDPM:
                    // Multicast always advertises an even/odd port pair, whatever the client
                    // offered.
                    nPort = ChooseRTPBasePort();
                    ppair = new PortPair();
                    ppair.StartPort = (uint)nPort;
                    ppair.EndPort = ppair.StartPort + 1;
                    /// GetRandomMcastAddress is in network order, IPAddress is in reverse network
                    /// order, so we swap bytes 1 and 4, and 2 and 3 to put in proper order.
                    uint nIP = RtspUtils.GetRandomMcastAddress();
                    // Reverses the four bytes of the value, so 0xE0010203 becomes 0x030201E0.
                    nIP = (((nIP >> 24) & 0xff) | ((nIP >> 8) & 0xff00) |
                        ((nIP << 8) & 0xff0000) | ((nIP << 24) & 0xff000000));

                    // IPAddress(long) reads the value's low-order byte as the first octet, so the
                    // swapped 0x030201E0 gives 224.1.2.3.
                    ipMcast = new IPAddress(nIP);
                    strTransportParams = strTransportParams+
                        ";destination="+ipMcast.ToString()+
                        ";port=" + ppair.StartPort.ToString() + 
                        "-" + ppair.EndPort.ToString();
                    
                    // Save to the MS so we know where to send media
                    mtParams.MulticastPorts = ppair;
                    // Marks the stream as multicast and records the address where media must be
                    // sent.
                    mtParams.Multicast = true;
                    mtParams.DestinationAddress = ipMcast.ToString();
                    
                    RspMsg.AddHeaderField(WebMessage.WebHeaderType.WHT_TRANSPORT, strTransportParams);
                    break;
            }

            // If creating the stream throws, the exception leaves the SETUP handler and no reply
            // is sent.
            medStr.CreateMediaStream();
            
            m_msgTransport.SendMessage(RspMsg, false);
            // The state becomes READY only once the reply has been sent without an exception.
            this.m_SessionState = RtspSessionState.READY;
        }
        #region Transport Implementation
        /// <summary>
        /// Every transport message goes through the single dispatcher.
        /// </summary>
        public void OnTransportMessage(MessageTransport msgTransport, IMessage msg)
        {
            OnServerMessage(msg);
        }

        /// <summary>
        /// Gives the transport an empty WebMessage to parse each incoming message into.
        /// </summary>
        public IMessage CreateMessage()
        {
            return new WebMessage();
        }
        #endregion
      
        /// <summary>
        /// Adds one SDP media section for a single source. It sets the media type and protocol, and
        /// picks a payload number: either a fresh dynamic one recorded in the payload table, or a
        /// fixed static one. It fills the RTP map and format parameters from the description, then
        /// adds a media family attribute and, when the source reports one, its media start time.
        /// </summary>
        private void AddSDPMediaDescription(SessionDescription sd, 
            MediaDescription medDes, string strControlStr,
            IMediaSource ms)
        {
            // add a media description for every stream in MediaDescription
            RtpMap rtpMap = new RtpMap();
            Format frmt = new Format();
            MediaDesc medDesc = new MediaDesc();
           
            // Setup the port as 0 for now
            medDesc.BasePort = 0;
            medDesc.PortNumber = 1; // Source specific payload filters not supported

            // Set the SDP-relative path URL
            medDesc.MediaControlString = strControlStr;

            medDesc.MediaDescriptionString = medDes.MediaInformation;

            // Should be from network, will be RTPAVP for now
            medDesc.MediaProtocol = SessionAttributeType.SAT_PROTOCOL_RTPAVP;

            switch(medDes.MajorType)
            {
                case MediaMajorType.MMT_DATA :
                    medDesc.MediaType = SessionAttributeType.SAT_MEDIA_DATA;
                    
                    rtpMap.EncodingName = "APPLICATION";
                    rtpMap.EncodeParam = null;

                    // Dynamic numbers are recorded under "<request URI>/<control string>" so that
                    // disposal can release them.
                    frmt.FormatID = AllocRTPPayloadNumber();
                    m_payloadTable[m_strRequestURI + "/" + medDesc.MediaControlString] = frmt.FormatID;
                    break;
                case MediaMajorType.MMT_AUDIO :
                    medDesc.MediaType = SessionAttributeType.SAT_MEDIA_AUDIO;
                    MediaMinorType mmt = medDes.MinorType;
                    switch (mmt)
                    {
                        // G728 sets no payload number, so the format keeps the default FormatID of
                        // Format.
                        case MediaMinorType.MMT_AUDIO_G728 :
                            break;
                        case MediaMinorType.MMT_AUDIO_G711_ULAW :
                            // G711 u-law uses static payload 0 and takes no dynamic number.
                            frmt.FormatID = 0;
                            break;
                        default :
                            LOG.WARN_EX( "Unsupported audio minor type {0}", medDes.MinorType);
                            break;
                    }
                    break;

                case MediaMajorType.MMT_VIDEO : 
                    medDesc.MediaType = SessionAttributeType.SAT_MEDIA_VIDEO;
                        // Set before the minor type switch, so it applies to every video map that
                        // is kept; the static types below drop the map entirely.
                        rtpMap.ClockRate = 90000;
                        MediaMinorType minorType = medDes.MinorType;
                        switch (minorType)
                        {
                            case MediaMinorType.MMT_VIDEO_ADV601 :
                                rtpMap.EncodingName = "ADV601";
                                rtpMap.EncodeParam = null;
                                frmt.FormatID = AllocRTPPayloadNumber();
                                m_payloadTable[m_strRequestURI + "/" + medDesc.MediaControlString] = frmt.FormatID;
                                break;
                            case MediaMinorType.MMT_VIDEO_HIK :
                                
                                rtpMap.EncodingName ="H264V-ES";
                                rtpMap.EncodeParam = null;
                                frmt.FormatID = AllocRTPPayloadNumber();

                                // When the description carries "hikdecconfig", its string value
                                // becomes "config=<value>".
                                if(medDes.HasParameter("hikdecconfig"))
                                {
                                    string strparamFormat = "config={0}";

                                    //get the bytes array
                                    string decConfigval = (string)medDes.FormatParameters["hikdecconfig"];

                                    frmt.FormatParamaters = string.Format(strparamFormat, decConfigval);
                                }

                                m_payloadTable[m_strRequestURI + "/" + medDesc.MediaControlString] = frmt.FormatID;
                                break;

                            case MediaMinorType.MMT_VIDEO_DIGIMASTER :

                                rtpMap.EncodingName ="DIGIMASTER";
                                rtpMap.EncodeParam = null;
                                frmt.FormatID = AllocRTPPayloadNumber();

                                if(medDes.HasParameter("digires"))
                                {
                                    string strparamFormat = "config={0}";

                                    string decConfigval = (string)medDes.FormatParameters["digires"];
                                    frmt.FormatParamaters = string.Format(strparamFormat, decConfigval);
                                    
                                }

                                m_payloadTable[m_strRequestURI + "/" + medDesc.MediaControlString] = frmt.FormatID;
                                break;

                            case MediaMinorType.MMT_VIDEO_BLADE_MPEG4 :
                                rtpMap.EncodingName = "MPC"; // stands for Motion Picture Compression
                                rtpMap.EncodeParam = null;
                                frmt.FormatID = AllocRTPPayloadNumber();
                                m_payloadTable[m_strRequestURI + "/" + medDesc.MediaControlString] = frmt.FormatID;
                                break;
                            case MediaMinorType.MMT_VIDEO_TRIPLEX_60D :
                                rtpMap.EncodingName = "60D"; 
                                rtpMap.EncodeParam = null;
                                frmt.FormatID = AllocRTPPayloadNumber();
                                m_payloadTable[m_strRequestURI + "/" + medDesc.MediaControlString] = frmt.FormatID;
                                break;
                            case MediaMinorType.MMT_VIDEO_JPEG2000 :
                                rtpMap.EncodingName = "J2K";
                                rtpMap.EncodeParam = null;
                                frmt.FormatID = AllocRTPPayloadNumber();
                                m_payloadTable[m_strRequestURI + "/" + medDesc.MediaControlString] = frmt.FormatID;
                                break;
                            case MediaMinorType.MMT_VIDEO_H264 :
                                rtpMap.EncodingName ="H264";
                                rtpMap.EncodeParam = null;
                                frmt.FormatID = AllocRTPPayloadNumber();
                                m_payloadTable[m_strRequestURI + "/" + medDesc.MediaControlString] = frmt.FormatID;
                                
                                // A null value leaves the format parameters as they were; a value
                                // that is not a string becomes null through the as cast.
                                object h264FmtVal = medDes.FormatParameters["h264fmtp"];
                                if (h264FmtVal != null)
                                {
                                    frmt.FormatParamaters = h264FmtVal as string;
                                }
                                break;
                            case MediaMinorType.MMT_VIDEO_MPEG4 :
                            case MediaMinorType.MMT_VIDEO_MPEG4_FIELDMODE:
                                rtpMap.EncodingName ="MP4V-ES";
                                rtpMap.EncodeParam = null;
                                frmt.FormatID = AllocRTPPayloadNumber();

                                m_payloadTable[m_strRequestURI + "/" + medDesc.MediaControlString] = frmt.FormatID;
                                // Builds "profile-level-id=N", with N taken from "profilelevelid"
                                // or 1 when absent, then appends "; config=<value>" when a string
                                // config is present. For example, level 3 and config 000001B0
                                // append "profile-level-id=3; config=000001B0" to the existing
                                // parameters.
                                string strProfileFormat  = "profile-level-id={0}";
                                string strconfigFormat = "config={0}";
                                object obj = medDes.FormatParameters["profilelevelid"];
                                if (obj != null)
                                {
                                    // Convert.ToUInt16 throws for non-numeric text or for values
                                    // outside 0 to 65535.
                                    strProfileFormat = string.Format(strProfileFormat,Convert.ToUInt16(obj));
                                    frmt.FormatParamaters += strProfileFormat;
                                }
                                else
                                {
                                    strProfileFormat = string.Format(strProfileFormat,1);  // QuickTime insists
                                    frmt.FormatParamaters += strProfileFormat;
                                }
                                obj = medDes.FormatParameters["config"];
                                if (obj != null)
                                {
                                    string value = obj as string;
                                    if (value != null)
                                    {
                                        strconfigFormat = string.Format(strconfigFormat,value);
                                        frmt.FormatParamaters += "; ";
                                        frmt.FormatParamaters += strconfigFormat;
                                    }
                                }
                                break;

                            case MediaMinorType.MMT_VIDEO_JPEG :
                            case MediaMinorType.MMT_VIDEO_MJPEG :
                            case MediaMinorType.MMT_VIDEO_MJPEG_INTERLACED:
                                // Static payload types are sent without an RTP map, so the map is
                                // set to null and no dynamic number is taken.
                                frmt.FormatID = 26; // Defined in 5.3.4.3 rfc1890
                                rtpMap = null;
                                break;

                            case MediaMinorType.MMT_VIDEO_H263 :
                            case MediaMinorType.MMT_VIDEO_H263_PREINTERLACED :
                                frmt.FormatID = 34; // Defined in A.9.1 rfc3551
                                rtpMap = null;
                                break;
                            case MediaMinorType.MMT_VIDEO_H261 :
                                frmt.FormatID = 31; // defined in A.3.1
                                rtpMap = null;
                                break;
                            case MediaMinorType.MMT_VIDEO_MPEG2 :
                                frmt.FormatID = 32; // defined in A.6.1 in rfc3551
                                rtpMap = null;
                                break;
                            // The MPEG-2 elementary stream keeps static payload 32 but still
                            // carries a map that names MPV with the encoding parameter.
                            case MediaMinorType.MMT_VIDEO_MPEG2_ES :
                                frmt.FormatID = 32;                         // defined in A.6.1 in rfc3551
                                rtpMap.EncodingName = "MPV";
                                rtpMap.EncodeParam = "norfc2250header";     // tells client that there is no mpeg2 system header....
                                break;
                        default :
                                LOG.WARN_EX( "Unsupported video minor type {0}", 
                                               medDes.MinorType);
                                break;
                        }
                        break;
            // An unknown major type only logs a warning; the section is still added with whatever
            // format fields were set.
            default :
                LOG.WARN_EX( "Unsupported media major type {0}", 
                              medDes.MajorType);
                break;
            }
            
            // Every section gets a media family attribute, whatever its media type.
            medDesc.AddUnparsedString(string.Format("a=mediafamilytype:{0}", medDes.MediaFamily.ToString()));
                        
            frmt.MediaDescription = medDesc;
            frmt.RTPMapping = rtpMap;
            medDesc.AddFormat(frmt);

            // A media channel is unwrapped to its SinkSource, so the start time comes from the
            // source underneath it.
            if(ms is MediaChannel)
                ms = (ms as MediaChannel).SinkSource;
            
            // The start time is requested only when the source control can use parameters; a
            // non-null result must be a DateTime, or the cast throws.
            if(ms != null && ms.SourceControl != null && ms.SourceControl.IsCapable(MedSrcCaps.CAN_USE_PARAMETERS))
            {
                object val = ms.SourceControl.GetParameter("mediastarttime");
                if(val != null)
                {
                    DateTime startTime = (DateTime)val;
                    string strStartTime = Galvoza.Core.Media.RTSP.RtspUtils.UTCDateToString(startTime);
                    medDesc.AddUnparsedString("a=mediastarttime:" + strStartTime);
                }                
            }
            sd.AddMediaDescription(medDesc);
        }
        #region RTSP Command and Response Handling
        /// <summary>
        /// Routes SETUP to ProcessSetupCommand.
        /// </summary>
        private void EvaluateSetupCommand(WebMessage rtspMsg)
        {
            ProcessSetupCommand(rtspMsg);
        }

        /// <summary>
        /// Answers GET_PARAMETER on the aggregate URL. An empty body gets 200. Otherwise the first
        /// body line names one parameter, "endtime" or "speed", matched case-insensitively, and the
        /// reply body is "name:value" ending in CRLF. An empty path, no media session or no
        /// transport source gives 400; a path other than the aggregate gives 460.
        /// </summary>
        private void ProcessGetParameter(WebMessage rtspMsg)
        {
            // Must have a session to process the request
            if ((rtspMsg.UrlPath == null || rtspMsg.UrlPath == string.Empty) ||
                (m_srvSession == null))
                this.SendStatusResponse(rtspMsg, 400);
            else
            {
                // if session is not initiated, show error - invalid state
                if(m_srvSession.TransportSource == null)
                    this.SendStatusResponse(rtspMsg, 400); // Invalid state
                else
                {
                    if(this.m_strRequestURI != rtspMsg.UrlPath)
                        this.SendStatusResponse(rtspMsg, 460); // Invalid aggregate
                    else
                    {
                        // An empty body is answered with a plain 200 and touches nothing else.
                        if(rtspMsg.Content == null)
                            this.SendStatusResponse(rtspMsg, 200);
                        else
                        {
                            TextMsgBuffer tmb = new TextMsgBuffer(rtspMsg.Content);
                            string strCommand = null;

                            // Try to read the parameter name
                            tmb.ReadToken("\r\n", ref strCommand, TMBFLAGS.IGNOREWS);
                            if(strCommand != null)
                            {
                                object strResult = null;

                                try
                                {
                                    switch(strCommand.ToLower())
                                    {
                                        case "endtime" :
                                            // End time is the total length in seconds with five
                                            // decimals; a 90-second source gives
                                            // "endtime:90.00000".
                                            if((this.m_srvSession.TransportSource.SourceControl.IsCapable(MedSrcCaps.CAN_GET_LENGTH)))
                                                strResult = m_srvSession.TransportSource.SourceControl.TotalLength.TotalSeconds.ToString("f5");
                                            break;
                                        case "speed" :
                                            if((this.m_srvSession.TransportSource.SourceControl.IsCapable(MedSrcCaps.CAN_GET_SPEED)))
                                                strResult = m_srvSession.TransportSource.SourceControl.Speed;
                                            break;
                                        default :
                                            // Unsupported parameter
                                            SendStatusResponse(rtspMsg, 400);
                                            return;
                                    }
                                }
                                catch
                                {
                                    // Any exception while reading the source gives 400.
                                    SendStatusResponse(rtspMsg, 400);
                                    return;
                                }
                                // If result is null, then we don't support the 
                                // requested get_param
                                if(strResult == null)
                                    SendStatusResponse(rtspMsg, 400);
                                else
                                {
                                    WebMessage rsp = new WebMessage(rtspMsg, 200u, m_strName);
                                    // The name is echoed exactly as the client sent it, not
                                    // lowercased.
                                    string strResponse = string.Format("{0}:{1}", strCommand, strResult.ToString());
                                    if(!strResponse.EndsWith("\r\n"))
                                        strResponse += "\r\n";
                                    
                                    byte[] bytesResult = System.Text.Encoding.UTF8.GetBytes(strResponse);
                                    rsp.Content.Write(bytesResult, 0, bytesResult.Length);
                                    m_msgTransport.SendMessage(rsp, true);    
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Reads "name:value" from the body and runs one frame or PTZ command on the media session,
        /// matching names case-sensitively. Success gives 200; an unknown or missing name gives
        /// 400; any exception from the command gives 503.
        /// </summary>
        private void ProcessSetParameter(WebMessage rtspMsg)
        {
            // Must have a session to process the request
            if ((rtspMsg.UrlPath == null || rtspMsg.UrlPath == string.Empty) ||
                (rtspMsg.Content == null) || (m_srvSession == null))
            {
                this.SendStatusResponse(rtspMsg, 400);
                return;
            }

            TextMsgBuffer tmb = new TextMsgBuffer(rtspMsg.Content);
            string strType = null;
            string strValue = null;

            // The name runs up to the colon, and the value runs from there to the end of the line.
            tmb.ReadToken(":", ref strType, TMBFLAGS.IGNOREWS);
            tmb.ReadToken("\r\n", ref strValue, TMBFLAGS.IGNOREWS);

            if(strType != null)
            {
                try
                {
                    switch(strType)
                    {
                        case "iframe" :
                            m_srvSession.RequestIFrame();
                            break;
                        case "fwdframe" :
                            m_srvSession.StepFwdFrame();
                            break;
                        case "bckframe" :
                            m_srvSession.StepBackFrame();
                            break;
                        case "ptzrawdata" :
                            {
                                int pos = 0;
                                // The value text is turned into bytes by HexEncoding and passed
                                // unchanged to SendPtz.
                                byte[] payloadBytes = HexEncoding.GetBytes(strValue, out pos);
                                m_srvSession.SendPtz(payloadBytes);
                            }
                            break;
                        default :
                            SendStatusResponse(rtspMsg, 400); // unsupported parameter
                            return;
                    }

                    this.SendStatusResponse(rtspMsg, 200);
                }
                catch
                {
                    this.SendStatusResponse(rtspMsg, 503);
                }
            }
            else
                this.SendStatusResponse(rtspMsg, 400);
        }
        /// <summary>
        /// Replies 200 with a Public header listing seven methods, each name taken from the header
        /// mapper and the whole list uppercased.
        /// </summary>
        private void ProcessOptionsCommand(WebMessage rtspMsg)
        {
            WebMessage rsp = new WebMessage(rtspMsg, 200u, m_strName);
            string strOptions = 
                    string.Format("{0},{1},{2},{3},{4},{5},{6}",
                        WebMessage.HeaderMapper.ValueToString(0, 
                            WebMessage.WebMsgMethodNames.WM_OPTIONS),
                        WebMessage.HeaderMapper.ValueToString(0, 
                            WebMessage.WebMsgMethodNames.WM_SETUP),
                        WebMessage.HeaderMapper.ValueToString(0, 
                            WebMessage.WebMsgMethodNames.WM_PLAY),
                        WebMessage.HeaderMapper.ValueToString(0, 
                            WebMessage.WebMsgMethodNames.WM_TEARDOWN),
                        WebMessage.HeaderMapper.ValueToString(0, 
                            WebMessage.WebMsgMethodNames.WM_DESCRIBE),
                        WebMessage.HeaderMapper.ValueToString(0, 
                            WebMessage.WebMsgMethodNames.WM_PAUSE),
                        WebMessage.HeaderMapper.ValueToString(0, 
                            WebMessage.WebMsgMethodNames.WM_SET_PARAMETER)
                    );
            
            rsp.AddHeaderField(WebMessage.WebHeaderType.WHT_PUBLIC, strOptions.ToUpper());
            m_msgTransport.SendMessage(rsp, false);
        }

        /// <summary>
        /// Builds and returns an SDP description of the requested source. On a connection without a
        /// media session, it first resolves the source from the URL and creates the media session;
        /// later DESCRIBEs reuse that session's source. Every track is added to the SDP and
        /// registered with the media session under "&lt;path&gt;/&lt;control&gt;", and the request
        /// path becomes the aggregate URI. Any failure while building gives 503.
        /// </summary>
        private void ProcessDescribeRequest(WebMessage rtspMsg)
        {
            IMediaSource ms = null;
            string strUserAgent = null;
            if(m_srvSession == null)
            {
                strUserAgent = (string)rtspMsg[WebMessage.WebHeaderType.WHT_USERAGENT];
                ms = GetRTSPMediaSource(rtspMsg);
                if(ms != null)
                {
                    // User agents starting with "galvoza", in any letter case, get the media
                    // session created with its flag set to true.
                    if(strUserAgent != null && strUserAgent.ToLower().StartsWith("galvoza"))
                        m_srvSession = new ServerMediaSession(ms, true, "rtsp://" + rtspMsg.UrlHost + rtspMsg.UrlPathNoQuery);
                    else
                        m_srvSession = new ServerMediaSession(ms, false, "rtsp://" + rtspMsg.UrlHost + rtspMsg.UrlPathNoQuery);
                }
            }
            else
                ms = m_srvSession.TransportSource;

            if((ms == null || m_srvSession == null))
            {
                SendStatusResponse(rtspMsg, 503);
                return;
            }
            
            string strAccept = (string)rtspMsg[WebMessage.WebHeaderType.WHT_ACCEPT];
            
            // A missing Accept header counts as accepting SDP; a header that lacks
            // "application/sdp" gets 503.
            int nIndex = (strAccept != null) ? strAccept.IndexOf("application/sdp") : 0;
            if(nIndex < 0)
            {
                this.SendStatusResponse(rtspMsg, 503);
                return;
            }
            WebMessage resp = null;
            TextMsgBuffer tmb = null;
            try
            {
                resp = new WebMessage(rtspMsg, 200u, m_strName);

                resp.AddHeaderField(WebMessage.WebHeaderType.WHT_CONTENT_TYPE, 
                                "application/sdp");
                resp.AddHeaderField(WebMessage.WebHeaderType.WHT_CACHE_CONTROL,
                    "max-age=0");

                MedSrcCaps caps = (ms.SourceControl != null) ? ms.SourceControl.GetCapabilities() : 0;

                MediaDescription mediaDescObj = ms.Description;
                
                SessionDescription sd = new SessionDescription();
                
                // The session name is the media file name from the Describe request
                sd.SessionName = rtspMsg.UrlPathNoQuery;
                sd.OriginInformation = new Origin();
                // Session ID and version come from the current UTC time, so each DESCRIBE yields
                // new values.
                sd.OriginInformation.SessionID = (ulong)System.DateTime.UtcNow.Ticks;
                sd.OriginInformation.UserName = "GalvozaStreamingServer";
                sd.OriginInformation.SessionVersion = (ulong)System.DateTime.UtcNow.Millisecond;
                sd.ETag = System.Guid.NewGuid().ToString();

                sd.OriginInformation.OriginAddress = System.Net.Dns.GetHostName();
                sd.RtspControl = "*";
                sd.SessionDescriptionString = null;
                SessionTime timex = new SessionTime();
                sd.Version = 0;
                timex.StartTime = 0;
                timex.EndTime = 0;
                sd.AddSessionTime(timex);
                Connection conn = new Connection();
                conn.Address = "0.0.0.0";
                conn.IsMulticast = false;
                sd.SessionConnect = conn;
                Range range;

                // Sources that report a length get an npt range from 0 to that length in seconds,
                // for example "0.00000" to "125.50000".
                if((ms.SourceControl != null && 
                    ms.SourceControl.IsCapable(MedSrcCaps.CAN_GET_LENGTH)))
                {
                    range = new Range();
                    range.RangeUnits = RangeType.RT_NPT;        // use npt as a default
                    range.RangeStart = "0.00000";
                    range.RangeEnd = ms.SourceControl.TotalLength.TotalSeconds.ToString("f5");
                    sd.SessionRange = range;
                }
                if((ms.SourceControl != null && 
                    ms.SourceControl.IsCapable(MedSrcCaps.CAN_GET_SPEED)))
                {
                    sd.AddUnparsedString(string.Format("a=speed:{0}", ms.SourceControl.Speed));
                }
                // The capability flags are written as their decimal number.
                sd.SourceCapabilities =
                    Convert.ToUInt32(caps).ToString();

                IMediaContainer container = null;
                
                // Only multiplexed sources that also implement IMediaContainer are split into
                // tracks; any other source is described as a single track 1.
                if (mediaDescObj.MajorType == MediaMajorType.MMT_MULTIPLEXED)
                {
                    container = ms as IMediaContainer;
                }
                string strTrackId = null;
                string strUrlTrackId = null;
                if(container != null)
                {
                    MediaDescription[] mediaDescs = container.MediaDescriptions;
                    string[] names = container.SourceNames;
                    
                    for(short i = 1; i <= mediaDescs.Length; i++)
                    {
                        string strControl = (names[i-1] != null ? names[i-1] : "trackID=" + i.ToString());
                        IMediaSource ioS = container[i-1];
                        // A missing User-Agent gets the relative control string here.
                        if(strUserAgent != null && !strUserAgent.ToLower().StartsWith("galvoza"))
                            strUrlTrackId = "rtsp://" + rtspMsg.UrlHost  + rtspMsg.UrlPathNoQuery + "/" + strControl;
                        else
                            strUrlTrackId = strControl;
                        this.AddSDPMediaDescription(sd, mediaDescs[i-1], strUrlTrackId, ioS);
                        strTrackId = rtspMsg.UrlPathNoQuery + "/" + strControl;
                        this.m_srvSession.RegisterMediaStream(strTrackId, ioS, sd, this);
                    }
                }
                else
                {
                    // In the single-track case, agents starting with "galvoza" or "ateme", and
                    // requests with no User-Agent, get the relative "trackID=1".
                    if(strUserAgent != null &&!strUserAgent.ToLower().StartsWith("galvoza") && !strUserAgent.ToLower().StartsWith("ateme"))
                        strUrlTrackId = "rtsp://" + rtspMsg.UrlHost + rtspMsg.UrlPathNoQuery + "/trackID=1";
                    else
                        strUrlTrackId = "trackID=1";
                    this.AddSDPMediaDescription(sd, mediaDescObj, strUrlTrackId, ms);
                    strTrackId = rtspMsg.UrlPathNoQuery + "/trackID=1";
                    this.m_srvSession.RegisterMediaStream(strTrackId, ms, sd, this);
                }
                // From here on, SETUP, PLAY, PAUSE, TEARDOWN and GET_PARAMETER compare their URL
                // with this path to tell the aggregate from a track.
                this.m_strRequestURI = rtspMsg.UrlPath;
                tmb = new TextMsgBuffer();

                sd.Encode(tmb);
                // The encoded SDP text becomes the reply body.
                resp.Content.Write(tmb.Buffer, 0, tmb.Buffer.Length);
                m_msgTransport.SendMessage(resp, true);
                tmb.Dispose();
            }
            catch
            {
                // On failure the partial reply and the buffer are disposed, and a 503 is sent
                // instead.
                if(resp != null)
                    resp.Dispose();
                if(tmb != null)
                    tmb.Dispose();
                this.SendStatusResponse(rtspMsg, 503);
            }
        }

        /// <summary>
        /// Needs a matching Session header and a media session. On the aggregate URL it starts the
        /// media session, applies the Speed and Range headers and replies 200 with the Session
        /// header; when a range was applied, it adds Range, RTP-Info and possibly Speed. The state
        /// becomes PLAY after the reply. A track URL gets 460, a prefix of the aggregate gets 200
        /// with no restart, and anything else gets 400.
        /// </summary>
        private void ProcessPlayRequest(WebMessage rtspMsg)
        {
            if (this.ValidateSessionID (rtspMsg))
            {
                // Must have a session to process a play request
                if (this.m_srvSession == null)
                    this.SendStatusResponse(rtspMsg, 503);
                else
                {
                    if (this.m_strRequestURI != rtspMsg.UrlPath)
                    {
                        if(m_srvSession != null && m_srvSession.IsValidMediaStream(rtspMsg.UrlPath))
                            this.SendStatusResponse(rtspMsg, 460); // Invalid aggregate
                        else if(!m_strRequestURI.StartsWith(rtspMsg.UrlPath))
                            this.SendStatusResponse(rtspMsg, 400);
                        else
                        {
                            // We were asked a second/third/etc. time for a particular URL
                            // we already have an associated session for.  Don't attempt 
                            // to restart a stopped stream!
                            this.SendStatusResponse(rtspMsg, 200);
                        }
                    }
                    else
                    {
                        WebMessage rsp = new WebMessage(rtspMsg, 200u, this.m_strName);
                        rsp.AddHeaderField(WebMessage.WebHeaderType.WHT_SESSION, m_SessionID);
                        
                        Range range = null;
                        string strRTPInfo = null;

                        try
                        {
                            // A false result from starting the media session gives 503 and leaves
                            // the state unchanged.
                            if(m_srvSession.StartMediaSession())
                            {
                                // Speed is applied before the range; a Speed value that does not
                                // parse throws into the catch below and gives 503.
                                this.ProcessSpeedHeader(rtspMsg);
                                this.ProcessRangeHeader(rtspMsg, out range, out strRTPInfo);
                                if(range != null)
                                {
                                    TextMsgBuffer tmb = new TextMsgBuffer();
                                    range.Encode(tmb);
                                    string strTmp = System.Text.Encoding.UTF8.GetString(tmb.Buffer, 0, tmb.Buffer.Length);
                                    // The header value is the encoded range text without its first
                                    // two and last two characters.
                                    strTmp = strTmp.Substring(2, strTmp.Length - 4);
                                    rsp.AddHeaderField(WebMessage.WebHeaderType.WHT_RANGE, strTmp);
                                    
                                    // RTP-Info and Speed are sent only together with a range.
                                    rsp.AddHeaderField(WebMessage.WebHeaderType.WHT_RTPINFO, strRTPInfo);

                                    if(m_srvSession.TransportSource.SourceControl != null && 
                                        m_srvSession.TransportSource.SourceControl.IsCapable(MedSrcCaps.CAN_SET_SPEED))
                                        rsp.AddHeaderField(WebMessage.WebHeaderType.WHT_SPEED, 
                                        m_srvSession.TransportSource.SourceControl.Speed);
                                    tmb.Dispose();
                                }
                                m_msgTransport.SendMessage(rsp, false);
                                rsp.Dispose();
                                this.m_SessionState = RtspSessionState.PLAY;
                            }
                            else
                            {
                                rsp.Dispose();
                                this.SendStatusResponse(rtspMsg, 503);
                                return;
                            }
                        }
                        catch
                        {
                            rsp.Dispose();
                            this.SendStatusResponse(rtspMsg, 503); // Service unavailable
                        }
                    }
                }
            }
            else
                this.SendStatusResponse(rtspMsg, 454); // Invalid Session header field
        }

        /// <summary>
        /// Only the aggregate URL with a valid Session header tears down. The server is told first,
        /// and this call waits for its signal. An X header equal to the SE_STOP name requests a
        /// stop: a replacement session is created on the same transport and media session and added
        /// to the server, and this session then only stops the media. Otherwise the media session
        /// and transport are disposed with this session.
        /// </summary>
        private void ProcessTeardownRequest(WebMessage rtspMsg)
        {
            if (this.m_strRequestURI != rtspMsg.UrlPath)
            {
                if(m_srvSession != null && m_srvSession.IsValidMediaStream(rtspMsg.UrlPath))
                    this.SendStatusResponse(rtspMsg, 460); // Invalid aggregate
                else
                    this.SendStatusResponse(rtspMsg, 400); // Bad request
            }
            else
            {
                if (this.ValidateSessionID (rtspMsg))
                {
                    bool fStop = false;
                    RtspNodeMsg evtMsg = new RtspNodeMsg(SessionEvent.SE_TEARDOWN, this.m_SessionID);
                    this.m_rtspServer.PostMessage(evtMsg);
                    // Blocks until the server has handled the teardown event.
                    evtMsg.WaitForEventSignal();
                    if(rtspMsg != null && rtspMsg[WebMessage.WebHeaderType.WHT_XHEADER] != null)
                    {
                        string strVal = (string)rtspMsg[WebMessage.WebHeaderType.WHT_XHEADER];
                        fStop = (strVal == SessionEvent.SE_STOP.ToString());
                    }
                    if(fStop)
                    {
                        RtspServerSession newServerSession;
                        // The new session's constructor takes over the transport as its user, so
                        // the client's next requests reach the replacement, which has a new
                        // session ID.
                        newServerSession = new RtspServerSession(this.RtspMessageTransport,
                            this.MediaSession, this.RequestURI, this.m_rtspServer);

                        this.m_rtspServer.AddSession(newServerSession);
                    }
                    this.m_SessionState = RtspSessionState.INIT;
                    // Sent before disposal, while this session still holds the transport.
                    this.SendStatusResponse(rtspMsg, 200);
                    this.SessionDispose(fStop);
                }
            }
        }

        /// <summary>
        /// Pauses only the aggregate URL. Success sets PAUSED and replies 200. A false result or
        /// any exception, including the one thrown when there is no media session, gives 503.
        /// </summary>
        private void ProcessPauseRequest(WebMessage rtspMsg)
        {
            if (this.m_strRequestURI != rtspMsg.UrlPath)
            {
                if(m_srvSession != null && m_srvSession.IsValidMediaStream(rtspMsg.UrlPath))
                    this.SendStatusResponse(rtspMsg, 460); // Invalid aggregate
                else
                    this.SendStatusResponse(rtspMsg, 400); // Bad request
            }
            else
            {
                try
                {
                    if(m_srvSession.PauseStream())
                    {
                        this.m_SessionState = RtspSessionState.PAUSED;
                        this.SendStatusResponse(rtspMsg, 200);
                    }
                    else
                        this.SendStatusResponse(rtspMsg, 503);
                }
                catch
                {
                    this.SendStatusResponse(rtspMsg, 503);
                }
            }
        }
        #endregion RTSP Command and Response Handling
        #endregion

        #region Server message processing

        /// <summary>
        /// Single entry point for every message from the transport. Responses are matched by CSeq
        /// to a pending handler, which is removed and completed; unmatched responses are dropped.
        /// Requests are dispatched by method and disposed in the finally block once handled, so
        /// handlers must not keep a request after returning. REDIRECT, RECORD and unknown methods
        /// get no reply.
        /// </summary>
        private void OnServerMessage(IMessage msg)
        {
            WebMessage rtspMsg = msg as WebMessage;

            if (rtspMsg.IsResponse)
            {
                MsgRspHandler handler = null;

                handler = m_PendingRequests[rtspMsg.CSequence] as MsgRspHandler;
                if (handler == null)
                    return;

                m_PendingRequests.Remove(rtspMsg.CSequence);
                // The response is handed to the handler and is not disposed here.
                handler.ResponseMessage = rtspMsg;
                handler.Complete();
            }
            else
            {
                try
                {
                    switch (rtspMsg.Method)
                    {
                        case MethodType.MT_SETUP:
                            this.EvaluateSetupCommand(rtspMsg);
                            break;
                        case MethodType.MT_GET_PARAMETER :
                            this.ProcessGetParameter(rtspMsg);
                            break;
                        case MethodType.MT_SET_PARAMETER :
                            this.ProcessSetParameter(rtspMsg);
                            break;
                        case MethodType.MT_OPTIONS:
                            this.ProcessOptionsCommand(rtspMsg);
                            break;
                        case MethodType.MT_DESCRIBE:
                            this.ProcessDescribeRequest(rtspMsg);
                            break;
                        case MethodType.MT_PLAY:
                            this.ProcessPlayRequest(rtspMsg);
                            break;
                        case MethodType.MT_TEARDOWN:
                            this.ProcessTeardownRequest(rtspMsg);
                            break;
                        case MethodType.MT_PAUSE:
                            this.ProcessPauseRequest(rtspMsg);
                            break;
                        case MethodType.MT_REDIRECT:
                            break;
                        case MethodType.MT_RECORD:
                            break;
                        default:
                            break;
                    }
                }
                finally
                {
                    if (rtspMsg != null)
                        rtspMsg.Dispose();
                }   
            }
        }
        #endregion
        
        #region Media Source creation
        
        /// <summary>
        /// Finds the media source for a request. It first asks the access router by URL path,
        /// adding a leading slash when missing. Otherwise, when the URL has a "target" query value,
        /// it sends a "start" command with the query turned into parameters, looks the source up by
        /// target, and sends "startstream" when the start reply asks for it. Any failed step logs
        /// and returns null, which DESCRIBE turns into 503.
        /// </summary>
        private IMediaSource GetRTSPMediaSource(WebMessage req)
        {
            IMediaSource ims;
            // Get the access router
            AccRouter accRouter = AccRouter.GetInstance();
            
            // See if our access point by URL is there
            if(!req.UrlPath.StartsWith("/"))
                ims = accRouter.GetMediaSource("/" + req.UrlPath);
            else
                ims = accRouter.GetMediaSource(req.UrlPath);
            if(ims != null)
                return ims;
            
            if(!req.HasQuery("target"))
                return null;
            
            // We use a target option instead of a path option with the url
            // so we can pass all the args we want to give to access points that
            // might require some configuration.  We create the address by adding the 
            // rest of the URL, and build the options from queryvalues.  
            // On a system with one access point, this makes it possible to use
            // URL's that have the exact same security conditions as non-network
            // access points without a great deal of configuration
            string target = req.Query["target"];
            List<NamedValue> options = RtspUtils.CreateSourceCreationParams(req.Query);
            
            // Create
            LOG.INFO_SDK("Creating new RTSP source with target {0}", target);
            
            AccCmd cmd = new AccCmd("start", target);
            if(options != null)
            {
                foreach(NamedValue opt in options)
                {
                    if(opt.Name == "password")
                    {
                        // Password values are masked in the log.
                        LOG.DEBUG_SDK("option: {0} value: {1}", opt.Name, "********************");
                    }
                    else
                    {
                        LOG.DEBUG_SDK("option: {0} value: {1}", opt.Name, opt.Value);
                    }
                    AccParam param = new AccParam(opt.Name, opt.Value);
                    cmd.AddParam(param);
                }
            }
            
            LOG.INFO_SDK("Sending {0}:{1} to access router", cmd.CommandTarget, cmd.Name);

            AccResp resp = AccRouter.GetInstance().SendCommand(cmd);
            if(!resp.Success)
            {
                LOG.ERROR_SDK("Command failed with message: {0}", resp.Message);
                return null;
            }
                        
            // Get the source
            LOG.INFO_SDK("Command succeeded");
            LOG.INFO_SDK("Looking for source '{0}'", target);
            IMediaSource ioS;
            ioS = AccRouter.GetInstance().GetMediaSource(target);
            if( ioS == null)
            {
                LOG.ERROR_SDK("Media source '{0}' not found", target);
                return null;
            }
            
            LOG.INFO_SDK("Finished connecting");
            
            if(resp.StartRequired)
            {
                cmd = new AccCmd("startstream", target);
                resp = AccRouter.GetInstance().SendCommand(cmd);
                // A "startstream" reply of "Cannot handle command" is tolerated; any other failure
                // returns null.
                if(resp.Message != "Cannot handle command" && !resp.Success)
                {
                    LOG.ERROR_SDK("Command failed with message: {0}", resp.Message);
                    return null;
                }
            }
            return ioS;
        }

        #endregion
        #region Process PLAY Modifiers
        /// <summary>
        /// Parses the Speed header with the invariant culture, so "1.5" means 1.5 whatever the
        /// server locale; a bad value throws to the caller.
        /// </summary>
        private void ProcessSpeedHeader(WebMessage rtspMsg)
        {
            string strSpeed = null;
            if(rtspMsg[WebMessage.WebHeaderType.WHT_SPEED] != null)
            {
                strSpeed = (string)rtspMsg[WebMessage.WebHeaderType.WHT_SPEED];
                double spd = Convert.ToDouble(strSpeed, System.Globalization.CultureInfo.InvariantCulture);

                m_srvSession.SetPlaybackSpeed(spd);
            }
        }

        /// <summary>
        /// Decodes the Range header and asks the media session to play that span. On success it
        /// returns the decoded range and the RTP-Info text from the media session. With no header,
        /// or when the media session throws, the range is null. Errors from decoding are not caught
        /// here.
        /// </summary>
        private void ProcessRangeHeader(WebMessage RtspMsg, out Range rHeader, out string strRTPInfo)
        {
            string strRange = null;
            
            rHeader = null;
            strRTPInfo = null;
            
            if(RtspMsg[WebMessage.WebHeaderType.WHT_RANGE] != null)
            {
                strRange = RtspMsg[WebMessage.WebHeaderType.WHT_RANGE] as string;
            }
            else
                return;

            Range rg = new Range();
            TextMsgBuffer tmb = new TextMsgBuffer(System.Text.Encoding.UTF8.GetBytes(strRange));
            rg.Decode(tmb);
            tmb.Dispose();
            try
            {
                m_srvSession.PlayFromPositionToPosition(rg, out strRTPInfo);
                rHeader = rg;
            }
            catch(Exception)
            {
                
                rHeader = null;
            }
        }
        #endregion Process PLAY Modifiers
        
        #region RTSP Session Header validation
        /// <summary>
        /// Compares the Session header, with any ";" parameters and surrounding spaces removed,
        /// ordinally against this session's ID. For example, "abc ; timeout=60" becomes "abc". A
        /// mismatch sends 454 here and returns false; a missing header returns false without
        /// sending anything.
        /// </summary>
        private bool ValidateSessionID (WebMessage RtspMsg)
        {
            string strSessionID = (string)RtspMsg[WebMessage.WebHeaderType.WHT_SESSION];

            if (strSessionID != null)
            {
                int nParamIndex = strSessionID.IndexOf(';');
                if (nParamIndex >= 0)
                    strSessionID = strSessionID.Substring(0, nParamIndex);
                strSessionID = strSessionID.Trim();

                if (!string.Equals(strSessionID, m_SessionID, StringComparison.Ordinal))
                {
                    this.SendStatusResponse(RtspMsg, 454); // Session not found
                    return false;
                }
            }
            else
                return false;

            return true;	// Valid session ID
        }
        #endregion
        #region ITransportMessage notification
        /// <summary>
        /// A network error on the transport is posted to the server as an abort for this session;
        /// other events are ignored.
        /// </summary>
        public void OnTransportEvent(MessageTransport msgTransport, 
                        TransportEvent evTransport)
        {
            if(evTransport == TransportEvent.TE_NETWORK_ERROR)
            {
                RtspNodeMsg evtMsg = new RtspNodeMsg(SessionEvent.SE_ABORT, this.m_SessionID);
                this.m_rtspServer.PostMessage(evtMsg);
            }
        }
        #endregion
        #region ISession implementation

        /// <summary>
        /// No statistics handlers are exposed.
        /// </summary>
        public IStatHandler[] StatHandlers
        {
            get
            {
                return null;
            }
        }
        
        #endregion ISession implementation
        
        #region IMediaSink implementation
        #region IMediaSink Properties
        /// <summary>
        /// The sink is named by the aggregate request URI.
        /// </summary>
        public string SinkName
        {
            get
            {
                return this.m_strRequestURI;
            }
        }
        
        public IMediaSource Source
        {
            get
            {
                return m_srvSession != null ? m_srvSession.TransportSource : null;
            }
        }
        #endregion IMediaSink Properties
        #region  IMediaSkin Methods
        
        /// <summary>
        /// Unregistering a source is accepted and has no effect.
        /// </summary>
        public void UnregisterSource(IMediaSource src)
        {
        }
        
        /// <summary>
        /// Registering a source is accepted and has no effect.
        /// </summary>
        public void RegisterSource(IMediaSource src)
        {
        }
        
        /// <summary>
        /// Accepts every media description.
        /// </summary>
        public bool CanHandle(MediaDescription desc)
        {
            return true;
        }
        
        /// <summary>
        /// Writes a packet's bytes straight to the RTSP connection, but only in PLAY; other states
        /// and a disposed session drop the packet. A send failure moves the state to INIT, so later
        /// packets are discarded, and posts an abort to the server.
        /// </summary>
        public void SendMedia(MediaPacket mPacket)
        {
            if(this.m_fIsDisposed)
                return;
            switch (m_SessionState)
            {
                case RtspSessionState.INIT :
                    break;
                case RtspSessionState.READY :
                    break;
                case RtspSessionState.PAUSED :
                    break;
                case RtspSessionState.PLAY :
                    if(m_msgTransport != null)
                    {
                        try
                        {
                            m_msgTransport.ProtocolConnection.Send(mPacket.MediaData,
                                        0, (int)mPacket.PacketLength);
                        }
                        catch(Exception)
                        {
                            this.m_SessionState = RtspSessionState.INIT;
                            RtspNodeMsg evtMsg = new RtspNodeMsg(SessionEvent.SE_ABORT, this.m_SessionID);
                            this.m_rtspServer.PostMessage(evtMsg);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Maps stream control events to session states under the state lock, then tells the client
        /// with an async SET_PARAMETER. Its value is the lowercased event name plus an optional
        /// "&amp;" suffix; for example, CTRL_STREAM_REINIT with data 5 sends
        /// "asyncstate:ctrl_stream_reinit&amp;5". Events not listed return without notifying the
        /// client.
        /// </summary>
        public void ControlSink(MediaSnkCtrl ctrl, object data)
        {
            string asyncStateVal = string.Empty;

            lock (m_objStateLock)
            {
                switch (ctrl)
                {
                    case MediaSnkCtrl.CTRL_STREAM_INIT:
                        break;
                    case MediaSnkCtrl.CTRL_STREAM_REINIT:
                        if (data != null)
                            asyncStateVal = "&" + data.ToString();
                        break;
                    case MediaSnkCtrl.CTRL_STREAM_BUFFERING:
                        m_SessionState = RtspSessionState.PAUSED;
                        break;
                    case MediaSnkCtrl.CTRL_STREAM_TIMEOUT:
                        m_SessionState = RtspSessionState.INIT;
                        break;
                    case MediaSnkCtrl.CTRL_STREAM_BEGIN:
                        m_SessionState = RtspSessionState.PLAY;
                        break;
                    case MediaSnkCtrl.CTRL_STREAM_PLAY:
                        m_SessionState = RtspSessionState.PLAY;
                        break;
                    case MediaSnkCtrl.CTRL_STREAM_END:
                        m_SessionState = RtspSessionState.INIT;
                        break;
                    case MediaSnkCtrl.CTRL_STREAM_TIMED_BUFFERING:
                        // The data must be a DateTime here, or the cast throws; its Ticks value
                        // becomes the suffix.
                        DateTime dtVal = (DateTime)data;
                        asyncStateVal = "&" + dtVal.Ticks.ToString();
                        break;
                    default:
                        return;
                }
            }
            // Sent outside the lock, so the network write does not hold the state lock.
            this.SendAsyncState(ctrl.ToString().ToLower() + asyncStateVal);
        }

        /// <summary>
        /// Builds a SET_PARAMETER request to the client's remote endpoint on the aggregate URI,
        /// carrying the session ID and a body of "asyncstate:&lt;value&gt;" ending in CRLF. No
        /// response handler is registered, so OnServerMessage drops any reply, and send errors are
        /// ignored.
        /// </summary>
        private void SendAsyncState(object objVal)
        {
            string nmCntrl = "asyncstate";
            if(m_msgTransport != null)
            {
                WebMessage essr = new WebMessage(WebMessage.WebMsgMethodNames.WM_SET_PARAMETER,
                    1u, m_remoteEndPoint.ToString(),
                    this.m_strRequestURI,
                    WebMsgUrlType.RTSP.ToString(),
                    64 * 1024);

                // Attach Session Header
                essr.AddHeaderField(WebMessage.WebHeaderType.WHT_SESSION, m_SessionID);
                string strVal = string.Format("{0}:{1}\r\n", nmCntrl, objVal.ToString());
                byte[] bytesResult = System.Text.Encoding.UTF8.GetBytes(strVal);
                essr.Content.Write(bytesResult, 0, bytesResult.Length);

                //Send SetParameter
                try
                {
                    m_msgTransport.SendMessage(essr, true);
                }
                catch (Exception)
                {
                }                
            }

        }
        #endregion IMediaSink Methods
        #endregion IMediaSink implementation
    }                                              
}
