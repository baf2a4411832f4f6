using System;
using System.Collections.Generic;
using Galvoza.Core.Utilities;
using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Galvoza.Core.Data;
using Galvoza.Core.DataConn;
using Galvoza.Lorvalia.SourceSink;

namespace Galvoza.Lorvalia
{
	/// <summary>
	/// Summary description for LorvaliaAccess.
	/// </summary>
	public class LorvaliaAccess : AccLayerBase
	{
		// access names
		private const string DEST_TARG = "destinationtarget";
		private const string DEST_ADDR = "destinationaddress";
		private const string DEST_PORT = "destinationport";
		private const string DEST_GUID = "destinationguid";
		private const string SRC_TARG = "sourcetarget";
		private const string SRC_ADDR = "sourceaddress";
		private const string SRC_GUID = "sourceguid";
		private const string SRC_PORT = "sourceport";
		private const string MPEG2 = "mpeg2";
		private const string MPEG4 = "mpeg4";
		private const string RESET = "reset";

		// UDP Source/Sink port range defines
		private const ushort MIN_MEDIA_PORT = 55529;
		private const ushort MAX_MEDIA_PORT = 55728;

		// credentials
		private const string DEF_USERNAME = "service";
		private const string DEF_PASSWORD = "pass";

		// device info
		private const string LORVALIA_DEVICE_NAME = "devicename";
		private const string LORVALIA_DEVICE_TYPE = "devicetype";
		private const string LORVALIA_DEVICE_IP = "deviceaddress";
		private const string LORVALIA_DEVICE_SUBNET = "devicemask";
		private const string LORVALIA_DEVICE_GATEWAY = "devicegateway";
		private const string LORVALIA_DEVICE_MAC = "devicemac";
		private const string LORVALIA_DEVICE_SWVER = "deviceswver";
		private const string LORVALIA_DEVICE_HWVER = "devicehwver";
		private const string LORVALIA_VIDOS_LAYOUTS = "vidoslayouts";
		private const string LORVALIA_VIDOS_LAYOUT = "vidoslayout";

		private const int LORVALIA_SCHED_TIME = 500;

		internal const ushort RCP_WKP = 1756;
		internal const ushort RCPHTTP = 80;

		private CSScheduler m_sched;
		private LorvaliaEventSource m_eventSrc;
		private int m_knownPort;

		private ushort m_mediaPort;

		private RCPPlusServer m_rcpServer;

		public LorvaliaAccess()
			: base("/lorvalia")
		{
			m_knownPort = RCP_WKP;
			m_sched = new CSScheduler(LORVALIA_SCHED_TIME);
		}

		private void Initialise(int port)
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (m_sched != null)
				{
					try
					{
						m_sched.Shutdown();
					}
					catch { }
					m_sched = null;
				}

				if (m_eventSrc!=null)
				{
					try
					{
						m_eventSrc.Dispose();
					}
					catch { }
					m_eventSrc = null;
				}

				if (m_rcpServer != null)
				{
					try
					{
						m_rcpServer.Dispose();
					}
					catch { }
					m_rcpServer = null;
				}
			}
			base.Dispose( disposing );
		}

		private void GetCredentials(AccCmd cmd, out string username, out string password)
		{
			username = DEF_USERNAME;
			password = DEF_PASSWORD;

			if (cmd.HasParam("username", typeof(string)))
			{
				username = (string)cmd["username"];
			}
			if (cmd.HasParam("password", typeof(string)))
			{
				password = (string)cmd["password"];
			}

			// this cant be null after the above, since it is always specified in the src / sink url
			if (username.Equals(""))
			{
				username = DEF_USERNAME;
				password = DEF_PASSWORD;
			}
		}

		private AccParamGroup GetParameters(string target, AccParam[] prms)
		{
			AccCmd cmd = new AccCmd("get", target);
			AccParamGroup queryGroup = cmd.AddGroup("query");
			foreach (AccParam p in prms)
				queryGroup.AddParam(p);

			AccResp resp = Router.SendCommand(cmd);
			if (resp.Success)
				return resp.GetGroup("query");
			else
				return null;
		}

		/// <summary>
		/// Hands out UDP ports for sinks, starting at a random point in [MIN_MEDIA_PORT,
		/// MAX_MEDIA_PORT) and then counting up one per call. After MAX_MEDIA_PORT has been
		/// returned the next call restarts at MIN_MEDIA_PORT, so the counter stays in range across
		/// wraps.
		/// </summary>
		private ushort NewMediaPort
		{
			get
			{
				if (m_mediaPort == 0)
				{
					Random r = new Random();
					m_mediaPort = (ushort)r.Next(MIN_MEDIA_PORT, MAX_MEDIA_PORT);
				}
				else if (m_mediaPort > MAX_MEDIA_PORT)
				{
					m_mediaPort = MIN_MEDIA_PORT;
				}

				// Post-increment: the caller gets the current value and the next call gets one
				// higher, e.g. 55600 now, then 55601.
				return m_mediaPort++;
			}
		}

		//
		// Only handle the "old" media path formats here (the add code)
		//
		private string CreateSource(string sourceName, string[] targetPaths, NetNode remAddr
			, string protocol, string codec, string endpoint, string username, string password)
		{
			// Registers one source under every path in targetPaths, so the old path form and its
			// rewritten form share one object. Returns null on success, or an error text that the
			// handlers put into a failed response.
			HBRtpSourceBase src = null;
			int port = 0;

			// The lock keeps the existence check and the AddSource calls together, so two commands
			// for the same path cannot both create a source.
			lock (SyncRoot)     // hardware control, dont want to screw with mem.vars.
			{
				foreach (string targetPath in targetPaths)
				{
					// If any of the paths is already registered, nothing is created and null is
					// returned, so a repeated start reports success and the first source is kept.
					if (GetSourceRef(targetPath)!=null)
						return null;
				}

				bool ismulticast = remAddr.IsMulticast;

				// create conn
				IpConn conn = null;
				switch (protocol)
				{
					case "udp" :
                        NetNode locAddr = new NetNode();
						// With UDP and no port, multicast and local listeners cannot guess one and
						// get an error; a remote unicast device falls back to the RCP well-known
						// port.
						if (remAddr.Port == 0)
						{
                            if(remAddr.IsMulticast)
                                return "Must supply a port for multicasting";
                            else if (remAddr.IsLocal)
                                return "Must supply a listening port";
                            else
                                remAddr.Port = RCP_WKP; 
						}
						if (ismulticast)
						{
                            locAddr.Port = remAddr.Port;
                            conn = new UdpConn(locAddr, "HBUDP:" + remAddr.ToString(), remAddr);
						}
                        else if (remAddr.IsLocal)
                        {
                            //Here there is really no local address, since we listen receiving
                            //media from any interface as decided by the media devices. So the only 
                            //reason NetNode is here is to decide on a listening port
                            locAddr = remAddr;
                            conn = new UdpConn(locAddr, "HBUDP:" + locAddr.ToString(), null);
                        }
						else
						{
							// Only the remote unicast and TCP cases parse endpoint, so those paths
							// must end in a number; a non-numeric value throws FormatException
							// here, under the lock.
							port = int.Parse(endpoint);
                            conn = new UdpConn(locAddr, "HBUDP:" + remAddr.ToString(), remAddr);
						}
                        break;
					case "tcp" :
						// TCP without a port talks to the device on the HTTP port.
						if (remAddr.Port==0)
							remAddr.Port = RCPHTTP;
						port = int.Parse(endpoint);
                        conn = new HbTpktConn("HBTCP:" + remAddr.ToString(), remAddr);
						break;
					default :
						return "Invalid protocol";
				}

				// create source
				switch (codec)
				{
					case "g711" :
                        // Multicast and local sources only receive, so they are built without
                        // scheduler, address or credentials; only a remote unicast device needs to
                        // be contacted.
                        if (remAddr.IsMulticast || remAddr.IsLocal)
							src = new SourceSink.HBG711Source(sourceName);
						else
							src = new SourceSink.HBG711Source(sourceName, m_sched
								, remAddr, port, protocol, username, password);
						break;
					case MPEG4 :
                        if (remAddr.IsMulticast || remAddr.IsLocal)
							src = new SourceSink.HBMpeg4Source(sourceName);
						else
							src = new SourceSink.HBMpeg4Source(sourceName, m_sched, remAddr
								, port, protocol, username, password);
						break;
					case MPEG2 :
                        if (remAddr.IsMulticast || remAddr.IsLocal)
							src = new SourceSink.HBMpeg2Source(sourceName);
						else
							src = new SourceSink.HBMpeg2Source(sourceName, m_sched, remAddr
								, port, protocol, username, password);
						break;
					default :
						try
						{
							// The connection was already created before the codec was checked, so
							// it is closed here before leaving, since no source will own it.
							conn.Close();
						}
						catch { }
						return "Unknown codec specified";
				}

				foreach (string targetPath in targetPaths)
					this.AddSource(targetPath, src);

				// Open and start the source (conn.start=src.connection.start)
				// is done when a start command is issued
                // Although, the sdp is fetched from the mediaconnection before it is started
                src.SetConnection(conn);
			}

			return null;
		}

        // <summary>
        //  Start command for:
        //      /udp/source/video/mpeg2/127.0.0.1:5003/55528
        //      /udp/source/video/mpeg2/239.255.0.1:5002/55527
        /// </summary>
        [AccHandler("startstream", "/*/video/source/*")]
        [AccHandler("startstream", "/*/video/source/mpeg2/*")]
        [AccHandler("startstream", "/*/video/source/mpeg4/*")]
        [AccHandler("startstream", "/*/audio/source/*")]
        [AccHandler("startstream", "/udp/*/audio/source/*/*")]
        [AccHandler("startstream", "/udp/*/video/source/*/*")]
        [AccHandler("startstream", "/tcp/*/video/source/*")]		
        [AccHandler("startstream", "/tcp/*/audio/source/*")]
		[AccHandler("startstream", "/tcp/*/video/source/*/*")]
		[AccHandler("startstream", "/tcp/*/audio/source/*/*")]
		private AccResp HandleSourceStart( AccCmd cmd )
        {
            // Only checks that an earlier start or add created the source; the stream itself is
            // not touched here.
            if (GetSourceRef(cmd.AccessTarget) == null)
            {
                return new AccResp(cmd, false, string.Format("Cannot start source it does not exist: {0}", cmd.AccessTarget));
            }
            return new AccResp(cmd);
        }

        // <summary>
        //  Start command for:
        //      /udp/127.0.0.1:5003/video/source/mpeg2/5003
        //      /udp/239.255.0.1:5002/video/source/mpeg2/5002
        // (corresponding to)
        //      /mediapath/127.0.0.1:5003/5003
        // </summary>
		[AccHandler( "start", "/*/video/source/mpeg2/*" )]
		[AccHandler( "start", "/*/video/source/mpeg4/*" )]
		[AccHandler( "stop", "/*/video/source/mpeg2/*" )]
		[AccHandler( "stop", "/*/video/source/mpeg4/*" )]
		private AccResp HandleOldVideoSource1(AccCmd cmd)
		{
			// Stop is accepted and does nothing, so the source stays registered and a later start
			// finds it again.
			if (cmd.Name.Equals("stop"))
				return new AccResp(cmd);	// nothing to do

			// unpack cmd
			string username = DEF_USERNAME;
			string password = DEF_PASSWORD;
			GetCredentials(cmd, out username, out password);

			ResPath path = new ResPath(cmd.AccessTarget);
			NetNode remAddr = new NetNode(path[0]);  // remote port = media path

			// format new path and add source
			string newpath = null;
			string port = "0";
			// Multicast and local addresses carry no device port in the new path; a remote unicast
			// address keeps path[4] as the TCP/UDP endpoint.
			if (remAddr.IsMulticast || remAddr.IsLocal)
			{
				newpath = string.Format("/udp/{0}/video/source/{1}", path[0]
					, path[3]);
			}
			else
			{
				newpath = string.Format("/udp/{0}/video/source/{1}/{2}", path[0]
					, path[3], path[4]);
				port = path[4];
			}

			// command (starts mouvir)
			string err = CreateSource(cmd.CommandTarget, new string[] { 
				newpath
				, cmd.AccessTarget }, remAddr, "udp"
				, path[3], port
				, username, password);

			// respond
			if (err != null)
				return new AccResp(cmd, false, err);
			else
				return new AccResp(cmd, true);
		}

		//
		// This method is called when a request for a tcp based video source is issued
		// e. g. /lorvalia/tcp/10.254.254.253/video/source/5100
		//
		// Example of resulting URL here is:
		//  access layer target: /tcp/10.254.254.253/video/source/mpeg4/5100
		//  access layer source command: /lorvalia/tcp/10.254.254.253/video/source/5100
		//  mouvir source target: /5004/10.254.254.253/5100
		//  webserver play target: /mouvir/5100
		// Called So open a XWanklin connection and register it at Mouvir
		//
		[AccHandler( "stop", "/tcp/*/video/source/*" )]
		[AccHandler( "start", "/tcp/*/video/source/*" )]
		private AccResp HandleOldVideoSource2(AccCmd cmd)
		{
			if (cmd.Name.Equals("stop"))
				return new AccResp(cmd);	// nothing to do

			// parse cmd
			string username = DEF_USERNAME;
			string password = DEF_PASSWORD;
			GetCredentials(cmd, out username, out password);

			ResPath path = new ResPath(cmd.AccessTarget);
			NetNode remAddr = new NetNode(path[1]);  // remote port = media path

			// format new path and add source
			string newpath = null;
			// The codec is fixed to MPEG4 for this old tcp form; path[4] is the device endpoint,
			// e.g. 5100.
			newpath = string.Format("/tcp/{0}/video/source/mpeg4/{1}", path[1]
				, path[4]);

			// command (starts mouvir)
			string err = CreateSource(cmd.CommandTarget, new string[] { 
				newpath
				, cmd.AccessTarget }, remAddr, "tcp"
				, MPEG4, path[4]
				, username, password);

			// respond
			if (err != null)
				return new AccResp(cmd, false, err);
			else
				return new AccResp(cmd, true);
		}

		//
		// Handles:  /udp/127.0.0.1:5005/video/source/5005
		//  start
		//
		[AccHandler( "stop", "/*/video/source/*" )]
		[AccHandler( "start", "/*/video/source/*" )]
		private AccResp HandleOldVideoSource3(AccCmd cmd)
		{
			if (cmd.Name.Equals("stop"))
				return new AccResp(cmd);

			// unpack cmd
			string username = DEF_USERNAME;
			string password = DEF_PASSWORD;
			GetCredentials(cmd, out username, out password);

			ResPath path = new ResPath(cmd.AccessTarget);
			NetNode remAddr = new NetNode(path[0]);  // remote port = media path

			// format new path and add source
			string newpath = null;
			// Unlike the mpeg2/mpeg4 handler above, only multicast drops the codec element; local
			// and unicast paths get mpeg4 added.
			if (remAddr.IsMulticast)
			{
				newpath = string.Format("/udp/{0}/video/source/{1}", path[0]
					, path[3]);
			}
			else
			{
				newpath = string.Format("/udp/{0}/video/source/mpeg4/{1}", path[0]
					, path[3]);
			}

			// command (starts mouvir)
			string err = CreateSource(cmd.CommandTarget, new string[] { 
				newpath
				, cmd.AccessTarget }, remAddr, "udp"
				, MPEG4, path[3]
				, username, password);

			// respond
			if (err != null)
				return new AccResp(cmd, false, err);
			else
				return new AccResp(cmd, true);
		}

		//
		// Start Framework 1.2 style audio source (tcp) here
		// (e. g. /lorvalia/tcp/10.254.254.253/audio/source/5100)
		// so start XWanklin g711 stream and register it
		//
		[AccHandler( "start", "/tcp/*/audio/source/*" )]
		[AccHandler( "stop", "/tcp/*/audio/source/*" )]
		private AccResp HandleOldAudioSource1(AccCmd cmd)
		{
			if (cmd.Name.Equals("stop"))
				return new AccResp(cmd);

			// unpack cmd
			string username = DEF_USERNAME;
			string password = DEF_PASSWORD;
			GetCredentials(cmd, out username, out password);

			ResPath path = new ResPath(cmd.AccessTarget);
			NetNode remAddr = new NetNode(path[1]);  // remote port = media path

			// format new path and add source
			string newpath = null;
			// The rewritten path says "video" even though this source is g711 audio; lookups on
			// this path must use that exact form.
			newpath = string.Format("/tcp/{0}/video/source/g711/{1}", path[1]
				, path[4]);

			// command;
			string err = CreateSource(cmd.CommandTarget, new string[] { 
				newpath
				, cmd.AccessTarget }, remAddr, "tcp"
				, "g711", path[4]
				, username, password);

			// respond
			if (err != null)
				return new AccResp(cmd, false, err);
			else
				return new AccResp(cmd, true);
		}

		//
		// Start Framework 1.2 style audio source here
		// e. g.;  /lorvalia/udp/239.255.0.1:5005/audio/source/5005
		// so start XWanklin g711 stream and register it
		//
		[AccHandler( "stop", "/*/audio/source/*" )]
		[AccHandler( "start", "/*/audio/source/*" )]
		private AccResp HandleOldAudioSource2(AccCmd cmd)
		{
			if (cmd.Name.Equals("stop"))
				return new AccResp(cmd);

			// unpack cmd
			string username = DEF_USERNAME;
			string password = DEF_PASSWORD;
			GetCredentials(cmd, out username, out password);

			ResPath path = new ResPath(cmd.AccessTarget);
			NetNode remAddr = new NetNode(path[0]);  // remote port = media path

			// format new path and add source
			string newpath = null;
			// Only multicast leaves out the codec element; the others get g711 added.
			if (remAddr.IsMulticast)
			{
				newpath = string.Format("/udp/{0}/audio/source/{1}", path[0]
					, path[3]);
			}
			else
			{
				newpath = string.Format("/udp/{0}/audio/source/g711/{1}", path[0]
					, path[3]);
			}

			// command;
			string err = CreateSource(cmd.CommandTarget, new string[] { 
				newpath
				, cmd.AccessTarget }, remAddr, "udp"
				, "g711", path[3]
				, username, password);

			// respond
			if (err != null)
				return new AccResp(cmd, false, err);
			else
				return new AccResp(cmd, true);
		}

		//
		// New commands for starting and stoppping media feeds
		//
		[AccHandler( "start", "/tcp/*/audio/source/*/*" )]
		[AccHandler( "stop", "/tcp/*/video/source/*/*" )]
		[AccHandler( "start", "/udp/*/video/source/*/*" )]
		[AccHandler( "stop", "/udp/*/video/source/*/*" )]
		[AccHandler( "start", "/tcp/*/video/source/*/*" )]
		[AccHandler( "stop", "/tcp/*/audio/source/*/*" )]
		[AccHandler( "start", "/udp/*/audio/source/*/*" )]
		[AccHandler( "stop", "/udp/*/audio/source/*/*" )]
		private AccResp HandleSource(AccCmd cmd)
		{
			if (cmd.Name.Equals("stop"))
				return new AccResp(cmd);

			// unpack cmd
			string username = DEF_USERNAME;
			string password = DEF_PASSWORD;
			GetCredentials(cmd, out username, out password);

			// New path layout: [0] protocol, [1] address, [4] codec, [5] optional endpoint. A
			// missing endpoint becomes null and is only parsed when CreateSource needs it.
			ResPath path = new ResPath(cmd.AccessTarget);

			// command
			string err = CreateSource(cmd.CommandTarget, new string[] { 
				cmd.AccessTarget }, new NetNode(path[1]), path[0], path[4]
				, path.GetIndexOrNull(5), username, password);

			// respond
			if (err != null)
				return new AccResp(cmd, false, err);
			else
				return new AccResp(cmd, true);
		}

		/// <summary>
		/// Starts an RCPPLus server which will reply only to General RCP Inquiry requests if a second
		/// path element beginning with '255.255' (before the '/server') or the username and password parameters
		/// are not the same as in the configuration.
		/// </summary>
		[AccHandler("listen", "/RCP/*/server")]
		[AccHandler("listen", "/HTTP/*/server")]
		private AccResp OnStartRCPPlusServer(AccCmd cmd) 
		{
			// Only one emulated server may run at a time; stop it before listening again.
			if (m_rcpServer != null) 
			{
				return new AccResp(cmd, false, "Already have RCPPlus Server Running!");
			}
			ResPath path = new ResPath(cmd.AccessTarget);
			// path[1] is the local address the server listens on.
			NetNode localAddr = new NetNode(path[1]);

			// device info, most of this should be obvious...
			// The deviceType corresponds to a string in the General list of 
			// RCP Devices. e.g. "VideoJet600" or "VideoJetX40" etc.
			string deviceName = "Rapid Video Wall";
			string deviceType = "VideoWall";
			if (cmd.HasParam(LORVALIA_DEVICE_NAME, typeof(string))) 
			{
				deviceName = (string)cmd[LORVALIA_DEVICE_NAME];
			}
			if (cmd.HasParam(LORVALIA_DEVICE_TYPE, typeof(string))) 
			{
				deviceType = (string)cmd[LORVALIA_DEVICE_TYPE];
			}
			string deviceAddress = "0.0.0.0";
			if (cmd.HasParam(LORVALIA_DEVICE_IP, typeof(string)))
			{
				deviceAddress = (string)cmd[LORVALIA_DEVICE_IP];
			}
			string deviceMask = "255.255.255.255";
			if (cmd.HasParam(LORVALIA_DEVICE_SUBNET, typeof(string)))
			{
				deviceMask = (string)cmd[LORVALIA_DEVICE_SUBNET];
			}
			string deviceGateWay = "0.0.0.0";
			if (cmd.HasParam(LORVALIA_DEVICE_GATEWAY, typeof(string)))
			{
				deviceGateWay = (string)cmd[LORVALIA_DEVICE_GATEWAY];
			}
			string deviceMac = "00-07-5F-99-99-99";
			if (cmd.HasParam(LORVALIA_DEVICE_MAC, typeof(string)))
			{
				deviceMac = (string)cmd[LORVALIA_DEVICE_MAC];
			}
			string deviceSwVersion = "0100010a";
			if (cmd.HasParam(LORVALIA_DEVICE_SWVER, typeof(string)))
			{
				deviceSwVersion = (string)cmd[LORVALIA_DEVICE_SWVER];
			}
			string deviceHwVersion = "f000fe41";
			if (cmd.HasParam(LORVALIA_DEVICE_HWVER, typeof(string)))
			{
				deviceHwVersion = (string)cmd[LORVALIA_DEVICE_HWVER];
			}
            ushort[] vidosLayouts={1,2};
            if (cmd.HasParam(LORVALIA_VIDOS_LAYOUTS, typeof(ushort[]))) 
            {
                vidosLayouts=(ushort[])cmd[LORVALIA_VIDOS_LAYOUTS];
            }
            //  Use the VidosLayout value 2 (3x3) per default
            ushort vidosLayout=2;
            if( cmd.HasParam(LORVALIA_VIDOS_LAYOUT, typeof(ushort))) 
            {
                vidosLayout=(ushort)cmd[LORVALIA_VIDOS_LAYOUT];
            }

			string username = DEF_USERNAME;
			string password = DEF_PASSWORD;
			GetCredentials(cmd, out username, out password);
            m_rcpServer = new RCPPlusServer(deviceName, deviceType, localAddr, username, password, 
                deviceMac, deviceAddress, deviceMask, deviceGateWay, deviceHwVersion, deviceSwVersion, vidosLayouts, vidosLayout);

			return new AccResp(cmd);
		}

		[AccHandler("stop", "/RCP/*/server")]
		[AccHandler("stop", "/HTTP/*/server")]
		private AccResp OnStopRCPPlusServer(AccCmd cmd)
		{
			// The field is cleared even if Dispose throws, so a new listen is not blocked by a
			// half-closed server.
			if (m_rcpServer != null)
			{
				try 
				{
					m_rcpServer.Dispose();
				} 
				finally 
				{
					m_rcpServer = null;
				}
				return new AccResp(cmd);
			}
			return new AccResp(cmd, false, "No RCPPlus Server to stop!");
		}

		/// <summary>
		/// Starts a LorvaliaAudioSink on the specified 
		/// local address. 
		/// </summary>
		[AccHandler("start", "/tcp/*/audio/sink/*/*")]
		[AccHandler("start", "/udp/*/audio/sink/*/*")]
		private AccResp OnStartAudioSink(AccCmd cmd)
		{
			ResPath cmdPath = new ResPath(cmd.AccessTarget);
			string localPath = cmdPath[0];
			string connType = cmdPath[4];
			NetNode localAddr = new NetNode(cmdPath[1]);
			NetNode remoteAddr;

			string username = DEF_USERNAME;
			string password = DEF_PASSWORD;
			GetCredentials(cmd, out username, out password);

			//Set the 'DestinationAddress' to the address of the device whose
			//media you wish to playback.
			if (cmd.HasParam(DEST_TARG, typeof(string)))
			{
				//Use the media path of the second media device to create a NetNode from its paramters.
				AccParam[] qparams = new AccParam[] { new AccParam("address", ""), new AccParam("port", (ushort)0) };
				AccParamGroup qResult = GetParameters((string)cmd[DEST_TARG], qparams);
				if (qResult == null)
				{
					return new AccResp(cmd, false, "Failed to get parameters from destination");
				}

				string address = (string)qResult["address"];
				// A target without a port gets a port from the media range instead.
				int port = Convert.ToInt32(qResult["port"]);
				if (port == 0)
				{
					port = NewMediaPort;
				}
				remoteAddr = new NetNode(address, port);
			}
			else if (cmd.HasParam(DEST_ADDR, typeof(string)) && cmd.HasParam(DEST_PORT))
			{
				remoteAddr = new NetNode((string)cmd[DEST_ADDR], (int)cmd[DEST_PORT]);
			}
			else if (cmd.HasParam(DEST_PORT))
			{
				//Use the destination port parameter, with the same address as the local address.
				remoteAddr = new NetNode(localAddr.Address, (int)cmd[DEST_PORT]);
			}
			else
			{
				// A port is taken from the counter even when the check below returns early, so
				// that number is used up.
				remoteAddr = new NetNode(localAddr.Address, NewMediaPort);

				//Convoluted, but means that we can reset remotely
				if (ContainsSink(cmd.AccessTarget))
				{
					return new AccResp(cmd);
				}
			}

			LorvaliaAudioSink audioSink = null;
			try
			{
                // we must provide the sink subpath here, since the sink is communicating with
                // us threw this path, and it will use this path to inform about exceptions and
                // similar events.
				audioSink = new LorvaliaAudioSink(m_sched, remoteAddr, localPath, connType, localAddr
					, cmd.CommandTarget, username, password);
				AddSink(cmd.AccessTarget, audioSink);
			}
			catch 
			{
				if (audioSink != null)
				{
					// If the sink was built but AddSink threw, it is disposed so its connection
					// does not stay open.
					audioSink.Dispose();
				}

				return new AccResp(cmd, false, "Start command failed.");
			}

			return new AccResp(cmd, true, "Start command sucessful.");
		}

		/// <summary>
		/// Stops a LorvaliaAudioSink on the specified path.
		/// If no such sink exists, the command fails.
		/// </summary>
		[AccHandler("stop", "/tcp/*/audio/sink/*/*")]
		[AccHandler("stop", "/udp/*/audio/sink/*/*")]
		private AccResp OnStopAudioSink(AccCmd cmd)
		{
			LorvaliaAudioSink audioSink = null;
			if (!ContainsSink(cmd.AccessTarget))
			{
				return new AccResp(cmd, false, "Stop command failed.");
			}

			audioSink = GetSink(cmd.AccessTarget) as LorvaliaAudioSink;
			if (audioSink != null)
			{
				try
				{
					audioSink.Dispose();
				}
				catch { }        // will remove it from the list.
			}
			else
			{
				// no such src
				return new AccResp(cmd, false, "Stop command failed.");
			}

			return new AccResp(cmd, true, "Stop command sucessful.");
		}

		/// <summary>
		/// Starts a HBBioControl for the given source / sink path.
		/// </summary>
		[AccHandler("start", "/*/bio/sink/*")]
		[AccHandler("stop", "/*/bio/sink/*")]
		[AccHandler("start", "/*/bio/source/*")]
		[AccHandler("stop", "/*/bio/source/*")]
		private AccResp OnStartBio(AccCmd cmd)
		{
            //if stop command do nothing...
            if(cmd.Name.Equals("stop"))
            {
                return new AccResp(cmd);
            }

            ResPath path = new ResPath(cmd.AccessTarget);
			string username = DEF_USERNAME;
			string password = DEF_PASSWORD;
			GetCredentials(cmd, out username, out password);

			// local addr
			NetNode local = new NetNode(path[0]);
            lock(SyncRoot)
            {
                string direction = path[2];
                //check whether it is a source or a sink 
                if(direction=="source" && ContainsSource(cmd.AccessTarget))
                {
                    return new AccResp(cmd);
                }
                else if(direction=="sink" && ContainsSink(cmd.AccessTarget))
                {
                    return new AccResp(cmd);
                }

                // direction is replaced in the whole path string, so both the source and the sink
                // path of one control are derived from whichever side was started; any other part
                // of the path containing "source" or "sink" is replaced too.
                HBBioControl c = new HBBioControl(m_sched, cmd.CommandTarget.Replace(direction, "source"), cmd.CommandTarget.Replace(direction, "sink"), local
                    , username, password);
                // Both sides are registered at once, so starting the other side later hits the
                // exists check and returns success.
                this.AddSource(cmd.AccessTarget.Replace(direction, "source"), c.Source);
                this.AddSink(cmd.AccessTarget.Replace(direction, "sink"), c.Sink);
            }

			return new AccResp(cmd, true, "Start command sucessful.");
		}

		[AccHandler("set", "/*/bio/sink/*")]
		private AccResp OnSetBio(AccCmd cmd)
		{
			ResPath path = new ResPath(cmd.AccessTarget);
			string username = DEF_USERNAME;
			string password = DEF_PASSWORD;
			GetCredentials(cmd, out username, out password);

			bool state = false;
			if (cmd.HasParam("state", typeof(bool)))
			{
				state = (bool)cmd["state"];
			}

			// local addr
			NetNode local = new NetNode(path[0]);
			string direction = path[2];
			// A temporary control is built just to send one packet and is disposed straight after;
			// it is never registered.
			HBBioControl c = new HBBioControl(m_sched
				, cmd.CommandTarget.Replace(direction, "source")
				, cmd.CommandTarget.Replace(direction, "sink"), local
				, username, password);

            //emit the message:
            //The first part of the message is the profile, which means that Tractus knows
            //we want to set the state.
            //The second part is port + 1, since port is given by cmd.AccessTarget
            SrcProfInfo info = new SrcProfInfo();
			// The first byte is the path number plus one and the second is 1 or 0 for on/off, e.g.
			// path[3]="0" with state true sends {1, 1}. Numbers above 254 do not fit the byte
			// cast.
			int number = int.Parse(path[3]) + 1;

			MediaPacket pkt = new MediaPacket(info
				,new byte[] {(byte)number, (byte)(state ? 1 : 0)}, 0);
			c.Sink.SendMedia(pkt);
			c.Dispose();

			return new AccResp(cmd, true, "Set command sucessful.");
		}

		/// <summary>
		/// Starts a LorvaliaSerialControl for the given source / sink path.
		/// </summary>
		[AccHandler("start", "/*/serial/sink/*")]
		[AccHandler("stop", "/*/serial/sink/*")]
		[AccHandler("start", "/*/serial/source/*")]
		[AccHandler("stop", "/*/serial/source/*")]
		private AccResp OnStartSerial(AccCmd cmd)
		{
			//if stop command do nothing...
			if(cmd.Name.Equals("stop"))
			{
				return new AccResp(cmd);
			}

			ResPath path = new ResPath(cmd.AccessTarget);
            // local addr
            NetNode local = new NetNode(path[0]);
            lock (SyncRoot)
            {
                string username = DEF_USERNAME;
                string password = DEF_PASSWORD;
                GetCredentials(cmd, out username, out password);

                string direction = path[2];
                //check whether it is a source or a sink 
                if (direction == "source" && ContainsSource(cmd.AccessTarget))
                {
                    return new AccResp(cmd);
                }
                else if (direction == "sink" && ContainsSink(cmd.AccessTarget))
                {
                    return new AccResp(cmd);
                }

                // The serial port number sent to the device is path[3] plus one, e.g.
                // "/x/serial/sink/0" uses 1.
                LorvaliaSerialControl c = new LorvaliaSerialControl(m_sched, cmd.CommandTarget.Replace(direction, "source")
                    , cmd.CommandTarget.Replace(direction, "sink"), local, int.Parse(path[3]) + 1, username, password);
                this.AddSource(cmd.AccessTarget.Replace(direction, "source"), c.Source);
                this.AddSink(cmd.AccessTarget.Replace(direction, "sink"), c.Sink);
            }

			return new AccResp(cmd, true, "Start command sucessful.");
		}

		/// <summary>
		/// Starts a LorvaliaPtzControl for the given source / sink path.
		/// </summary>
		[AccHandler("start", "/*/ptz/sink/*")]
		[AccHandler("stop", "/*/ptz/sink/*")]
		[AccHandler("start", "/*/ptz/source/*")]
		[AccHandler("stop", "/*/ptz/source/*")]
		private AccResp OnStartPTZ(AccCmd cmd)
		{
			// Unlike bio and serial, stop is not caught here and runs the same code as start, so a
			// stop on an unregistered path creates the control.
			ResPath path = new ResPath(cmd.AccessTarget);
			// local addr
			NetNode local = new NetNode(path[0]);
            lock(SyncRoot)
            {
                string username = DEF_USERNAME;
                string password = DEF_PASSWORD;
                GetCredentials(cmd, out username, out password);

                string direction = path[2];
                //check whether it is a source or a sink 
                if (direction == "source" && ContainsSource(cmd.AccessTarget))
                {
                    return new AccResp(cmd);
                }
                else if (direction == "sink" && ContainsSink(cmd.AccessTarget))
                {
                    return new AccResp(cmd);
                }

                LorvaliaPtzControl c = new LorvaliaPtzControl(m_sched, cmd.CommandTarget.Replace(direction, "source"), cmd.CommandTarget.Replace(direction, "sink"), local
                    , username, password);
                this.AddSource(cmd.AccessTarget.Replace(direction, "source"), c.Source);
                this.AddSink(cmd.AccessTarget.Replace(direction, "sink"), c.Sink);
            }

            return new AccResp(cmd, true, "Start command sucessful.");
		}
        /// <summary>
        /// Starts listening for events sent from the VIDOS controller and managed directly by the service. In the path we
        ///  currently just use a special word (vidosevents). The path is actually ignored anyway, since events are sent
        ///  with GUID addresses.
        /// </summary>
        [AccHandler( "subscribe", "/vidosevents" )]
        private AccResp OnSubscribeVidosEvents(AccCmd cmd)
        {
            ResPath path=new ResPath(cmd.AccessTarget);
            // Events arrive addressed by GUID, so the path is only checked for the keyword and
            // nothing is stored.
            if (path[0]=="vidosevents")
            {
                return new AccResp(cmd, true, "Subscribe command sucessful.");
            }
            else
            {
                return new AccResp(cmd, false, "Subscribe command failed.");
            }
        }

        //  Unsubscribe for VIDOS events, i. e. use path "/vidosevents"
        [AccHandler( "unsubscribe", "/vidosevents" )]
        private AccResp OnUnSubscribeVidosEvents(AccCmd cmd)
        {
            ResPath path=new ResPath(cmd.AccessTarget);
            if (path[0]=="vidosevents")
            {
                return new AccResp(cmd, true, "Unsubscribe VIDOS command sucessful.");
            }
            else
            {
                return new AccResp(cmd, false, "Unsubscribe VIDOS command failed.");
            }
        }

		[AccHandler("subscribe", "/*")]
		private AccResp OnSubscribe(AccCmd cmd)
		{
			ResPath path = new ResPath(cmd.AccessTarget);
			NetNode addr = new NetNode(path[0]);
			// A device address without a port gets the RCP well-known port.
			if (addr.Port == 0)
			{
				addr.Port = m_knownPort;
			}
			if (addr == null)
			{
				return new AccResp(cmd, false, "Could not parse device address");
			}

			string username = DEF_USERNAME;
			string password = DEF_PASSWORD;
			GetCredentials(cmd, out username, out password);

			lock(SyncRoot) 
			{
				// One event source serves every subscribed device; it is created on the first
				// subscribe only.
				if (m_eventSrc == null)
				{
					m_eventSrc = new LorvaliaEventSource(m_sched);
				}
			}
			// Establish runs outside the lock, so two subscribes can reach the device at the same
			// time.
			if (m_eventSrc.Establish(addr, username, password))
			{
				return new AccResp(cmd, true, "Subscribe command sucessful.");
			}
			return new AccResp(cmd, false, "Subscribe command failed.");
		}

		[AccHandler("unsubscribe", "/*")]
		private AccResp OnUnSubscribe(AccCmd cmd)
		{
			ResPath path = new ResPath(cmd.AccessTarget);
			NetNode addr = new NetNode(path[0]);
			if (addr.Port == 0)
			{
				addr.Port = m_knownPort;
			}
			if (addr == null)
			{
				return new AccResp(cmd, false, "Could not parse device address");
			}
			// Unsubscribing before any subscribe fails instead of creating the event source.
			if (m_eventSrc == null)
			{
				return new AccResp(cmd, false, "No devices to unsubscribe.");
			}
			if (m_eventSrc.Remove(addr))
			{
				return new AccResp(cmd, true, "Unsubscribe command sucessful.");
			}
			return new AccResp(cmd, false, "Unsubscribe command failed.");
		}

		[AccHandler("set", "/RCP/*/server")]
		private AccResp OnSetRCPParam(AccCmd cmd) 
		{
			if (m_rcpServer == null)
			{
				return new AccResp(cmd, false, "No RCP+ Server Defined. Use \"listen\" command to start one.");
			}
			// Every command parameter, the credentials included, is handed to the server by name.
			foreach (AccParam param in cmd.Params) 
			{
				m_rcpServer.SetParam(param.Name, param.Value);
			}
			return new AccResp(cmd, true, "Parameters have been set.");
		}
	}
}
