/*
 * Streams outgoing audio packets to a device as RTP, after negotiating an audio PUT session over a
 * control connection. The constructor builds one media description and sends a connect request. It
 * takes the session ID from the reply, opens a TCP or UDP data connection, and starts a keepalive
 * on the control connection. ImplSendMedia stamps each packet with one shared RTP header whose
 * sequence number advances per send, and splits TCP payloads into chunks. If the control
 * connection drops, the scheduler retries a new connection and keepalive every
 * CONTROL_RECONNECT_TIME_MS until one succeeds or the sink is disposed, and Dispose, reconnect and
 * connection-loss handling all hold SyncRoot.
 */
#region Namespaces

using System;
using System.Text;
using System.Net;

using Galvoza.NetMedEx.Utility;
using Galvoza.Core.Messaging;
using Galvoza.Core.Logging;
using Galvoza.Core.Media;
using Galvoza.Core.Access;
using Galvoza.Core.Media.RTP;
using Galvoza.Core.DataConn;
using Galvoza.Core.Utilities;

#endregion Namespaces

#region Galvoza.Lorvalia

namespace Galvoza.Lorvalia
{
	/// <summary>
	/// Acts as the transport user for its own data transport but only supplies message objects;
	/// session health is followed through the control connection.
	/// </summary>
	internal class LorvaliaAudioSink : BaseMedSink, ITransportUser
	{
		#region Fields

		private MessageTransport m_msgTransport = null;
		/// <summary>
		/// Zero means no granted session: StopRCPAudioSession and OnControlConnectionLost skip,
		/// StartConnectionKeepalive throws, and Dispose resets it to 0.
		/// </summary>
		private uint m_nSessionID = 0;
		private LorvaliaTcpConnection m_ctrlConn = null;
		private MediaDescription m_medDesc = null;
		private string m_strProtocol;
		private string m_strCodec;
		/// <summary>
		/// Last RTP sequence number sent; it starts at a random value and is advanced before each
		/// RTP header is serialised.
		/// </summary>
		private ushort m_nSeqSend;
		private RCP_MEDIA_ENCODING m_rcpAudioCodec;
		private RCP_MEP m_rcpMediaProtocol;
		private NetNode m_destAddress = null;
		private LorvaliaConnectionKeepalive m_hbKeepalive = null;
		private NetNode m_devAddr = null;
		private LorvaliaMessageInfo m_msgInfo = null;
		private CSScheduler m_sched = null;
		/// <summary>
		/// Pending reconnect job; non-null only while a retry is scheduled, so Dispose knows to
		/// cancel it.
		/// </summary>
		private CSScheduleArgs m_schedArgs = null;
		private string m_strUserName = null;
		private string m_strPassword = null;
		/// <summary>
		/// Event tags handed to every new control connection.
		/// </summary>
		readonly protected RCP_MESS_TAG[] SOURCE_EVENTS = new RCP_MESS_TAG[] { RCP_MESS_TAG.TIMEOUT_WARNING };
		readonly protected int CONTROL_RECONNECT_TIME_MS = 2000;
		private RTPDataHeader m_rtpHeader = new RTPDataHeader();
		/// <summary>
		/// Per-chunk overhead counted against the 65535-byte chunk limit in ImplSendMedia.
		/// </summary>
		static readonly protected int TPKTRTP_HEADER_LEN = 16;

		#endregion Fields

		#region Constructors

		internal LorvaliaAudioSink(CSScheduler sched, NetNode mediaAddress, string strProtocol, string strCodec, NetNode dest, string strTarget, string strUsername, string strPassword)
			:base(strTarget)
		{
			LorvaliaMessConnectPrimReq reqConnect = new LorvaliaMessConnectPrimReq();
			RcpMediaDesc mdesc = new RcpMediaDesc();
			mdesc.Method = RCP_METHOD.PUT;
			mdesc.MediaType = RCP_MEDIA.AUDIO;
			mdesc.ReverseLogin = 0;
			m_strProtocol = strProtocol;
			m_strCodec = strCodec;
			m_msgInfo = new LorvaliaMessageInfo(strTarget);
			m_strUserName = strUsername;
			m_strPassword = strPassword;
			m_sched = sched;
			m_devAddr = dest;
			// We only need to support TCP at the moment
			switch (strProtocol.ToLower())
			{
				case "tcp":
					mdesc.Protocol = RCP_MEP.RTP_TCP;
                    // Sets the port on the caller's mediaAddress; the TCP data connection later
                    // connects to this address and port.
                    mediaAddress.Port = LorvaliaAccess.RCPHTTP; // Fixed port for RTP/TCP
					break;
				case "udp":
					mdesc.Protocol = RCP_MEP.RTP_UDP;
					break;
				default:
					mdesc.Protocol = RCP_MEP.RTP_TCP;
                    mediaAddress.Port = LorvaliaAccess.RCPHTTP; // Fixed port for RTP/TCP
					break;
			}
			mdesc.Flags = 0;
			mdesc.MTAPort = (ushort)mediaAddress.Port;
			mdesc.MTAAddress = IPAddress.Any;
			mdesc.Line = 1;
			// We will always connect both sides fully

			mdesc.MCTAPort = (ushort)(mediaAddress.Port + 1);
			mdesc.MCTAAddress = IPAddress.Any;

			// Every codec string currently maps to G711, and m_rcpAudioCodec is taken from this
			// request, not from the reply.
			switch (strCodec)
			{
				case "g711":
					mdesc.Encoding = RCP_MEDIA_ENCODING.G711;
					break;
				default:
					mdesc.Encoding = RCP_MEDIA_ENCODING.G711;
					break;
			}

			reqConnect.MediaDescriptions = new RcpMediaDesc[] { mdesc };
			reqConnect.DestinationEndPoint = dest;

			try
			{
				// Actually create the connection
				CreateNewConnection();
				// Send the request to connect
				m_ctrlConn.SendMessage(reqConnect, true);
				// The reply is read from MessageResponse after the send; a null reply, a non-REPLY
				// action or a non-SUCCESS first media description aborts construction through the
				// catch below.
				LorvaliaMessConnectPrimReply replyConnect = (LorvaliaMessConnectPrimReply)reqConnect.MessageResponse;
				if (replyConnect == null || replyConnect.Action != RCP_ACTION.REPLY ||
					replyConnect.MediaDescriptions[0].Status != RCP_STATUS.SUCCESS)
					throw new InvalidOperationException("LorvaliaAudioSink::Constructor - Device did not grant the audio session");
				// For UDP the device chooses the port to send to, so the reply's MTAPort replaces
				// the requested one; for TCP the fixed port stays.
				if (mdesc.Protocol == RCP_MEP.RTP_UDP)
				{
                    // We only care about the MTAPort for UDP/RTP sessions
                    mediaAddress.Port = replyConnect.MediaDescriptions[0].MTAPort;
				}
				m_nSessionID = replyConnect.SessionID;
				m_rcpAudioCodec = mdesc.Encoding;
				m_rcpMediaProtocol = mdesc.Protocol;
				m_destAddress = mediaAddress;

				// Create keepalive ready for send
				m_hbKeepalive = new LorvaliaConnectionKeepalive(m_ctrlConn, m_sched, dest, m_nSessionID);

				// SSRC must be nonzero, so values are drawn until a nonzero one appears; a second
				// generator seeded from the first then picks a random 16-bit start for the
				// sequence number, e.g. a draw of 0x12345678 masks to 0x5678.
				Random rand = new Random(DateTime.UtcNow.Second);
				do
				{
					m_rtpHeader.SSRC = (uint)rand.Next();
				} while (m_rtpHeader.SSRC == 0);
				rand = new Random(rand.Next());
				m_nSeqSend = (ushort)(rand.Next() & 0xFFFF);
				m_rtpHeader.Version = 2;
				m_medDesc = new MediaDescription(MediaMajorType.MMT_UNKNOWN, MediaMinorType.MMT_UNKNOWN, MediaFamilyType.MFT_LORVALIA, ProfileType.PFL_NONE);

				IpConn conn = null;
				// Now that we have a connection, create the data connection
				switch (m_rcpMediaProtocol)
				{
					case RCP_MEP.RTP_UDP:
						conn = new UdpConn(m_nSessionID.ToString());
						break;
					case RCP_MEP.RTP_TCP:
						conn = new TcpConn(m_nSessionID.ToString());
						// Connect to the specified address and port
						((TcpConn)conn).Connect(m_destAddress);
						break;
					default:
						throw new FormatException("LorvaliaAudioSink::Constructor - Unknown Network Protocol");
				}
				// Create the message transport
				m_msgTransport = new MessageTransport(conn, typeof(LorvaliaMsg));
				m_msgTransport.TransportUser = this;
				// If message mode is TCP, transmit the GET method
				if (m_rcpMediaProtocol == RCP_MEP.RTP_TCP)
				{
					// Opens the media tunnel on the TCP data connection with the session ID in
					// hex, e.g. session 300 gives /media_tunnel/12C/02/00.
					string get = String.Format("GET /media_tunnel/{0}/02/00 HTTP 1.0\r\n\r\n", m_nSessionID.ToString("X"));
					byte[] getbytes = Encoding.ASCII.GetBytes(get);
					m_msgTransport.SendData(getbytes, 0, (uint)getbytes.Length);
				}

				// The keepalive starts only after the data path is ready, so a failure before this
				// point leaves it unstarted when Dispose runs.
				m_hbKeepalive.Start();
			}
			catch (Exception ex)
			{
				// Dispose releases whatever was created so far and, if a session ID was already
				// granted, asks the device to end that session before the exception is rethrown.
				Dispose();
				throw ex;
			}
		}

		#endregion Constructors

		#region Private Methods

		/// <summary>
		/// Sends a disconnect for the current session. It skips when the device address, control
		/// connection or session ID is missing, and only logs a send failure so disposal can
		/// continue.
		/// </summary>
		private void StopRCPAudioSession()
		{
			if (m_devAddr != null && m_ctrlConn != null && m_nSessionID != 0)
			{
				LOG.INFO_SDK("Telling device {0} sink {1} to terminate session {2}", m_devAddr, SinkName, m_nSessionID);
				LorvaliaMessDisconnectPrimReq req = new LorvaliaMessDisconnectPrimReq();
				req.SessionID = m_nSessionID;
				req.DestinationEndPoint = m_devAddr;
				try
				{
					m_ctrlConn.SendMessage(req, false);
				}
				catch (Exception ex)
				{
					LOG.WARN_SDK("Failed to stop rcp+ session for audio sink {0} {1}", SinkName, ex);
				}
			}
		}

		// Start the keepalive heartbeat
		private void StartConnectionKeepalive()
		{
			// Needs a live control connection and a granted session; otherwise any old keepalive
			// is discarded, and the throw makes OnControlReconnect schedule another try.
			if (m_ctrlConn != null && m_nSessionID != 0)
			{
				LOG.INFO_SDK("Creating keepalive session for sink {0} with session ID {1}", SinkName, m_nSessionID);
				m_hbKeepalive = new LorvaliaConnectionKeepalive(m_ctrlConn, m_sched, m_devAddr, m_nSessionID);
				m_hbKeepalive.Start();
			}
			else
			{
				if (m_hbKeepalive != null)
				{
					m_hbKeepalive.Dispose();
					m_hbKeepalive = null;
				}
				throw new ArgumentException("Cannot start connection keepalive without valid connection and session ID for " + SinkName);
			}
		}

		// Create a new tcp connection to the device
		private void CreateNewConnection()
		{
			LOG.INFO_SDK("Creating new connection for audio sink {0} with session ID {1}", SinkName, m_nSessionID);
			// The old connection is nulled in finally, so a throwing Dispose still leaves the
			// field clear for the replacement.
			if (m_ctrlConn != null)
			{
				try
				{
					m_ctrlConn.Dispose();
				}
				finally
				{
					m_ctrlConn = null;
				}
			}
			// Create a new tcp connection to the device control port and make a connection request
			m_ctrlConn = new LorvaliaTcpConnection(m_devAddr, null, m_msgInfo,
				SOURCE_EVENTS, m_strUserName, m_strPassword);
			// Attach an event handler to the connection
			m_ctrlConn.ConnectionLost += new EventHandler(OnControlConnectionLost);
		}

		/// <summary>
		/// Runs when the control connection raises ConnectionLost; after disposal or with no
		/// session it only logs.
		/// </summary>
		private void OnControlConnectionLost(object sender, EventArgs e)
		{
			LOG.INFO_SDK("Sink {0} with session ID {1} has lost its control connection!", SinkName, m_nSessionID);
			lock (SyncRoot)
			{
				// Attempt to reconnect after 2 seconds, if we aren't disposed
				if (!IsDisposed && m_nSessionID != 0)
				{
					LOG.INFO_SDK("Sink {0} with session ID {1} has lost its control connection! Retry in {2} ms", SinkName, m_nSessionID, CONTROL_RECONNECT_TIME_MS);
					try
					{
						AccRouter.GetInstance().SendEvent("devcommslost", SinkName, this);
					}
					catch (Exception ex)
					{
						LOG.ERROR("Unable to send comms lost event", ex);
					}
					// The keepalive is bound to the lost connection, so it is dropped here and
					// rebuilt by StartConnectionKeepalive after reconnecting.
					if (m_hbKeepalive != null)
					{
						try
						{
							m_hbKeepalive.Dispose();
						}
						finally
						{
							m_hbKeepalive = null;
						}
					}
					// The reconnect is deferred by CONTROL_RECONNECT_TIME_MS through the scheduler
					// rather than attempted inside this event handler.
					m_schedArgs = m_sched.Schedule(DateTime.UtcNow.AddMilliseconds(CONTROL_RECONNECT_TIME_MS),
					    new CSScheduleCallback(OnControlReconnect), this);
				}
			}
			LOG.INFO_SDK("OnControlConnectionLost complete for audio sink {0} with session ID {1}", SinkName, m_nSessionID);
		}

		// Attempt to reconnect to the device control connection
		private void OnControlReconnect(CSScheduleArgs schedArgs)
		{
			lock (SyncRoot)
			{
				// A reconnect scheduled before disposal can still fire, so this check keeps it
				// from reopening connections.
				if (IsDisposed)
					return;
				try
				{
					CreateNewConnection();
					StartConnectionKeepalive();
					m_schedArgs = null;
				}
				catch
				{
					// Any failure reschedules the same callback, so retries repeat until one
					// succeeds or Dispose cancels the pending job; m_sched is null once Dispose
					// has cancelled a job.
					if (m_sched != null)
					{
						m_schedArgs = m_sched.Schedule(DateTime.UtcNow.AddMilliseconds(CONTROL_RECONNECT_TIME_MS),
						    new CSScheduleCallback(OnControlReconnect), this);
					}
					return;
				}
				try
				{
					// The restored event is sent only after both the connection and the keepalive
					// were created.
					AccRouter.GetInstance().SendEvent("devcommsrestored", SinkName, this);
				}
				catch (Exception ex)
				{
					LOG.ERROR("Unable to send comms restored event", ex);
				}
			}
		}

		#endregion Private Methods

		#region Properties

		public uint SessionID
		{
			get
			{
				return m_nSessionID;
			}
		}

		#endregion Properties

		#region BaseMedSink Implementation

		/// <summary>
		/// Accepts only descriptions with major type MMT_AUDIO and minor type MMT_AUDIO_G711_ULAW.
		/// </summary>
		protected override bool ImplCanHandle(MediaDescription desc)
		{
			// We only want to handle audio 
			return (desc.MajorType == MediaMajorType.MMT_AUDIO && desc.MinorType == MediaMinorType.MMT_AUDIO_G711_ULAW);
		}

		protected override void ImplControlSink(MediaSnkCtrl ctrl, object data)
		{
			// We don't perform any 
			return;
		}

		protected override void ImplSendMedia(MediaPacket mPacket)
		{
			if (IsDisposed)
				return;
			// Keeps the low 32 bits of the packet timestamp for the RTP header.
			m_rtpHeader.TimeStamp = (uint)(mPacket.ProfileInformation.Timestamp & 0xFFFFFFFF);
			// Minor types other than these three leave PayLoadType at the value set by the
			// previous packet.
			switch (mPacket.ProfileInformation.Description.MinorType)
			{
				case MediaMinorType.MMT_AUDIO_G711_ULAW:
					m_rtpHeader.PayLoadType = 0;
					break;
				case MediaMinorType.MMT_AUDIO_G711_ALAW:
					m_rtpHeader.PayLoadType = 8;
					break;
				case MediaMinorType.MMT_AUDIO_PCM16:
					m_rtpHeader.PayLoadType = 15;
					break;
			}
			switch (m_rcpMediaProtocol)
			{
				case RCP_MEP.RTP_TCP:
					// Need to send a TPKT wrapper, send the data, then update the payload offset
					uint nTotal = mPacket.PayLoadLength;
					uint nSent = 0;
					uint nToSend = 0;
					do
					{
						// The sequence number advances by one per chunk; at 65535 the subtraction
						// of 65534 gives 1, so the counter runs 65534, 65535, 1, 2.
						m_rtpHeader.SequenceNumber = (m_nSeqSend + 1 <= 65535) ? ++m_nSeqSend : m_nSeqSend -= (65535 - 1);
						// Each chunk is at most 65535 bytes including TPKTRTP_HEADER_LEN. For
						// example, a 70000-byte payload goes as a 65535-byte chunk carrying 65519
						// bytes, then a 4497-byte chunk carrying the remaining 4481. A zero-length
						// payload still sends one header-only chunk.
						if (nTotal > (65535 - TPKTRTP_HEADER_LEN))
						{
							nToSend = 65535;
							nTotal -= (uint)(65535 - TPKTRTP_HEADER_LEN);
						}
						else
						{
							nToSend = (nTotal + (uint)TPKTRTP_HEADER_LEN);
							nTotal = 0;
						}
						// Adding nSent to PayloadOffset moves past data already sent, so each
						// chunk takes the next slice of MediaData.
						TPKTMediaPacket pkt = new TPKTMediaPacket(m_rtpHeader.Serialise(null), 0, m_rtpHeader.MessageLength,
						                                          mPacket.MediaData, (int)(mPacket.PayloadOffset + nSent), (int)(nToSend - TPKTRTP_HEADER_LEN));
						m_msgTransport.SendMessage(pkt, true);
						nSent += (uint)(nToSend - TPKTRTP_HEADER_LEN);
					} while (nTotal > 0);
					break;
				case RCP_MEP.RTP_UDP:
					// UDP sends the whole payload in one datagram: the header is serialised into a
					// new buffer sized for it, the payload is copied after it, and the buffer goes
					// to m_destAddress.
					m_rtpHeader.SequenceNumber = (m_nSeqSend + 1 <= 65535) ? ++m_nSeqSend : m_nSeqSend -= (65535 - 1);
					MediaPacket pck = new MediaPacket(mPacket.ProfileInformation, mPacket.PayLoadLength, (uint)m_rtpHeader.MessageLength);
					pck.Type = mPacket.Type;
					pck.MediaData = m_rtpHeader.Serialise(pck.MediaData);
					Array.Copy(mPacket.MediaData, mPacket.PayloadOffset, pck.MediaData, pck.PayloadOffset, mPacket.PayLoadLength);
					m_msgTransport.SendData(pck.MediaData, 0, (uint)pck.MediaData.Length, m_destAddress);
					break;
			}
		}

		protected override void Dispose(bool disposing)
		{
			lock (SyncRoot)
			{
				try
				{
					if (IsDisposed)
						return;
					// Cancelling first keeps a pending reconnect from running during teardown;
					// m_sched is nulled only on this path.
					if (m_schedArgs != null)
					{
						m_sched.Cancel(m_schedArgs);
						m_sched = null;
						m_schedArgs = null;
					}
					if (m_msgTransport != null)
					{
						try
						{
							m_msgTransport.Dispose();
						}
						finally
						{
							m_msgTransport = null;
						}
					}
					if (m_hbKeepalive != null)
					{
						try
						{
							m_hbKeepalive.Dispose();
						}
						finally
						{
							m_hbKeepalive = null;
						}
					}
					// The disconnect needs m_ctrlConn and m_nSessionID, so it runs before the
					// control connection is disposed and the session ID is cleared.
					try
					{
						StopRCPAudioSession();
					}
					catch
					{
					}
					if (m_ctrlConn != null)
					{
						try
						{
							LOG.INFO_SDK("Closing control connection to audio sink {0} Session ID {1}", SinkName, m_nSessionID);
							m_ctrlConn.Dispose();
						}
						finally
						{
							m_ctrlConn = null;
						}
					}
					m_devAddr = null;
					m_nSessionID = 0;
					m_rtpHeader = null;
				}
				finally
				{
					// base.Dispose runs even if a step above throws, and also after the early
					// return for a sink that is already disposed.
					base.Dispose(disposing);
				}
			}
		}

		#endregion BaseMedSink Implementation

		#region ITransportUser Implementation

		public void OnTransportEvent(MessageTransport msgTransport, Galvoza.Core.Messaging.TransportEvent evTransport)
		{
			// Ignore all the events, if we lose our connection then we will get
			// the event from the control connection itself
		}

		public void OnTransportMessage(MessageTransport msgTransport, IMessage msg)
		{
			// Ignore all messages
			// Don't care about anything
			// The only connection we care about is the control connection
		}

		/// <summary>
		/// Gives the data transport a LorvaliaMsg to parse each incoming message into, even though
		/// received messages are discarded.
		/// </summary>
		public IMessage CreateMessage()
		{
			return new LorvaliaMsg();
		}

		#endregion ITransportUser Implementation
	}
}

#endregion Galvoza.Lorvalia
