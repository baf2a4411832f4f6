///////////////////////////////////////////////////////////////////////////////
// FILENAME		: BaseRTPSource.cs
// DESCRIPTION	: Class encapsulating a RTP source such as Welvara.   
//
///////////////////////////////////////////////////////////////////////////////
#define EXTRADEBUGOUTPUT 

using System;
using System.IO;
using System.Security;
using System.Security.Permissions;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Text.RegularExpressions;
using System.Timers;
using System.Net;
using System.Net.Sockets;

using Galvoza.Core;
using Galvoza.Core.Utilities;
using Galvoza.Core.DataConn;
using Galvoza.Core.Media;
using Galvoza.Core.Logging;
using Galvoza.Core.Media.RTP;
using Galvoza.Core.Media.RTSP;
using Welvara;

namespace Galvoza.Welvara
{
	/// <summary>
	/// Base for sources that take RTP datagrams from a UDP connection and pass each one on as a
	/// media packet. Subclasses set up the remote session and must supply StopStreaming, which
	/// Dispose runs before the socket is closed.
	/// </summary>
	internal abstract class BaseRTPSource : BaseMedSrc
	{
		/// <summary>
		/// Receiving socket. It is set by StartStreaming and cleared in Dispose, and its receiving
		/// state is what IsStarted reports.
		/// </summary>
		protected UdpConn m_conn;
		protected NetNode m_remoteEndPoint;
		protected NetNode m_localEndPoint;
		protected ConnectionProtocol m_connType;
		/// <summary>
		/// Sequence number of the last datagram handled. It is written for every packet and is not
		/// read anywhere in this class.
		/// </summary>
		protected int m_lastSequence;
		protected long m_nLastTimestamp = -1L;
		/// <summary>
		/// True when the next datagram begins a new frame. It starts true so the first datagram
		/// received is marked as a frame start, and it is set again after every end-of-frame
		/// datagram.
		/// </summary>
		protected bool m_startEndMarker = true;

		/// <summary>
		/// The remote endpoint may be null here. A subclass can fill m_remoteEndPoint before
		/// calling StartStreaming.
		/// </summary>
		public BaseRTPSource(string strSourceID, NetNode localAddr, NetNode remoteAddr, ConnectionProtocol connType) :
			base(strSourceID, new MediaDescription(MediaMajorType.MMT_UNKNOWN, MediaMinorType.MMT_UNKNOWN, MediaFamilyType.MFT_WELVARA))

		{
			m_localEndPoint = localAddr;
			m_remoteEndPoint = remoteAddr;
			m_connType = connType;
		}
		
		protected override bool IsStarted
		{
			get
			{ 
				// Read under SyncRoot so the check sees the same connection state that Dispose
				// changes while it holds the lock.
				lock(SyncRoot)
				{
					return m_conn != null && m_conn.IsReceiving;
				}
			}
		}

		protected override void StartStreaming()
		{ 
			try
			{
				// This throw sits inside the try, so a second start also reaches the catch below,
				// which disposes the source before rethrowing.
				if(IsStarted)
				{
					throw new InvalidOperationException("RTP Source has already been started");
				}

				// PassiveUDP builds the connection from the remote endpoint. Every other protocol
				// uses the local endpoint.
				if(m_connType == ConnectionProtocol.PassiveUDP)
				{
					m_conn = new UdpConn(SourceName, m_remoteEndPoint);
				}
				else 
				{
					m_conn = new UdpConn(m_localEndPoint, SourceName);
				}

				// Each datagram received is delivered to OnNetworkData with its byte count and a
				// UTC timestamp.
				m_conn.StartReceive(new RxDataHandler(OnNetworkData));
				m_conn.ConnectionLost += new EventHandler(OnConnectionLost);
			}
			catch(Exception ex)
            {
                LOG.DEBUG(ex);
				// On any failure the source is disposed, which also runs the subclass
				// StopStreaming, and the exception is rethrown. In that case base.StartStreaming
				// is never reached.
				Dispose();
				throw ex;
			}

			// Reached only once the connection has started receiving.
			base.StartStreaming ();
		}

		protected abstract void StopStreaming();

		protected override bool LiveSource
		{
			get
			{
				return true;
			}
		}

		protected override void Dispose( bool fDisposing )
		{
			lock(SyncRoot)
			{
				try
				{
					// If IsDisposed is already set, the cleanup below is skipped and only
					// base.Dispose runs.
					if(!IsDisposed)
					{
						// Managed cleanup runs in this order: subclass StopStreaming first, then
						// the socket is closed and released.
						if( fDisposing )
						{
							//cleanup managed objects
							StopStreaming();

							if(m_conn != null)
							{
								m_conn.Close();
								m_conn = null;
							}
						}
					}
				}
				finally
				{
					// Placed in finally so base cleanup still happens when StopStreaming or Close
					// throws.
					base.Dispose( fDisposing );
				}
			}
		}

		private void MarkKeyFrames(MediaPacket mPacket)
		{
			// Searches only the payload, from PayloadOffset for PayLoadLength bytes. A negative
			// result means no start code was found, and the packet is left unmarked.
			int StartCodePos = RtspUtils.GetStartCode(mPacket.MediaData, (int)mPacket.PayLoadLength, (int)mPacket.PayloadOffset,  0x01B6);

			// If we find an start code, interprit it like we would a Mpeg-4 End of frame I frame or SPS
			if(StartCodePos >= 0)
			{
				// The top two bits of the byte at the returned position pick the case. For
				// example, 0x00 gives 0 (keyframe flag), 0x40 gives 1 and 0x80 gives 2 (both add
				// the P-frame flag), and 0xC0 gives 3, which adds no flag.
				byte frameFlags = (byte)(mPacket.MediaData[StartCodePos] >> 6);
				int frameType = frameFlags & 0x03;

				switch(frameType)
				{
					// Iframe
					case 0:
						mPacket.Type |= PacketType.PKT_KEYFRAME;
						break;
					// parameterset
					case 1:
						mPacket.Type |= PacketType.PKT_PFRAME;
						break;
					// PFrame
					case 2:
						mPacket.Type |= PacketType.PKT_PFRAME;
						break;
					default:
						break;
				}
			}
		}

		private void OnConnectionLost(object sender, EventArgs e)
		{
			// Only logs the loss; the source is not stopped or disposed here.
			LOG.INFO("RTP Connection closed! : " + SourceName);
		}

		private void OnNetworkData(byte[] buffer, int count, DateTime utcTimestamp)
		{			
			// The stream covers only the first count bytes, so header parsing stays within the
			// datagram even when the buffer is larger.
			MemoryStream strm = new MemoryStream(buffer, 0, count);
			RTPDataHeader s = new RTPDataHeader(strm);

			SrcProfInfo srcInfo = new SrcProfInfo( Description, s.TimeStamp, s.SequenceNumber );
			// The packet shares the receive buffer and is given the header's MessageLength and the
			// bytes after it. For example, a 1400-byte datagram with MessageLength 12 gives 1388.
			MediaPacket pkt = new MediaPacket(srcInfo, buffer, (uint)s.MessageLength, (uint)(count - s.MessageLength));
			
			// if we are on the start of the media frame packet we will set the Start of a frame in our media packet
			if(m_startEndMarker)
			{
				// Cleared so that only the first datagram of a frame is flagged and scanned for a
				// start code. For datagrams A, B (end of frame) and C, A gets the start flag, B
				// the end flag, and C the start flag again. A frame carried in one datagram gets
				// both flags.
				m_startEndMarker = false;
				pkt.Type |= PacketType.PKT_STARTOFFRAME;

				// Then we will mark any special packets
				MarkKeyFrames(pkt);
			}

			m_lastSequence = s.SequenceNumber;

			// if we are on the end of the media frame packet we will set the End of a frame in our media packet
			if(s.IsEndOfFrame)
			{
				// Re-armed so the next datagram opens a new frame.
				m_startEndMarker = true;
				pkt.Type |= PacketType.PKT_ENDOFFRAME;
			}

			// Send the data out.
			SendMediaToSinks(pkt);
		}
	}

	
	// wrapper around access of the Welvara Media Source.
	// All camera special SOAP calls would be wrapped in this class.
	internal class WelvaraSource : BaseRTPSource 
    {
		private const int REFRESH_INTERVAL_SEC = 30;
		/// <summary>
		/// The timer fires every 22.5 s while each refresh passes 30 s. Each refresh is therefore
		/// sent 7.5 s before the previous period would run out.
		/// </summary>
		private const int REFRESH_TIMER_MSEC = 22500;

		/// <summary>
		/// Created on the first successful start, kept across later starts, and disposed in
		/// StopStreaming.
		/// </summary>
		private Timer m_refreshTimer;
		/// <summary>
		/// Client built in the constructor and used for refresh and disconnect. m_videoOutput is
		/// rebuilt on each start and used for query and connect.
		/// </summary>
		private VideoOutput m_vidOut;
		private StreamControl m_stmCtl;
		private NetNode m_localAddr;
		private NetNode m_controlAddr;

		private bool m_asyncIdSpecified;
		
		private VideoOutput m_videoOutput;
		private StreamControl m_streamControl;
		private CameraConfiguration m_cameraConfig;

		/// <summary>
		/// Session id filled by Connect. Refresh, pause, play and disconnect all act on it.
		/// </summary>
		private string m_currentSessionId = null;

		private int  m_streamPos;
		private bool m_streamPosSpefified;
		private string m_modelName;
		private string m_modelNumber;


		/// <summary>
		/// Port 0 on the local node means StartStreaming will take a port from
		/// WelvaraAccess.NewMediaPort.
		/// </summary>
		public WelvaraSource(string sourceID, NetNode controlAddr, ConnectionProtocol connType) : 
			this(sourceID, new NetNode(NetNode.LocalAddress, 0), controlAddr, connType)
		{
		}
		/// <summary>
		/// Request id passed by ref, together with its specified flag, to every Query, Connect and
		/// Play call, so each call sees what the previous one left.
		/// </summary>
		private int m_asyncId = 1;
        /// <summary>
        /// Passes a null remote endpoint to the base. In PassiveUDP mode StartStreaming fills it
        /// from the transport URL that Connect returns.
        /// </summary>
        public WelvaraSource(string sourceID, NetNode localAddr, NetNode controlAddr, ConnectionProtocol connType) :
            base(sourceID, localAddr, null, connType)
		{
			Description.MajorType = MediaMajorType.MMT_VIDEO;
			Description.MinorType = MediaMinorType.MMT_VIDEO_MPEG4;
			
			m_vidOut = new VideoOutput();
			// The client's default URL names localhost; that host is replaced with the control
			// address.
			m_vidOut.Url =  m_vidOut.Url.Replace("localhost", controlAddr.Address.ToString());

			m_stmCtl = new StreamControl();
			m_stmCtl.Url =  m_stmCtl.Url.Replace("localhost", controlAddr.Address.ToString());

			m_controlAddr = controlAddr;
			// The port is overwritten, so every service URL that StartStreaming builds from
			// m_controlAddr uses port 49152, whatever port was passed in.
			m_controlAddr.Port = 49152;

			m_localAddr = localAddr;

			// setup controls for media source
			SetControlInterface(new WelvaraPtzSrcCtrl(new KeyframeRequestHandler(RestartStreaming), controlAddr));
		}

		protected override void StartStreaming()
		{
			// A zero port is replaced once; later starts reuse the port assigned here.
			if(m_localEndPoint.Port == 0)
			{
				m_localEndPoint.Port = WelvaraAccess.NewMediaPort;
			}

			try 
			{
				PelcoConfiguration config = new PelcoConfiguration();
				config.Url = "http://" + m_controlAddr.ToString() + "/control/PelcoConfiguration-1";
				ServicePoint configServicePoint = ServicePointManager.FindServicePoint(new System.Uri(config.Url));
				// Requests to this host send their body without waiting for an HTTP 100-Continue
				// reply. The same setting is applied to each service host below.
				configServicePoint.Expect100Continue = false;
				m_modelName = config.GetModelName();
                m_modelNumber = config.GetModelNumber();
                LOG.INFO("Welvara model name : " + m_modelName);
                LOG.INFO("Welvara model number : " + m_modelNumber);

				m_videoOutput = new VideoOutput();
				m_videoOutput.Url = "http://" + m_controlAddr.ToString() + "/control/VideoOutput-1";
                ServicePoint videoOutputServicePoint = ServicePointManager.FindServicePoint(new System.Uri(m_videoOutput.Url));
                videoOutputServicePoint.Expect100Continue = false;
				StreamParameters parameters = new StreamParameters();
				parameters.preAlarmDurationInManualRecord = 0;
				parameters.streamSession = new StreamSession();
			
				StreamQuery query = new StreamQuery();

				// The first catalog entry's session is used as the template. An empty catalog
				// throws here and ends in the catch below.
				StreamCatalog catalog1 = m_videoOutput.Query(query, ref m_asyncId, ref m_asyncIdSpecified);
				parameters.streamSession = catalog1.entries[0].streamSession;
				parameters.streamSession.iFrameOnly = 0;

				CameraConfigurationInfo();

				m_streamControl = new StreamControl();
				m_streamControl.Url = "http://" + m_controlAddr.ToString() + "/control/StreamControl-1";
				ServicePoint streamControlServicePoint = ServicePointManager.FindServicePoint(new System.Uri(m_streamControl.Url));
				streamControlServicePoint.Expect100Continue = false;
                
                // In non-passive modes the camera is told to send to the local endpoint. For
                // PassiveUDP, the transport URL is kept as the query returned it.
                if(m_connType != ConnectionProtocol.PassiveUDP)
				{
					parameters.streamSession.transportURL = "rtp://" + m_localEndPoint.ToString();
				}
				// Connect updates parameters by ref, including sessionId and transportURL, which
				// are read next.
				m_videoOutput.Connect(ref parameters, ref m_asyncId, ref m_asyncIdSpecified);

				string currentSessionId = parameters.streamSession.sessionId;
				m_currentSessionId = currentSessionId;

				Match m = Regex.Match(parameters.streamSession.transportURL, @"rtp://(.*):(.*)");

				string udpIp = m.Groups[1].Value;
				string udpPort = m.Groups[2].Value;
				if(m_connType == ConnectionProtocol.PassiveUDP)
				{
					m_remoteEndPoint = new NetNode(udpIp + ":" + udpPort);
				}

				// The UDP receiver is opened before Play is sent, so the socket exists when the
				// stream is started.
				base.StartStreaming();

				m_streamControl.Play(currentSessionId, 1, 52488, 0, false, ref m_asyncId, ref m_asyncIdSpecified, out m_streamPos, out m_streamPosSpefified);

				// start timer to keep link open

				if(m_refreshTimer == null)
				{
					// The null check keeps a repeated start from adding a second timer and
					// handler.
					m_refreshTimer = new Timer();
					m_refreshTimer.Interval = REFRESH_TIMER_MSEC;
					m_refreshTimer.Elapsed += new ElapsedEventHandler(OnRefreshTimer);
					m_refreshTimer.Start();
				}
			}
			catch(Exception ex)
			{
				LOG.ERROR_SDK("Problem connecting to Welvara : {0}", ex);

				// Rethrows after logging. If the base start failed, the source has already been
				// disposed.
				throw;
			}   
		}

		/// <summary>
		/// Points a configuration client at the control address and requests the camera's current
		/// configuration.
		/// </summary>
		private void CameraConfigurationInfo()
		{
			m_cameraConfig = new CameraConfiguration();
			m_cameraConfig.Url = "http://" + m_controlAddr.ToString() + "/control/CameraConfiguration-1";
			ServicePoint cameraConfigServicePoint = ServicePointManager.FindServicePoint(new System.Uri(m_cameraConfig.Url));
			cameraConfigServicePoint.Expect100Continue = false;

			CameraConfig a = new CameraConfig();
			a.videopair = new VideoPair();
			a.videopair.primary = new VideoChannel();
			a.videopair.name = "LOW_3";
			a.videopair.primary.framerate = 10;
			a.videopair.primary.bitrate = 450000;
			a.localQuality = 1;
			m_cameraConfig.GetConfiguration();
		}

		private void CheckValid()
		{
		}

		

		protected override void StopStreaming()
		{
			CheckValid();
			
			// Stopped and released before Disconnect, so refreshes for this session cease.
			if(m_refreshTimer != null)
			{
				m_refreshTimer.Stop();
				m_refreshTimer.Dispose();
				m_refreshTimer = null;
			}

			// Nothing is disconnected if Connect never produced a session id. The id is not
			// cleared afterwards.
			if ( m_currentSessionId != null )
			{
				// Throwaway request id and flag for this call, kept apart from m_asyncId.
				int num = 0;
				bool flag = false;
				m_vidOut.Disconnect( m_currentSessionId, ref num, ref flag );
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread from System.Timers.Timer. The lock keeps a refresh from
		/// overlapping Dispose, which takes the same lock.
		/// </summary>
		private void OnRefreshTimer(object sender, ElapsedEventArgs e)
		{
			CheckValid();

			lock(SyncRoot)
			{
				// Re-claim welvara session
				m_vidOut.RefreshSession(m_currentSessionId, REFRESH_INTERVAL_SEC);
			}
		}

		// pause and unpause the stream to force an iframe for sharing streams
		public void RestartStreaming()
		{
			// Pauses and then plays the same session with the same arguments as the first Play.
			// The constructor registers this method as the keyframe request handler.
			try
			{
                m_streamControl.Pause(m_currentSessionId);
                m_streamControl.Play(m_currentSessionId, 1, 52488, 0, false, ref m_asyncId, ref m_asyncIdSpecified, out m_streamPos, out m_streamPosSpefified);
			}
			catch(Exception exc)
			{
				// Any failure is wrapped, with the original kept as the inner exception.
				throw new Exception("Problem pausing and unpausing welvara stream (to force iFrame)", exc);
			}
		}
	}
}
