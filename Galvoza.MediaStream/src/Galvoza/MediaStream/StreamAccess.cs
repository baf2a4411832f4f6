namespace Galvoza.MediaStream
{
	using System;
	using System.Collections;

	using Galvoza.Core.Access;
	using Galvoza.Core.DataConn;
	using Galvoza.Core.Media;
	using Galvoza.Core.Media.RTP;
	using Galvoza.Core.Media.RTSP;
	using Galvoza.Core.Utilities;
	using Galvoza.WebServer;

	public class StreamAccess : AccLayerBase
	{
		private LookupTable m_ServerTable = LookupTable.Synchronized(new LookupTable());

		#region Constructors and Destructor

		public StreamAccess() : base("/mediastream")
		{}

		#endregion

		#region Methods
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					if (m_ServerTable != null)
					{
						// The table stays locked while each server is disposed, and is unlocked
						// only after the loop ends.
						Hashtable tempTable = m_ServerTable.GetLockedTable();
						IDisposable disp = null;
						foreach(DictionaryEntry de in tempTable)
						{
							disp = (IDisposable) de.Value;
							disp.Dispose();
						}

						m_ServerTable.Unlock();
						m_ServerTable.Dispose();
						m_ServerTable = null;
					}
				}
			}
			finally
			{
				base.Dispose (disposing);
			}
		}

		[AccHandler("stop", "/RTSP/*/*/Server/*")]
		private AccResp OnStopRTSPServer(AccCmd cmd)
		{
			// Servers are keyed by the full access target, so a stop must name the same path used
			// to listen.
			RtspServer rtspServer = m_ServerTable[cmd.AccessTarget] as RtspServer;
			if(rtspServer != null)
				rtspServer.Dispose();
			else
				return new AccResp(cmd, false, "No Such RTSP Server");

			// The entry is removed after Dispose, so a failing Dispose leaves the entry in the
			// table.
			m_ServerTable.RemoveEntry(cmd.AccessTarget);

			return new AccResp (cmd);
		}

		[AccHandler("listen", "/RTSP/*/*/Server/*")]
		private AccResp OnStartRTSPServer(AccCmd cmd)
		{
			AccResp resp = null;
			RtspServer rtspServer = null;

			ResPath path = new ResPath(cmd.AccessTarget);
			string localEndPoint = path[2];
			string encType = path[1];

			// A second listen on the same target returns the existing server's port rather than
			// binding again.
			rtspServer = this.m_ServerTable[cmd.AccessTarget] as RtspServer;
			if(rtspServer != null)
			{
				resp = new AccResp(cmd, true, "Already listening");
				resp.AddParam("rtspport", rtspServer.Port);
				return (resp);
			}
			
			NetNode localNode = null;
			try
			{
				localNode = new NetNode(localEndPoint);
			}
			catch (Exception exc)
			{
				return new AccResp(cmd, false, exc.Message);
			}

			string serverName = null;
			try
			{
				// The name only labels the server; the bound address can differ when the requested
				// IP is not local.
				serverName = @"CSRTSPServer(" + System.Net.Dns.GetHostName() + ":" + localEndPoint + ")";
				rtspServer = this.CreateRtspServer (serverName, localNode, 0);
			}
			catch(Exception exc)
			{
				if(rtspServer != null)
					rtspServer.Dispose();
				return new AccResp(cmd, false, exc.Message);
			}

			this.m_ServerTable.AddEntry(cmd.AccessTarget, rtspServer);
			resp = new AccResp(cmd, true);

			resp.AddParam("rtspport", rtspServer.Port);
			return  (resp);
		}

		RtspServer CreateRtspServer(string name, NetNode localEndPoint, uint backLog)
		{
			string addr = localEndPoint.Address.ToString();

			RtspServer rtspServer = null;
			string localhostName = System.Net.Dns.GetHostName();
			System.Net.IPAddress[] hostAddrs = System.Net.Dns.GetHostAddresses(localhostName);
			bool found = false;
			foreach (System.Net.IPAddress ipAddr in hostAddrs)
			{
				if (ipAddr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
				{
					// Only IPv4 host addresses are compared, so an IPv6 or unknown address makes
					// the server listen on all interfaces.
					if(ipAddr.ToString() == addr)
						found = true;
				}
			}
			//if we didn't find te localEndPoint ip then bind the stream to all interfaces
			if(found == false)
				addr = "0.0.0.0";
			//Try a base port number and then iterate through possiblities
			int[] portTry = new int[]{0, 7000, 7001, 7002, 7003, 7004, 7005};
			// The requested port is tried first, then 7000 to 7005 in order, and the first one
			// that starts is kept.
			portTry[0] = localEndPoint.Port;

			bool setup = false;
			foreach(int p in portTry)
			{
				NetNode rtspEndPoint = null;
				try
				{
					rtspEndPoint = new NetNode(addr, p);
					rtspServer = new RtspServer(name, rtspEndPoint, backLog);
					rtspServer.Start();
					setup = true;
				}
				catch{continue;}
				break;
			}

			//Check if we set up ok
			if (setup == false)
			{
				throw (new ApplicationException("Failed to initialise RTSP Server. Check " + "network port range is available"));
			}

			return (rtspServer);
		}

		[AccHandler("stop", "/HTTP/*/*/Server/*")]
		private AccResp OnStopHTTPServer(AccCmd cmd)
		{
			// Listen keys the server by protocol, host and endpoint, so the stop looks it up the same way.
			string pathKey = new ResPath(cmd.AccessTarget).SubPath(0, 3);
			CSWebServer http = m_ServerTable[pathKey] as CSWebServer;
			if(http != null)
				http.Dispose();
			else
				return new AccResp(cmd, false, "No Such HTTP Server");

			m_ServerTable.RemoveEntry(pathKey);

			return new AccResp (cmd);
		}

		[AccHandler("listen", "/HTTP/*/*/Server/*/*")]
		private AccResp OnStartHTTPServer(AccCmd cmd)
		{
			AccResp resp = null;
			CSWebServer test = null;

			ResPath path = new ResPath(cmd.AccessTarget);
			string host = path[1];
			string localEndPoint = path[2];
			string virtPath = path[4];
			string webType = string.Empty;
			string realPath = "/";
			// The web type and real path are optional trailing segments, defaulting to empty and
			// "/".
			if(path.HopCount >= 6)
			{
				// The physical path comes escaped, so a Unix path ("/srv/web") makes no empty hop.
				webType = Uri.UnescapeDataString(path[5]);
				if(path.HopCount >= 7)
				{
					realPath = path[6];
				}
			}

			// One web server per protocol, host and endpoint: later listen commands with a
			// different virtual path add a site to it instead of opening a new port.
			string pathKey = path.SubPath(0, 3);
			
			NetNode localNode = null;
			try
			{
				localNode = new NetNode(localEndPoint);
			}
			catch (Exception exc)
			{
				return new AccResp(cmd, false, exc.Message);
			}

			test = m_ServerTable[pathKey] as CSWebServer;
			if(test != null)
			{
				test.AddSite(virtPath, realPath, webType);
				resp = new AccResp(cmd, true, "Already listening");
				resp.AddParam("httpport", test.Port);
				return (resp);
			}

			CSWebServer httpServer = null;
			string serverName = null;
			try
			{
				serverName = @"CSHTTPServer(" + System.Net.Dns.GetHostName() + ":" + localEndPoint + ")";

				// The arguments arrive as (webType, webPath, virtPath), so virtPath lands in
				// webType and webType in webPath. The CSWebServer constructor then gets (webType,
				// virtPath, webPath), which equals (virtPath, webType, realPath).
				httpServer = CreateWebServer(serverName, localNode, virtPath, webType, realPath);
			}
			catch(Exception exc)
			{
				if(httpServer != null)
					httpServer.Dispose();
				return new AccResp(cmd, false, exc.Message);
			}

			this.m_ServerTable.AddEntry(pathKey, httpServer);
			resp = new AccResp(cmd, true);
			resp.AddParam("httpport", httpServer.Port);
			return  (resp);
		}

		CSWebServer CreateWebServer(string name, NetNode localEndPoint, string webType, string webPath, string virtPath)
		{
			string addr = localEndPoint.Address.ToString();

			CSWebServer httpServer = null;
			string localhostName = System.Net.Dns.GetHostName();
			System.Net.IPAddress[] hostAddrs = System.Net.Dns.GetHostAddresses(localhostName);
			bool found = false;
			foreach (System.Net.IPAddress ipAddr in hostAddrs)
			{
				if (ipAddr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
				{
					if(ipAddr.ToString() == addr)
						found = true;
				}
			}
			//if we didn't find te localEndPoint ip then bind the stream to all interfaces
			if(found == false)
				addr = "0.0.0.0";
			//Try a base port number and then iterate through possiblities
			int[] portTry = new int[]{0, 8000, 8001, 8002, 8003, 8004, 8005};
			// The requested port is tried first, then 8000 to 8005 in order, and the first one
			// that starts is kept.
			portTry[0] = localEndPoint.Port;

			bool setup = false;
			foreach(int p in portTry)
			{
				NetNode httpEndPoint = null;
				try
				{
					httpEndPoint = new NetNode(addr, p);
					httpServer = new CSWebServer(httpEndPoint, webType, virtPath, webPath); 
					httpServer.Start();
					setup = true;
				}
				catch(System.Net.Sockets.SocketException){continue;}
				break;
			}

			//Check if we set up ok
			if (setup == false)
			{
				throw (new ApplicationException("Failed to initialise RCWebServer. Check " + "network port range is available"));
			}

			return (httpServer);
		}

		void RemoveRTSPSource(object objState)
		{
			RtspClientSession session = objState as RtspClientSession;
			if(session != null)
			{
				RemoveSource(session.AccessTarget);
			}
		}

		/// <summary>
		/// This GetMediaSource() overide is needed to allow sourceName to be a multiplexed name
		/// eg an RTP stream with individual medias that is controlled as one
		/// This breaks up the media types from inside a multiplexed session so we can reference
		/// the individual media type within the session
		/// </summary>
		public override IMediaSource GetMediaSource(string strTarget)
		{
			lock (this.SyncRoot)
			{
				this.CheckDisposed();

				// An exact match is a whole session. Otherwise the last segment may name a single
				// media inside a session registered under the parent path.
				object result = this.GetSource(strTarget);
				if(result == null)
				{
					//Check for a multiplexed session or a selected media
					//We need to split this up to use both parts
					int pos = strTarget.LastIndexOf("/");
					if(pos >= 0)
					{
						string newTarget = strTarget.Substring(0, pos);
						result = this.GetSource(newTarget);
						if(result != null)
						{
							pos = strTarget.ToLower().IndexOf("source");
							// Moves past the six letters of "source", so strTarget becomes the
							// text after it, e.g. "/audio1" or "/video0". If "source" is absent,
							// IndexOf gives -1 and pos becomes 5.
							pos += 6;
							strTarget = strTarget.Substring(pos);

							IMediaSource src = (result as IMediaContainer).GetSource(strTarget);
							//If we don't find a multiplexed session try some default names
							//The defaults are nammed audio#:source and video#:source
							if(src == null)
							{
								ResPath path = new ResPath(strTarget);
								string name = path[path.HopCount-1];
								MediaMajorType type = MediaMajorType.MMT_UNKNOWN;
								if(name.StartsWith("audio"))
									type = MediaMajorType.MMT_AUDIO;
								else if(name.StartsWith("video"))
									type = MediaMajorType.MMT_VIDEO;
								else if(name.StartsWith("data"))
									type = MediaMajorType.MMT_DATA;

								if(type != MediaMajorType.MMT_UNKNOWN)
								{
									// The digits after the type prefix pick the nth source of that
									// major type, counted from zero, so "video1" is the second
									// video source. A name with no digits or other trailing text
									// makes int.Parse throw.
									int occurance = int.Parse(name.Substring(type == MediaMajorType.MMT_DATA ? 4 : 5));
									foreach(IMediaSource s in (result as IMediaContainer).Sources)
									{
										if(s.Description.MajorType == type)
										{
											if(occurance == 0)
											{
												src = s;
												break;
											}
											else
												occurance--;
										}
									}
								}
							}
							return src;
						}
					}
					return null;
				}
				else
				{
					// Multiplex targets return the whole session; for other targets the type
					// segment picks its first source of that type.
					if(strTarget.IndexOf("multiplex", 0) >= 0)
						return result as IMediaSource;

					//Try get the default media type, we do this by getting the last part of the target
					ResPath path = new ResPath(strTarget);
					string type = path[3];
					MediaMajorType mediaType = MediaMajorType.MMT_UNKNOWN;
					switch(type.ToLower())
					{
						case "video":
							mediaType = MediaMajorType.MMT_VIDEO;
							break;
						case "audio":
							mediaType = MediaMajorType.MMT_AUDIO;
							break;
						case "data":
							mediaType = MediaMajorType.MMT_DATA;
							break;
						default:break;
					}

					int i = 0;
					foreach(IMediaSource s in (result as IMediaContainer).Sources)
					{
						if(s.Description.MajorType == mediaType)
						{							
							return s;
						}
						i++;
					}
					
					// If no source has that type, the first one in the session is returned.
					return (result as RtspClientSession)[0];
				}
			}
		}

		/// <summary>
		/// This handles the instantiation of a new rtsp client, that is have a source
		/// we can still stream without the client.
		/// An encoding name of UDP will use UDP for media (unreliable) and TCP for the control,
		/// DEDICATED_TCP and multicast select those transports, any other name uses TCP.
		/// </summary>
		[AccHandler("start", "/RTSP/*/*/audio/source/*")]
		[AccHandler("start", "/RTSP/*/*/audio/source")]
		[AccHandler("start", "/RTSP/*/*/multiplex/source")]
		[AccHandler("start", "/RTSP/*/*/video/source/*")]
		[AccHandler("start", "/RTSP/*/*/data/source")]
		[AccHandler("start", "/RTSP/*/*/data/source/*")]
		[AccHandler("start", "/RTSP/*/*/multiplex/source/*")]
		[AccHandler("start", "/RTSP/*/*/video/source")]
		private AccResp OnStartRTSPClient(AccCmd cmd)
		{
			RtspClientSession rtspClient = null;

			string sourceTarget = cmd.AccessTarget;
			//check if we are trying to access a multiplex stream and make sure
			//we access the proper one
			if(cmd.AccessTarget.ToLower().IndexOf("multiplex") >= 0)
			{
				int pos = cmd.AccessTarget.LastIndexOf("/");
				sourceTarget = cmd.AccessTarget.Substring(0, pos);
			}

			string username = "Admin";
			string password = "<media-password>";
			if(cmd.HasParam("username", typeof(string)))
				username = (string)cmd["username"];
			
			if(cmd.HasParam("password", typeof(string)))
				password = (string)cmd["password"];

			string srcType = null;
			if(cmd.HasParam("srcType", typeof(string)))
				srcType = (string)cmd["srcType"];

			bool fieldMode = false;
			if(cmd.HasParam("fieldmode", typeof(bool)))
				fieldMode = (bool)cmd["fieldmode"];

			ResPath path = new ResPath(sourceTarget);
			string endpoint = path[2];
			string encType = path[1];

			// This check runs before the lock and throws rather than returning a failed response.
			if(!path.IsAbsolute || !path.IsLeaf)
				throw new ArgumentException("Not a valid media source path");

			lock (this.SyncRoot)
			{
				// A source already registered under this target is reused, so a repeated start
				// opens no second session.
				if(this.ContainsSource(sourceTarget))
				{
					IMediaSource src = GetMediaSource(sourceTarget);
					if(src != null)
						return new AccResp(cmd);
				}

				ConnectionProtocol protType = ConnectionProtocol.TCP;
				// The encoding segment matches case-sensitively; any unlisted name keeps TCP.
				switch(encType)
				{
					case "TCP":
						protType = ConnectionProtocol.TCP;
						break;
					case "DEDICATED_TCP":
						protType = ConnectionProtocol.DEDICATED_TCP;
						break;
					case "UDP":
						protType = ConnectionProtocol.UDP;
						break;
					case "multicast":
						protType = ConnectionProtocol.UDPM;
						break;
				}

				string mmsrc = "";
				// Any path segments from the sixth on are passed to the session as the media
				// source name.
				if(path.HopCount >= 6)
					mmsrc = path.SubPath(5);

				try
				{
					// The session gets RemoveRTSPSource as its callback, which takes this source
					// out of the table by its access target.
					rtspClient = new RtspClientSession(protType, endpoint, mmsrc, "/mediastream" + sourceTarget, sourceTarget, this.RemoveRTSPSource, username, password, srcType, fieldMode);
				}
				catch(Exception exc)
				{
					return new AccResp(cmd, false, exc.Message);
				}
				this.AddSource(sourceTarget, rtspClient);
			}
			return new AccResp (cmd, true);
		}

		[AccHandler("startstream", "/RTSP/*/*/audio/source/*")]
		[AccHandler("startstream", "/RTSP/*/*/video/source")]
		[AccHandler("startstream", "/RTSP/*/*/multiplex/source/*")]
		[AccHandler("startstream", "/RTSP/*/*/audio/source")]
		[AccHandler("startstream", "/RTSP/*/*/multiplex/source")]
		[AccHandler("startstream", "/RTSP/*/*/video/source/*")]
		[AccHandler("startstream", "/RTSP/*/*/data/source")]
		[AccHandler("startstream", "/RTSP/*/*/data/source/*")]
		private AccResp OnStartStream(AccCmd cmd)
		{
			string sourceTarget = cmd.AccessTarget;
			//check if we are trying to access a multiplex stream and make sure
			//we access the proper one
			if(cmd.AccessTarget.ToLower().IndexOf("multiplex") >= 0)
			{
				int pos = cmd.AccessTarget.LastIndexOf("/");
				sourceTarget = cmd.AccessTarget.Substring(0, pos);
			}

			//Start the stream without the client
			//this isn't required for all cameras or encoders
			RtspClientSession src = GetSource(sourceTarget) as RtspClientSession;
			if(src != null)
			{
				// Sources that can play back are not started here.
				if(!src.SourceControl.IsCapable(MedSrcCaps.CAN_START))
					src.SourceControl.Start();
			}

			return new AccResp (cmd);
		}

		[AccHandler("stop", "/RTSP/*/*/multiplex/source")]
		[AccHandler("stop", "/RTSP/*/*/video/source")]
		[AccHandler("stop", "/RTSP/*/*/audio/source/*")]
		[AccHandler("stop", "/RTSP/*/*/multiplex/source/*")]
		[AccHandler("stop", "/RTSP/*/*/video/source/*")]
		[AccHandler("stop", "/RTSP/*/*/audio/source")]
		private AccResp OnStopRTSPClient(AccCmd cmd)
		{
			return new AccResp (cmd);
		}

		[AccHandler("stop", "/RTP/*/*/*/sink/*")]
		[AccHandler("stop", "/RTP/*/*/*/source/*")]
		private AccResp OnStopRTPChannel(AccCmd cmd)
		{
			BaseRTPMChan rtpMChan = null;
			ResPath path = new ResPath(cmd.AccessTarget);
			lock (this.SyncRoot)
			{
				// The fifth segment (after RTP and three more) tells a sink from a source. A
				// registered object that is not a BaseRTPMChan makes the cast throw.
				if(path[4] == "sink")
				{
					rtpMChan = (BaseRTPMChan)(object)this.GetSink(cmd.AccessTarget);
					if(rtpMChan != null)
					{
						this.RemoveSink(cmd.AccessTarget);
						rtpMChan.Dispose();
					}
					else
						return new AccResp(cmd, false, "No such sink");
				}
				else
				{
					rtpMChan = (BaseRTPMChan)(object)this.GetSource(cmd.AccessTarget);
					if(rtpMChan != null)
					{
						this.RemoveSource(cmd.AccessTarget);
						rtpMChan.Dispose();
					}
					else
						return new AccResp(cmd, false, "No such source");
				}
			}
			return new AccResp(cmd);
		}

		private void OnChanDisconnected(BaseRTPMChan chan)
		{
			lock (this.SyncRoot)
			{
				// A channel that is no longer registered has already been disposed, so it is not
				// disposed twice.
				if(this.ContainsSink(chan.SinkName))
					this.RemoveSink(chan.SinkName);
				else
					return; //Already disposed of
			}
			//dispose the sink
			chan.Dispose();
		}
		#endregion
	}
}
