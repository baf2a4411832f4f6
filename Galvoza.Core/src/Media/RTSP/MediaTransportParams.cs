using System;

namespace Galvoza.Core.Media.RTSP
{
    /// <summary>
    /// This class mantains all the media transport parametes
    /// Classes such as Session & DataStream make an extensive use of such parameters.
    /// Server can use this classe to store the transport parameters for a stream.
    /// </summary>
    public class MediaTransportParams
    {
        /// <summary>
        /// Leaves every field at its initializer: Multicast true, RecordMode false, TimeToLive 0.
        /// Callers must set ports, addresses and channel ids themselves.
        /// </summary>
        public MediaTransportParams()
        {
        }

        /// <summary>
        /// Shares its backing field with nothing else. It is stored under the control URI name
        /// because it holds the setup request URI.
        /// </summary>
        public string MediaURI
        {
            get { return (m_strControlURI); }
            set { m_strControlURI = value; }
        }

        public PortPair MulticastPorts
        {
            get { return (m_McastPorts); }
            set { m_McastPorts = value; }
        }

        /// <summary>
        /// Keeps the transport text as given. Nothing here parses it or keeps it in step with the
        /// typed properties, so the two can disagree.
        /// </summary>
        public string TransportString
        {
            get { return (m_clientTransport); }
            set { m_clientTransport = value; }
        }

        public PortPair ClientPorts
        {
            get { return (m_ClientPorts); }
            set { m_ClientPorts = value; }
        }

        public PortPair ServerPorts
        {
            get { return (m_ServerPorts); }
            set { m_ServerPorts = value; }
        }

        public UInt32 SSRC
        {
            get { return (m_nSSRC); }
            set { m_nSSRC = value; }
        }

        public Boolean RecordMode
        {
            get { return (m_fRecordMode); }
            set { m_fRecordMode = value; }
        }

        /// <summary>
        /// Only meaningful for multicast. The default of 0 is kept as is when no value is
        /// negotiated.
        /// </summary>
        public UInt32 TimeToLive
        {
            get { return (m_nTTL); }
            set { m_nTTL = value; }
        }

        /// <summary>
        /// Defaults to true, so a new instance reads as multicast until a caller sets it to false.
        /// </summary>
        public Boolean Multicast
        {
            get { return (m_fMulticast); }
            set { m_fMulticast = value; }
        }

        public Boolean Append
        {
            get { return (m_fAppend); }
            set { m_fAppend = value; }
        }

        public ushort Layers
        {
            get { return (m_nLayers); }
            set { m_nLayers = value; }
        }

        public Boolean IsTCPSupported
        {
            get { return (m_fTCPSupported); }
            set { m_fTCPSupported = value; }
        }

        /// <summary>
        /// Used together with ControlChannelID when media is interleaved over TCP. Neither id is
        /// checked against the other.
        /// </summary>
        public UInt32 DataChannelID
        {
            get { return (m_nDataChannelID); }
            set { m_nDataChannelID = value; }
        }

        public UInt32 ControlChannelID
        {
            get { return (m_nControlChannelID); }
            set { m_nControlChannelID = value; }
        }

        public string DestinationAddress
        {
            get { return (m_strDestination); }
            set { m_strDestination = value; }
        }

        public string SourceAddress
        {
            get { return (m_strSource); }
            set { m_strSource = value; }
        }

        public TransportProtocol TransportType
        {
            get { return (m_nProtocol); }
            set { m_nProtocol = value; }
        }

        public ProfileType Profile
        {
            get { return (m_nProfile); }
            set { m_nProfile = value; }
        }

        public DataConn.ConnectionProtocol NetworkProtocol
        {
            get { return (m_nNetProtocol); }
            set { m_nNetProtocol = value; }
        }

        private string m_strControlURI;				//	"MediaURI" - setup request URI.
        private TransportProtocol m_nProtocol;		//	RTP/RDT/MPEG2TS
        private ProfileType m_nProfile;				//	AVP/AVPF/SAVP/SAVPF/UDP
        private DataConn.ConnectionProtocol m_nNetProtocol;		//	Media stream network protocol.

        private string m_strDestination;			//	Destination ip address.
        private string m_strSource;					//	Source ip address.
        private Boolean m_fAppend;					//	Determines whether to append media streams.
        private ushort m_nLayers;					//	Media stream layer.
        private Boolean m_fTCPSupported;			//	TCP interleaved method is accepted for media stream transport.
        private UInt32 m_nDataChannelID;			//	Interleaved Data Channel ID.
        private UInt32 m_nControlChannelID;			//	Interleaved Control Channel ID.
        private Boolean m_fRecordMode = false;      //  Is Record Mode ? default false.

        //Time-to-live for multicast
        private UInt32 m_nTTL = 0;

        //supported multicast ports
        private PortPair m_McastPorts;

        //client and server's data and control ports for non-multicast,
        private PortPair m_ClientPorts;
        private PortPair m_ServerPorts;

        //client ssrc for blocking server's traffic in case we send to client
        private UInt32 m_nSSRC;
        /// <summary>
        /// Starts as true, unlike the other flags, which start as false.
        /// </summary>
        private bool m_fMulticast = true;
        private string m_clientTransport;
    }
}
