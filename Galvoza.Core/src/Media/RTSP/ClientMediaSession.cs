/*
 * Receives RTP media for one stream of an RTSP client session, normalizes each packet and
 * republishes it to its own sinks as a media source. CreateMediaSession builds the transport from
 * TransportParameters: a TCP connection, or a UDP or multicast RTP channel. StartMediaSession
 * attaches this object as that channel's sink, after which the channel calls SendMedia for each
 * packet, and StopMediaSession detaches it. SendMedia caches the parsed RTP header, filters by
 * payload type and tracks sequence gaps and frame boundaries. Recorded sources then get position
 * tracking; live sources go to a per-codec routine, and several of those rebuild fragments in the
 * shared m_frameBuffer and send a whole frame when the next one starts.
 */
using System;
using System.Net;
using System.IO;
using System.Threading;
using System.Collections;

using Galvoza.NetMedEx.Utility;

using Galvoza.Core.DataConn;
using Galvoza.Core.Media.RTP;
using Galvoza.Core.Utilities;
using Galvoza.Core.Logging;

namespace Galvoza.Core.Media.RTSP
{
	/// <summary>
	/// Client Media Session to manage the source and sink for media
	/// </summary>
	public class ClientMediaSession : BaseMedSrc, IMediaSink
	{
		#region Private Constants
		/// <summary>
		/// Bounds reported by MinSpeed and MaxSpeed; the Speed setter does not apply them.
		/// </summary>
		private const double MIN_MLPY = -10.0;
		private const double MAX_MLPY = 10.0;
		/// <summary>
		/// Spare room added to each rebuilt JPEG frame's array so JPEGBuilder.MakeJPEGHeaders can
		/// write the headers in front of the scan data.
		/// </summary>
		private const int JFIF_HEADER_LEN = 4096;
		private const int RX_TIMEOUT = 20000;		// 20 seconds

		#endregion
		#region Private Data Members
		/// <summary>
		/// Set by CreateMediaSession for UDP and UDPM, or from outside through RTPTransport;
		/// CreateMediaSession leaves it null for DEDICATED_TCP.
		/// </summary>
		private BaseRTPMChan				m_rtpTransport;				// The media rtp connection channel
		/// <summary>
		/// Created only for DEDICATED_TCP and used by SendTCPData.
		/// </summary>
		private TcpConn						m_tcpTransport;				// The media tcp connection channel
		private RtspClientSession			m_controlChannel;			// The control channel for this session
		private MediaTransportParams		m_MediaTransportParams;		// The media transport parameters

		private string						m_strControlURI;			// The media control uri
		/// <summary>
		/// Stays MinValue unless set; recorded packets get a "mediastarttime" parameter only when
		/// it differs from MinValue.
		/// </summary>
		private DateTime					m_dtCreationTime = DateTime.MinValue;	// The UTC creation time

		/// <summary>
		/// Cleared after every packet in SendMedia's finally block and set again when a packet
		/// carries end-of-frame or whole-frame, so the packet after it counts as a frame start.
		/// </summary>
		private bool						m_fIsStartOfFrame = true;	// if the last packet our client sent us was end of frame
		/// <summary>
		/// Either copied from the RTP header's absolute timestamp or advanced by timestamp deltas;
		/// exposed as AbsPosition.
		/// </summary>
		private TimeSpan					m_tsCurrentPosition = TimeSpan.Zero;	// our current playback position in ticks

		private TimeSpan					m_tsAbsTime = TimeSpan.Zero;	// our current playback time in ticks
        /// <summary>
        /// While true, recorded packets are dropped until they reach NextRTPTime and NextSequence;
        /// the first packet that passes clears it.
        /// </summary>
        private bool						m_fValidatePacketInfo;		// determines whether we should validate packet info on the streams
		private double						m_nPlaybackMultiplier = 1.0;

		// new rtp header changes
        private bool                        m_fIsGalvozaRTP;
        
		/// <summary>
		/// Makes CreateMediaSession run once; it is set even when the protocol matched no case.
		/// </summary>
		private bool						m_fCreated;					// flag to see if the session has been created		
		/// <summary>
		/// Written through SetParameter and read back by GetParameter, SetMediaDescription and
		/// ProcessH264MediaData.
		/// </summary>
		private Hashtable					m_tblFormatParameters = Hashtable.Synchronized(new Hashtable());		// media format parameters
		/// <summary>
		/// Called with this session from OnSinkDetach.
		/// </summary>
		private WaitCallback				m_pfnSinkDetach;

		/// <summary>
		/// -1 means no earlier timestamp, so the next recorded packet only sets a base and does not
		/// move the position.
		/// </summary>
		private double						m_nLastMediaTimestamp = -1;
		private TimeSpan					m_tsLength = TimeSpan.Zero;
		/// <summary>
		/// 0 means no previous packet, so the next packet becomes the baseline and no gap is
		/// reported for it.
		/// </summary>
		private int							m_nLastSequnce = 0;
		private int							m_nNextSequence = 0;
		private double						m_nNextRTPTime = 0;
		
		/// <summary>
		/// Guards transport creation, start and stop against each other.
		/// </summary>
		private object						m_objTransport = new object();
		private SessionDescription			m_sessionDesc;

		// media description element
		private MediaDesc					m_mediaDesc;
		private IMediaSourceControl			m_ptzSrcCtrl;

		// digimaster frame data
		private MemoryStream				m_frameBuffer;
		/// <summary>
		/// Watermark taken from an end-of-frame fragment, attached to the next rebuilt frame and
		/// then cleared.
		/// </summary>
		private byte[]						m_abWaterMark;
		/// <summary>
		/// First packet of the HIK frame being gathered; its RTP CSRC list supplies the keyframe
		/// bit when the frame is sent.
		/// </summary>
		private MediaPacket					m_firstFramePacket;

		// mjpeg frame header
		private byte[]						m_abLQT;
		/// <summary>
		/// Quantization tables (with m_abLQT) from the last RFC 2435 header that carried them;
		/// later frames whose headers carry none reuse them, and until both are known no JPEG frame
		/// is sent.
		/// </summary>
		private byte[]						m_abCQT;
		/// <summary>
		/// Type, restart interval and size from the latest start-of-frame header, used to build the
		/// JFIF headers for that frame.
		/// </summary>
		private byte						m_nJPEGType = 0;
		private ushort						m_nDRI = 0;
		private int							m_nWidth = 0;
		private int							m_nHeight = 0;

		#endregion
		#region Constructors
		/// <summary>
		/// The source name is the stream name followed by the control URI. Both timeouts start at
		/// -1; only StartMediaSession on a live source arms the receive timeout. A creation date
		/// string, when given, becomes the UTC start time.
		/// </summary>
		public ClientMediaSession(RtspClientSession rtspSession, string strSourceName, string strControlURI, string strCreationDT, 
			SessionDescription sd, MediaDesc md, WaitCallback pfnSinkDetach) 
            : base(strSourceName + strControlURI)
		{
			this.InitTimeout = -1;
			RxTimeout = -1;
			base.CleanUp = false;
			m_inSTATS.GlobalHandler = false;
            
			m_strControlURI = strControlURI;
			m_controlChannel = rtspSession;
			m_pfnSinkDetach = pfnSinkDetach;
			m_sessionDesc = sd;
			m_mediaDesc = md;

			if (strCreationDT  != null)
			{
				m_dtCreationTime = RtspUtils.UTCDateFromDateString(strCreationDT);
			}

			SetControlInterface(rtspSession);
		}
		#endregion
		#region Public Properties
		/// <summary>
		/// Get the media control uri
		/// </summary>
		public string MediaControlURI
		{
			get
			{
				return m_strControlURI;
			}
		}
		/// <summary>
		/// Get/Set the media rtp transport channel
		/// </summary>
		public BaseRTPMChan RTPTransport
		{
			get
			{
				return m_rtpTransport;
			}
			set
			{
				m_rtpTransport = value;
			}
		}
		/// <summary>
		/// Gets/Sets for the media transport parameters
		/// </summary>
		public MediaTransportParams TransportParameters
		{
			get
			{
				return m_MediaTransportParams;
			}
			set
			{
				m_MediaTransportParams = value;
			}
		}
		/// <summary>
		/// Sets the PTZ media source control interface
		/// </summary>
		public IMediaSourceControl PtzMediaControl
		{
			// Also registers the PTZ control through SetControlInterface, as the constructor does
			// with the RTSP session.
			set
			{
				m_ptzSrcCtrl = value;
				SetControlInterface(m_ptzSrcCtrl);
			}
		}
		/// <summary>
		/// Gets/Sets the next sequence number
		/// </summary>
		public int NextSequence
		{
			// Together with NextRTPTime, the lower bound that recorded packets must reach while
			// ValidatePacketInfo is true.
			get
			{
				return m_nNextSequence;
			}
			set
			{
				m_nNextSequence = value;
			}
		}
		/// <summary>
		/// Determines if we are the at the start of the frame
		/// </summary>
		public bool IsStartOfFrame
		{
			get
			{
				return m_fIsStartOfFrame;
			}
			set
			{
				m_fIsStartOfFrame = value;
			}
		}
		/// <summary>
		/// Gets the media description element
		/// </summary>
		public MediaDesc MediaParams
		{
			get
			{
				return m_mediaDesc;
			}
		}
		/// <summary>
		/// Specify whether this is a GalvozaRTP stream
		/// </summary>
        public bool IsGalvozaRTP
        {
            // SendMedia also sets this once a packet's header reports IsCSRTPHeader, and never
            // clears it. While true, frame-start tagging and the default, H.264 and MPEG-4
            // keyframe checks based on packet content are skipped.
            get
            {
                return this.m_fIsGalvozaRTP;
            }
            set
            {
                this.m_fIsGalvozaRTP = value;
            }
        }
		/// <summary>
		/// Determines whether we validate packet info on the streams from this session
		/// </summary>
		public bool ValidatePacketInfo
		{
			get
			{
				return m_fValidatePacketInfo;
			}
			set
			{
				m_fValidatePacketInfo = value;
			}
		}
		/// <summary>
		/// Gets/Sets the next rtp time
		/// </summary>
		public double NextRTPTime
		{
			get
			{
				return m_nNextRTPTime;
			}
			set
			{
				m_nNextRTPTime = value;
			}
		}
		/// <summary>
		/// Sets the last media timestamp
		/// </summary>
		public double LastMediaTimestamp
		{
			// Sets the base for the next elapsed-time step; -1 makes the next recorded packet only
			// set a new base.
			set
			{
				m_nLastMediaTimestamp = value;
			}
		}

		#endregion
		#region Public Methods
		public object GetParameter(string strName)
		{
			// A name never set gives null.
			return m_tblFormatParameters[strName];
		}

		/// <summary>
		/// Values are stored as given; ProcessH264MediaData unboxes "h264packetizationmode" as
		/// ushort, so that entry must be a ushort.
		/// </summary>
		public void SetParameter(string strName, object objValue)
		{
			m_tblFormatParameters[strName] = objValue;
		}

        /// <summary>
        /// Copies every stored format parameter into md, then installs md as this source's
        /// Description, which CreateMediaSession and SendMedia read.
        /// </summary>
        public void SetMediaDescription(MediaDescription md)
        {
            // The synchronized wrapper does not cover enumeration, so the loop holds SyncRoot to
            // keep writers out.
            lock(this.m_tblFormatParameters.SyncRoot)
            {
                foreach(DictionaryEntry de in this.m_tblFormatParameters)
                {
                    md.AddFormatParameter((string)de.Key, de.Value);
                }
            }

            SetDescription(md);
        }

		/// <summary>
		/// Allows client code to send sink control commands synchronized with the media data delivery
		/// specifically when we get a new source hookup to an already active sink
		/// </summary>
		/// <param name="snkCtrl"></param>
		/// <param name="objData"></param>
		public void ControlSourceSinks(MediaSnkCtrl snkCtrl, object objData)
		{
			// A new UTC start time is stored before the command reaches the sinks, so recorded
			// packets sent afterwards carry the value the sinks were just given.
			switch (snkCtrl)
			{
				case MediaSnkCtrl.SET_UTC_STARTTIME:
					m_dtCreationTime = (System.DateTime)objData;
					break;
				default:
					break;
			}

			ControlSinks(snkCtrl, objData);
		}

		public void CreateMediaSession()
		{
			// Needs TransportParameters set, and for UDP and UDPM also Description. Control goes
			// on StartPort and data on StartPort+1: client ports starting at 5000 give local
			// control 5000 and data 5001.
			lock (m_objTransport)
			{
				if (m_fCreated)
				{
					return;
				}
				
				IPEndPoint ipepLocalControlPort = null;
				IPEndPoint ipepLocalDataPort = null;
				IPEndPoint ipepRemoteControlPort = null;
				IPEndPoint ipepRemoteDataPort = null;
				IPAddress ipMulticastAddress = null;

				uint ttl = 0;

				switch (m_MediaTransportParams.NetworkProtocol)
				{
					// Only a keep-alive TCP connection from the client start port to the server
					// start port is made; no RTP channel exists for this protocol.
					case ConnectionProtocol.DEDICATED_TCP:
						ipepLocalControlPort = new IPEndPoint(m_controlChannel.LocalInteface, (int)m_MediaTransportParams.ClientPorts.StartPort);
						try
						{
							ipepRemoteControlPort = new IPEndPoint(m_controlChannel.RemoteEndPoint.Address, (int)m_MediaTransportParams.ServerPorts.StartPort);
						}
						catch (Exception exp)
						{
							throw exp;
						}
						m_tcpTransport = new TcpConn(new NetNode(ipepLocalControlPort), 
							string.Format("TCP Transport to {0}", ipepRemoteControlPort.Address.ToString()), new NetNode(ipepRemoteControlPort));
                        m_tcpTransport.TcpKeepalive = true;
						break;

					case ConnectionProtocol.UDP:
						// Unicast UDP leaves the remote control endpoint null and points only the
						// data endpoint at the server. MFT_SYTATOR sources get the channel
						// overload with the extra 10 * 1024 argument.
						ipepLocalControlPort = new IPEndPoint(m_controlChannel.LocalInteface, (int)m_MediaTransportParams.ClientPorts.StartPort);
						ipepLocalDataPort = new IPEndPoint(m_controlChannel.LocalInteface, (int)m_MediaTransportParams.ClientPorts.StartPort+1);
						ipepRemoteDataPort = new IPEndPoint(m_controlChannel.RemoteEndPoint.Address, (int)m_MediaTransportParams.ServerPorts.StartPort+1);
						// check to see if we are a sytator data pump for bulk jpeg
						if (this.Description.MediaFamily == MediaFamilyType.MFT_SYTATOR)
							m_rtpTransport = new UdpRTPMChan(ipepLocalControlPort, ipepLocalDataPort, ipepRemoteControlPort, ipepRemoteDataPort,  
								null, RTPFlags.SimplexRTCP, ConnectionProtocol.UDP, false, 10 * 1024);
						else
							m_rtpTransport = new UdpRTPMChan(ipepLocalControlPort, ipepLocalDataPort, ipepRemoteControlPort, ipepRemoteDataPort,  
								null, RTPFlags.SimplexRTCP, ConnectionProtocol.UDP, false);
						break;
					
					case ConnectionProtocol.UDPM:
						// The group address comes from DestinationAddress first, else from the SDP
						// connection if it is multicast. Otherwise ArgumentException is thrown
						// before m_fCreated is set, so a later call tries again.
						if (m_MediaTransportParams.DestinationAddress != null)
						{
							ipMulticastAddress = IPAddress.Parse(m_MediaTransportParams.DestinationAddress);
						}
						else if (m_sessionDesc != null && m_sessionDesc.SessionConnect.Address != null && 
							m_sessionDesc.SessionConnect.IsMulticast)
						{
							ipMulticastAddress = IPAddress.Parse(m_sessionDesc.SessionConnect.Address);
							ttl = m_sessionDesc.SessionConnect.TTL;
						}
						else
						{
							throw new ArgumentException("MediaTransport: CreateMediaTransport - No multicast address specified");
						}

						// Control traffic goes to the multicast group, while the remote data
						// endpoint uses the RTSP server's own address; both use the multicast port
						// pair.
						ipepLocalControlPort = new IPEndPoint(m_controlChannel.LocalInteface, (int)m_MediaTransportParams.MulticastPorts.StartPort);
						ipepRemoteControlPort = new IPEndPoint(ipMulticastAddress, (int)m_MediaTransportParams.MulticastPorts.StartPort);
						
						ipepLocalDataPort = new IPEndPoint(m_controlChannel.LocalInteface, (int)m_MediaTransportParams.MulticastPorts.StartPort+1);
						ipepRemoteDataPort = new IPEndPoint(m_controlChannel.RemoteEndPoint.Address, (int)m_MediaTransportParams.MulticastPorts.StartPort+1);
						
						// A nonzero transport TTL overrides the SDP one; with neither, the TTL
						// stays 0.
						if (m_MediaTransportParams.TimeToLive != 0)
						{
							ttl = m_MediaTransportParams.TimeToLive;
						}

						// check to see if we are a sytator data pump for bulk jpeg
						if (this.Description.MediaFamily == MediaFamilyType.MFT_SYTATOR)
							m_rtpTransport = new UdpRTPMChan(ipepLocalControlPort, ipepLocalDataPort, ipepRemoteControlPort, ipepRemoteDataPort,  
								null, RTPFlags.SimplexRTCP, ConnectionProtocol.UDPM, false, 10 * 1024);
						else
							m_rtpTransport = new UdpRTPMChan(ipepLocalControlPort, ipepLocalDataPort, ipepRemoteControlPort, ipepRemoteDataPort,  
								null, RTPFlags.SimplexRTCP, ConnectionProtocol.UDPM, false);

						if (m_rtpTransport.DataConnection != null)
						{
							((UdpConn)(m_rtpTransport.DataConnection)).MulticastTTL = (int)ttl;
						}
						break;
				}

				// Also reached when the protocol matched no case, which marks the session created
				// with no transport.
				m_fCreated = true;
			}
		}

		public void StartMediaSession()
		{
			// Attaches this object to the RTP channel so SendMedia starts receiving, then arms the
			// receive timeout, for live sources only.
			lock (m_objTransport)
			{
				if (m_rtpTransport != null)
				{
					m_rtpTransport.AttachMediaSink(this);
				}

				//	Live sources require us to check for rx_timeout
				if (m_controlChannel.SessionSourceType == MediaSourceType.MST_LIVE)
				{
					RxTimeout = RX_TIMEOUT;
				}
			}
		}

		public void StopMediaSession()
		{
			// Undoes StartMediaSession; the transport objects stay until Dispose.
			lock (m_objTransport)
			{
				if (m_rtpTransport != null)
				{
					m_rtpTransport.DetachMediaSink(this);
				}

				//	Live sources require us to check for rx_timeout
				if (m_controlChannel.SessionSourceType == MediaSourceType.MST_LIVE)
				{
					RxTimeout = -1;
				}
			}
		}
		#endregion
		#region Overrides
		/// <summary>
		/// Runs under SyncRoot. It frees the frame buffer and hands the client start port back to
		/// the control channel, and for UDPM the multicast start port too. It then detaches and
		/// disposes the RTP channel and closes the TCP connection. Port and RTP errors are
		/// swallowed so teardown goes on, and base.Dispose runs even on failure.
		/// </summary>
		protected override void Dispose(bool fDisposing) 
		{
			lock (SyncRoot)
			{
				try
				{
					if (!IsDisposed && fDisposing)
					{
						if (m_frameBuffer != null)
						{
							m_frameBuffer.Dispose();
							m_frameBuffer = null;
						}
						
						if (m_MediaTransportParams != null)
						{
							if (m_MediaTransportParams.ClientPorts != null)
							{
								try
								{
									m_controlChannel.DeallocatePort(m_MediaTransportParams.ClientPorts.StartPort);
								}
								catch{}
							}
							if (m_MediaTransportParams.NetworkProtocol == ConnectionProtocol.UDPM && m_MediaTransportParams.MulticastPorts != null)
							{
								try
								{
									m_controlChannel.DeallocatePort(m_MediaTransportParams.MulticastPorts.StartPort);
								}
								catch{}
							}
							m_MediaTransportParams = null;
						}

						if (m_rtpTransport != null)
						{
							try
							{
								m_rtpTransport.DetachMediaSink(this);
							}
							catch{}
							
							try
							{
								m_rtpTransport.Dispose();
								m_rtpTransport = null;
							}
							catch{}
						}

						if (m_tcpTransport != null)
						{
							try
							{
								m_tcpTransport.Close();
							}
							finally
							{
								m_tcpTransport = null;
							}
						}
					}
				}
				finally
				{
					base.Dispose(fDisposing);
				}
			}
		}

		protected override void OnSinkDetach()
		{
			// The owner is notified through the callback first, and the base handling still runs
			// if the callback throws.
			try
			{
				if (m_pfnSinkDetach != null)
				{
					m_pfnSinkDetach(this);
				}
			}
			finally
			{
				base.OnSinkDetach();
			}
		}
		#endregion
		#region IMediaSink Implementation

		public string SinkName
		{
			// The control URI also serves as the sink name.
			get
			{
				return m_strControlURI;
			}
		}

		/// <summary>
		/// Public method to support internal requirements of this sink
		/// </summary>
		/// <param name="mPacket"></param>
		public void SendMediaToSinksDirectly(MediaPacket mPacket)
		{
			// Skips all of SendMedia's filtering, flagging and frame handling.
			SendMediaToSinks(mPacket);
		}

		//
		//	Data source sends media packets for this sink
		//
		public void SendMedia(MediaPacket mPacket)
		{
			// Steps run in order: parse the header, pick the description, filter by payload type,
			// track sequence and frame start, then take the recorded or live path. The finally
			// block updates the frame-start state even for packets that were filtered or returned
			// early.
			try
			{
				if (IsDisposed)
					return;

                // The parsed header is cached in the packet's parameters, so it is read once per
                // packet, from the start of MediaData.
                CDSFRtpDataHeader rtpHeader = mPacket.MediaParameters["rtpheader"] as CDSFRtpDataHeader;

                if (rtpHeader == null)
                {
                    MemoryStream strRtpHeader = new MemoryStream(mPacket.MediaData);
                    rtpHeader = new CDSFRtpDataHeader(strRtpHeader);
                    strRtpHeader.Close();

                    mPacket.MediaParameters["rtpheader"] = rtpHeader;
                }

                //
				//	Perform Util on media packet data related to the MediaDescription inferred from sdp
				//
				if (m_MediaTransportParams != null && m_MediaTransportParams.NetworkProtocol != ConnectionProtocol.TCP)
				{
					// For non-TCP transports the packet takes this source's description. For TCP,
					// or with no transport parameters, the packet keeps its own description and
					// this source's format parameters are copied into it when they differ.
					mPacket.ProfileInformation.Description = Description;
				}
				else
					if (!Description.FormatParameters.Equals(mPacket.ProfileInformation.Description.FormatParameters))
				{
					foreach (DictionaryEntry de in Description.FormatParameters)
					{
						mPacket.ProfileInformation.Description.FormatParameters[(string)de.Key] = de.Value;
					}
				}

				// Only the first listed format is accepted; a packet with another RTP payload type
				// goes no further, though the finally block still runs.
				if (m_mediaDesc.MediaFormats != null && m_mediaDesc.MediaFormats.Count > 0)
				{
                    Format mediaFormat = m_mediaDesc.MediaFormats[0] as Format;

                    if(mediaFormat.FormatID != rtpHeader.PayLoadType)
                        return;
				}

                // A nonzero absolute time in the header later takes the place of delta-based
                // position tracking.
                if (rtpHeader.AbsoluteTimestamp != TimeSpan.Zero)
                {
                    m_tsAbsTime = rtpHeader.AbsoluteTimestamp;
                }

                if (rtpHeader.IsCSRTPHeader)
                {
                    m_fIsGalvozaRTP = true;
                }

				// While validating, the baseline is reset on every packet, so no gap is reported
				// until validation ends.
				if (m_nLastSequnce == 0 || m_fValidatePacketInfo)
					m_nLastSequnce = mPacket.ProfileInformation.SequenceNumber;

				// Example: last 10, current 13 gives 3, a gap, so sinks get RESYNC. On wrap, last
				// 65535 and current 0 give -65535, corrected to 1, so no RESYNC. A delta of 0 or
				// any other negative value sends nothing.
				int nDeltaSeq = mPacket.ProfileInformation.SequenceNumber - m_nLastSequnce;

				if (nDeltaSeq < 0 && nDeltaSeq == -65535)
					nDeltaSeq += 65536; 

                // Detect a sequence skip and send RESYNC notification
				if (nDeltaSeq > 1)
				{
					ControlSinks(MediaSnkCtrl.RESYNC, null);
				}

				m_nLastSequnce = mPacket.ProfileInformation.SequenceNumber;

				// Without IsGalvozaRTP, frame start is inferred from the previous packet having
				// ended a frame.
				if (m_fIsGalvozaRTP == false && m_fIsStartOfFrame)
				{
					mPacket.Type |= PacketType.PKT_STARTOFFRAME;
				}
				// Interlace flags depend on media family and codec.
				switch (mPacket.ProfileInformation.Description.MediaFamily)
				{
					//	=================================================
					case MediaFamilyType.MFT_DALMENY:
						switch (mPacket.ProfileInformation.Description.MinorType)
						{
							case MediaMinorType.MMT_VIDEO_MPEG4:
							case MediaMinorType.MMT_VIDEO_JPEG:
							case MediaMinorType.MMT_VIDEO_H264:
								mPacket.Type |= PacketType.PKT_INTERLACED;
								break;
						}
						break;
					//	==================================================
					case MediaFamilyType.MFT_RALDETOR:
						switch (mPacket.ProfileInformation.Description.MinorType)
						{
							case MediaMinorType.MMT_VIDEO_MPEG4:
								mPacket.Type |= PacketType.PKT_INTERLACED;
								break;
						}
						break;

					default:
					break;
				}

				if (mPacket.ProfileInformation.Description.MinorType == MediaMinorType.MMT_VIDEO_H263_PREINTERLACED)
					mPacket.Type |= PacketType.PKT_PREINTERLACED;

				//	============================
				if (m_controlChannel.SessionSourceType != MediaSourceType.MST_LIVE)
				{
					// Recorded path: stamps length, start time and speed, applies the validation
					// gate and tracks position. It sends the packet unless Digimaster handling has
					// consumed it.
					bool fDropPacket = false;

					// Recomputed on every recorded packet, so a value set through TotalLength
					// lasts only until the next one.
					m_tsLength = m_controlChannel.CalculateLength();
					
					if (!DateTimeUtil.IsMinDateTime(m_dtCreationTime))
						mPacket.AddMediaParameter("mediastarttime", m_dtCreationTime);

					mPacket.MediaParameters["speed"] = m_nPlaybackMultiplier;

					// With validation on, a packet passes only once its timestamp and sequence
					// number have reached NextRTPTime and NextSequence; earlier packets are
					// dropped without notice.
					if (m_fValidatePacketInfo == false || (mPacket.ProfileInformation.Timestamp >= (ulong)m_nNextRTPTime && mPacket.ProfileInformation.SequenceNumber >= m_nNextSequence))
					{
						//	Attempt to calculate our current position (for recorded media)
						TimeSpan tsCurrentTime = TimeSpan.Zero;
						TimeSpan tsElapsedTime = TimeSpan.Zero;

						// Position math below assumes a 90 kHz clock, so G.711 mu-law timestamps
						// are rescaled from 8000 Hz: 8000 (one second) becomes 90000.
						switch (Description.MinorType)
						{
							case MediaMinorType.MMT_AUDIO_G711_ULAW:
								ulong nAbsoluteTimestamp = MediaTime.ConvertTime(mPacket.ProfileInformation.Timestamp, 
																8000, 
																90000);

								mPacket.ProfileInformation.Timestamp = Convert.ToUInt32(nAbsoluteTimestamp);
								break;
						
							// ProcessDigiMediaStream sends whole frames itself and returns false
							// for fragments, so each fragment is dropped here.
							case MediaMinorType.MMT_VIDEO_DIGIMASTER:
								fDropPacket = !ProcessDigiMediaStream(mPacket);
								break;
						}


						// The first packet past the gate ends validation and carries PKT_RESYNC to
						// the sinks.
						if (m_fValidatePacketInfo == true)
						{
							m_fValidatePacketInfo = false;
							mPacket.Type |= PacketType.PKT_RESYNC;
						}

						// Absolute header time wins. Otherwise the 90 kHz delta since the last
						// packet becomes TimeSpan ticks at 10,000,000 per second, so timestamps
						// 90000 then 270000 add 2 seconds. With no base yet (-1), only the base is
						// recorded.
						if (m_tsAbsTime != TimeSpan.Zero)
						{
							m_tsCurrentPosition = m_tsAbsTime;
						}
						else if (m_nLastMediaTimestamp >= 0)
						{
							tsElapsedTime = new TimeSpan((long)MediaTime.ConvertTime(mPacket.ProfileInformation.Timestamp - (ulong)m_nLastMediaTimestamp, 
																90000, 
																10000000));
							m_tsCurrentPosition += tsElapsedTime;
						}
						
						m_nLastMediaTimestamp = mPacket.ProfileInformation.Timestamp;

						if( !fDropPacket )
						{
							//	Deliver the packet to sinks associated with this source
							SendMediaToSinks(mPacket);
						}
					}
				}
				else			//	Do complete processing of data based on packet info
				{
					// Live path: each codec routine decides whether this packet itself goes to
					// sinks; routines that rebuild frames send them directly and return false for
					// the fragments.
					bool fSendPacket = true;

					switch (mPacket.ProfileInformation.Description.MinorType)
					{
						case MediaMinorType.MMT_VIDEO_TRIPLEX_60D:
						case MediaMinorType.MMT_VIDEO_BLADE_MPEG4:
							fSendPacket = ProcessDigiMediaStream(mPacket);
							break;

						case MediaMinorType.MMT_VIDEO_JPEG:
						case MediaMinorType.MMT_VIDEO_MJPEG:
							fSendPacket = ProcessMJPEGMediaData(mPacket);
							break;

						case MediaMinorType.MMT_VIDEO_DIGIMASTER:
							fSendPacket = ProcessDigiMediaStream(mPacket);
							break;

						case MediaMinorType.MMT_VIDEO_HIK:
							fSendPacket = ProcessHIKMediaStream(mPacket);
							break;

						case MediaMinorType.MMT_VIDEO_H264:
							fSendPacket = ProcessH264MediaData(mPacket);
							break;
						
						case MediaMinorType.MMT_VIDEO_MPEG4:
						case MediaMinorType.MMT_VIDEO_MPEG4_FIELDMODE:
							fSendPacket = ProcessMPEG4MediaData(mPacket);
							break;

						// Any other codec counts every packet as a keyframe unless IsGalvozaRTP is
						// set.
						default:
							if (m_fIsGalvozaRTP == false)
							{
								mPacket.Type |= PacketType.PKT_KEYFRAME;
							}
							break;
					}

					//	Deliver the packet to sinks associated with this source
					if (fSendPacket)
					{
						SendMediaToSinks(mPacket);
					}
				}
			}
			finally
			{
				//	Deal with frame packet i/o
				if (m_fIsStartOfFrame)
				{
					m_fIsStartOfFrame = false;
				}
				// A packet marked end-of-frame or whole-frame makes the next packet a frame start.
				if ((mPacket.Type & (PacketType.PKT_ENDOFFRAME | PacketType.PKT_WHOLEFRAME)) > 0)
				{
					m_fIsStartOfFrame = true;
				}
			}
		}

		/// <summary>
		/// Whole-frame packets are sent as they are, with their dimensions added. Other fragments
		/// collect in m_frameBuffer. A start-of-frame fragment first sends the buffered frame as
		/// one packet flagged start and end of frame, stamped with the new fragment's timestamp and
		/// sequence, then opens a new buffer. Each frame is thus sent when the next one begins, and
		/// fragments always return false.
		/// </summary>
		bool ProcessDigiMediaStream(MediaPacket mPacket)
		{
			// DigiMaster
			if ((mPacket.Type & PacketType.PKT_WHOLEFRAME) > 0)
			{
				// "digires" is hex text; its decoded bytes hold the width as an Int32 at offset 0
				// and the height at offset 4, read in BitConverter's machine byte order.
				if (Description.HasParameter("digires"))
				{
					string		strDigires;

					strDigires = (string)Description.FormatParameters["digires"];

					int nfmt;
					byte[] wh = HexEncoding.GetBytes(strDigires, out nfmt);

					int width = BitConverter.ToInt32(wh, 0);
					int height = BitConverter.ToInt32(wh, 4);

					mPacket.AddMediaParameter("StreamWidth", width);
					mPacket.AddMediaParameter("StreamHeight", height);
				}

				return true;
			}
			else if ((mPacket.Type & PacketType.PKT_STARTOFFRAME) > 0)
			{
				// The first start fragment sends nothing because no buffer exists yet; fragments
				// that come before any start are discarded.
				if (m_frameBuffer != null)
				{
					PacketType		pktType;
					MediaPacket		mPacketFrame;

					pktType = mPacket.Type;

					mPacketFrame = CreateMediaPacket(m_frameBuffer.GetBuffer(), 0, m_frameBuffer.Length, 
						mPacket.ProfileInformation.Timestamp, 
						mPacket.ProfileInformation.SequenceNumber, 
						pktType);

					if (Description.HasParameter("digires"))
					{
						string		strDigires;

						strDigires = (string)Description.FormatParameters["digires"];

						int nfmt;
						byte[] wh = HexEncoding.GetBytes(strDigires, out nfmt);

						int width = BitConverter.ToInt32(wh, 0);
						int height = BitConverter.ToInt32(wh, 4);

						mPacketFrame.AddMediaParameter("StreamWidth", width);
						mPacketFrame.AddMediaParameter("StreamHeight", height);
					}

					mPacketFrame.Type |= PacketType.PKT_ENDOFFRAME | PacketType.PKT_STARTOFFRAME;

					try
					{
                        if (m_abWaterMark != null)
                        {
                            mPacketFrame.Type |= PacketType.PKT_WATERMARKED;
                            mPacketFrame.Watermark = m_abWaterMark;
                            m_abWaterMark = null;
                        }

						SendMediaToSinks(mPacketFrame);
					}
					finally
					{
						if (m_frameBuffer != null)
						{
							m_frameBuffer.Close();
						}
					}
				}

				m_frameBuffer = new MemoryStream();

				// write next packet
				m_frameBuffer.Write(mPacket.MediaData, (int)mPacket.PayloadOffset, (int)mPacket.PayLoadLength);
			}
			else
			{
				if (m_frameBuffer != null)
				{
					m_frameBuffer.Write(mPacket.MediaData, (int)mPacket.PayloadOffset, (int)mPacket.PayLoadLength);
				}

                // The watermark arrives on a frame's last fragment and is held until that frame is
                // sent.
                if ((mPacket.Type & PacketType.PKT_ENDOFFRAME) > 0 && (mPacket.Type & PacketType.PKT_WATERMARKED) > 0)
                {
                    m_abWaterMark = mPacket.Watermark;
                }
			}

			return false;
		}

        /// <summary>
        /// Rebuilds frames the same one-frame-late way as ProcessDigiMediaStream. A 40-byte payload
        /// that begins with the two fixed 32-bit marker values is stored once as the hex
        /// "hikdecconfig" format parameter instead of being buffered. The keyframe flag comes from
        /// the CSRC list of the frame's first packet. Always returns false, so only rebuilt frames
        /// reach sinks.
        /// </summary>
        bool ProcessHIKMediaStream(MediaPacket mPacket)
        {
            // Checked only until the parameter exists; a 40-byte payload without the markers is
            // neither stored nor buffered.
            if (Description.HasParameter("hikdecconfig") == false && mPacket.PayLoadLength == 40)
            {
                uint uiAssertion0 = BitConverter.ToUInt32(mPacket.MediaData, (int)mPacket.PayloadOffset);						// 4 bytes
                uint uiAssertion1 = BitConverter.ToUInt32(mPacket.MediaData, (int)mPacket.PayloadOffset + 4);					// 4 bytes

                if (uiAssertion0 == 0x484B4834 && uiAssertion1 == 0xD6D0B3FE)
                {
                    byte[] abConfigBuffer = new byte[40];
                    // copy data
                    Array.Copy(mPacket.MediaData, mPacket.PayloadOffset, abConfigBuffer, 0, 40);

                    Description.AddFormatParameter("hikdecconfig", HexEncoding.ToString(abConfigBuffer));
                }
            }
            else if ((mPacket.Type & PacketType.PKT_STARTOFFRAME) > 0)
            {
                if (m_frameBuffer != null)
                {
                    PacketType pktType = PacketType.PKT_DEFAULT;
                    MediaPacket mPacketFrame = CreateMediaPacket(m_frameBuffer.GetBuffer(), 0, m_frameBuffer.Length,
                        mPacket.ProfileInformation.Timestamp,
                        mPacket.ProfileInformation.SequenceNumber,
                        pktType);
                    mPacketFrame.Type |= PacketType.PKT_ENDOFFRAME | PacketType.PKT_STARTOFFRAME;

                    // our start of frame should contains csrc header that tells us if this frame should be a keyframe
                    CDSFRtpDataHeader cdfHead = m_firstFramePacket.MediaParameters["rtpheader"] as CDSFRtpDataHeader;
                    // The bit that Sys.GetValue(19, 1, ...) reads from the first CSRC sets
                    // PKT_KEYFRAME; m_firstFramePacket is cleared only when a CSRC list is
                    // present.
                    if (cdfHead.CSRCCount > 0)
                    {
                        uint[] csrc = cdfHead.CSRCList;
                        //
                        // grab the key frame bit
                        uint count = Sys.GetValue(19, 1, csrc[0]);
                        if (count > 0)
                        {
                            mPacketFrame.Type |= PacketType.PKT_KEYFRAME;
                        }

                        m_firstFramePacket = null;
                    }

                    try
                    {
                        if (m_abWaterMark != null)
                        {
                            mPacketFrame.Type |= PacketType.PKT_WATERMARKED;
                            mPacketFrame.Watermark = m_abWaterMark;
                            m_abWaterMark = null;
                        }

                        SendMediaToSinks(mPacketFrame);
                    }
                    finally
                    {
                        m_frameBuffer.Close();
                    }
                }

                m_frameBuffer = new MemoryStream();

                // write next packet
                m_frameBuffer.Write(mPacket.MediaData, (int)mPacket.PayloadOffset, (int)mPacket.PayLoadLength);
                m_firstFramePacket = mPacket;
            }
            else
            {
                if (m_frameBuffer != null)
                {
                    m_frameBuffer.Write(mPacket.MediaData, (int)mPacket.PayloadOffset, (int)mPacket.PayLoadLength);
                }

                if ((mPacket.Type & PacketType.PKT_ENDOFFRAME) > 0 && (mPacket.Type & PacketType.PKT_WATERMARKED) > 0)
                {
                    m_abWaterMark = mPacket.Watermark;
                }
            }

            return false;
        }

		bool ProcessMJPEGMediaData(MediaPacket mPacket)
		{
			// Strips the RFC 2435 header from each packet and buffers the scan data. At each new
			// frame start it sends the buffered frame, rebuilt as a full JFIF image and flagged as
			// a keyframe. Always returns false.
			RFC2435MJPEGRtpHeader mjpegHeader = new RFC2435MJPEGRtpHeader(mPacket.MediaData, (int)mPacket.PayloadOffset);

			mPacket.PayloadOffset += (uint)mjpegHeader.HeaderLength;

			if ((mPacket.Type & PacketType.PKT_STARTOFFRAME) > 0)
			{
				// A frame gathered before any quantization tables came cannot be built, so it is
				// dropped and this start of frame is still taken in.
				if (m_frameBuffer != null && m_abLQT != null && m_abCQT != null)
				{
					PacketType		pktType;

					pktType = mPacket.Type;

					try
					{
						MediaPacket mPacketFrame = CreateJFIFJPEGMediaPacket(m_frameBuffer.GetBuffer(), 0, m_frameBuffer.Length, mPacket.ProfileInformation.Timestamp, mPacket.ProfileInformation.SequenceNumber, pktType);
						mPacketFrame.Type |= PacketType.PKT_ENDOFFRAME | PacketType.PKT_STARTOFFRAME;
						mPacketFrame.Type |= PacketType.PKT_KEYFRAME;

						if (m_abWaterMark != null)
						{
							mPacketFrame.Type |= PacketType.PKT_WATERMARKED;
							mPacketFrame.Watermark = m_abWaterMark;
							m_abWaterMark = null;
						}

						SendMediaToSinks(mPacketFrame);
					}
					finally
					{
						m_frameBuffer.Close();
					}
				}

				// These fields are overwritten only after the buffered frame was built, because
				// CreateJFIFJPEGMediaPacket reads them and they must still describe that frame.
				m_nJPEGType = mjpegHeader.JpegType;
				// Tables persist when a header carries none.
				if (mjpegHeader.HasQuantTables)
				{
					m_abLQT = mjpegHeader.LQT;
					m_abCQT = mjpegHeader.CQT;
				}
				// Without a restart header the interval goes back to 0.
				if (mjpegHeader.HasRestartHeader)
				{
					m_nDRI = mjpegHeader.RestartInterval;
				}
				else
					m_nDRI = 0;

				m_nWidth = mjpegHeader.Width;
				m_nHeight = mjpegHeader.Height;

				m_frameBuffer = new MemoryStream();

				// write next packet
				m_frameBuffer.Write(mPacket.MediaData, (int)mPacket.PayloadOffset, (int)mPacket.PayLoadLength);
			}
			else
			{
				if (m_frameBuffer != null)
				{
					m_frameBuffer.Write(mPacket.MediaData, (int)mPacket.PayloadOffset, (int)mPacket.PayLoadLength);
				}

                if ((mPacket.Type & PacketType.PKT_ENDOFFRAME) > 0 && (mPacket.Type & PacketType.PKT_WATERMARKED) > 0)
                {
                    m_abWaterMark = mPacket.Watermark;
                }
			}

			return false;
		}

		unsafe MediaPacket CreateJFIFJPEGMediaPacket(Byte[] abData, long nOffset, long nDataLen, ulong nTimestamp, ushort nSequenceNbr, PacketType wFlags)
		{
			// The array holds nDataLen + JFIF_HEADER_LEN bytes. MakeJPEGHeaders writes the headers
			// at the front and returns their length j_off, and the scan data follows them.
			// Example: 20000 scan bytes with 620 header bytes give a 20620-byte packet in a
			// 24096-byte array.
			int j_off = 0;
			SrcProfInfo srcProfile = new SrcProfInfo(Description, nTimestamp, nSequenceNbr, 0);
			Byte[] m_abTemp = new Byte[nDataLen + JFIF_HEADER_LEN];
			
			// fixed pins the array so the builder can write through a raw pointer.
			fixed (byte* ptr = &m_abTemp[0])
			{
				j_off = JPEGBuilder.MakeJPEGHeaders(ptr, m_nJPEGType, m_nWidth, m_nHeight, m_abLQT, m_abCQT, m_nDRI);
			}
			
			Array.Copy(abData, nOffset, m_abTemp, j_off, nDataLen);
			
			MediaPacket mPacket = new MediaPacket(srcProfile, m_abTemp, 0, (uint)(nDataLen + j_off));
			mPacket.Type |= wFlags;
			
			return mPacket;
		}

		bool ProcessH264MediaData(MediaPacket mPacket)
		{
			// Follows RFC 6184 packetization; the mode comes from the "h264packetizationmode"
			// parameter and defaults to 0. Returns true when this packet, with a start code put in
			// front, should be sent, and false when it was split, buffered or dropped. Any mode
			// other than 0 or 1 returns false for every packet.
			ushort h264packetmode = 0;
			bool addStartCode = true;

			if (GetParameter("h264packetizationmode") != null)
			{
				h264packetmode = (ushort)GetParameter("h264packetizationmode");
			}

			// With "h264startcodeinsert" present, no start code is added, and the NAL type tests
			// read the byte 3 past the payload offset instead of the first payload byte.
			if (Description.HasParameter("h264startcodeinsert"))
			{
				addStartCode = false;
			}

			//	Examine the rtp payload header to determine the nal unit type
			H264NALRTPHeader nalHeader = new H264NALRTPHeader(mPacket.MediaData, (int)mPacket.PayloadOffset);

			switch (h264packetmode)
			{
				case 0:
				{
					// Mode 0 carries one NAL unit per packet, so a type from 1 to 23 is expected.
					ParamCheck.WithinRange(1, nalHeader.NALType, 23);
					// Handle I-Frame detection problems
					if (!m_fIsGalvozaRTP)
					{
						// MFT_DALMENY streams flag keyframes on NRI 3. Other streams use the NAL
						// type read from the payload: 5, 7 or 8, the H.264 codes for an IDR slice,
						// a sequence parameter set and a picture parameter set.
						if (mPacket.ProfileInformation.Description.MediaFamily == MediaFamilyType.MFT_DALMENY)
						{
							if (nalHeader.NRI == 3)
								mPacket.Type |= PacketType.PKT_KEYFRAME;
						}
						else
						{
							int nTestType = Sys.GetValue(0, 5, mPacket.MediaData[mPacket.PayloadOffset + ((addStartCode) ? 0 : 3)]);
							if (nTestType == 7 || nTestType == 5 || nTestType == 8)
							{
								mPacket.Type |= PacketType.PKT_KEYFRAME;
							}
						}

						// if we are end of auau or seq
						if (nalHeader.NALType == 10 || nalHeader.NALType == 11)
							mPacket.Type |= PacketType.PKT_ENDOFFRAME;
					}

					// add 00 00 01 begin code
					if(addStartCode)
					{
						// The three bytes before the payload lie in the RTP header region, which
						// was already parsed and cached. Writing 00 00 01 there and moving the
						// offset back 3 adds the byte-stream start code without copying.
						mPacket.MediaData[mPacket.PayloadOffset - 3] = 0x0;
						mPacket.MediaData[mPacket.PayloadOffset - 2] = 0x0;
						mPacket.MediaData[mPacket.PayloadOffset - 1] = 0x1;

						mPacket.PayloadOffset -= 3;
					}

					return true;
				}

				case 1:
				{
					if (nalHeader.NALType > 23)
					{
						switch (nalHeader.NALType)
						{
							// Type 24 (STAP-A): the payload holds NAL units, each preceded by a
							// 2-byte network-order size. Each unit becomes its own packet over
							// this packet's array, with its timestamp and sequence number.
							case 24:
							{
								mPacket.PayloadOffset += (uint)nalHeader.Length;

								do
								{
									ushort nalSize;

									if (mPacket.PayLoadLength < 2)
										break;
									
									Sys.NetBytesToHost(mPacket.MediaData, (int)mPacket.PayloadOffset, out nalSize);
									mPacket.PayloadOffset += 2;

									// A zero size, or one larger than what remains, ends the loop
									// and drops the rest. Example: 430 bytes holding sizes 20 and
									// 500. The 20-byte unit is sent, leaving 408; 500 exceeds the
									// 406 left after its size field, so the loop stops.
									if (nalSize == 0 || nalSize > mPacket.PayLoadLength)
										break;

									H264NALRTPHeader nalH = new H264NALRTPHeader(mPacket.MediaData, (int)mPacket.PayloadOffset);
									ParamCheck.WithinRange(1, nalH.NALType, 23);

									PacketType pktType = PacketType.PKT_DEFAULT;
									
									// Handle I-Frame detection problems
									if (mPacket.ProfileInformation.Description.MediaFamily == MediaFamilyType.MFT_DALMENY)
									{
										if (nalHeader.NRI == 3)
											pktType |= PacketType.PKT_KEYFRAME;
									}
									else
									{
										int nTestType = Sys.GetValue(0, 5, mPacket.MediaData[mPacket.PayloadOffset + ((addStartCode) ? 0 : 3)]);
										if (nTestType == 7 || nTestType == 5 || nTestType == 8)
										{
											pktType |= PacketType.PKT_KEYFRAME;
										}
									}

									// if we are end of auau or seq
									if (nalHeader.NALType == 10 || nalHeader.NALType == 11)
										pktType |= PacketType.PKT_ENDOFFRAME;

									MediaPacket mPacketFrame = CreateMediaPacket(mPacket.MediaData, mPacket.PayloadOffset, nalSize, 
										mPacket.ProfileInformation.Timestamp, mPacket.ProfileInformation.SequenceNumber, pktType);

									mPacket.PayloadOffset += nalSize;

									SendMediaToSinks(mPacketFrame);
								}
								while (mPacket.PayLoadLength > 2);

								// The aggregate packet itself is not sent.
								return false;
							}

							case 28:
							{
								// Type 28 (FU-A): fragments of one NAL unit, each with an FU
								// header after the indicator. A start fragment opens a new buffer
								// and later fragments are appended to it.
								mPacket.PayloadOffset += (uint)nalHeader.Length;

								// get fu header
								H264NALFUHeader fuHeader = new H264NALFUHeader(mPacket.MediaData, (int)mPacket.PayloadOffset);
								mPacket.PayloadOffset += (uint)fuHeader.Length;

								// reassemble nal header
								nalHeader.NALType = 0;
								// nalHeader takes the FU header's type, and its Value is the byte
								// written after the start code.
								nalHeader.NALType = fuHeader.NALType;

								// A start fragment first sends the previously buffered unit as a
								// whole frame, stamped with the new fragment's timestamp and
								// sequence.
								if (fuHeader.S)
								{
									// send back our frame
									if (m_frameBuffer != null)
									{
										PacketType pktType = mPacket.Type;

										MediaPacket mPacketFrame = CreateMediaPacket(m_frameBuffer.GetBuffer(), 0, m_frameBuffer.Length, 
											mPacket.ProfileInformation.Timestamp, mPacket.ProfileInformation.SequenceNumber, 
											pktType);

										mPacketFrame.Type |= PacketType.PKT_ENDOFFRAME | PacketType.PKT_STARTOFFRAME;

										switch (mPacket.ProfileInformation.Description.MediaFamily)
										{
											case MediaFamilyType.MFT_DALMENY:
												if (nalHeader.NRI == 3)
													mPacketFrame.Type |= PacketType.PKT_KEYFRAME;
												break;

											// Byte 3 follows the 00 00 01 start code at the front
											// of the buffer; if the type read there is 0, the
											// MFT_SYTATOR case tries byte 7 instead.
											case MediaFamilyType.MFT_SYTATOR:
												{
													// to work around the sytator bug where it doesnt mark the naltype
													int nTestType = Sys.GetValue(0, 5, mPacketFrame.MediaData[3]);
													if (nTestType == 0)
														nTestType = Sys.GetValue(0, 5, mPacketFrame.MediaData[7]);
	
													if (nTestType == 7 || nTestType == 5 || nTestType == 8)
															mPacketFrame.Type |= PacketType.PKT_KEYFRAME;
												}
												break;

											default:
											{
												//	Keyframe detection in mjpeg/h264 streams
												int nTestType = Sys.GetValue(0, 5, mPacketFrame.MediaData[3]);
												if (nTestType == 7 || nTestType == 5 || nTestType == 8)
												{
													mPacketFrame.Type |= PacketType.PKT_KEYFRAME;
												}
											}
											break;
										}

										try
										{
                                            if (m_abWaterMark != null)
                                            {
                                                mPacketFrame.Type |= PacketType.PKT_WATERMARKED;
                                                mPacketFrame.Watermark = m_abWaterMark;
                                                m_abWaterMark = null;
                                            }

											SendMediaToSinks(mPacketFrame);
										}
										finally
										{
											if (m_frameBuffer != null)
											{
												m_frameBuffer.Close();
											}
										}
									}

									m_frameBuffer = new MemoryStream();

									// Without a start code the NAL header byte is not written
									// either; only fragment data is buffered.
									if(addStartCode)
									{
										// write begin code + nal
										m_frameBuffer.Write(new byte[3] { 0, 0, 1 }, 0, 3);
										m_frameBuffer.WriteByte(nalHeader.Value);
									}

									// write next packet
									m_frameBuffer.Write(mPacket.MediaData, (int)mPacket.PayloadOffset, (int)mPacket.PayLoadLength);
								}
								else
								{
									if (m_frameBuffer != null)
									{
										m_frameBuffer.Write(mPacket.MediaData, (int)mPacket.PayloadOffset, (int)mPacket.PayLoadLength);
									}

                                    if ((mPacket.Type & PacketType.PKT_ENDOFFRAME) > 0 &&
                                        (mPacket.Type & PacketType.PKT_WATERMARKED) > 0)
                                    {
                                        m_abWaterMark = mPacket.Watermark;
                                    }
								}

								return false;
							}

							default:
								return false;
						}
					}
					else if (nalHeader.NALType >= 1)
					{
						// Single NAL units (types 1 to 23) in mode 1 are handled as in mode 0.
						if (!m_fIsGalvozaRTP)
						{
							if (mPacket.ProfileInformation.Description.MediaFamily == MediaFamilyType.MFT_DALMENY)
							{
								if (nalHeader.NRI == 3)
									mPacket.Type |= PacketType.PKT_KEYFRAME;
							}
							else
							{
								int nTestType = Sys.GetValue(0, 5, mPacket.MediaData[mPacket.PayloadOffset + ((addStartCode) ? 0 : 3)]);
								if (nTestType == 7 || nTestType == 5 || nTestType == 8)
								{
									mPacket.Type |= PacketType.PKT_KEYFRAME;
								}
							}

							// if we are end of auau or seq
							if (nalHeader.NALType == 10 || nalHeader.NALType == 11)
								mPacket.Type |= PacketType.PKT_ENDOFFRAME;
						}

						// add 00 00 01 begin code
						if (addStartCode)
						{
							mPacket.MediaData[mPacket.PayloadOffset - 3] = 0x0;
							mPacket.MediaData[mPacket.PayloadOffset - 2] = 0x0;
							mPacket.MediaData[mPacket.PayloadOffset - 1] = 0x1;

							mPacket.PayloadOffset -= 3;
						}

						return true;
					}
					else
					{
						// Type 0: skip the NAL header. When the 0x40 bit of the packet type is
						// set, a new buffered frame begins; other packets are appended.
						mPacket.PayloadOffset += (uint)nalHeader.Length;

						if (((uint)mPacket.Type & 0x40) > 0)
						{
							if (m_frameBuffer != null)
							{
								PacketType pktType = PacketType.PKT_DEFAULT;

								MediaPacket mPacketFrame = CreateMediaPacket(m_frameBuffer.GetBuffer(), 0, m_frameBuffer.Length, 
									mPacket.ProfileInformation.Timestamp, mPacket.ProfileInformation.SequenceNumber, 
									pktType);

								mPacketFrame.Type |= PacketType.PKT_ENDOFFRAME | PacketType.PKT_STARTOFFRAME;

								//	Keyframe detection in mjpeg/h264 streams
								int nTestType = Sys.GetValue(0, 5, mPacketFrame.MediaData[3]);
								if (nTestType == 7 || nTestType == 5 || nTestType == 8)
								{
									mPacketFrame.Type |= PacketType.PKT_KEYFRAME;
								}

								try
                                {
                                    if (m_abWaterMark != null)
                                    {
                                        mPacketFrame.Type |= PacketType.PKT_WATERMARKED;
                                        mPacketFrame.Watermark = m_abWaterMark;
                                        m_abWaterMark = null;
                                    }

									SendMediaToSinks(mPacketFrame);
								}
								finally
								{
									m_frameBuffer.Close();
								}
							}

							m_frameBuffer = new MemoryStream();

							// write next packet
							m_frameBuffer.Write(mPacket.MediaData, (int)mPacket.PayloadOffset, (int)mPacket.PayLoadLength);
						}
						else
						{
							if (m_frameBuffer != null)
							{
								m_frameBuffer.Write(mPacket.MediaData, (int)mPacket.PayloadOffset, (int)mPacket.PayLoadLength);
							}

                            if ((mPacket.Type & PacketType.PKT_ENDOFFRAME) > 0 &&
                                (mPacket.Type & PacketType.PKT_WATERMARKED) > 0)
                            {
                                m_abWaterMark = mPacket.Watermark;
                            }
						}
					}
					// Leads to returning false, so in these branches data reaches sinks only
					// through the SendMediaToSinks calls above.
					break;
				}
			}

			return false;
		}

		MediaPacket CreateMediaPacket(Byte[] abData, long nOffset, long nDataLen, ulong nTimestamp, ushort nSequenceNbr, PacketType wFlags)
		{
			// Wraps nDataLen bytes of abData from nOffset in a packet with a new profile built
			// from the current Description, timestamp and sequence. wFlags is ORed onto whatever
			// flags the constructor set.
			SrcProfInfo srcProfile = new SrcProfInfo(Description, nTimestamp, nSequenceNbr, 0);
			MediaPacket mPacket = new MediaPacket(srcProfile, abData, (uint)nOffset, (uint)nDataLen);
			mPacket.Type |= wFlags;
			
			return mPacket;
		}

		bool ProcessMPEG4MediaData(MediaPacket mPacket)
		{
			//	If our source is not a galvoza media file, determine if we are passing iframe data
			if (!m_fIsGalvozaRTP && m_fIsStartOfFrame)
			{
				int nIndex = RtspUtils.GetStartCode(mPacket.MediaData, (int)mPacket.PayLoadLength, (int)mPacket.PayloadOffset, 0x1B6);

				if (nIndex >= 0)
				{
					byte bCodingType = (byte)(mPacket.MediaData[nIndex] >> 6);

					int nCodingType = bCodingType & 0x03;

					switch (nCodingType)
					{
						case (int)MPEG4_VOP_CODING_TYPE.MPEG4_CT_I:
							mPacket.Type |= PacketType.PKT_KEYFRAME;
							break;

						case (int)MPEG4_VOP_CODING_TYPE.MPEG4_CT_P:
							mPacket.Type |= PacketType.PKT_PFRAME;
							break;

						case (int)MPEG4_VOP_CODING_TYPE.MPEG4_CT_B:
							mPacket.Type |= PacketType.PKT_BFRAME;
							break;
					}
				}
			}
		
			return true;
		}

		#region Implements IMediaSink
		IMediaSource IMediaSink.Source
		{
			get
			{
				// The RTP channel is reported as the source when one exists, otherwise the RTSP
				// control session.
				if (m_rtpTransport != null)
				{
					return m_rtpTransport;
				}
				
				return m_controlChannel;
			}
		}

		/// <summary>
		/// Registration calls are ignored.
		/// </summary>
		void IMediaSink.RegisterSource(IMediaSource src)
		{
		}
		void IMediaSink.UnregisterSource(IMediaSource src)
		{
		}
		bool IMediaSink.CanHandle(MediaDescription desc)
		{
			//	We can handle any source at any time
			return true;
		}
		void IMediaSink.ControlSink(MediaSnkCtrl ctrl, object data)
		{
			// Sink commands sent to this session have no effect.
			switch (ctrl)
			{
			}
		}
		#endregion
		#region TCP Media Port Send Methods
		/// <summary>
		/// Sends data over the secondary tcp channel
		/// </summary>
		/// <param name="data"></param>
		public void SendTCPData(byte[] data)
		{
			// Sends only while the connection is connected and can send. Any exception is logged
			// and swallowed, including the one raised when no TCP connection was created, so
			// callers get no sign of failure.
			try
			{
				if (m_tcpTransport.IsConnected && m_tcpTransport.CanSend)
				{
					m_tcpTransport.Send(data);
				}
			}
			catch
			{
				LOG.ERROR_SDK("Failed to Send to TCP channel");
			}
		}
		/// <summary>
		/// Sends data over the secondary tcp channel
		/// </summary>
		/// <param name="data"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		public void SendTCPData(byte[] data, int offset, int count)
		{
			// Same handling as the overload above, for a slice of data.
			try
			{
				if (m_tcpTransport.IsConnected && m_tcpTransport.CanSend)
				{
					m_tcpTransport.Send(data, offset, count);
				}
			}
			catch
			{
				LOG.ERROR_SDK("Failed to Send to TCP channel");
			}
		}
		#endregion
		#region IMediaControl Properties
		/// <summary>
		/// Gets the media UTC start time
		/// </summary>
		public DateTime StartTimeUTC
		{
			// Shares the field set by the constructor and by ControlSourceSinks.
			get
			{
				return m_dtCreationTime;
			}
			set
			{
				m_dtCreationTime = value;
			}
		}

		/// <summary>
		/// Determine the length of this media in milliseconds
		/// </summary>
		public TimeSpan TotalLength
		{
			get
			{
				return m_tsLength;
			}
			set
			{
				m_tsLength = value;
			}
		}

		/// <summary>
		/// Get/Sets the current milliseconds location inside the media
		/// </summary>
		public TimeSpan AbsPosition
		{
			// Setting it rebases the running position; a nonzero absolute header time replaces it
			// on the next recorded packet.
			get
			{
				return m_tsCurrentPosition;
			}
			set
			{
				m_tsCurrentPosition = value;
			}
		}

		/// <summary>
		/// Getsa/Sets the current speed for media playback
		/// 1.0f = 100% (normal rate)
		/// 2.0f = 200% (2x normal rate)
		/// etc.
		/// </summary>
		public double Speed
		{
			// Passed to every recorded packet as its "speed" parameter.
			get
			{
				return m_nPlaybackMultiplier;
			}
			set
			{
				m_nPlaybackMultiplier = value;
			}
		}

		/// <summary>
		/// Gets the highest speed that this media can run at (100% = 1.0f)
		/// </summary>
		public double MaxSpeed
		{
			get
			{
				return MAX_MLPY;
			}
		}

		/// <summary>
		/// Gets the lowest speed that this media can run at (100% = 1.0f)
		/// </summary>
		public double MinSpeed
		{
			get
			{
				return MIN_MLPY;
			}
		}
		#endregion
		#region Public Control
		//
		// Exposed members
		//
		public object Control(string name, object value)
		{
			//
			// Handle the ptz data...
			//	
			if (name == "ptzdata")
			{
				// Only "ptzdata" with a byte array is acted on, and it is sent over the TCP
				// connection; every call returns null.
				byte[] data = value as byte[];
				if (data == null)
					return null;
					
				SendTCPData(data);
			}
				
			return null;
		}
		#endregion
		#endregion
	}
}
