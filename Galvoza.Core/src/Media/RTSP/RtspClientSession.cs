/*
 * Acts as an RTSP client over one TCP control connection: the constructor sends OPTIONS and
 * DESCRIBE and builds one ClientMediaSession per SDP audio, video or data section, and Start sends
 * SETUP per stream and then PLAY. Requests wait on a MsgRspHandler parked under their CSeq;
 * OnClientMessage, called from transport delivery, applies replies to session state before
 * completing the handler, answers server SET_PARAMETER notices, and routes interleaved media to
 * streams by channel. RTP ports come from a process-wide bitmap, and a thread-pool wait sends
 * keepalives when no request has gone out for the refresh interval.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Galvoza.Core.Access;
using Galvoza.Core.DataConn;
using Galvoza.Core.Logging;
using Galvoza.Core.Media.RTP;
using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;
using System.Runtime.CompilerServices;

namespace Galvoza.Core.Media.RTSP
{
	/// <summary>
	/// Implementation of the RTSP client message processor.
	/// This implements the required RTSP interface to manage RTSP sessions.
	/// This implements the core RTSP protocol, but is abstracted via the MediaSource interface.
	/// The IMediaSource interface allows management of RTSP streams without any RTSP intervention needed.
	/// </summary>
	[CLSCompliant(true)]
	public class RtspClientSession : BaseMedSrc, ITransportUser, IMediaContainer, IDisposable, IMediaSource, IMediaSourceControl
	{
		public const int DEF_CONNECTION_TIMEOUT_MS = 45000;

		/// <summary>
		/// Index of the last slot handed out by ChooseRTPBasePort, shared by every session in the
		/// process; -1 means no slot has been picked yet, so the first call seeds it randomly.
		/// </summary>
		private static int sg_nPortAllocPrev = -1;
		/// <summary>
		/// Allocation bitmap for RTP port slots: 16 words of 32 bits give 512 slots, one per
		/// even/odd port pair from 20000 to 21023. Slot n sits in word n &gt;&gt; 5, bit n &amp;
		/// 31, so slot 37 is word 1, bit 5.
		/// </summary>
		private static uint[] sg_awPortAllocs = new uint[16];
		/// <summary>
		/// Guards both static fields above; ChooseRTPBasePort and DeallocatePort take it, so
		/// allocation and release from different sessions do not interleave.
		/// </summary>
		private static readonly object sg_portAllocLock = new object();

		/// <summary>
		/// Template for a media stream ID: {0} is the transport name (TCP, UDP or multicast), {1}
		/// the endpoint string given to the constructor and {2} the source type;
		/// ProcessDescriptionResponse appends a suffix such as /video0.
		/// </summary>
		private readonly string BASE_STREAM_TARGET = "/mediastream/RTSP/{0}/{1}/{2}/source";
		/// <summary>
		/// Three-byte start code that ExtractH264FormatParams writes before each parameter set that
		/// does not already begin with one.
		/// </summary>
		private byte[] START_SEQ = {0x00, 0x00, 0x01};

		/// <summary>
		/// Media streams keyed by their control URI path, for example /cam1/track1; it is read by
		/// key and by index, and readers that iterate copy its values out under SyncRoot first.
		/// </summary>
		private Hashlist m_medSrcs = new Hashlist();
		/// <summary>
		/// This list and m_aNames are appended in step with m_medSrcs by AddMediaSources and
		/// exposed through IMediaContainer as arrays.
		/// </summary>
		private ArrayList m_aMedDesc = ArrayList.Synchronized(new ArrayList());
		private ArrayList m_aNames = ArrayList.Synchronized(new ArrayList());

		/// <summary>
		/// Capability flags: the constructor adds parameter and generic-control support,
		/// AddMediaSources ORs in each stream's flags and ProcessDescriptionResponse ORs in those
		/// announced or inferred from the SDP.
		/// </summary>
		private MedSrcCaps m_SrcCaps = 0;
		/// <summary>
		/// Cleared while a teardown, or (when m_fFlush is set) a pause, speed or seek request, is
		/// outstanding; OnClientMessage drops interleaved media while it is false. Volatile because
		/// the delivery thread reads it while a caller thread writes it.
		/// </summary>
		private volatile bool m_fValid = true;

		private object m_objSessionLock = new Object();
		/// <summary>
		/// Next interleaved channel number to hand out in NegotiateMediaParams; it only grows for
		/// the life of the session.
		/// </summary>
		private int m_nPortPair = 0;
		private SessionDescription m_sessionDesc = null;
		/// <summary>
		/// Sequence number of the last interleaved packet; while it is 0 the next packet is treated
		/// as the first one seen.
		/// </summary>
		private int m_nLastSequnce = 0;
		private MessageTransport m_msgTransport = null;
		private string m_SessionID = null;
		/// <summary>
		/// Handlers waiting for replies, keyed by the request's CSeq; entries are added before the
		/// send and removed when the reply arrives, on send failure, on timeout, or on dispose.
		/// </summary>
		private Hashtable m_PendingRequests = Hashtable.Synchronized(new Hashtable());
		/// <summary>
		/// Set only for MFT_RENSAVAN_RECORD MPEG-4 streams; when true, pause, speed and seek
		/// requests also discard incoming media until their reply.
		/// </summary>
		private bool m_fFlush = false;
		/// <summary>
		/// Method names from the OPTIONS reply's Public header; empty until that reply is
		/// processed, so PAUSE and SET_PARAMETER calls throw and GET_PARAMETER calls return null
		/// before then.
		/// </summary>
		private ArrayList m_arrSupportedCmds = ArrayList.Synchronized(new ArrayList());
		/// <summary>
		/// Remaining endtime checks TotalLength may make before it stops polling or treats an
		/// active recording as complete; reset to RETRY_COUNT whenever the end time changes.
		/// </summary>
		private int m_nRetryCount = RETRY_COUNT;
		
		/// <summary>
		/// RTSP state: INIT until a SETUP reply, READY after it, PLAY after a PLAY reply, PAUSED
		/// after a PAUSE reply, and back to INIT on teardown or a stop notice. Read and written
		/// under m_objSessionLock.
		/// </summary>
		private RtspSessionState m_SessionState = RtspSessionState.INIT;

		private string m_strName = null;
		private ConnectionProtocol m_transport;
		private string m_strRequestURI = null;
		/// <summary>
		/// Request URI without its query string, set while the DESCRIBE reply is processed and used
		/// to resolve relative control URLs.
		/// </summary>
		private string m_strBaseControlURI = null;
		private IPEndPoint m_localEndPoint = null;
		private IPEndPoint m_remoteEndPoint = null;
		/// <summary>
		/// Endpoint string exactly as passed in, used inside media stream IDs.
		/// </summary>
		private string m_strEndPoint = null;
		/// <summary>
		/// Callback given as wcNoSinks, invoked at most once by RemoveClientSession after disposal.
		/// </summary>
		private WaitCallback wcDisposed = null;
		/// <summary>
		/// Source ID string that selects per-source behaviour: media family fallback, early Basic
		/// authorisation, keepalive kind and interval, and UDP side channels.
		/// </summary>
		private string m_strSourceID = null;
		/// <summary>
		/// Selects the MPEG-4 field-mode minor type in ExtractMPEG4FormatParams.
		/// </summary>
		private bool m_fieldMode = false;

		#region Access
		private string m_strAccessTarget = null;
		public string AccessTarget
		{
			get
			{
				return (m_strAccessTarget);
			}
		}
		/// <summary>
		/// Starts as a complete recording; ProcessDescriptionResponse sets it from the SDP range
		/// (end present gives complete recording, otherwise live) and TotalLength may move it
		/// between complete and active recording.
		/// </summary>
		private MediaSourceType m_mediaSourceType = MediaSourceType.MST_COMPLETE_RECORDING;
		public MediaSourceType SessionSourceType
		{
			get
			{
				return (m_mediaSourceType);
			}
		}
		#endregion

		/// <summary>
		/// Names accepted by GetParameter and SetParameter and listed by ListParameters;
		/// ProcessDescriptionResponse adds absStartPositionUTC when a stream carries
		/// mediastarttime.
		/// </summary>
		private ArrayList m_arrParameters = ArrayList.Synchronized(new ArrayList());
		/// <summary>
		/// Names returned by ListControls; Control acts on these four.
		/// </summary>
		private ArrayList m_arrControls = ArrayList.Synchronized(new ArrayList());

		/// <summary>
		/// Digest is chosen once a WWW-Authenticate header mentions Digest, otherwise Basic is
		/// used. realm, nonce, opaque and m_authUri come from that header, and m_strAuthorization
		/// holds the header value last generated.
		/// </summary>
		private bool m_fDigest = false;
		private string m_username = null;
		private string m_password = null;
		private string m_realm = null;
		private string m_nonce = null;
		private string m_opaque = null;
		private string m_authUri = null;
		private string m_strAuthorization = null;

		/// <summary>
		/// Builds a full media session: it connects, sends OPTIONS and DESCRIBE, and fails unless
		/// the SDP yields at least one audio, video or data stream. Each failure disposes what was
		/// built, which tears down and queues the no-sinks callback, before throwing
		/// InvalidOperationException. SETUP and PLAY are not sent here; they wait for Start.
		/// </summary>
		public RtspClientSession(ConnectionProtocol protocol, string strEndPoint, string strRequestURI, string sourceName,
			string strAccessTarget, WaitCallback wcNoSinks, string username, string password, string strSrcID, bool fieldMode) : base(sourceName)
		{
			// The check runs after the base constructor has already been given the name.
			if (sourceName == null)
			{
				throw (new ArgumentNullException());
			}

			// Passes this object to the base as its control interface, since it implements
			// IMediaSourceControl itself.
			SetControlInterface(this);
			m_strAuthorization = null;
			m_username = username;
			m_password = password;
			m_fDigest = false;

			m_strSourceID = strSrcID;
			m_fieldMode = fieldMode;
			wcDisposed = wcNoSinks;
			m_strAccessTarget = strAccessTarget;
			m_strName = "Galvoza RTSP Client (" + AssemblyVersion.Version.ToString() + ")";
			m_strRequestURI = strRequestURI;
			m_strEndPoint = strEndPoint;
			m_remoteEndPoint = new NetNode(strEndPoint);
			m_transport = protocol;
			// With these two flags GetParameter and SetParameter pass their capability check
			// before the SDP adds anything.
			m_SrcCaps |= MedSrcCaps.CAN_USE_PARAMETERS | MedSrcCaps.CAN_USE_GENERIC_CONTROL;
			//set some default parameters that we support (usually this is oerridden when the describe message is returned)
			m_arrParameters.Add("iframe");
			m_arrParameters.Add("endtime");
			m_arrParameters.Add("speed");
			//set some default controls that we support
			m_arrControls.Add("playSkipOneFrameFW");
			m_arrControls.Add("playSkipOneIFrameBW");
			m_arrControls.Add("sourceRealTimestamp");
			m_arrControls.Add("ptzRawData");
			//Initiate the connection
			try
			{
				// Any connection error is replaced by InvalidOperationException after Dispose; the
				// original exception is not kept.
				ConnectToServer();
			}
			catch
			{
				Dispose();
				throw (new InvalidOperationException(
					String.Format("RtspClientSession Construction - Cannot connect to remote server {0}", strEndPoint)));
			}

			// For this source ID with a non-empty user name or password, a Basic header is made
			// before OPTIONS so the first request already carries credentials;
			// GenerateAuthorisation reuses a Basic value instead of rebuilding it.
			if (m_strSourceID == "dechmontsrc")
			{
				if (m_username != "" || m_password != "")
				{
					m_fDigest = false;
					GenerateAuthorisation("Basic");
				}
			}

			// OPTIONS fills m_arrSupportedCmds through ProcessOptionsRequest; a 401 gets one retry
			// with credentials.
			if (!QueryServerOptions())
			{
				// Every failure path after connecting switches the transport off before Dispose.
				m_msgTransport.IsEnabled = false;
				Dispose();
				throw (new InvalidOperationException(
				"RtspClientSession Construction - Cannot obtain server capabilities!"));
			}
			// The DESCRIBE reply is handled by ProcessDescriptionResponse, which sets
			// m_sessionDesc and fills m_medSrcs; the check below catches an SDP with no usable
			// media or a reply that was never parsed.
			if (!QueryMediaInformation())
			{
				m_msgTransport.IsEnabled = false;
				Dispose();
				throw (new InvalidOperationException(
				"RtspClientSession Construction - Failed to retrieve media description!"));
			}
			if ((m_sessionDesc == null) || (m_medSrcs.Count == 0))
			{
				m_msgTransport.IsEnabled = false;
				Dispose();
				throw (new InvalidOperationException(
				"RtspClientSession Construction - Failed to retrieve media description!"));
			}
		}

		#region refreshHandle
		/// <summary>
		/// Keepalive wait registration and the event it waits on; both are created by
		/// CreateKeepaliveTimer and released by TeardownSession under m_refreshLock.
		/// </summary>
		System.Threading.RegisteredWaitHandle m_refreshHandle = null;
		System.Threading.AutoResetEvent m_refreshEvent = null;
		/// <summary>
		/// Milliseconds without an outgoing request before RefreshSession sends a keepalive. A
		/// SETUP Session timeout replaces it with 750 ms per second of timeout, and
		/// ProcessPlayResponse sets per-source values before creating the timer.
		/// </summary>
		int m_refreshTime = 45000;

		private object m_refreshLock = new Object();
		#endregion

		//a Non mediastream client connection, allows us to control a server without
		//using new accessdomain mediasources
		public RtspClientSession(ConnectionProtocol protocol, string strEndPoint, string strRequestURI, string sourceName,
			string strAccessTarget, string username, string password) : base(sourceName)
		{
			// Only connects: no OPTIONS or DESCRIBE is sent, so there are no media streams,
			// capability flags, default parameters or supported commands; SetRemoteParam and
			// PausePlay throw and GetParameter returns null on this object.
			SetControlInterface(this);
			m_strAuthorization = null;
			m_username = username;
			m_password = password;
			m_fDigest = false;
			m_strAccessTarget = strAccessTarget;
			m_strName = "Galvoza RTSP Client (" + AssemblyVersion.Version.ToString() + ")";
			m_strRequestURI = strRequestURI;
			m_strEndPoint = strEndPoint;
			m_remoteEndPoint = new NetNode(strEndPoint);
			m_transport = protocol;
			//Initiate the connection
			try
			{
				ConnectToServer();
			}
			catch
			{
				Dispose();
				throw (new InvalidOperationException(
					String.Format("RtspClientSession Construction - Cannot connect to remote server {0}", strEndPoint)));
			}
		}


		internal MessageTransport RtspMessageTransport
		{
			get
			{
				return (m_msgTransport);
			}
		}

		#region Session info
		/// <summary>
		/// Valid only after ConnectToServer has set m_localEndPoint.
		/// </summary>
		internal IPAddress LocalInteface
		{
			get
			{
				return (m_localEndPoint.Address);
			}
		}

		internal IPEndPoint RemoteEndPoint
		{
			get
			{
				return (m_remoteEndPoint);
			}
		}

		internal object SessionID
		{
			get
			{
				return (m_SessionID);
			}
		}

		internal string RequestURI
		{
			get
			{
				return (m_strRequestURI);
			}
		}

		internal MedSrcCaps SourceCapabilities
		{
			get
			{
				return (m_SrcCaps);
			}
			set
			{
				m_SrcCaps = value;
			}
		}

		#endregion

		/// <summary>
		/// Waits up to 8000 ms for the reply.
		/// </summary>
		private bool SendControlMessage(WebMessage ctrlMsg, MsgRspHandler rspHandler)
		{
			return (SendControlMessage(ctrlMsg, rspHandler, 8000));
		}

		/// <summary>
		/// Sends a request and, if a handler is given, blocks until its reply or nTimeout ms pass.
		/// The handler is registered under the CSeq before sending so a reply arriving at once
		/// still finds it. Returns false only on timeout; with a null handler it returns true right
		/// after sending. The reply itself is read from rspHandler.ResponseMessage, filled in by
		/// OnClientMessage.
		/// </summary>
		private bool SendControlMessage(WebMessage ctrlMsg, MsgRspHandler rspHandler, int nTimeout)
		{
			if (rspHandler != null)
			{
				rspHandler.RequestMessage = ctrlMsg;
				m_PendingRequests.Add(ctrlMsg.CSequence, rspHandler);
			}
			try
			{
				SendMessage(ctrlMsg, true);
			}
			catch (Exception e)
			{
				// A send failure unregisters the handler so m_PendingRequests does not keep it.
				m_PendingRequests.Remove(ctrlMsg.CSequence);
				throw (e);
			}
			// On timeout the entry is removed, so a late reply finds no handler and is dropped by
			// OnClientMessage.
			if ((rspHandler != null) && (!MsgRspHandler.WaitForResponse(rspHandler, false, nTimeout)))
			{
				m_PendingRequests.Remove(ctrlMsg.CSequence);
				return (false);
			}
			return (true);
		}

		/// <summary>
		/// Passed to every ClientMediaSession as its detach callback: once no stream has a sink
		/// left, the whole RTSP session is disposed. Streams are copied out under the lock and then
		/// polled without it; one stream with sinks ends the check, and errors reading SinkCount
		/// are ignored.
		/// </summary>
		private void SinkDetached(object objState)
		{
			ClientMediaSession[] aSrcs = null;

			lock (m_medSrcs.SyncRoot)
			{
				if (m_medSrcs.Count == 0)
				{
					return;
				}
				aSrcs = new ClientMediaSession[m_medSrcs.Count];
				m_medSrcs.Values.CopyTo(aSrcs, 0);
			}
			try
			{
				for (int n = 0; n < aSrcs.Length; n++)
				{
					IMediaSource src = aSrcs[n];
					try
					{
						if (src != null)
						{
							if (src.SinkCount > 0)
							{
								return;
							}
						}
					}
					catch
					{
					}
				}
			}
			catch
			{
			}
			Dispose();
		}

		/// <summary>
		/// The MessageTransport wraps the connection before Connect and is enabled only once
		/// connected and the local endpoint is recorded. NoDelay sends small RTSP requests without
		/// Nagle buffering.
		/// </summary>
		private void ConnectToServer()
		{
			TcpConn dataConn = new TcpConn(m_strRequestURI);
			dataConn.NoDelay = true;
			m_msgTransport = new MessageTransport(dataConn, this);
			dataConn.Connect(new NetNode(m_remoteEndPoint));
			m_localEndPoint = (IPEndPoint)dataConn.LocalAddr;
			m_msgTransport.IsEnabled = true;
		}

		//read in the data from the server to string
		private void GenerateAuthorisation(string strMethod, string strData)
		{
			m_realm = WebMessage.ExtractParamValue(strData, "realm", true);
			m_nonce = WebMessage.ExtractParamValue(strData, "nonce", true);
			m_opaque = WebMessage.ExtractParamValue(strData, "opaque", true);

			m_authUri = "rtsp://" + m_remoteEndPoint.ToString() + m_strRequestURI;
			// Any mention of Digest switches to Digest for the rest of the session; otherwise the
			// current mode, Basic by default, stays.
			if (strData.IndexOf("Digest") >= 0)
			{
				m_fDigest = true;
			}

			GenerateAuthorisation(strMethod);
		}

		//Create an autherized message a pass it back
		private void GenerateAuthorisation(string strMethod)
		{
			// Basic credentials do not change between requests, so once built they are reused; a
			// Digest value depends on the method and nonce and is rebuilt on every call. Callers
			// pass the method of the request they are about to send.
			if ((m_strAuthorization == null) || (m_fDigest))
			{
				m_strAuthorization = WebMessage.GenerateAuthorisation(
					m_fDigest ? WebAuthentication.AUTH_DIGEST : WebAuthentication.AUTH_BASIC,strMethod, m_realm, m_authUri, m_nonce, m_opaque, m_username, m_password);
			}
		}

		/// <summary>
		/// OPTIONS is sent with * as the request target. The stored header is added as it stands;
		/// on the 401 retry QueryServerOptions has just rebuilt it for OPTIONS.
		/// </summary>
		private WebMessage CreateOptionsMsg()
		{
			WebMessage msg = new WebMessage((uint)MethodType.MT_OPTIONS, 1, m_remoteEndPoint.ToString(),
				"*",
				WebMsgUrlType.RTSP.ToString(), WebMessage.RTSP_CHANNEL_ID);

			//add the media authorisation token
			if (m_strAuthorization != null)
			{
				msg.AddHeaderField(HeaderFieldType.HFT_AUTHORISATION, m_strAuthorization);
			}

			msg.AddHeaderField(HeaderFieldType.HFT_USERAGENT, m_strName);
			return (msg);
		}

		/// <summary>
		/// Sends OPTIONS and returns true on 200. On 401 it builds credentials from the
		/// WWW-Authenticate header and tries once more with a fresh handler and message; any other
		/// status, a timeout or a missing reply gives false.
		/// </summary>
		private bool QueryServerOptions()
		{
			MsgRspHandler rspHandler = new MsgRspHandler();

			try
			{
				WebMessage msgReq = CreateOptionsMsg();
				if (!SendControlMessage(msgReq, rspHandler))
				{
					return (false);
				}
				WebMessage rspMsg = rspHandler.ResponseMessage as WebMessage;

				if (rspMsg == null)
				{
					return (false);
				}
				MsgStatus msgStatus = (MsgStatus)rspMsg.StatusCode;
				switch (msgStatus)
				{
					case MsgStatus.SC_OK:
						return (true);
					case MsgStatus.SC_UNAUTHORISED:
						string strWebAuth = (string)rspMsg[HeaderFieldType.HFT_WWW_AUTHENTICATE];
						GenerateAuthorisation(msgReq.MethodName, strWebAuth);

						// The first handler is disposed and replaced so the retry waits on a
						// separate handler; the finally below disposes whichever handler is
						// current.
						rspHandler.Dispose();
						rspHandler = new MsgRspHandler();
						msgReq = CreateOptionsMsg();
						if (!SendControlMessage(msgReq, rspHandler))
						{
							return (false);
						}
						rspMsg = rspHandler.ResponseMessage as WebMessage;
						MsgStatus msgStatus2 = (MsgStatus)rspMsg.StatusCode;
						if (msgStatus2 == MsgStatus.SC_OK)
						{
							return (true);
						}
						return (false);
				}
			}
			finally
			{
				if (rspHandler != null)
				{
					rspHandler.Dispose();
				}
			}
			return (false);
		}

		/// <summary>
		/// Asks for the SDP of the request URI. Unlike OPTIONS, the header is rebuilt here, so a
		/// Digest value matches DESCRIBE.
		/// </summary>
		private WebMessage CreateDescribeMsg()
		{
			WebMessage msg = new WebMessage((uint)MethodType.MT_DESCRIBE, 1, m_remoteEndPoint.ToString(), m_strRequestURI,
				WebMsgUrlType.RTSP.ToString(), WebMessage.RTSP_CHANNEL_ID);

			msg.AddHeaderField(HeaderFieldType.HFT_ACCEPT, "application/sdp");

			if (m_strAuthorization != null)
			{
				GenerateAuthorisation(msg.MethodName);
				msg.AddHeaderField(HeaderFieldType.HFT_AUTHORISATION, m_strAuthorization);
			}
			msg.AddHeaderField(HeaderFieldType.HFT_USERAGENT, m_strName);
			return (msg);
		}

		/// <summary>
		/// Same one-retry-on-401 pattern as QueryServerOptions, for DESCRIBE. A 200 reply is parsed
		/// into streams by OnClientMessage before the handler is completed.
		/// </summary>
		private bool QueryMediaInformation()
		{
			MsgRspHandler rspHandler = new MsgRspHandler();
			try
			{
				WebMessage msgReq = CreateDescribeMsg();
				if (!SendControlMessage(msgReq, rspHandler))
				{
					return (false);
				}
				WebMessage rspMsg = rspHandler.ResponseMessage as WebMessage;

				if (rspMsg == null)
				{
					return (false);
				}
				MsgStatus msgStatus = (MsgStatus)rspMsg.StatusCode;
				switch (msgStatus)
				{
					case MsgStatus.SC_OK:
						return (true);
					case MsgStatus.SC_UNAUTHORISED:
						string strWebAuth = (string)rspMsg[HeaderFieldType.HFT_WWW_AUTHENTICATE];
						GenerateAuthorisation(msgReq.MethodName, strWebAuth);

						rspHandler.Dispose();
						rspHandler = new MsgRspHandler();
						msgReq = CreateDescribeMsg();
						if (!SendControlMessage(msgReq, rspHandler))
						{
							return (false);
						}
						rspMsg = rspHandler.ResponseMessage as WebMessage;
						MsgStatus msgStatus2 = (MsgStatus)rspMsg.StatusCode;
						if (msgStatus2 == MsgStatus.SC_OK)
						{
							return (true);
						}
						return (false);
				}
			}
			finally
			{
				if (rspHandler != null) { rspHandler.Dispose(); }
			}
			return (false);
		}

		/// <summary>
		/// Builds and sends SETUP for one stream. It picks an RTP port pair from the shared bitmap,
		/// writes the Transport header for the configured protocol and records the chosen ports or
		/// channels in cms.TransportParameters; ProcessSetupResponse later replaces those
		/// parameters and releases port slots the server's transport does not use. Returns true
		/// only on a 200 reply.
		/// </summary>
		private bool NegotiateMediaParams(ClientMediaSession cms)
		{
			MsgRspHandler rspHandler = new MsgRspHandler();
			try
			{
				cms.TransportParameters = new MediaTransportParams();
				// SETUP targets the stream's own control URI rather than the session URI.
				WebMessage msgReq = new WebMessage((uint)MethodType.MT_SETUP, 1, m_msgTransport.ProtocolConnection.RemoteAddr.ToString(),
					cms.MediaControlURI, WebMsgUrlType.RTSP.ToString(), WebMessage.RTSP_CHANNEL_ID);

				string strTransport = null;
				// nBasePort is an even port from 20000 upward and pp covers it and the next port,
				// for example 20010-20011.
				int nBasePort = ChooseRTPBasePort();
				PortPair pp = new PortPair((uint)nBasePort, (uint)(nBasePort + 1));
				cms.TransportParameters.MediaURI = cms.MediaControlURI;

				switch (m_transport)
				{
					case ConnectionProtocol.UDPM:
						strTransport = "RTP/AVP;multicast";
						//Check to see if the media already specified mcast transport parameters
						if ((cms.MediaParams.MediaConnectionInfo != null)
							&& (cms.MediaParams.MediaConnectionInfo.IsMulticast))
						{
							// An SDP connection line with a multicast address overrides both the
							// address and the chosen port pair with the media's own.
							cms.TransportParameters.DestinationAddress = cms.MediaParams.MediaConnectionInfo.Address;
							pp = new PortPair(cms.MediaParams.BasePort, (uint)(cms.MediaParams.BasePort + 1));
						}

						IPAddress addrMcast = null;
						// Address preference: the per-media multicast address, then a multicast
						// session-level connection address, then a random one.
						if (cms.TransportParameters.DestinationAddress != null)
						{
							addrMcast = IPAddress.Parse(cms.TransportParameters.DestinationAddress);
						}
						else if ((m_sessionDesc != null) && (m_sessionDesc.SessionConnect != null)
							&& (m_sessionDesc.SessionConnect.Address != null) &&
							(m_sessionDesc.SessionConnect.IsMulticast))
						{
							addrMcast = IPAddress.Parse(m_sessionDesc.SessionConnect.Address);
						}
						else
						{
							uint nIP = RtspUtils.GetRandomMcastAddress();
							// Reverses the four bytes: IPAddress(long) takes the first octet from
							// the lowest byte, so the value's high byte becomes the first octet.
							// For example 0xE0010203 becomes 0x030201E0, which prints as
							// 224.1.2.3.
							nIP = ((nIP >> 24) & 0xff) | ((nIP >> 8) & 0xff00) |
								((nIP << 8) & 0xff0000) | ((nIP << 24) & 0xff000000);
							addrMcast = new IPAddress(nIP);
						}
						// Produces for example RTP/AVP;multicast;destination=A;port=20010-20011,
						// where A is the chosen address.
						strTransport += ";destination=" + addrMcast.ToString() +
							";port=" + pp.StartPort.ToString() + "-" + pp.EndPort.ToString();
						cms.TransportParameters.MulticastPorts = pp;
						cms.TransportParameters.Multicast = true;
						cms.TransportParameters.DestinationAddress = addrMcast.ToString();
						break;
					case ConnectionProtocol.UDP:
						// The post-increment inside the format call yields the pair, for example
						// client_port=20010-20011, and leaves nBasePort one higher.
						cms.TransportParameters.ClientPorts = pp;
						strTransport = String.Format(@"RTP/AVP;unicast;client_port={0}",
						nBasePort++.ToString() + "-" + nBasePort.ToString());
						break;
					default: //TCP
						// Each TCP stream takes the next two interleaved channels. The first
						// stream uses 0-1, the second 2-3. The port pair is kept so the SETUP answer
						// releases it.
						cms.TransportParameters.ClientPorts = pp;
						cms.TransportParameters.DataChannelID = (uint)m_nPortPair++;
						cms.TransportParameters.ControlChannelID = (uint)m_nPortPair++;
						strTransport = String.Format("RTP/AVP/TCP;interleaved={0}-{1}",
							cms.TransportParameters.DataChannelID,
							cms.TransportParameters.ControlChannelID);
						break;
					// Asks for a single client port and takes two channel numbers like the
					// interleaved case; no port pair is stored in the transport parameters here.
					case ConnectionProtocol.DEDICATED_TCP:
						cms.TransportParameters.DataChannelID = (uint)m_nPortPair++;
						cms.TransportParameters.ControlChannelID = (uint)m_nPortPair++;
						strTransport = String.Format(@"TCP;client_port={0}", nBasePort.ToString());
						break;
				}

				msgReq.AddHeaderField(HeaderFieldType.HFT_TRANSPORT, strTransport);
				// Before the first SETUP reply there is no session ID; later SETUPs carry the one
				// the server assigned.
				if (m_SessionID != null)
				{
					msgReq.AddHeaderField(HeaderFieldType.HFT_SESSION_ID, m_SessionID);
				}
				if (m_strAuthorization != null)
				{
					GenerateAuthorisation(msgReq.MethodName);
					msgReq.AddHeaderField(HeaderFieldType.HFT_AUTHORISATION, m_strAuthorization);
				}
				msgReq.AddHeaderField(HeaderFieldType.HFT_USERAGENT, m_strName);
				if (!SendControlMessage(msgReq, rspHandler))
				{
					return (false);
				}

				WebMessage msgRsp = rspHandler.ResponseMessage as WebMessage;

				MsgStatus msgStatus = (MsgStatus)msgRsp.StatusCode;
				if (msgStatus == MsgStatus.SC_OK)
				{
					return (true);
				}
 
				return (false);
			}
			finally
			{
				rspHandler.Dispose();
			}
		}

		/// <summary>
		/// Sends SETUP for every stream in turn, after copying the streams out under the lock. It
		/// returns false only when there are no streams.
		/// </summary>
		private bool NegotiateMediaTransport()
		{
			ClientMediaSession[] aSrcs = null;

			lock (m_medSrcs.SyncRoot)
			{
				if (m_medSrcs.Count == 0)
				{
					return (false);
				}
				aSrcs = new ClientMediaSession[m_medSrcs.Count];
				m_medSrcs.Values.CopyTo(aSrcs, 0);
			}
			for (int n = 0; n < aSrcs.Length; n++)
			{
				ClientMediaSession cms = aSrcs[n];
				NegotiateMediaParams(cms);
			}
			return (true);
		}

		/// <summary>
		/// Sends PAUSE for the whole session URI and throws if OPTIONS did not list PAUSE. When
		/// m_fFlush is set, incoming media is discarded until the reply arrives; m_fValid is
		/// restored in finally. The move to PAUSED is made by ProcessPauseResponse when the reply
		/// is delivered.
		/// </summary>
		private bool PausePlay()
		{
			MsgRspHandler rspHandler = new MsgRspHandler();

			if (!IsCommandSupported("PAUSE"))
			{
				throw (new InvalidOperationException("RtspClientSession: PAUSE operation is not supported by server"));
			}

			WebMessage msgReq = new WebMessage((uint)MethodType.MT_PAUSE, 1, m_remoteEndPoint.ToString(),
				m_strRequestURI, WebMsgUrlType.RTSP.ToString(), WebMessage.RTSP_CHANNEL_ID);
			msgReq.AddHeaderField(HeaderFieldType.HFT_SESSION_ID, m_SessionID);
			if (m_strAuthorization != null)
			{
				GenerateAuthorisation(msgReq.MethodName);
				msgReq.AddHeaderField(HeaderFieldType.HFT_AUTHORISATION, m_strAuthorization);
			}
			msgReq.AddHeaderField(HeaderFieldType.HFT_USERAGENT, m_strName);
			try
			{
				m_fValid = !m_fFlush;
				if (!SendControlMessage(msgReq, rspHandler))
				{
					return (false);
				}
				WebMessage rspMsg = rspHandler.ResponseMessage as WebMessage;
				MsgStatus msgStatus = (MsgStatus)rspMsg.StatusCode;
				if (msgStatus == MsgStatus.SC_OK)
				{
					return (true);
				}
				return (false);
			}
			finally
			{
				rspHandler.Dispose();
				m_fValid = true;
			}
		}

		/// <summary>
		/// Sends PLAY for the session URI with no Range or Speed, which starts playback after SETUP
		/// or resumes after PAUSE; ProcessPlayResponse moves the state to PLAY.
		/// </summary>
		private bool ResumePlay()
		{
			MsgRspHandler rspHandler = new MsgRspHandler();
			WebMessage msgReq = new WebMessage((uint)MethodType.MT_PLAY, 1, m_msgTransport.ProtocolConnection.RemoteAddr.ToString(),
				m_strRequestURI, WebMsgUrlType.RTSP.ToString(), WebMessage.RTSP_CHANNEL_ID);
			msgReq.AddHeaderField(HeaderFieldType.HFT_SESSION_ID, m_SessionID);
			if (m_strAuthorization != null)
			{
				GenerateAuthorisation(msgReq.MethodName);
				msgReq.AddHeaderField(HeaderFieldType.HFT_AUTHORISATION, m_strAuthorization);
			}
			msgReq.AddHeaderField(HeaderFieldType.HFT_USERAGENT, m_strName);
			try
			{
				if (!SendControlMessage(msgReq, rspHandler))
				{
					return (false);
				}
				WebMessage rspMsg = rspHandler.ResponseMessage as WebMessage;
				MsgStatus msgStatus = (MsgStatus)rspMsg.StatusCode;
				if (msgStatus == MsgStatus.SC_OK)
				{
					return (true);
				}
				return (false);
			}
			finally
			{
				rspHandler.Dispose();
			}
		}

		/// <summary>
		/// Sends PLAY with a Speed header, for example Speed: 2, unless the value already equals
		/// the first stream's speed. The streams take the speed the reply's Speed header reports,
		/// in ProcessPlayResponse.
		/// </summary>
		private bool ChangePlaySpeedParam(double multiplier)
		{
			MsgRspHandler rspHandler = new MsgRspHandler();

			if (multiplier == ((IMediaSourceControl)this).Speed)
			{
				return (true);
			}
			WebMessage msgReq = new WebMessage((uint)MethodType.MT_PLAY, 1, m_msgTransport.ProtocolConnection.RemoteAddr.ToString(),
				m_strRequestURI, WebMsgUrlType.RTSP.ToString(), WebMessage.RTSP_CHANNEL_ID);
			msgReq.AddHeaderField(HeaderFieldType.HFT_SESSION_ID, m_SessionID);
			msgReq.AddHeaderField(HeaderFieldType.HFT_SPEED, multiplier);
			if (m_strAuthorization != null)
			{
				GenerateAuthorisation(msgReq.MethodName);
				msgReq.AddHeaderField(HeaderFieldType.HFT_AUTHORISATION, m_strAuthorization);
			}
			msgReq.AddHeaderField(HeaderFieldType.HFT_USERAGENT, m_strName);

			try
			{
				m_fValid = !m_fFlush;
				if (!SendControlMessage(msgReq, rspHandler))
				{
					return (false);
				}
				WebMessage rspMsg = rspHandler.ResponseMessage as WebMessage;
				MsgStatus msgStatus = (MsgStatus)rspMsg.StatusCode;
				if (msgStatus == MsgStatus.SC_OK)
				{
					return (true);
				}
				return (false);
			}
			finally
			{
				rspHandler.Dispose();
				m_fValid = true;
			}
		}

		/// <summary>
		/// Seeks by sending PLAY with an npt Range from absPos. For 12.5 s the range is
		/// npt=12.50000-; for a complete recording the SDP end is appended, giving npt=12.50000-60
		/// when RangeEnd is 60. Invariant culture keeps the decimal point a dot. Reading
		/// TotalLength here can itself send GET_PARAMETER requests.
		/// </summary>
		private bool ChangePlayPosParam(TimeSpan absPos)
		{
			MsgRspHandler rspHandler = new MsgRspHandler();

			WebMessage msgReq = new WebMessage((uint)MethodType.MT_PLAY, 1, m_msgTransport.ProtocolConnection.RemoteAddr.ToString(),
				m_strRequestURI, WebMsgUrlType.RTSP.ToString(), WebMessage.RTSP_CHANNEL_ID);
			msgReq.AddHeaderField(HeaderFieldType.HFT_SESSION_ID, m_SessionID);
			TimeSpan total = ((IMediaSourceControl)this).TotalLength;
			string rangestring = "npt=" + absPos.TotalSeconds.ToString("f5", CultureInfo.InvariantCulture) + "-";
			if (m_mediaSourceType == MediaSourceType.MST_COMPLETE_RECORDING)
			{
				rangestring = rangestring + m_sessionDesc.SessionRange.RangeEnd;
			}
			msgReq.AddHeaderField(HeaderFieldType.HFT_RANGE, rangestring);

			if (m_strAuthorization != null)
			{
				GenerateAuthorisation(msgReq.MethodName);
				msgReq.AddHeaderField(HeaderFieldType.HFT_AUTHORISATION, m_strAuthorization);
			}
			msgReq.AddHeaderField(HeaderFieldType.HFT_USERAGENT, m_strName);

			try
			{
				m_fValid = !m_fFlush;
				if (!SendControlMessage(msgReq, rspHandler))
				{
					return (false);
				}
				WebMessage rspMsg = rspHandler.ResponseMessage as WebMessage;
				MsgStatus msgStatus = (MsgStatus)rspMsg.StatusCode;
				if (msgStatus == MsgStatus.SC_OK)
				{
					return (true);
				}
				return (false);
			}
			finally
			{
				rspHandler.Dispose();
				m_fValid = true;
			}
		}

		#region udpListener Code
		/// <summary>
		/// Side channels for the raldetorsrc source, created in ProcessPlayResponse and closed on
		/// dispose: a listener for the DEDICATED_TCP transport and a plain UDP connection
		/// otherwise.
		/// </summary>
		private Galvoza.Core.DataConn.UDPListener udpListener = null;
		private Galvoza.Core.DataConn.UdpConn udpConn = null;

		/// <summary>
		/// Tests slot nPort in the bitmap; its only caller holds sg_portAllocLock.
		/// </summary>
		private bool IsPortAllocated(uint nPort)
		{
			return ((sg_awPortAllocs[nPort >> 5] & (1 << ((byte)(nPort & 0x1f)))) != 0);
		}

		/// <summary>
		/// Marks slot nPort used; only called under sg_portAllocLock.
		/// </summary>
		private void AllocatePort(uint nPort)
		{
			sg_awPortAllocs[nPort >> 5] |= (uint)(1 << ((byte)(nPort & 0x1f)));
		}

		/// <summary>
		/// Releases the slot of an RTP base port, e.g. port 20010 maps to slot 5, word 0, bit 5.
		/// Unlike AllocatePort it takes the lock itself.
		/// </summary>
		public void DeallocatePort(uint nPortA)
		{
			uint nPort = PortAllocated(nPortA);
			lock (sg_portAllocLock)
			{
				sg_awPortAllocs[nPort >> 5] &= ~((uint)1 << ((byte)(nPort & 0x1f)));
			}
		}

		#region Port allocation
		/// <summary>
		/// Maps a base port back to its slot, (port - 20000) / 2, the inverse of RTP_PORT_MIN +
		/// (slot &lt;&lt; 1) in ChooseRTPBasePort.
		/// </summary>
		private uint PortAllocated(uint nPort)
		{
			return ((nPort - 20000) >> 1);
		}

		/// <summary>
		/// Number of endtime checks TotalLength makes before it changes recording type or stops
		/// polling.
		/// </summary>
		const int RETRY_COUNT = 50;

		/// <summary>
		/// RTP ports span 20000 to 21023; each allocation takes an even/odd pair, so there are 512
		/// slots and RTP_PORT_ALLOC_MASK (511) keeps a random start within them.
		/// </summary>
		const int RTP_PORT_RANGE = 1024;
		const int RTP_PORT_MIN = 20000;
		const int RTP_PORT_MAX = (RTP_PORT_MIN + RTP_PORT_RANGE);
		const int RTP_PORT_MASK = 0x3fe;
		const int RTP_PORT_ALLOC_RANGE = (RTP_PORT_RANGE >> 1);
		const int RTP_PORT_ALLOC_MASK = (RTP_PORT_ALLOC_RANGE - 1);

		#endregion

		/// <summary>
		/// Picks the next free slot after the last one handed out, wrapping from 511 to 0, marks it
		/// used and returns its even base port: previous slot 5 with slot 6 free gives slot 6 and
		/// port 20012. Slots are handed out round-robin rather than lowest-free. If the scan comes
		/// back round to the previous slot without finding one free, -1 is returned.
		/// </summary>
		private int ChooseRTPBasePort()
		{
			int nPort = 0;
			// The generator is only used on the first allocation in the process, to pick a
			// starting slot.
			Random random = new Random(DateTime.Now.Second);

			lock (sg_portAllocLock)
			{
				if (sg_nPortAllocPrev < 0)
				{
					sg_nPortAllocPrev = (random.Next() & RTP_PORT_ALLOC_MASK);
				}

				nPort = sg_nPortAllocPrev;

				do
				{
					if (++nPort >= RTP_PORT_ALLOC_RANGE)
					{
						nPort = 0; //0
					}
				} while (IsPortAllocated((uint)nPort) && (nPort != sg_nPortAllocPrev));

				if (nPort != sg_nPortAllocPrev)
				{
					sg_nPortAllocPrev = nPort;
					AllocatePort((uint)nPort);
					return (RTP_PORT_MIN + (nPort << 1));
				}
				else
				{
					return (-1);
				}
			}
		}


		//for hikvision only
		private void OnUDPListenerDataReceived(byte[] data, int size, DateTime time)
		{
			// Runs for every datagram the listener receives, and acts only for raldetorsrc. Each
			// datagram is answered with the keepalivemsg bytes; datagrams longer than 16 bytes
			// become a media packet described by the first SDP media description, stamped with the
			// receive time and sent to the stream registered under the base control URI.
			switch (m_strSourceID)
			{
				case "raldetorsrc":
					byte[] keepalivemsg = new byte[] { 0x01, 0x00, 0x00, 0x05, 0x00, 0x06, 0x00, 0x01 };
					udpListener.Send(keepalivemsg);
					if (size > 16)//is it real data
					{
						SrcProfInfo srcInfo = new SrcProfInfo((m_sessionDesc.MediaDescriptions[0] as MediaDescription), (ulong)time.Ticks, 0);
						byte[] content = new byte[size];
						// Only the first size bytes are copied into the packet.
						Array.Copy(data, content, size);

						MediaPacket sinkPacket = new MediaPacket(srcInfo, content, 0);
						ClientMediaSession cms = m_medSrcs[m_strBaseControlURI] as ClientMediaSession;
						if (cms != null)
						{
							try
							{
								cms.SendMediaToSinksDirectly(sinkPacket);
							}
							catch
							{
								LOG.DEBUG_SDK("Error sending data to sink for {0}", m_remoteEndPoint);
							}
						}
					}
					break;
				default:
					break;
			}
		}
		#endregion


		/// <summary>
		/// Wait callback for the keepalive registration. It does work only when timeout is true,
		/// i.e. when m_refreshTime ms passed without the event being set; every SendMessage sets
		/// the event, so any outgoing request postpones the keepalive. What is sent depends on the
		/// source ID.
		/// </summary>
		private void RefreshSession(object sender, bool timeout)
		{
			if (timeout)
			{
				switch (m_strSourceID)
				{
					case "dechmontsrc":
					case "drabevexsrc": //send rtcp reports
						// These sources are kept alive with an RTCP report on each stream's RTP
						// transport.
						for (int i = 0; i < m_medSrcs.Count; i++)
						{
							ClientMediaSession cms = m_medSrcs[i] as ClientMediaSession;
							if (cms != null)
							{
								if (cms.RTPTransport != null)
								{
									cms.RTPTransport.SendRTCPReport();
								}
							}
						}
						break;
					case "raldetorsrc":
						// For raldetorsrc over UDP, fixed byte sequences go out on udpConn; on
						// DEDICATED_TCP the listener sends one sequence twice and a short sequence
						// is written on the first stream's TCP data path.
						if (m_transport != ConnectionProtocol.DEDICATED_TCP)
						{
							udpConn.Send(new byte[] { 0x01, 0x00, 0x00, 0x05, 0x00, 0x06, 0x00, 0x01 }, 0, 8);
							udpConn.Send(new byte[] { 0x01, 0x00, 0x00, 0x02, 0x00, 0x04, 0x00, 0x01,
                        0x00, 0x00, 0x00, 0x00 }, 0, 12);
						}
						else
						{
							byte[] data = new byte[] { 0x01, 0x00, 0x00, 0x02, 0x00, 0x04, 0x00, 0x01,
                        0x00, 0x00, 0x00, 0x00 };
							if (udpListener != null)
							{
								udpListener.Send(data, 0,12);
								udpListener.Send(data, 0,12);
							}
							data = new byte[] { 0xff, 0x40, 0x00, 0x00, 0x3f };

							ClientMediaSession cms = m_medSrcs[0] as ClientMediaSession;
							if (cms != null)
							{
								cms.SendTCPData(data);
							}
						}
						break;
					default:
						// Default: an empty GET_PARAMETER without waiting when the server lists
						// it, otherwise a bare PLAY; the reply to either finds no pending handler
						// and is dropped.
						if (IsCommandSupported("GET_PARAMETER"))
						{
							GetRemoteParam("", false);
						}
						else
						{
							//Keep the session alive
							KeepalivePlay();
						}
						break;
				}
			}
		}

		/// <summary>
		/// Raises an access event carrying the given parameters plus playbackid (the RTSP session
		/// ID) and source (the request URI), sent through the AccRouter instance with this session
		/// as sender.
		/// </summary>
		private void SendEvent(string name, params AccParam[] prms)
		{
			AccEvent evt = new AccEvent(name);
			if (prms != null)
			{
				foreach (AccParam prm in prms)
				{
					evt.AddParam(prm);
				}
			}
			evt.AddParam("playbackid", m_SessionID);
			evt.AddParam("source", m_strRequestURI);
			AccRouter.GetInstance().SendEvent(evt, this);
		}

		/// <summary>
		/// Exact, case-sensitive match against the Public list from OPTIONS, so PAUSE matches only
		/// if listed as PAUSE.
		/// </summary>
		private bool IsCommandSupported(string strCmdName)
		{
			return (m_arrSupportedCmds.Contains(strCmdName));
		}

		private bool IsValidParameter(string strName)
		{
			return (m_arrParameters.Contains(strName));
		}

		private bool IsValidControl(string strName)
		{
			return (m_arrControls.Contains(strName));
		}

		/// <summary>
		/// Answers a server-initiated request with the given status via the WebMessage response
		/// constructor, with no body.
		/// </summary>
		private void SendStatusResponse(WebMessage ReqMsg, int Status)
		{
			WebMessage rspMsg = null;
			rspMsg = new WebMessage(ReqMsg, (uint)Status, m_strName);
			SendMessage(rspMsg, false);
		}

		
		private string ExtractParamValue(string strControlVal, string strParamName)
		{
			return (WebMessage.ExtractParamValue(strControlVal, strParamName, false));
		}

		/// <summary>
		/// Decodes the whole body as UTF-8 before extracting the named value.
		/// </summary>
		private string ExtractParamValue(byte[] arrData, string strParamName)
		{
			string strVals = System.Text.Encoding.UTF8.GetString(arrData, 0, arrData.Length);
			return (ExtractParamValue(strVals, strParamName));
		}

		/// <summary>
		/// Every outgoing message passes here. Exceptions are swallowed, so a caller waiting for a
		/// reply sees a timeout instead. Setting m_refreshEvent restarts the keepalive wait.
		/// </summary>
		private void SendMessage(IMessage msg, bool fContent)
		{
			try
			{
				if (m_msgTransport != null)
				{
					m_msgTransport.SendMessage(msg, fContent);
				}
				lock (m_refreshLock)
				{
					if (m_refreshEvent != null)
					{
						m_refreshEvent.Set();
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Registers RefreshSession on the thread pool to run each time m_refreshEvent is set or
		/// m_refreshTime ms pass, repeatedly rather than once. The interval is read at
		/// registration, so m_refreshTime must be set before this call, as ProcessPlayResponse
		/// does. Repeated calls keep the existing event and registration.
		/// </summary>
		private void CreateKeepaliveTimer()
		{
			lock (m_refreshLock)
			{
				if (m_refreshEvent == null)
				{
					m_refreshEvent = new System.Threading.AutoResetEvent(false);
				}
				if (m_refreshHandle == null)
				{
					m_refreshHandle =
					System.Threading.ThreadPool.RegisterWaitForSingleObject(m_refreshEvent,
						new System.Threading.WaitOrTimerCallback(RefreshSession),
						this, m_refreshTime, false);
				}
			}
		}

		/// <summary>
		/// Thread-pool target used to dispose outside message handling, after a network error or a
		/// server shutdown notice.
		/// </summary>
		private void DestroySession(object objState)
		{
			Dispose();
		}

		/// <summary>
		/// Thread-pool target for a server STARTED notice received in INIT: runs the full SETUP and
		/// PLAY start and then tells sinks.
		/// </summary>
		private void StartSession(object objState)
		{
			((IMediaSourceControl)this).Start();
			SendCtrlMsgToSourceSinks(MediaSnkCtrl.STARTED, null);
		}

		/// <summary>
		/// Sends SET_PARAMETER whose body is one line name:value, e.g. speed:2, or name: when value
		/// is null, and waits for the reply; true only on 200. Throws InvalidOperationException if
		/// OPTIONS did not list SET_PARAMETER.
		/// </summary>
		private bool SetRemoteParam(string name, object value)
		{
			MsgRspHandler rspHandler = new MsgRspHandler();

			if (!IsCommandSupported("SET_PARAMETER"))
			{
				throw (new InvalidOperationException("RtspClientSession: SET_PARAMETER operation is not supported by server"));
			}

			WebMessage msgReq = new WebMessage((uint)MethodType.MT_SET_PARAMETER, 1, m_remoteEndPoint.ToString(),
				m_strRequestURI, WebMsgUrlType.RTSP.ToString(), WebMessage.RTSP_CHANNEL_ID);
			msgReq.AddHeaderField(HeaderFieldType.HFT_SESSION_ID, m_SessionID);
			if (m_strAuthorization != null)
			{
				GenerateAuthorisation(msgReq.MethodName);
				msgReq.AddHeaderField(HeaderFieldType.HFT_AUTHORISATION, m_strAuthorization);
			}
			msgReq.AddHeaderField(HeaderFieldType.HFT_USERAGENT, m_strName);
			string strParams = null;
			if (value != null)
			{
				strParams = string.Format("{0}:{1}\r\n", name, value.ToString());
			}
			else
			{
				strParams = string.Format("{0}:\r\n", name);
			}
			byte[] arrParams = System.Text.Encoding.UTF8.GetBytes(strParams);
			msgReq.Content.Write(arrParams, 0, arrParams.Length);
			try
			{
				if (!SendControlMessage(msgReq, rspHandler))
				{
					return (false);
				}
				WebMessage rspMsg = rspHandler.ResponseMessage as WebMessage;
				MsgStatus msgStatus = (MsgStatus)rspMsg.StatusCode;
				if (msgStatus == MsgStatus.SC_OK)
				{
					return (true);
				}
				return (false);
			}
			finally
			{
				rspHandler.Dispose();
			}
		}

		/// <summary>
		/// Sends GET_PARAMETER whose body is the name followed by CRLF; an empty name sends just
		/// CRLF, which RefreshSession uses as a keepalive. With fWaitForRsp it waits and returns
		/// the handler, which the caller must dispose after reading the reply; otherwise it returns
		/// null straight after sending. Also null when GET_PARAMETER is not listed or the wait
		/// times out.
		/// </summary>
		private MsgRspHandler GetRemoteParam(string name, bool fWaitForRsp)
		{
			MsgRspHandler rspHandler = (fWaitForRsp ?
				new MsgRspHandler() : null);
			if (!IsCommandSupported("GET_PARAMETER"))
			{
				return (null);
			}
			WebMessage msgReq = new WebMessage((uint)MethodType.MT_GET_PARAMETER, 1, m_remoteEndPoint.ToString(),
				m_strRequestURI, WebMsgUrlType.RTSP.ToString(), WebMessage.RTSP_CHANNEL_ID);
			if (m_SessionID != null)
			{
				msgReq.AddHeaderField(HeaderFieldType.HFT_SESSION_ID, m_SessionID);
			}
			if (m_strAuthorization != null)
			{
				GenerateAuthorisation(msgReq.MethodName);
				msgReq.AddHeaderField(HeaderFieldType.HFT_AUTHORISATION, m_strAuthorization);
			}
			msgReq.AddHeaderField(HeaderFieldType.HFT_USERAGENT, m_strName);
			if (!name.EndsWith("\r\n"))
			{
				name += "\r\n";
			}
			byte[] arrParams = System.Text.Encoding.UTF8.GetBytes(name);
			msgReq.Content.Write(arrParams, 0, arrParams.Length);

			if (!SendControlMessage(msgReq, rspHandler))
			{
				return (null);
			}
			return (rspHandler);
		}

		/// <summary>
		/// Bare PLAY with the session ID, sent without a handler; OnClientMessage drops its reply
		/// because no pending entry exists.
		/// </summary>
		private void KeepalivePlay()
		{
			WebMessage msgReq = new WebMessage((uint)MethodType.MT_PLAY, 1, m_msgTransport.ProtocolConnection.RemoteAddr.ToString(),
				m_strRequestURI, WebMsgUrlType.RTSP.ToString(), WebMessage.RTSP_CHANNEL_ID);
			msgReq.AddHeaderField(HeaderFieldType.HFT_SESSION_ID, m_SessionID);
			if (m_strAuthorization != null)
			{
				GenerateAuthorisation(msgReq.MethodName);
				msgReq.AddHeaderField(HeaderFieldType.HFT_AUTHORISATION, m_strAuthorization);
			}
			msgReq.AddHeaderField(HeaderFieldType.HFT_USERAGENT, m_strName);
			try
			{
				SendMessage(msgReq, false);
			}
			finally
			{
				msgReq.Dispose();
			}
		}

		/// <summary>
		/// Stops the keepalive first so no refresh runs during or after teardown, then sends
		/// TEARDOWN. With fStop the request carries the stop event-notify header and waits up to
		/// 8000 ms; without it, as from Dispose, the wait is 0 ms. Media is dropped while it runs,
		/// and the reply resets the streams through ProcessTeardownResponse.
		/// </summary>
		private bool TeardownSession(bool fStop)
		{
			MsgRspHandler rspHandler = new MsgRspHandler();
			int nTimeout = (fStop ? 8000 : 0);

			lock (m_refreshLock)
			{
				if (m_refreshEvent != null)
				{
					m_refreshEvent.Close();
					m_refreshEvent = null;
				}
				if (m_refreshHandle != null)
				{
					m_refreshHandle.Unregister(null);
					m_refreshHandle = null;
				}
			}

			if (m_remoteEndPoint == null || m_strRequestURI == null)
			{
				return false;
			}

			WebMessage msgReq = new WebMessage((uint)MethodType.MT_TEARDOWN, 1, m_remoteEndPoint.ToString(),
				m_strRequestURI, WebMsgUrlType.RTSP.ToString(), WebMessage.RTSP_CHANNEL_ID);
			msgReq.AddHeaderField(HeaderFieldType.HFT_SESSION_ID, m_SessionID);
			if (fStop)
			{
				msgReq.AddHeaderField(HeaderFieldType.HFT_EVENT_NOTIFY,
					SessionEvent.SE_STOP);
			}
			if (m_strAuthorization != null)
			{
				GenerateAuthorisation(msgReq.MethodName);
				msgReq.AddHeaderField(HeaderFieldType.HFT_AUTHORISATION, m_strAuthorization);
			}
			msgReq.AddHeaderField(HeaderFieldType.HFT_USERAGENT, m_strName);

			try
			{
				m_fValid = false;
				if (!SendControlMessage(msgReq, rspHandler, nTimeout))
				{
					return (false);
				}
				WebMessage rspMsg = rspHandler.ResponseMessage as WebMessage;
				MsgStatus msgStatus = (MsgStatus)rspMsg.StatusCode;
				if (msgStatus == MsgStatus.SC_OK)
				{
					return (true);
				}
				return (false);
			}
			finally
			{
				rspHandler.Dispose();
				m_fValid = true;
			}
		}

		/// <summary>
		/// Broadcasts a sink control to every stream; a failure in one stream is ignored so the
		/// others still receive it.
		/// </summary>
		private void SendCtrlMsgToSourceSinks(MediaSnkCtrl snkCtrl, object objState)
		{
			ClientMediaSession[] aSrcs = null;

			lock (m_medSrcs.SyncRoot)
			{
				if (m_medSrcs.Count == 0)
				{
					return;
				}
				aSrcs = new ClientMediaSession[m_medSrcs.Count];
				m_medSrcs.Values.CopyTo(aSrcs, 0);
			}
			for (int n = 0; n < aSrcs.Length; n++)
			{
				ClientMediaSession cms = aSrcs[n];
				try
				{
					if (cms != null)
					{
						cms.ControlSourceSinks(snkCtrl, objState);
					}
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Registers new streams keyed by control URI, keeps m_aNames and m_aMedDesc in the same
		/// order, and ORs each stream's capabilities into the session's.
		/// </summary>
		private void AddMediaSources(KeyValuePair<string, ClientMediaSession>[] aSrcs)
		{
			IMediaSource src = null;
			string strID = null;

			for (int n = 0; n < aSrcs.Length; n++)
			{
				src = aSrcs[n].Value;
				strID = aSrcs[n].Key;
				m_medSrcs.Add(strID, src);
				m_aNames.Add(strID);
				m_SrcCaps |= src.SourceControl.GetCapabilities();
				m_aMedDesc.Add(src.Description);
			}
		}

		/// <summary>
		/// Chooses a MediaDescription for a stream from its SDP media section, only if the stream
		/// has none yet. The family comes from a mediafamilytype attribute or else from the source
		/// ID. The encoding name comes from a static payload number below 96 or from rtpmap for
		/// dynamic ones and is matched case-insensitively; some encodings also store decoder
		/// parameters on the stream.
		/// </summary>
		private void SetMediaDescription(ClientMediaSession cms, MediaDesc md, int nFmtIndex)
		{
			string strMediaFamilyType = null;
			MediaFamilyType mediaType = MediaFamilyType.MFT_UNKNOWN;
			string strEncodingName = null;
			MediaDescription newMediaDesc = null;

			if (cms.Description == null)
			{
				//We need to extract extract BOTH the media type and media sub-type from 
				//the orginial description
				for (int i = 0; i < md.MediaUnparsed.Count; i++)
				{
					string strLine = (string)md.MediaUnparsed[i];
					int nIndex = strLine.IndexOf("mediafamilytype");
					if (nIndex >= 0)
					{
						strMediaFamilyType = ExtractParamValue(strLine, "mediafamilytype");
						break;
					}
				}
				if (strMediaFamilyType != null)
				{
					// Parsing ignores case; a value naming no MediaFamilyType member throws out of
					// this method.
					mediaType = (MediaFamilyType)Enum.Parse(typeof(MediaFamilyType), strMediaFamilyType, true);
				}
					//We dont always get this information from the server and a lot of 
					//sources are always of just type media source (ie Source.BFS_OT)
					//so we need a rough way get around this
				else if (m_strSourceID != null)
				{ 
					switch (m_strSourceID)
					{
						case "dechmontsrc":
							mediaType = MediaFamilyType.MFT_DECHMONT;
							break;
						case "uphallsrc":
							mediaType = MediaFamilyType.MFT_UPHALL;
							break;
						case "drarenexsrc":
							mediaType = MediaFamilyType.MFT_DRARENEX;
							break;
						case "lorsavexsrc":
							mediaType = MediaFamilyType.MFT_LORSAVEX;
							break;
						case "dalmenysrc":
							mediaType = MediaFamilyType.MFT_DALMENY;
							break;
						case "raldetorsrc":
							mediaType = MediaFamilyType.MFT_RALDETOR;
							break;
						case "sytatorsrc":
							mediaType = MediaFamilyType.MFT_SYTATOR;
							break;
					}
				}
				// Placeholder kept when no format sits at nFmtIndex or the encoding is not
				// recognised.
				newMediaDesc = new MediaDescription(MediaMajorType.MMT_UNKNOWN, MediaMinorType.MMT_UNKNOWN, mediaType, ProfileType.PFL_RTP_CDSF);//this gets set immediately anyway

				ArrayList aFmts = md.MediaFormats;

				for (int i = 0; i < aFmts.Count; i++)
				{
					Format fmt = (Format)aFmts[i];

					// Only the format at nFmtIndex is used; ProcessDescriptionResponse passes 0,
					// the first listed payload.
					if (i == nFmtIndex)
					{
						// Static payload numbers are mapped by the switch; 27 to 29 and unlisted
						// numbers give an empty name and end in the unknown-encoding warning.
						if (fmt.FormatID < 96)
						{
							switch (fmt.FormatID)
							{
								case 27:
								case 28:
								case 29:
									break;
								case 0:
									strEncodingName = "PCMU";
									break;
								case 26:
									strEncodingName = "JPEG";
									break;
								case 30:
									strEncodingName = "MP4V-ES";
									break;
								case 31:
									strEncodingName = "H261";
									break;
								case 32:
									strEncodingName = "MPV";
									break;
								case 33:
									strEncodingName = "MP2T";
									break;
								case 34:
									strEncodingName = "H263";
									break;
								default:
									break;
							}
						}
						else if (fmt.RTPMapping != null)
						{
							strEncodingName = fmt.RTPMapping.EncodingName;
						}
						if (strEncodingName == null)
						{
							strEncodingName = string.Empty;
						}

						switch (strEncodingName.ToUpper())
						{
							case "PCMU":
								newMediaDesc = new MediaDescription(MediaMajorType.MMT_AUDIO, MediaMinorType.MMT_AUDIO_G711_ULAW,
									mediaType, ProfileType.PFL_RTP_CDSF);
								break;
							case "EVENT-NVE":
								newMediaDesc = new MediaDescription(MediaMajorType.MMT_DATA,
									MediaMinorType.MMT_DATA_EVENT, mediaType, ProfileType.PFL_RTP_CDSF);
								break;
							case "APPLICATION":	
								newMediaDesc = new MediaDescription(MediaMajorType.MMT_DATA,
									MediaMinorType.MMT_DATA_EVENT, mediaType, ProfileType.PFL_RTP_CDSF);
								break;
							case "H264V-ES":
								newMediaDesc = new MediaDescription(MediaMajorType.MMT_VIDEO,
									MediaMinorType.MMT_VIDEO_HIK, mediaType, ProfileType.PFL_RTP_CDSF);
								// The stored config is everything after config= in fmtp, e.g.
								// config=ABC;x=1 stores ABC;x=1, and only if the stream has none.
								// Without fmtp the throttle and create-on-media flags go on the
								// description instead of the stream.
								if (fmt.FormatParamaters != null)
								{
									if (cms.GetParameter("hikdecconfig") != null)
									{
										break; //if for some reason this is already set then ignore!
									}
									int nStart = fmt.FormatParamaters.IndexOf("config=");
									if (nStart < 0)
									{
										break; //dont bother, as we dont need to find out about the config params
									}
									string strConfig = fmt.FormatParamaters.Substring(nStart + 7);
									cms.SetParameter("hikdecconfig", strConfig);
									cms.SetParameter("StreamThrottle", true); //hikvision is a live playback stream, so throttle it for tcp
								}
								else
								{
									newMediaDesc.AddFormatParameter("StreamThrottle", true);
									newMediaDesc.AddFormatParameter("CreateOnMedia", true);
								}
								break;
							case "H264":
								newMediaDesc = ExtractH264FormatParams(cms, fmt, mediaType);
								break;
							case "H263":
								newMediaDesc = new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_H263,
									mediaType, ProfileType.PFL_RTP_CDSF);
								break;
							case "MP2T":
								newMediaDesc = new MediaDescription(MediaMajorType.MMT_MULTIPLEXED, MediaMinorType.MMT_MULTI_MPEG_TS,
									mediaType, ProfileType.PFL_RTP_CDSF);
								break;
							case "H261":
								newMediaDesc = new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_H261,
									mediaType, ProfileType.PFL_RTP_CDSF);
								break;
							case "MPEG4-GENERIC":
								newMediaDesc = new MediaDescription(MediaMajorType.MMT_AUDIO, MediaMinorType.MMT_UNKNOWN,
									mediaType, ProfileType.PFL_RTP_CDSF);
								break;
							case "MP4V-ES":
								newMediaDesc = ExtractMPEG4FormatParams(cms, fmt, mediaType);
								//see if any of these require more media streams
								switch (mediaType)
								{ 
									case MediaFamilyType.MFT_RENSAVAN_RECORD:
										// For this family m_fFlush makes pause, speed and seek
										// requests discard incoming media until their reply.
										newMediaDesc.AddFormatParameter("StreamThrottle", true);
										newMediaDesc.AddFormatParameter("CreateOnMedia", true);
										m_fFlush = true;
										break;
									case MediaFamilyType.MFT_DRARENEX:
										newMediaDesc.AddFormatParameter("CreateOnMedia", true);
										break;
								}
								break;
							case "MPV":
								// The norfc2250header rtpmap parameter selects the
								// elementary-stream form; any other value or none gives plain
								// MPEG-2.
								string strFmtPrm = (fmt.RTPMapping != null) ? fmt.RTPMapping.EncodeParam : null;
								if ((strFmtPrm != null) && (strFmtPrm == "norfc2250header"))
								{
									newMediaDesc = new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_MPEG2_ES,
										mediaType, ProfileType.PFL_RTP_CDSF);
								}
								else
								{
									newMediaDesc = new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_MPEG2,
										mediaType, ProfileType.PFL_RTP_CDSF);
								}
								break;
							case "JPEG":
								newMediaDesc = new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_JPEG,
									mediaType, ProfileType.PFL_RTP_CDSF);
								break;
							case "MPC":
								newMediaDesc = new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_BLADE_MPEG4,
									mediaType, ProfileType.PFL_RTP_CDSF);
								break;
							case "60D":
								newMediaDesc = new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_TRIPLEX_60D,
									mediaType, ProfileType.PFL_RTP_CDSF);
								break;
							case "J2K":
								newMediaDesc = new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_JPEG2000,
									mediaType, ProfileType.PFL_RTP_CDSF);
								break;
							case "ADV601":
								newMediaDesc = new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_ADV601,
									mediaType, ProfileType.PFL_RTP_CDSF);
								break;
							case "DIGIMASTER":
								newMediaDesc = new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_DIGIMASTER,
									mediaType, ProfileType.PFL_RTP_CDSF);
								// digires takes everything after config= unless the stream already
								// has it, and CreateOnMedia is set with it.
								if ((fmt.FormatParamaters != null) &&
									(cms.GetParameter("digires") == null))   //dont set this if already specified as argument
								{
									int nPos = fmt.FormatParamaters.IndexOf("config=");
									if (nPos >= 0)
									{
										string strCfg = fmt.FormatParamaters.Substring(nPos + 7);
										cms.SetParameter("digires", strCfg);
										cms.SetParameter("CreateOnMedia", true);
									}
								}
								break;
							default:
								LOG.WARN("CreateMediaDescription: Unknown encoding name " + strEncodingName.ToUpper());
								break;
						}
					}
				}
				cms.SetMediaDescription(newMediaDesc);
			}
		}

		/// <summary>
		/// Builds an MPEG-4 video description, field mode if m_fieldMode, and copies decoder
		/// settings from fmtp into stream parameters that are still unset.
		/// </summary>
		private MediaDescription ExtractMPEG4FormatParams(ClientMediaSession cms, Format fmt, MediaFamilyType mft)
		{
			MediaDescription newMediaDesc = new MediaDescription(MediaMajorType.MMT_VIDEO, (m_fieldMode ? MediaMinorType.MMT_VIDEO_MPEG4_FIELDMODE : MediaMinorType.MMT_VIDEO_MPEG4),
				mft, ProfileType.PFL_RTP_CDSF);

			if (fmt.FormatParamaters != null)
			{
				//Extract and store the Profile/Level ID (if present)
				if (cms.GetParameter("profilelevelid") == null)
				{
					int nStart = fmt.FormatParamaters.IndexOf("profile-level-id=");
					// Only the first character after profile-level-id= is read, as a decimal
					// digit: profile-level-id=1 stores 1. A non-digit there makes Convert throw.
					if ((nStart >= 0) && (fmt.FormatParamaters.Length > (nStart + 17)))
					{
						string strProfileLevelID = fmt.FormatParamaters.Substring((nStart + 17), 1);
							//we only care about the first char!!!
						ushort sProfileLevelID = Convert.ToUInt16(strProfileLevelID, 10);
						cms.SetParameter("profilelevelid", sProfileLevelID);
					}
				}

				//Extract and store the config parameter (if present)
				if (cms.GetParameter("config") == null)
				{
					// config= is taken to the end of fmtp and cut at the first semicolon:
					// config=AB12;x=1 stores AB12.
					int nStart = fmt.FormatParamaters.IndexOf("config=");
					if (nStart >= 0)
					{
						string strConfig = fmt.FormatParamaters.Substring(nStart + 7);
						if (strConfig.IndexOf(';') >= 0) //xxx;yyy
						{
							string[] strConfigs = strConfig.Split(';');
							strConfig = strConfigs[0]; //the first config is the VOL/VSL
						}
						cms.SetParameter("config", strConfig);
					}
					else //VLC implementation
					{
						// With fmtp present but no config=, this fixed string is stored instead.
						string config = "000001B003000001B50C2020202F000001010000012000844007B0C5010F0518"; //medium quality 1536Kb/s param!
						cms.SetParameter("config", config);
					}
				}
			}
			return (newMediaDesc);
		}

		/// <summary>
		/// Builds an H.264 video description and fills still-unset stream parameters from fmtp: the
		/// whole fmtp text, the profile-level-id, the packetization mode and the parameter sets
		/// joined into one start-code-delimited buffer.
		/// </summary>
		private MediaDescription ExtractH264FormatParams(ClientMediaSession cms, Format fmt, MediaFamilyType mft)
		{
			MediaDescription newMediaDesc = new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_H264,
				mft, ProfileType.PFL_RTP_CDSF);
			if (fmt.FormatParamaters != null)
			{
				if (cms.GetParameter("h264fmtp") == null)
				{
					cms.SetParameter("h264fmtp", fmt.FormatParamaters);
				}

				// fmtp is split on semicolons into items; each item is checked for the three keys
				// in turn and moves on after the first key it contains.
				string[] strings = (fmt.FormatParamaters.Length > 1
				                   	? fmt.FormatParamaters.Split(';')
				                   	: new string[] {fmt.FormatParamaters});
				for (int i = 0; i < strings.Length; i++)
				{
					if (cms.GetParameter("h264profilelevelid") == null)
					{
						int nPos = strings[i].IndexOf("profile-level-id=");
						if (nPos >= 0)
						{
							// Exactly six characters after profile-level-id= are kept, e.g.
							// ABCDEF; a shorter value is skipped.
							if (strings[i].Length >= (nPos + 17 + 6))
							{
								string strval = strings[i].Substring((nPos + 17), (6));
								cms.SetParameter("h264profilelevelid", strval);
							}
							continue;
						}
					}
					if (cms.GetParameter("h264packetizationmode") == null)
					{
						int nPos = strings[i].IndexOf("packetization-mode=");
						if (nPos >= 0)
						{
							if (strings[i].Length > (nPos + 19))
							{
								// Only one digit is read: packetization-mode=1 stores 1.
								string strval = strings[i].Substring((nPos + 19), 1);
								ushort nval = Convert.ToUInt16(strval, 10);
								cms.SetParameter("h264packetizationmode", nval);
							}
							continue;
						}
					}
					if (cms.GetParameter("h264seqparams") == null)
					{
						int nPos = strings[i].IndexOf("sprop-parameter-sets=");
						if (nPos >= 0)
						{
							// The value is a comma-separated list of base64 units. Each decoded
							// unit is written after a 00 00 01 start code unless it already begins
							// with 00 00 01 or 00 00 00 01, in which case it is written as is and
							// h264startcodeinsert is set; units A and B without start codes give
							// 00 00 01 A 00 00 01 B. Malformed base64 throws out of the method.
							string strval = strings[i].Substring((nPos + 21));
							string[] ss = null;
							ss = strval.Split(',');
							MemoryStream ostrm = new MemoryStream();
							try
							{
								for (int n = 0; n < ss.Length; n++)
								{
									byte[] barray = Convert.FromBase64String(ss[n]);
									if ((barray.Length >= 3) && (barray[0] == 0x00) && (barray[1] == 0x00))
									{
										if (((barray.Length >= 4) && (barray[2] == 0x00) && (barray[3] == 0x01)) || (barray[2] == 0x01))
										{
											cms.SetParameter("h264startcodeinsert", true);
										}
										else
										{
											ostrm.Write(START_SEQ, 0, START_SEQ.Length);
										}
									}
									else
									{
										ostrm.Write(START_SEQ, 0, START_SEQ.Length);
									}
									ostrm.Write(barray, 0, barray.Length);
								}
								byte[] arrData = ostrm.ToArray();
								cms.SetParameter("h264seqparams", arrData);
							}
							finally
							{
								ostrm.Close();
							}
						}
					}
				}
			}

			return (newMediaDesc);
		}

		/// <summary>
		/// Runs the wcNoSinks callback once, from the thread pool; exceptions from it are ignored
		/// and the reference is cleared so it cannot run again.
		/// </summary>
		private void RemoveClientSession(object objState)
		{
			if (wcDisposed != null)
			{
				try
				{
					wcDisposed(this);
				}
				catch
				{
				}
				wcDisposed = null;
			}
		}

		/// <summary>
		/// Returns every stream to its pre-play state, with position 0, speed 1, no last timestamp,
		/// expected RTP time or sequence, and no packet validation, then stops its media session; a
		/// failing stop does not prevent the rest.
		/// </summary>
		private void ResetMediaChannels()
		{
			ClientMediaSession[] aSrcs = null;

			lock (m_medSrcs.SyncRoot)
			{
				if (m_medSrcs.Count == 0)
				{
					return;
				}
				aSrcs = new ClientMediaSession[m_medSrcs.Count];
				m_medSrcs.Values.CopyTo(aSrcs, 0);
			}
			for (int n = 0; n < aSrcs.Length; n++)
			{
				ClientMediaSession cms = aSrcs[n];
				cms.AbsPosition = TimeSpan.Zero;
				cms.Speed = 1.0;
				cms.LastMediaTimestamp = -1;
				cms.NextRTPTime = 0;
				cms.NextSequence = 0;
				cms.ValidatePacketInfo = false;
				cms.IsStartOfFrame = false;
				try
				{
					cms.StopMediaSession();
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Applies a 200 SETUP reply in INIT or READY and ignores it in PAUSED or PLAY. The
		/// server's first Transport entry replaces the stream's transport parameters after the
		/// local port slots that transport does not use are released: both kinds for TCP, the
		/// client pair for multicast, the multicast pair for unicast UDP. A reply with no parsable
		/// transport changes nothing.
		/// </summary>
		private void ProcessSetupResponse(ClientMediaSession cms, string strTransport, string strSession)
		{
			ArrayList aTransParam = null;

			lock (m_objSessionLock)
			{
				switch (m_SessionState)
				{
					case RtspSessionState.INIT:
					case RtspSessionState.READY: //If we don't support status code 455, assume changing transport settings!
						aTransParam = RtspUtils.ParseTransportParams(strTransport);
						if (aTransParam.Count <= 0)
						{
							return;
						}
						switch (((MediaTransportParams)aTransParam[0]).NetworkProtocol)
						{
							case ConnectionProtocol.TCP:
							case ConnectionProtocol.DEDICATED_TCP:
								if ((cms.TransportParameters != null) && (cms.TransportParameters.MulticastPorts != null))
								{
									try
									{
										DeallocatePort(cms.TransportParameters.MulticastPorts.StartPort);
									}
									catch
									{
									}
								}
								if ((cms.TransportParameters != null) && (cms.TransportParameters.ClientPorts != null))
								{
									try
									{
										DeallocatePort(cms.TransportParameters.ClientPorts.StartPort);
									}
									catch
									{
									}
								}
								break;
							case ConnectionProtocol.UDPM:
								if ((cms.TransportParameters != null) && (cms.TransportParameters.ClientPorts != null))
								{
									try
									{
										DeallocatePort(cms.TransportParameters.ClientPorts.StartPort);
									}
									catch
									{
									}
								}
								break;
							case ConnectionProtocol.UDP:
								if ((cms.TransportParameters != null) && (cms.TransportParameters.MulticastPorts != null))
								{
									try
									{
										DeallocatePort(cms.TransportParameters.MulticastPorts.StartPort);
									}
									catch
									{
									}
								}
								break;
						}
						cms.TransportParameters = ((MediaTransportParams)aTransParam[0]);
						if (strSession != null)
						{
							// Session header forms: abc gives ID abc; abc;timeout=60 gives ID abc
							// and a keepalive every 60 * 750 = 45000 ms, three quarters of the
							// server's timeout. A bad timeout value leaves m_refreshTime
							// unchanged, and other part counts leave the session ID unset.
							string[] strTimeout = strSession.Split(';');
							switch (strTimeout.Length)
							{
								case 1:
									m_SessionID = strTimeout[0];
									break;
								case 2: //session;timeout=nn
									m_SessionID = strTimeout[0];
									try
									{
										string strVal = ExtractParamValue(Encoding.UTF8.GetBytes(strSession), "timeout");
										if (strVal != null)
										{
											m_refreshTime = (int.Parse(strVal) * 750);
										}
									}
									catch
									{
									}
									break;
							}
						}
						// The stream's media session is created only now that its final transport
						// is known.
						m_SessionState = RtspSessionState.READY;
						cms.CreateMediaSession();
						break;
					case RtspSessionState.PAUSED:
					case RtspSessionState.PLAY:
						break;
				}
			}
		}

		/// <summary>
		/// Parses the DESCRIBE SDP and creates one ClientMediaSession per audio, video or data
		/// section, keyed by its control path, then sets capabilities, speed and recording type.
		/// Runs from OnClientMessage before the DESCRIBE handler is completed.
		/// </summary>
		private void ProcessDescriptionResponse(MemoryStream sdpContent)
		{
			SessionDescription sessionDesc = new SessionDescription();
			TextMsgBuffer msgBuf = new TextMsgBuffer(sdpContent);
			sessionDesc.Decode(msgBuf);
			msgBuf.Dispose();
			m_sessionDesc = sessionDesc;

			if (sessionDesc.SourceCapabilities != null)
			{
				// An explicit capability value from the SDP is converted to a number and ORed into
				// the flags.
				m_SrcCaps |= (MedSrcCaps)(Convert.ToUInt64(sessionDesc.SourceCapabilities));
			}
			else if (sessionDesc.SessionRange != null && sessionDesc.SessionRange.RangeEnd != null)
			{
				// Without explicit capabilities, a range with an end marks a seekable recording
				// and grants the full playback set.
				m_SrcCaps |= MedSrcCaps.CAN_SET_SPEED | MedSrcCaps.CAN_GET_SPEED |
					MedSrcCaps.CAN_START | MedSrcCaps.CAN_STOP |
					MedSrcCaps.CAN_PAUSE | MedSrcCaps.CAN_UNPAUSE |
					MedSrcCaps.CAN_SET_POS_ABS | MedSrcCaps.CAN_GET_POS_ABS |
					MedSrcCaps.CAN_SET_POS_REL | MedSrcCaps.CAN_GET_LENGTH |
					MedSrcCaps.CAN_GET_CURRENT_STATE;
			}

			//Extarct and create all of the media streams
			ArrayList aMedSrcs = new ArrayList();
			int nAudioIndex = 0;
			int nVideoIndex = 0;
			int nDataIndex = 0;

			for (int n = 0; n < sessionDesc.MediaDescriptions.Count; n++)
			{
				MediaDesc md = (MediaDesc)sessionDesc.MediaDescriptions[n];
				switch (md.MediaType)
				{
					case SessionAttributeType.SAT_MEDIA_AUDIO:
					case SessionAttributeType.SAT_MEDIA_VIDEO:
					case SessionAttributeType.SAT_MEDIA_DATA:
						break;
					default:
						continue;
				}
				// The base control URI is the request URI without its query: /cam1?ch=2 gives
				// /cam1.
				string strControlURI = m_strRequestURI;
				if (strControlURI.IndexOf('?') >= 0)
				{
					string[] astrSplit = strControlURI.Split('?');
					strControlURI = astrSplit[0];
				}
				m_strBaseControlURI = strControlURI;
				string strMSControlURI = m_strRequestURI;
				string strSourceType = null;
				// A base URI containing multiplex makes every section a multiplex source whose ID
				// ends with its control path.
				if ((m_strBaseControlURI.ToLower().IndexOf("multiplex") >= 0))
				{
					strSourceType = "multiplex";
				}
				else
				{
					switch (md.MediaType)
					{
						case SessionAttributeType.SAT_MEDIA_AUDIO:
							strSourceType = "audio";
							break;
						case SessionAttributeType.SAT_MEDIA_VIDEO:
							strSourceType = "video";
							break;
						case SessionAttributeType.SAT_MEDIA_DATA:
							strSourceType = "data";
							break;
					}
				}
				if (md.MediaControlString != null)
				{
					if (md.MediaControlString.ToLower().StartsWith("rtsp"))
					{
						strMSControlURI = md.MediaControlString.Substring(7);
						int lPos = strMSControlURI.IndexOf(@"/");
						strMSControlURI = strMSControlURI.Substring(lPos);
					}
					else
					{
						strMSControlURI = strControlURI + '/' + md.MediaControlString;
					}
				}

				string strTransportName = "TCP";
				switch (m_transport)
				{
					case ConnectionProtocol.TCP:
					case ConnectionProtocol.DEDICATED_TCP:
						strTransportName = "TCP";
						break;
					case ConnectionProtocol.UDP:
						strTransportName = "UDP";
						break;
					case ConnectionProtocol.UDPM:
						strTransportName = "multicast";
						break;
				}
				string strSubtype = string.Empty;

				// Audio, video and data sections become multiplex sources numbered per type in SDP
				// order, so video, audio, video gives /video0, /audio0, /video1, e.g.
				// /mediastream/RTSP/TCP/EP/multiplex/source/video0.
				switch (strSourceType)
				{
					case "video":
						strSourceType = "multiplex";
						strSubtype = @"/video" + nVideoIndex;
						nVideoIndex++;
						break;
					case "audio":
						strSourceType = "multiplex";
						strSubtype = @"/audio" + nAudioIndex;
						nAudioIndex++;
						break;
					case "data":
						strSourceType = "multiplex";
						strSubtype = @"/data" + nDataIndex;
						nDataIndex++;
						break;
					default: //multiplex
						strSubtype = strMSControlURI;
						break;
				}
				string strMediaSrcID = String.Format(BASE_STREAM_TARGET, strTransportName, m_strEndPoint, strSourceType) +
				                       strSubtype;

				if ((strMSControlURI.ToLower() != m_strBaseControlURI.ToLower()) &&
				    ((sessionDesc.MediaDescriptions.Count == 1) && (strSourceType != "multiplex")))
				{
					int nPos = strMediaSrcID.LastIndexOf("/");
					strMediaSrcID = strMediaSrcID.Substring(0, nPos);
				}
				string mediaStartTime = null;
				// A control path already in m_medSrcs is not added again.
				if (m_medSrcs[strMSControlURI] == null)
				{
					if (md.MediaUnparsed != null)
					{
						for (int i = 0; i < md.MediaUnparsed.Count; i++)
						{
							string strLine = (string)md.MediaUnparsed[i];
							// The text after the line's first colon becomes the stream's start
							// time, and absStartPositionUTC becomes a valid parameter that
							// GetParameter answers locally.
							int nIndex = strLine.IndexOf("mediastarttime");
							if (nIndex >= 0)
							{
								nIndex = strLine.IndexOf(":");
								if (nIndex < 0)
								{
									break;
								}
								mediaStartTime = strLine.Substring(nIndex + 1);
								m_arrParameters.Add("absStartPositionUTC");
								break;
							}
						}
					}
					ClientMediaSession cms = new ClientMediaSession(this, strMediaSrcID,
						strMSControlURI, mediaStartTime, sessionDesc, md,
						new WaitCallback(SinkDetached));
					// Format index 0, the first payload in the media line, decides the stream's
					// description.
					SetMediaDescription(cms, md, 0);// specific set media description
					aMedSrcs.Add(new KeyValuePair<string, ClientMediaSession>(strMSControlURI, cms));
				}
			}

			if (aMedSrcs.Count > 0)
			{
				AddMediaSources((KeyValuePair<string,ClientMediaSession>[])(aMedSrcs.ToArray(typeof(KeyValuePair<string,ClientMediaSession>))));
			}

			//check for variable speed support
			string strSpeed = null;
			// A session-level speed attribute, parsed as a base-10 integer, becomes every stream's
			// speed; a non-integer value throws FormatException.
			for (int n = 0; n < sessionDesc.UnparsedData.Count; n++)
			{
				string strUnparsedData = (string)sessionDesc.UnparsedData[n];
				int nSpeedIndex = strUnparsedData.IndexOf("speed");
				if (nSpeedIndex >= 0)
				{
					strSpeed = ExtractParamValue(strUnparsedData, "speed");
					break;
				}
			}
			if (strSpeed != null)
			{
				int nSpeed = Convert.ToInt32(strSpeed, 10);

				lock (m_medSrcs.SyncRoot)
				{
					for (int i = 0; i < m_medSrcs.Count; i++)
					{
						ClientMediaSession cms = m_medSrcs[i] as ClientMediaSession;
						cms.Speed = nSpeed;
					}
				}
			}
			// An open-ended or missing range means a live source; an end value means a complete
			// recording, which TotalLength may later find still growing.
			if (m_sessionDesc.SessionRange != null)
			{
				if (m_sessionDesc.SessionRange.RangeEnd != null)
				{
					m_mediaSourceType = MediaSourceType.MST_COMPLETE_RECORDING;
				}
				else
				{
					m_mediaSourceType = MediaSourceType.MST_LIVE;
				}
			}
			else
			{
				m_mediaSourceType = MediaSourceType.MST_LIVE;
			}
		}

		/// <summary>
		/// Applies a 200 PLAY reply, ignored in INIT: each stream's position comes from Range, its
		/// expected sequence and RTP time from RTP-Info, and its speed from Speed. On the first
		/// PLAY after SETUP it starts every stream's media session, opens per-source side channels
		/// and the keepalive timer; the state then becomes PLAY.
		/// </summary>
		private void ProcessPlayResponse(string strRangeInfo, string strRTPInfo, string strSpeed, string strServer)
		{
			ClientMediaSession[] aSrcs = null;

			lock (m_objSessionLock)
			{
				if (m_SessionState == RtspSessionState.INIT)
				{
					return;
				}
				// Make sure that srcs array doesn't get modified while we are referencing it.
				lock (m_medSrcs.SyncRoot)
				{
					aSrcs = new ClientMediaSession[m_medSrcs.Count];
					m_medSrcs.Values.CopyTo(aSrcs, 0);
				}

				if (strRangeInfo != null)
				{
					TimeSpan tsStart = TimeSpan.Zero;
					Range checkrange = new Range();

					//left in for compatibility reasoon!
					if (strRangeInfo.StartsWith("range:"))
					{
						// A value still carrying range: is trimmed to the bare range.
						strRangeInfo = strRangeInfo.Substring(6, strRangeInfo.Length - 6);
					}

					byte[] rng = System.Text.Encoding.UTF8.GetBytes(strRangeInfo);
					TextMsgBuffer msgBuf = new TextMsgBuffer(rng);
					checkrange.Decode(msgBuf);
					msgBuf.Dispose();

					switch (checkrange.RangeUnits)
					{
						case RangeType.RT_NPT:
							// The npt start is seconds (12.5), hh:mm:ss, or now, which counts as
							// 0. A new end replaces the session range end that CalculateLength and
							// TotalLength use.
							if (checkrange.RangeStart.IndexOf(':') < 0) //seconds
							{
								if (checkrange.RangeStart.StartsWith("now"))
								{
									tsStart = TimeSpan.Zero;
								}
								else
								{
									tsStart = TimeSpan.FromSeconds(Convert.ToDouble(checkrange.RangeStart, CultureInfo.InvariantCulture));
								}
							}
							else
							{
								tsStart = TimeSpan.Parse(checkrange.RangeStart);
							}

							if (checkrange.RangeEnd != null)
							{
								m_sessionDesc.SessionRange.RangeEnd = checkrange.RangeEnd;
							}
							break;
						case RangeType.RT_SMPTE:
							throw (new InvalidOperationException(
								"MediaTransport: PlayFromPositionToPosition - Unsupported time format"));
						case RangeType.RT_UTC:
							if (checkrange.RangeEnd != null)
							{
								m_sessionDesc.SessionRange.RangeEnd = checkrange.RangeEnd;
							}
							// For clock ranges the position is the start's distance from the SDP
							// range start, so ten minutes after it gives 00:10:00.
							tsStart = (RtspUtils.UTCDateFromDateString(checkrange.RangeStart) -
							           RtspUtils.UTCDateFromDateString(m_sessionDesc.SessionRange.RangeStart));
							break;
					}
					for (int n = 0; n < aSrcs.Length; n++)
					{
						ClientMediaSession cms = aSrcs[n];
						cms.AbsPosition = tsStart;
					}
				}
				if (strRTPInfo != null)
				{
					// Each comma-separated RTP-Info entry names a stream by url, resolved like SDP
					// control URLs; its seq and rtptime set what the stream expects next and turn
					// on packet validation. Entries for unknown streams are skipped.
					foreach (string strInfo in strRTPInfo.Split(','))
					{
						strRTPInfo = strInfo;
						string strControlUrl = ExtractParamValue(Encoding.UTF8.GetBytes(strRTPInfo), "url");
						if (strControlUrl == null)
						{
							continue;
						}
						if (strControlUrl.ToLower().StartsWith("rtsp"))
						{
							strControlUrl = strControlUrl.Substring(7);
							int lPos = strControlUrl.IndexOf(@"/");
							strControlUrl = strControlUrl.Substring(lPos);
						}
						else
						{
							strControlUrl = m_strBaseControlURI + '/' + strControlUrl;
						}

						ClientMediaSession cms = m_medSrcs[strControlUrl] as ClientMediaSession;
						if (cms == null)
						{
							continue;
						}
						string strVal = ExtractParamValue(Encoding.UTF8.GetBytes(strRTPInfo), "seq");
						if (strVal != null)
						{
							cms.NextSequence = Convert.ToInt32(strVal, 10);
						}
						strVal = ExtractParamValue(Encoding.UTF8.GetBytes(strRTPInfo), "rtptime");
						if (strVal != null)
						{
							cms.NextRTPTime = Convert.ToDouble(strVal);
						}
						cms.ValidatePacketInfo = true;
					}
				}
				if (strSpeed != null)
				{
					double nSpeed = Convert.ToDouble(strSpeed, CultureInfo.InvariantCulture);
					for (int n = 0; n < aSrcs.Length; n++)
					{
						ClientMediaSession cms = aSrcs[n];
						cms.Speed = nSpeed;
					}
				}
				// Only the READY-to-PLAY transition starts streams and keepalives; a PLAY reply in
				// PAUSED or PLAY, such as after a speed change or seek, only updates values.
				if (m_SessionState == RtspSessionState.READY)
				{
					for (int n = 0; n < aSrcs.Length; n++)
					{
						ClientMediaSession cms = aSrcs[n];
						cms.StartMediaSession();
					}
					// No keepalive or side channel is set up when the Server header contains
					// CSRTSPServer.
					if ((strServer == null) || (strServer.IndexOf("CSRTSPServer") < 0))
					{
						if (m_strSourceID == "raldetorsrc")
						{
							if (m_transport == ConnectionProtocol.DEDICATED_TCP) //hikvision
							{
								if (udpListener != null)
								{
									udpListener.Close();
								}
								// Listens on local port 554 for datagrams from the server and
								// passes them to OnUDPListenerDataReceived.
								udpListener = new Galvoza.Core.DataConn.UDPListener(new NetNode(554), new NetNode(m_remoteEndPoint),
									new RxDataHandler(OnUDPListenerDataReceived));
							}
							else
							{
								if (udpConn != null)
								{
									udpConn.Close();
								}
								udpConn = new Galvoza.Core.DataConn.UdpConn(
									string.Format("COE live udp {0}", m_remoteEndPoint),
									new NetNode(m_remoteEndPoint));
							}
							m_refreshTime = 30000;
						}
						// Per source ID keepalive interval; uphallsrc and lorsavexsrc get no
						// timer. The interval is set before CreateKeepaliveTimer because the
						// registration reads it, and raldetorsrc also sends its first keepalive at
						// once.
						switch (m_strSourceID)
						{
							case "uphallsrc":
							case "lorsavexsrc":
								break;
							case "dechmontsrc":
							case "drabevexsrc":
								m_refreshTime = 2000;
								CreateKeepaliveTimer();
								break;
							case "sytatorsrc":
							case "drarenexsrc":
								m_refreshTime = 20000;
								CreateKeepaliveTimer();
								break;
							case "raldetorsrc":
								m_refreshTime = 10000;
								CreateKeepaliveTimer();
								RefreshSession(this, true);
								break;
							default:
								CreateKeepaliveTimer();
								break;
						}
					}
				}
				m_SessionState = RtspSessionState.PLAY;
			}
		}

		/// <summary>
		/// Only PLAY moves to PAUSED; a PAUSE reply or notice in any other state is ignored.
		/// </summary>
		private void ProcessPauseResponse()
		{
			lock (m_objSessionLock)
			{
				switch (m_SessionState)
				{
					case RtspSessionState.PLAY:
						m_SessionState = RtspSessionState.PAUSED;
						break;
					case RtspSessionState.INIT:
					case RtspSessionState.READY:
					case RtspSessionState.PAUSED:
						break;
				}
			}
		}

		/// <summary>
		/// Streams are reset and the state set to INIT under the session lock, so Paused, Stopped
		/// and Running see the change only after the reset.
		/// </summary>
		private void ProcessTeardownResponse()
		{
			lock (m_objSessionLock)
			{
				ResetMediaChannels();
				m_SessionState = RtspSessionState.INIT;
			}
		}

		/// <summary>
		/// Server notice that playback jumped: in PAUSED or PLAY, streams forget their expected RTP
		/// time, sequence and last timestamp and re-validate packets, then sinks are told
		/// POSITION_CHANGED.
		/// </summary>
		private void ProcessPositionChangedRequest()
		{
			ClientMediaSession[] aSrcs = null;

			lock (m_objSessionLock)
			{
				switch (m_SessionState)
				{
					case RtspSessionState.PAUSED:
					case RtspSessionState.PLAY:
						// Make sure that srcs array doesn't get modified while we are referencing it.
						lock (m_medSrcs.SyncRoot)
						{
							if (m_medSrcs.Count == 0)
							{
								return;
							}
							aSrcs = new ClientMediaSession[m_medSrcs.Count];
							m_medSrcs.Values.CopyTo(aSrcs, 0);
						}
						for (int n = 0; n < aSrcs.Length; n++)
						{
							ClientMediaSession cms = aSrcs[n];
							cms.ValidatePacketInfo = true;
							cms.NextRTPTime = 0;
							cms.NextSequence = 0;
							cms.LastMediaTimestamp = -1;
							cms.IsStartOfFrame = false;
						}
						SendCtrlMsgToSourceSinks(MediaSnkCtrl.POSITION_CHANGED, null);
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Server STARTED notice. INIT runs a full Start on the thread pool, because Start sends
		/// SETUP and PLAY and waits for their replies, which would otherwise wait inside message
		/// handling. PLAY only notifies sinks; PAUSED becomes PLAY without notice; READY starts
		/// every stream, moves to PLAY and notifies.
		/// </summary>
		private void ProcessStartRequest()
		{
			ClientMediaSession[] aSrcs = null;

			lock (m_objSessionLock)
			{
				switch (m_SessionState)
				{
					case RtspSessionState.INIT:
						ThreadPool.QueueUserWorkItem(new WaitCallback(StartSession), this);
						break;
					case RtspSessionState.PLAY:
						SendCtrlMsgToSourceSinks(MediaSnkCtrl.STARTED, null);
						break;
					case RtspSessionState.PAUSED:
						m_SessionState = RtspSessionState.PLAY;
						break;
					case RtspSessionState.READY:
						// Make sure that srcs array doesn't get modified while we are referencing it.
						lock (m_medSrcs.SyncRoot)
						{
							if (m_medSrcs.Count == 0)
							{
								return;
							}
							aSrcs = new ClientMediaSession[m_medSrcs.Count];
							m_medSrcs.Values.CopyTo(aSrcs, 0);
						}
						for (int n = 0; n < aSrcs.Length; n++)
						{
							ClientMediaSession cms = aSrcs[n];
							cms.StartMediaSession();
						}
						m_SessionState = RtspSessionState.PLAY;
						SendCtrlMsgToSourceSinks(MediaSnkCtrl.STARTED, null);
						break;
				}
			}
		}

		/// <summary>
		/// A server STOPPED notice resets every stream and returns to INIT from any state, then
		/// notifies sinks.
		/// </summary>
		private void ProcessStopRequest()
		{
			lock (m_objSessionLock)
			{
				switch (m_SessionState)
				{
					case RtspSessionState.INIT:
					case RtspSessionState.READY:
					case RtspSessionState.PAUSED:
					case RtspSessionState.PLAY:
						ResetMediaChannels();
						m_SessionState = RtspSessionState.INIT;
						SendCtrlMsgToSourceSinks(MediaSnkCtrl.STOPPED, null);
						break;
				}
			}
		}

		/// <summary>
		/// Disposal is queued so it does not run inside message handling; sinks are told
		/// SOURCE_SHUTDOWN at once.
		/// </summary>
		private void ProcessShutdownRequest()
		{
			lock (m_objSessionLock)
			{
				ThreadPool.QueueUserWorkItem(new WaitCallback(DestroySession));
				SendCtrlMsgToSourceSinks(MediaSnkCtrl.SOURCE_SHUTDOWN, null);
			}
		}

		/// <summary>
		/// Uses the PAUSE reply transition from PLAY to PAUSED; the session lock is entered again
		/// there, which Monitor allows on the same thread.
		/// </summary>
		private void ProcessPauseRequest()
		{
			lock (m_objSessionLock)
			{
				ProcessPauseResponse();
				SendCtrlMsgToSourceSinks(MediaSnkCtrl.PAUSED, null);
			}
		}

		/// <summary>
		/// Replaces the supported-command list from the Public header: DESCRIBE, SETUP, PLAY gives
		/// DESCRIBE, SETUP and PLAY without spaces. A reply without Public leaves the list as it
		/// was.
		/// </summary>
		private void ProcessOptionsRequest(string strPublic)
		{
			if (strPublic != null)
			{
				string[] strSupportedCmds = strPublic.Split(',');
				for (int i = 0; i < strSupportedCmds.Length; i++)
				{
					strSupportedCmds[i] = strSupportedCmds[i].Trim();
				}
				m_arrSupportedCmds = new ArrayList(strSupportedCmds);
			}
		}

		/// <summary>
		/// Sets a server-announced speed on every stream and forwards it to sinks; with no streams
		/// nothing is sent.
		/// </summary>
		private void ProcessSpeedRequest(double nSpeed)
		{
			ClientMediaSession[] aSrcs = null;

			lock (m_objSessionLock)
			{
				// Make sure that srcs array doesn't get modified while we are referencing it.
				lock (m_medSrcs.SyncRoot)
				{
					if (m_medSrcs.Count == 0)
					{
						return;
					}
					aSrcs = new ClientMediaSession[m_medSrcs.Count];
					m_medSrcs.Values.CopyTo(aSrcs, 0);
				}

				for (int n = 0; n < aSrcs.Length; n++)
				{
					ClientMediaSession cms = aSrcs[n];
					cms.Speed = nSpeed;
				}
				SendCtrlMsgToSourceSinks(MediaSnkCtrl.SPEED_CHANGED, nSpeed);
			}
		}

		/// <summary>
		/// Entry point for everything the transport delivers. Replies are matched to pending
		/// requests by CSeq and, on 200, applied by method before the handler is completed; replies
		/// with no pending entry are dropped. Server requests are answered 200, and SET_PARAMETER
		/// asyncstate notices drive state changes. Anything else is interleaved media, routed to
		/// the stream whose data channel matches.
		/// </summary>
		private void OnClientMessage(IMessage msg)
		{
			RtspMessage rtspMsg = msg as RtspMessage;
			if (rtspMsg.RtspMessageType != RtspMsgType.RMT_MEDIADATA)
			{
				WebMessage webMsg = rtspMsg.RtspMsg as WebMessage;
				if (webMsg == null)
				{
					return;
				}
				if (webMsg.IsResponse)
				{
					MsgRspHandler rspHandler = null;

					// No handler means a request sent without one, such as a keepalive, or one
					// whose wait already timed out.
					rspHandler = m_PendingRequests[webMsg.CSequence] as MsgRspHandler;
					if (rspHandler == null)
					{
						return;
					}
					try
					{
						// Removed before processing so a second reply with the same CSeq finds
						// nothing.
						m_PendingRequests.Remove(webMsg.CSequence);

						rspHandler.ResponseMessage = webMsg;
						// Non-200 replies are only stored on the handler; the sender reads the
						// status itself.
						if (webMsg.StatusCode == (uint)WebMsgStatus.WEBMSG_STATUS_OK)
						{
							WebMessage reqMsg = rspHandler.RequestMessage as WebMessage;
							WebMessage rspMsg = rspHandler.ResponseMessage as WebMessage;

							switch (reqMsg.Method)
							{
								case MethodType.MT_SETUP:
									{
										// The SETUP request path is the stream's control URI,
										// which is also its key in m_medSrcs.
										ClientMediaSession setupCms = (ClientMediaSession)(m_medSrcs[reqMsg.UrlPath]);
										if (setupCms == null)
										{
											return;
										}
										string strTransport = (string)rspMsg[HeaderFieldType.HFT_TRANSPORT];
										string strSession = (string)rspMsg[HeaderFieldType.HFT_SESSION_ID];
										ProcessSetupResponse(setupCms, strTransport, strSession);
									}
									break;
								case MethodType.MT_DESCRIBE:
									{
										// Without a Content-Type, or with one other than SDP, the
										// DESCRIBE reply is not parsed and m_sessionDesc stays
										// unset, which the constructor reports as failure.
										if (rspMsg[HeaderFieldType.HFT_CONTENTTYPE] != null)
										{
											string strContentType = (string)rspMsg[HeaderFieldType.HFT_CONTENTTYPE];
											if (strContentType.ToLower().IndexOf("application/sdp") < 0)
											{
												return;
											}
											ProcessDescriptionResponse(rspMsg.Content);
										}
									}
									break;
								case MethodType.MT_PLAY:
									{
										string strRangeInfo = (string)rspMsg[HeaderFieldType.HFT_RANGE];
										string strInfo = (string)rspMsg[HeaderFieldType.HFT_RTP_INFO];
										string strSpeed = (string)rspMsg[HeaderFieldType.HFT_SPEED];
										string strServer = (string)rspMsg[HeaderFieldType.HFT_SERVER];
										ProcessPlayResponse(strRangeInfo, strInfo, strSpeed, strServer);
									}
									break;
								case MethodType.MT_PAUSE:
									ProcessPauseResponse();
									break;
								case MethodType.MT_OPTIONS:
									{
										string strPublic = (string)rspMsg[HeaderFieldType.HFT_PUBLIC];
										ProcessOptionsRequest(strPublic);
									}
									break;
								case MethodType.MT_TEARDOWN:
									ProcessTeardownResponse();
									break;
								case MethodType.MT_REDIRECT:
									break;
								case MethodType.MT_GET_PARAMETER:
									break;
								case MethodType.MT_SET_PARAMETER:
									break;
								case MethodType.MT_RECORD:
									break;
							}
						}
					}
					finally
					{
						// Complete runs after the processing above and is reached even when that
						// processing throws or returns early.
						if (rspHandler != null)
						{
							rspHandler.Complete();
						}
					}
				}
				else
				{
					try
					{
						// Body format is name:value CRLF. For asyncstate the value is a
						// MediaSnkCtrl name, case-insensitive, optionally followed by & and an
						// argument: speed_changed&2 gives SPEED_CHANGED with speed 2. Names that
						// are not MediaSnkCtrl members are ignored.
						if (webMsg.Method == MethodType.MT_SET_PARAMETER)
						{
							string strName = null;
							string strVal = null;

							TextMsgBuffer mtxt = new TextMsgBuffer(webMsg.Content);
							mtxt.ReadToken(":", ref strName, TMBFLAGS.IGNOREWS);
							mtxt.ReadToken("\r\n", ref strVal, TMBFLAGS.IGNOREWS);
							if (strName == "asyncstate")
							{
								string[] lstring = strVal.Split('&');
								if (Enum.IsDefined(typeof (MediaSnkCtrl), lstring[0].ToUpper()))
								{
									MediaSnkCtrl snkCtrl = (MediaSnkCtrl) Enum.Parse(typeof (MediaSnkCtrl),
									                                                 lstring[0].ToUpper(), false);
									switch (snkCtrl)
									{
										case MediaSnkCtrl.POSITION_CHANGED:
											ProcessPositionChangedRequest();
											break;
										case MediaSnkCtrl.STARTED:
											ProcessStartRequest();
											break;
										case MediaSnkCtrl.STOPPED:
											ProcessStopRequest();
											break;
										case MediaSnkCtrl.SOURCE_SHUTDOWN:
											ProcessShutdownRequest();
											break;
										case MediaSnkCtrl.PAUSED:
											ProcessPauseRequest();
											break;
										case MediaSnkCtrl.UNPAUSED:
											// Held across the start and the notice so no other
											// state change slips between them.
											lock (m_objSessionLock)
											{
												ProcessStartRequest();
												SendCtrlMsgToSourceSinks(MediaSnkCtrl.UNPAUSED, null);
											}
											break;
										case MediaSnkCtrl.SPEED_CHANGED:
											if (lstring.Length < 2)
											{
												break;
											}
											double nSpeed = double.Parse(lstring[1], CultureInfo.InvariantCulture);
											ProcessSpeedRequest(nSpeed);
											break;
										case MediaSnkCtrl.SET_UTC_STARTTIME:
											if (lstring.Length < 2)
											{
												break;
											}
											// The argument is a tick count for a DateTime.
											DateTime utcStartTime = new DateTime(Int64.Parse(lstring[1]));
											SendCtrlMsgToSourceSinks(MediaSnkCtrl.SET_UTC_STARTTIME, utcStartTime);
											break;
									}
								}
							}
						}
					}
					finally
					{
						// Every server request gets 200 OK, whatever its method, body or
						// processing outcome.
						SendStatusResponse(webMsg, (int)WebMsgStatus.WEBMSG_STATUS_OK);
						if (webMsg != null)
						{
							webMsg.Dispose();
						}
					}
				}
				return;
			}

			// Interleaved media path. Packets are dropped while m_fValid is false or when no
			// stream's data channel matches the packet's channel.
			InterleavedRTSPMediaPacket imsg = rtspMsg.RtspMsg as InterleavedRTSPMediaPacket;
			if (!m_fValid)
			{
				imsg.Dispose();
				return;
			}

			//Look for the correct media id
			ClientMediaSession cms = null;
			bool fFoundMedChannel = false;
			if (m_medSrcs.Count > 0)
			{
				lock (m_medSrcs.SyncRoot)
				{
					for (int n = 0; n < m_medSrcs.Count; n++)
					{
						cms = (ClientMediaSession)m_medSrcs[n];
						if ((cms.TransportParameters != null))
						{
							if ((cms.TransportParameters.DataChannelID == imsg.ChannelID))
							{
								fFoundMedChannel = true;
								break;
							}
						}
					}
				}
			}
			if (!fFoundMedChannel)
			{
				imsg.Dispose(); //throw away if noone watching...;
				return;
			}
			// MessageLength acts as the header length, since the payload below starts that many
			// bytes into the content; a value outside 0 to ContentSize drops the packet.
			CDSFRtpDataHeader rtpMsgHdr = new CDSFRtpDataHeader(imsg.Content);
			if ((rtpMsgHdr.MessageLength < 0) || (rtpMsgHdr.MessageLength > m_msgTransport.ContentSize))
			{
				imsg.Dispose();
				return;
			}

			// The first packet seen (while m_nLastSequnce is 0) is marked start of frame if it has
			// a plain RTP header.
			if (m_nLastSequnce == 0)
			{
				m_nLastSequnce = rtpMsgHdr.SequenceNumber;
				if (!rtpMsgHdr.IsCSRTPHeader)
				{
					rtpMsgHdr.IsStartOfFrame = true;
				}
			}
			else
			{
				m_nLastSequnce = rtpMsgHdr.SequenceNumber;
			}


			MediaDescription newMediaDesc = null;
			// Packets with the CS header carry their own media type; plain RTP packets use the
			// stream's description from the SDP.
			if (rtpMsgHdr.IsCSRTPHeader)
			{
				newMediaDesc = new MediaDescription(rtpMsgHdr.MediaMajor,
					rtpMsgHdr.MediaMinor, rtpMsgHdr.MediaFamily,
					ProfileType.PFL_RTP_CDSF);
			}
			else
			{
				newMediaDesc = cms.Description;
			}
			SrcProfInfo srcInfo = new SrcProfInfo(newMediaDesc, rtpMsgHdr.TimeStamp, rtpMsgHdr.SequenceNumber, 0);
			// The payload is the transport's buffer from ContentOffset + MessageLength for
			// ContentSize - MessageLength bytes: 1400 bytes of content with a 12-byte header give
			// a 1388-byte payload starting 12 bytes in.
			MediaPacket sinkPacket = new MediaPacket(srcInfo,
				m_msgTransport.ContentData, (uint)(rtpMsgHdr.MessageLength + m_msgTransport.ContentOffset),
				(uint)(m_msgTransport.ContentSize - rtpMsgHdr.MessageLength), null);

			if (rtpMsgHdr.IsMarker)
			{
				sinkPacket.Type |= PacketType.PKT_ENDOFFRAME;
			}

            // The RTP marker ends a frame. Plain headers only report start of frame; CS headers
            // add key frame, OSD and watermark flags and set the stream's absolute position from
            // the header.
            if (!rtpMsgHdr.IsCSRTPHeader)
			{
                if (rtpMsgHdr.IsStartOfFrame)
				{
					sinkPacket.Type |= PacketType.PKT_STARTOFFRAME;
				}
			}
			else
			{
				if (rtpMsgHdr.IsIFrame) { sinkPacket.Type |= PacketType.PKT_KEYFRAME; }
				if (rtpMsgHdr.IsStartOfFrame) { sinkPacket.Type |= PacketType.PKT_STARTOFFRAME; }
				if (rtpMsgHdr.IsOSDData) { sinkPacket.Type |= PacketType.PKT_OSDTEXTANDWM; }
				if (rtpMsgHdr.IsWaterMarked)
				{
					sinkPacket.Type |= PacketType.PKT_WATERMARKED;
					sinkPacket.Watermark = rtpMsgHdr.CSWaterMark;
				} 
				cms.IsGalvozaRTP = true;
                cms.AbsPosition = rtpMsgHdr.AbsoluteTimestamp;
			}
            // The parsed header travels with the packet for sinks that need RTP details.
            sinkPacket.MediaParameters["rtpheader"] = rtpMsgHdr;
		
			try
			{
				cms.SendMedia(sinkPacket);
			}
			catch
			{
			}
            // The message is disposed after SendMedia returns, including when it throws.
            imsg.Dispose(); // finished now
		}
		#region ITransportUser Members

		void ITransportUser.OnTransportEvent(MessageTransport msgTransport, TransportEvent evTransport)
		{
			// A network error disposes the session on the thread pool rather than inside the
			// transport callback.
			if (evTransport == TransportEvent.TE_NETWORK_ERROR)
			{
				ThreadPool.QueueUserWorkItem(new WaitCallback(DestroySession));
			}
		}


		/// <summary>
		/// Every incoming message is parsed as an RtspMessage, which OnClientMessage splits into
		/// web messages and interleaved media.
		/// </summary>
		IMessage ITransportUser.CreateMessage()
		{
			return (new RtspMessage());
		}

		void ITransportUser.OnTransportMessage(MessageTransport msgTransport, IMessage msg)
		{
			OnClientMessage(msg);
		}

		#endregion


		#region IMediaContainer Members
		MediaDescription[] IMediaContainer.MediaDescriptions
		{
			get
			{
				return ((MediaDescription[])(m_aMedDesc.ToArray(typeof(MediaDescription))));
			}
		}

		ICollection IMediaContainer.Sources
		{
			get
			{
				return (m_medSrcs.Values);
			}
		}

		string[] IMediaContainer.SourceNames
		{
			get
			{
				return ((string[])(m_aNames.ToArray(typeof(string))));
			}
		}

		/// <summary>
		/// * returns the session itself; any other ID is looked up as a control path key, giving
		/// null when absent.
		/// </summary>
		IMediaSource IMediaContainer.GetSource(string strSourceID)
		{
			object objSrc = null;

			if (strSourceID != "*")
			{
				objSrc = m_medSrcs[strSourceID];
			}
			else
			{
				objSrc = this;
			}
			if (objSrc == null)
			{
				return (null);
			}
			return ((IMediaSource)objSrc);
		}

		public IMediaSource this[int nCtr]
		{
			get
			{
				return ((IMediaSource)m_medSrcs[nCtr]);
			}
		}
		#endregion

		#region IMediaSourceControl Members

		string[] IMediaSourceControl.ListControls()
		{
			return ((string[])(m_arrControls.ToArray(typeof(string))));
		}

		string[] IMediaSourceControl.ListParameters()
		{
			return ((string[])(m_arrParameters.ToArray(typeof(string))));
		}

		void IMediaSourceControl.Start()
		{
			((IMediaSourceControl)this).Start(1.0);
		}

		/// <summary>
		/// Sends SETUP for every stream, then PLAY. Failure at the SETUP stage, which happens only
		/// when there are no streams, disposes and throws; a failed PLAY throws but leaves the
		/// session alive.
		/// </summary>
		void IMediaSourceControl.Start(double speed)
		{
			this.CheckDisposed();
			if (!NegotiateMediaTransport())
			{
				m_msgTransport.IsEnabled = false;
				Dispose();
				throw (new InvalidOperationException(
					"RtspClientSession.Start: Failed to negotiate and setup media transport"));
			}
			if (!ResumePlay())
			{
				throw (new InvalidOperationException(
					"RtspClientSession.Start: Failed to start RTSP session"));
			}
		}

		/// <summary>
		/// Live sources report MaxValue; recordings report the SDP range length, or the current
		/// position once playback has passed it. Each call may send GET_PARAMETER endtime: a
		/// complete recording keeps polling until RETRY_COUNT reads agree with the SDP and becomes
		/// active if the end moves, and an active one re-reads near its end and becomes complete
		/// after RETRY_COUNT unchanged checks.
		/// </summary>
		TimeSpan IMediaSourceControl.TotalLength
		{
			get
			{
				if (((IMediaSourceControl)this).IsCapable(MedSrcCaps.CAN_GET_LENGTH))
				{
					Range oRange = null;
					string strEnd = null;
					string strSpeed = null;
					TimeSpan tsDuration = CalculateLength();
					TimeSpan tsCurPos = ((IMediaSourceControl)this).AbsPosition;


					if ((m_sessionDesc == null) || (m_sessionDesc.SessionRange == null))
					{
						return (TimeSpan.Zero);
					}
					oRange = m_sessionDesc.SessionRange;

					switch (m_mediaSourceType)
					{
						case MediaSourceType.MST_ACTIVE_RECORDING: //implies that we have a pingreport
							// Within 2 s of the known end, e.g. at 58 s of a 60 s recording,
							// endtime is fetched again; a failed fetch counts as unchanged.
							if (tsCurPos >= (tsDuration - TimeSpan.FromSeconds(2))) //if we are close to the end, check the active length again!
							{
								try
								{
									strEnd = (string) ((IMediaSourceControl) this).GetParameter("endtime");
								}
								catch (Exception)
								{
									strEnd = oRange.RangeEnd;
								}
								if (strEnd != oRange.RangeEnd)
								{
									if (strEnd != null)
									{
										// A moved end restarts the retry budget, recomputes the
										// length and re-reads the speed, sending it back through
										// the Speed setter.
										oRange.RangeEnd = strEnd;
										m_nRetryCount = RETRY_COUNT;
										//If the position is greater than current position, then use the new finish point to determine the length else keep it as is
										tsDuration = CalculateLength();
										//Hmm I dont like the idea of the client having to get the 'speed' parameter
										//But the speed must be reset to normal after the length of the recording is determined, because
										//we need to start a new RTSP session since we no longer know if a finish point exists (because we are idle in the portal) 
										try
										{
											strSpeed = (string)((IMediaSourceControl)this).GetParameter("speed");
										}
										catch (Exception)
										{
											strSpeed = "1.0";
										}
										if (strSpeed != null)
										{
											((IMediaSourceControl)this).Speed = Convert.ToDouble(strSpeed, CultureInfo.InvariantCulture);
										}
									}
								}
								else if (m_nRetryCount == 0)
								{
									if (m_mediaSourceType == MediaSourceType.MST_ACTIVE_RECORDING)
									{
										LOG.WARN_EX("Switching from active to complete recording");
									}
									m_mediaSourceType = MediaSourceType.MST_COMPLETE_RECORDING;
								}
								else
								{
									m_nRetryCount--;
								}
							}
							break;
						case MediaSourceType.MST_COMPLETE_RECORDING: //implies that we dont have a pingreport, so double check its not a storage scheduled event!
							// While retries remain, each call re-reads endtime and a new value
							// means the recording is still growing; after RETRY_COUNT unchanged
							// reads polling stops.
							if (m_nRetryCount > 0)
							{
								try
								{
									strEnd = (string) ((IMediaSourceControl) this).GetParameter("endtime");
								}
								catch (Exception)
								{
									strEnd = oRange.RangeEnd;
								}
								if ((strEnd != null) && (strEnd != oRange.RangeEnd))
								{
									m_mediaSourceType = MediaSourceType.MST_ACTIVE_RECORDING;
									m_nRetryCount = RETRY_COUNT;
									m_sessionDesc.SessionRange.RangeEnd = strEnd;
								}
								else
								{
									m_nRetryCount--;
								}
							}
							break;
						default:
							return (TimeSpan.MaxValue);
					}
					//check if the pos is greater than the endpoint and fix!
					if (tsCurPos > tsDuration)
					{
						return (tsCurPos);
					}
					return (tsDuration);
				}
				return (TimeSpan.MaxValue); //FFFF max Offset means that it'll never reach live, so nevery show as live
			}
		}

		/// <summary>
		/// Returns null unless the server lists GET_PARAMETER, CAN_USE_PARAMETERS is set and the
		/// name is in m_arrParameters. absStartPositionUTC is answered from the first stream
		/// without a request; other names are fetched with a blocking GET_PARAMETER and the value
		/// for that name is extracted from the reply body as a string.
		/// </summary>
		object IMediaSourceControl.GetParameter(string name)
		{
			object objRes = null;
			MsgRspHandler rspHandler = null;
			if (!IsCommandSupported("GET_PARAMETER"))
			{
				return (null);
			}
			if (((IMediaSourceControl)this).IsCapable(MedSrcCaps.CAN_USE_PARAMETERS) &&
				IsValidParameter(name))
			{
				switch (name)
				{
					case "absStartPositionUTC":
						lock (m_medSrcs.SyncRoot)
						{
							if (m_medSrcs.Count == 0)
							{
								return (DateTime.MinValue);
							}
							return (((ClientMediaSession)(m_medSrcs[0])).StartTimeUTC);
						}
					default:
						rspHandler = GetRemoteParam(name, true);
						if (rspHandler != null)
						{
							try
							{
								objRes = ExtractParamValue(((rspHandler.ResponseMessage as IMessage).Content.ToArray()), name);
							}
							finally
							{
								rspHandler.Dispose();
							}
						}
						break;
				}
			}
			return (objRes);
		}

		double IMediaSourceControl.Speed
		{
			get
			{
				// The first stream stands for the whole session; 1.0 when there are no streams.
				lock (m_medSrcs.SyncRoot)
				{
					if (m_medSrcs.Count == 0)
					{
						return (1.0);
					}
					return (((ClientMediaSession)(m_medSrcs[0])).Speed);
				}
			}
			set
			{
				// Without CAN_SET_SPEED the value is ignored; a rejected or timed-out request only
				// logs a warning.
				if (((IMediaSourceControl)this).IsCapable(MedSrcCaps.CAN_SET_SPEED))
				{
					if (!ChangePlaySpeedParam(value))
					{
						LOG.WARN_SDK("Failed to update speed of media source");
					}
				}
			}
		}

		/// <summary>
		/// Sends TEARDOWN with the stop notice and waits up to 8000 ms.
		/// </summary>
		void IMediaSourceControl.Stop()
		{
			this.CheckDisposed();
			TeardownSession(true);
		}

		/// <summary>
		/// sourceRealTimestamp turns the current absolute position into a DateTime with the same
		/// ticks; the frame-step and PTZ controls become SET_PARAMETER calls, with PTZ bytes
		/// hex-encoded. Unknown names do nothing and return null; the SET_PARAMETER ones throw if
		/// the server does not list it.
		/// </summary>
		object IMediaSourceControl.Control(string name, object value)
		{
			object objRes = null;

			switch (name)
			{
				case "sourceRealTimestamp": //IF YOU CHANGE THIS PLEASE CHANGE SPARX TOO
					objRes = new DateTime(((IMediaSourceControl)this).AbsPosition.Ticks);
					break;
				case "playSkipOneFrameFW":
					SetRemoteParam("fwdframe", null);
					break;
				case "playSkipOneIFrameBW":
					SetRemoteParam("bckframe", null);
					break;
				case "ptzRawData":
					SetRemoteParam("ptzrawdata", Galvoza.Core.Utilities.HexEncoding.ToString((byte[])value));
					break;
			}

			return (objRes);
		}

		bool IMediaSourceControl.Paused
		{
			get
			{
				bool fRes = false;
				lock (m_objSessionLock)
				{
					fRes = (m_SessionState == RtspSessionState.PAUSED);
				}
				return (fRes);
			}
			// Without PAUSE in the server's command list both true and false are ignored; false
			// sends a plain PLAY.
			set
			{
				this.CheckDisposed();
				if (!IsCommandSupported("PAUSE"))
				{
					return;
				}
				if (value)
				{
					PausePlay();
				}
				else
				{
					ResumePlay();
				}
			}
		}

		bool IMediaSourceControl.Stopped
		{
			get
			{
				bool fRes = false;
				lock (m_objSessionLock)
				{
					fRes = (m_SessionState == RtspSessionState.INIT);
				}
				return (fRes);
			}
		}

		void IMediaSourceControl.SetParameter(string name, object value)
		{
			if (((IMediaSourceControl)this).IsCapable(MedSrcCaps.CAN_USE_PARAMETERS) &&
				IsValidParameter(name))
			{
				SetRemoteParam(name, value);
			}
		}

		void IMediaSourceControl.KeyFrame()
		{
		}

		bool IMediaSourceControl.Running
		{
			get
			{
				bool fRes = false;
				lock (m_objSessionLock)
				{
					// Running covers both PLAY and PAUSED.
					fRes = ((m_SessionState == RtspSessionState.PLAY) || (m_SessionState == RtspSessionState.PAUSED));
				}
				return (fRes);
			}
		}

		TimeSpan IMediaSourceControl.AbsPosition
		{
			get
			{
				lock (m_medSrcs.SyncRoot)
				{

					if (m_medSrcs.Count == 0)
					{
						return (TimeSpan.Zero);
					}
					return (((ClientMediaSession)(m_medSrcs[0])).AbsPosition);
				}
			}
			set
			{
				// Setting sends a seek PLAY; the getter reflects it only after the reply's Range
				// updates the streams.
				ChangePlayPosParam(value);
			}
		}

		/// <summary>
		/// Relative seek from the first stream's position, so -5 s at 20 s seeks to 15 s.
		/// </summary>
		TimeSpan IMediaSourceControl.RelPosition
		{
			set
			{
				((IMediaSourceControl)this).AbsPosition = ((IMediaSourceControl)this).AbsPosition + value;
			}
		}

		int IMediaSourceControl.IFrameOffset
		{
			set
			{
			}
		}

		MedSrcCaps IMediaSourceControl.GetCapabilities()
		{
			return (m_SrcCaps);
		}

		bool IMediaSourceControl.IsCapable(MedSrcCaps cap)
		{
			// All requested bits must be present: asking for CAN_SET_SPEED | CAN_GET_SPEED needs
			// both.
			return ((m_SrcCaps & cap) == cap);
		}

		double IMediaSourceControl.MaxSpeed
		{
			get
			{
				lock (m_medSrcs.SyncRoot)
				{
					if (m_medSrcs.Count == 0)
					{
						// Defaults of 10 and -10 when there are no streams.
						return (10f);
					}
					return (((ClientMediaSession)(m_medSrcs[0])).MaxSpeed);
				}
			}
		}

		double IMediaSourceControl.MinSpeed
		{
			get
			{
				lock (m_medSrcs.SyncRoot)
				{
					if (m_medSrcs.Count == 0)
					{
						return (-10f);
					}
					return (((ClientMediaSession)(m_medSrcs[0])).MinSpeed);
				}
			}
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Suppresses finalization, then disposes once under the base SyncRoot.
		/// </summary>
		protected override void Dispose(bool fDisposing)
		{
			GC.SuppressFinalize(this);
			InternalDispose(fDisposing);
		}

		/// <summary>
		/// Order matters: TEARDOWN is sent with a 0 ms wait while the transport still exists, then
		/// UDP side channels close, pending handlers are disposed, the transport is disposed,
		/// streams are disposed, and the no-sinks callback is queued last. Errors in each step are
		/// swallowed so the rest still run, and the base Dispose runs in finally.
		/// </summary>
		protected void InternalDispose(bool fDisposing)
		{
			lock (this.SyncRoot)
			{
				if (!this.IsDisposed)
				{
					try
					{
						if (fDisposing)
						{
							MsgRspHandler rspHandler = null;
							// Make sure that the media is stopped
							try
							{
								TeardownSession(false);
							}
							catch
							{
							}
                            if (udpListener != null)
                            {
                                udpListener.Close();
                                udpListener = null;
                            }

                            if (udpConn != null)
                            {
                                udpConn.Close();
                                udpConn = null;
                            }

							// Handlers still waiting for replies are disposed, then the table is
							// cleared under its lock.
							if (m_PendingRequests != null)
							{
								lock (m_PendingRequests.SyncRoot)
								{
									foreach (DictionaryEntry kvp in m_PendingRequests)
									{
										rspHandler = kvp.Value as MsgRspHandler;
										try
										{
											rspHandler.Dispose();
										}
										catch
										{
										}
									}
									m_PendingRequests.Clear();
								}
							}
							if (m_msgTransport != null)
							{
								try
								{
									m_msgTransport.Dispose();
								}
								catch
								{
								}
								m_msgTransport = null;
							}

							//Shutdown the media transport channels and streams
							ClientMediaSession[] aSrcs = null;

							lock (m_medSrcs.SyncRoot)
							{
								aSrcs = new ClientMediaSession[m_medSrcs.Count];
								m_medSrcs.Values.CopyTo(aSrcs, 0);
							}
							for (int n = 0; n < aSrcs.Length; n++)
							{
								ClientMediaSession cms = aSrcs[n];
								try
								{
									cms.Dispose();
								}
								catch
								{
								}
							}
							ThreadPool.QueueUserWorkItem(new WaitCallback(RemoveClientSession), this);
						}
					}
					finally
					{
						// Call the base class's Dispose routine
						base.Dispose(fDisposing);
					}
				}
			}
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Stop wrapped in a WaitCallback signature.
		/// </summary>
		internal void StopSession(object objState)
		{
			((IMediaSourceControl)this).Stop();
		}

		//This gets the length, not a guarentee!
		internal TimeSpan CalculateLength()
		{
			// Length from the SDP range: npt=10-70 gives 60 s, a start of now counts as 0,
			// hh:mm:ss values go through TimeSpan.Parse, and a missing npt end counts as 0, so
			// npt=10- gives -10 s. Clock ranges subtract the start date from the end date. Zero
			// when there is no range; SMPTE throws.
			Range range = null;

			TimeSpan lenVal = TimeSpan.Zero;
			TimeSpan tsStart = TimeSpan.Zero;
			TimeSpan tsEnd = TimeSpan.Zero;

			if ((m_sessionDesc == null) || (m_sessionDesc.SessionRange == null))
			{
				return (lenVal);
			}
			range = m_sessionDesc.SessionRange;
			switch (range.RangeUnits)
			{
				case RangeType.RT_NPT:
					if (range.RangeStart.IndexOf(':') < 0) //seconds
					{
						if (range.RangeStart.StartsWith("now"))
						{
							tsStart = TimeSpan.Zero;
						}
						else
						{
							tsStart = TimeSpan.FromSeconds(Convert.ToDouble(range.RangeStart, CultureInfo.InvariantCulture));
						}
					}
					else
					{
						tsStart = TimeSpan.Parse(range.RangeStart);
					}

					if ((range.RangeEnd != null) && (range.RangeEnd.IndexOf(':') < 0)) //seconds
					{
						tsEnd = TimeSpan.FromSeconds(Convert.ToDouble(range.RangeEnd, CultureInfo.InvariantCulture));
					}
					else if (range.RangeEnd != null)
					{
						tsEnd = TimeSpan.Parse(range.RangeEnd);
					}
					lenVal = (tsEnd - tsStart);
					break;
				case RangeType.RT_UTC:
					lenVal = (RtspUtils.UTCDateFromDateString(range.RangeEnd) -
					          RtspUtils.UTCDateFromDateString(range.RangeStart));
					break;
				case RangeType.RT_SMPTE:
					throw (new InvalidOperationException(
						"CalculateLength - Unsupported time format"));
			}
			return (lenVal);
		}

		#endregion
	}
}
