/*
 * Rewrites sytator paths for NVC and NVE devices into RTSP or MJPEG-over-HTTP targets and forwards
 * start, stop and startstream commands to the router. Two builders, GetNVCModifiedTarget and
 * GetNVEModifiedTarget, read the hops of a path and return the rewritten target. When asked, the
 * NVE builder first sends an HTTP codec update to the device. The command handlers pick a builder
 * by the first hop, copy any supplied credentials onto a new command and hand it to
 * Router.SendCommand. NVC paths over HTTP instead get a WbHTTPLiveSource kept in this layer's own
 * source table, which GetMediaSource and the ISourceTable members read.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Resources;
using System.Collections;
using Galvoza.Core.Utilities;
using Galvoza.Core.Media;
using Galvoza.Core.Access;
using Galvoza.Core.Media.RTSP;
namespace Galvoza.Sytator

{
	/// <summary>
	/// Acts both as an access layer that receives commands through its AccHandler methods and as an
	/// ISourceTable for the HTTP sources it creates.
	/// </summary>
	public class SytatorAccess : AccLayerBase, ISourceTable
	{
		private const string ACC_LAYER_NAME = "sytator";

		public SytatorAccess() : base("/sytator")
		{
		}

		/// <summary>
		/// Resolves a media source for an original sytator path. NVC over HTTP is looked up
		/// locally, since StartHTTPMediaStream stores those sources here. Every other path is
		/// rewritten with the access prefix and resolved by the router.
		/// </summary>
		public override IMediaSource GetMediaSource(string orgTarget)
		{
			// Held for the whole lookup, and CheckDisposed runs inside it, so the disposed check
			// and the lookup happen under the same lock.
			lock (SyncRoot){
			CheckDisposed();


            		ResPath rp = new ResPath(orgTarget);
			// Hop 0 selects the family, compared in lower case.
			string strTarget = rp[0].ToLower();

			if(strTarget == "nvc")
			{
				// Hop 1 is the transport, and only http stays local.
				if (rp[1].ToLower()=="http")
				{
					return GetSource(orgTarget);
				}
				else
				{
					string rtspTarget = GetNVCModifiedTarget(orgTarget,true);				
					return Router.GetMediaSource(rtspTarget);
				}
			}
			else
			{
				// Any first hop other than nvc, not just nve, takes the NVE mapping.
				string rtspTarget = GetNVEModifiedTarget(orgTarget,true);				
				return Router.GetMediaSource (rtspTarget);
			}
			}
		}
		
		/// <summary>
		/// Short form used for lookups and startstream: it never pushes a codec change, so it needs
		/// no credentials.
		/// </summary>
		private string GetNVEModifiedTarget(string strTarget,bool fWithAccess)
		{
			return GetNVEModifiedTarget(strTarget,fWithAccess,false,null,null);
		}
		/// <summary>
		/// Builds the rewritten NVE target. With a transport hop (multicast, udp, tcp), the host is
		/// hop 2, the media hop 3, the codec hop 5 and the stream hop 6. Without a transport hop,
		/// each of these shifts down by one. fInterlaced decides the output shape: true gives an
		/// RTSP path, false an MJPEG-over-HTTP path.
		/// </summary>
		private string GetNVEModifiedTarget(string strTarget,bool fWithAccess, bool fSetMediaType, string strUsername, string strPassword)
		{
			// Stays true on every transport branch; only the case with no transport hop, video
			// media and a codec other than mpeg4 clears it.
			bool fInterlaced = true;
			string strProtocol = "TCP";
			NetNode node = null;
			int m_iStream = 0;
			string source = null;
			string strMedia = null;
			string strType = null;
			string serverRstpUri;

			ResPath rp = new ResPath(strTarget);
			
			switch(rp[1].ToLower())
			{
				case "multicast":
					strProtocol = "multicast";
					node = new NetNode(rp[2]);
					strMedia = rp[3];
					strType = rp[5];
					m_iStream = Convert.ToInt32(rp[6]);
					// Only multicast appends a trailing hop to the RTSP path; the other transports
					// return it bare.
					source = "multicast";
					break;
				case "udp":
					strProtocol = "UDP";
					node = new NetNode(rp[2]);
					strMedia = rp[3];
					strType = rp[5];
					m_iStream = Convert.ToInt32(rp[6]);
					source = null;
					break;
				case "tcp":
					node = new NetNode(rp[2]);
					strMedia = rp[3];
					strType = rp[5];
					m_iStream = Convert.ToInt32(rp[6]);
					source = null;
					break;
				default:
					node = new NetNode(rp[1]);
					// Only this branch lowercases the media and codec hops, so the mpeg4 check
					// below ignores case.
					strMedia = rp[2].ToLower();
					strType = rp[4].ToLower();
					m_iStream = Convert.ToInt32(rp[5]);
					source=null;

					switch(strMedia)
					{
						case "video":
							// Example: /NVE/host/video/source/mjpeg/0 has codec mjpeg, so the
							// result takes the HTTP MJPEG form; with mpeg4 it stays RTSP.
							if(!strType.Equals("mpeg4"))
							{
								fInterlaced = false;
							}
							break;
						case "data":
							break;
						case "audio":
							break;
					}
					break;
			}

			// A node that already has a nonzero Port keeps it, and no codec update is sent.
			if(node.Port != 0)
				fSetMediaType=false;

			if(fSetMediaType)
			{
				// The update goes to port 80; the port is overwritten again below because
				// fSetMediaType remains true.
				node.Port = 80;

				// Example: stream 1 and codec h264 give Image.I1.Codec=H264.
				string strActionUrl = "http://" + node + "/enc-cgi/admin/param.cgi?action=update&Image.I{0}.Codec={1}";
				strActionUrl = string.Format(strActionUrl,m_iStream,strType.ToUpper());
				HttpWebRequest req = WebRequest.Create(strActionUrl) as HttpWebRequest;
				req.Credentials = new NetworkCredential(strUsername,strPassword);
				req.KeepAlive = false;
				// Any exception from the request is caught and ignored, so building the target
				// continues whatever the device answers.
				try
				{
					HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
					resp.Close();
				}
				catch(Exception e)
				{
				}
			}
			
			
			if (fInterlaced)
			{
				// A port of 0, or the port 80 just used for the update, becomes the RTSP port 554.
				if (node.Port == 0 || fSetMediaType)
				{
					node.Port = 554;
				}
				
				if (fWithAccess)
				{
					// With fWithAccess the path gets the mediastream prefix; without it the bare
					// RTSP path is returned.
					serverRstpUri = String.Format ("/mediastream/RTSP/{0}/{1}/{2}/source", strProtocol, node.ToString(), strMedia);
				}
				else{
					serverRstpUri=String.Format ("/RTSP/{0}/{1}/{2}/source", strProtocol, node.ToString(), strMedia );
				}
				if (source == null)
				{
					return serverRstpUri;
				}
				else
				{
					return serverRstpUri + "/" + source;
				}
			}
			else
			{
				if (node.Port == 0 || fSetMediaType)
				{
					node.Port = 80;
				}					
				
				
				// Hops past the sixth are passed through as the device-side path. Otherwise a
				// camera URL is built whose index is one more than the stream index, so stream 0
				// requests camera=1.
				if (rp.HopCount > 6)
				{
					
					source = rp.SubPath(7);
				}
				else
				{
					m_iStream ++;
					source = "enc-cgi/mjpg/video.cgi?camera="+m_iStream;
				}
				
				if (fWithAccess)
				{
					// The valvitro prefix is added only when fWithAccess is set.
					return String.Format ("/valvitro/{0}/video/source/mjpeg/{1}", node.ToString(), source );
				}
				else{
					return String.Format ("/{0}/video/source/mjpeg/{1}", node.ToString(), source );
				}
			}
		}
		
		private string GetNVCModifiedTarget(string strTarget,bool fWithAccess)
		{
			return GetNVCModifiedTarget(strTarget,fWithAccess,false,null,null);
		}
		/// <summary>
		/// Builds the rewritten NVC target, which is always in RTSP form. Hop 3 (hop 2 without a
		/// transport) becomes the media name in the path. A stream hop of 0 picks the device's
		/// first stream, and any other value picks the second.
		/// </summary>
		private string GetNVCModifiedTarget(string strTarget,bool fWithAccess,bool fSetMediaType, string strUsername, string strPassword)
		{
			string strProtocol = "TCP";
			NetNode node = null;
			int m_iStream = 0;
			string source = null;
			string strType = null;
			string srcType = null;
			string serverRstpUri;

			ResPath rp = new ResPath(strTarget);

			switch(rp[1].ToLower())
			{
				case "multicast":
					strProtocol = "multicast";
					node = new NetNode(rp[2]);
					strType = rp[3];
					srcType = rp[5];
					// Example: /NVC/multicast/host/video/source/h264/1 gives protocol multicast
					// and ch0_multicast_secondstream.
					m_iStream = Convert.ToInt32(rp[6]);
					if(m_iStream==0)
						source = "ch0_multicast_firststream";
					else
						source = "ch0_multicast_secondstream";
					break;
				case "udp":
					strProtocol = "UDP";
					node = new NetNode(rp[2]);
					strType = rp[3];
					srcType = rp[5];
					m_iStream = Convert.ToInt32(rp[6]);
					if(m_iStream==0)
						source = "ch0_unicast_firststream";
					else
						source = "ch0_unicast_secondstream";
					break;
				case "tcp":
					strProtocol = "TCP";
					node = new NetNode(rp[2]);
					strType = rp[3];
					srcType = rp[5];
					m_iStream = Convert.ToInt32(rp[6]);
					if(m_iStream==0)
						source = "ch0_unicast_firststream";
					else
						source = "ch0_unicast_secondstream";
					break;
				default:
					// A path with no transport hop defaults to UDP unicast, while the NVE builder
					// keeps TCP in that case.
					strProtocol = "UDP";
					node = new NetNode(rp[1]);
					strType = rp[2].ToLower();
					srcType = rp[4];
					m_iStream = Convert.ToInt32(rp[5]);
				
				if(m_iStream==0)
					source = "ch0_unicast_firststream";
				else
					source = "ch0_unicast_secondstream";
				break;
			}

			// As in the NVE builder, a nonzero Port is kept as given; this builder sends no codec
			// update in either case.
			if(node.Port != 0)
				fSetMediaType=false;

			// Example: /NVC/UDP/host/video/source/h264/0 with no port and fWithAccess set yields
			// /mediastream/RTSP/UDP/{node at 554}/video/source/ch0_unicast_firststream.
			if (node.Port == 0 || fSetMediaType)
			{
				node.Port = 554;
			}
			
			if (fWithAccess)
			{
				serverRstpUri = String.Format ("/mediastream/RTSP/{0}/{1}/{2}/source", strProtocol, node.ToString(), strType);
			}
			else{
				serverRstpUri=String.Format ("/RTSP/{0}/{1}/{2}/source", strProtocol, node.ToString(), strType );
			}
			
			// Every branch above sets source, so the stream suffix is always appended.
			if (source == null)
			{
				return serverRstpUri;
			}
			else
			{
				return serverRstpUri + "/" + source;
			}			
		}

		/// <summary>
		/// Handles start and stop for NVC and NVE RTSP video. It builds the RTSP target with
		/// fSetMediaType set and forwards the command, with srcType and any supplied credentials,
		/// to the router. It then looks up the session by the original path and, for a
		/// ClientMediaSession, attaches a SytatorPtzSrcCtrl on the device's port 80. Any exception
		/// becomes a failed response rather than propagating.
		/// </summary>
		[AccHandler("start","/NVC/TCP/*/video/source/mjpeg/*")]
		[AccHandler("stop","/NVE/multicast/*/video/source/mjpeg/*")]
		[AccHandler("stop","/NVE/multicast/*/video/source/h264/*")]
		[AccHandler("start","/NVC/UDP/*/video/source/mpeg4/*")]
		[AccHandler("stop","/NVC/UDP/*/video/source/mpeg4/*")]
		[AccHandler("start","/NVC/UDP/*/video/source/mjpeg/*")]
		[AccHandler("stop","/NVC/UDP/*/video/source/mjpeg/*")]
		[AccHandler("start","/NVC/UDP/*/video/source/h264/*")]
		[AccHandler("stop","/NVC/UDP/*/video/source/h264/*")]
		[AccHandler("start","/NVE/UDP/*/video/source/mpeg4/*")]
		[AccHandler("stop","/NVE/UDP/*/video/source/mpeg4/*")]
		[AccHandler("start","/NVE/UDP/*/video/source/mjpeg/*")]
		[AccHandler("stop","/NVE/UDP/*/video/source/mjpeg/*")]
		[AccHandler("start","/NVE/UDP/*/video/source/h264/*")]
		[AccHandler("stop","/NVE/UDP/*/video/source/h264/*")]
		[AccHandler("start","/NVC/TCP/*/video/source/mpeg4/*")]
		[AccHandler("stop","/NVC/TCP/*/video/source/mpeg4/*")]
		[AccHandler("start","/NVE/multicast/*/video/source/mjpeg/*")]
		[AccHandler("stop","/NVC/TCP/*/video/source/mjpeg/*")]
		[AccHandler("start","/NVC/TCP/*/video/source/h264/*")]
		[AccHandler("stop","/NVC/TCP/*/video/source/h264/*")]
		[AccHandler("start","/NVE/TCP/*/video/source/mpeg4/*")]
		[AccHandler("stop","/NVE/TCP/*/video/source/mpeg4/*")]
		[AccHandler("start","/NVE/TCP/*/video/source/mjpeg/*")]
		[AccHandler("stop","/NVE/TCP/*/video/source/mjpeg/*")]
		[AccHandler("start","/NVE/TCP/*/video/source/h264/*")]
		[AccHandler("stop","/NVE/TCP/*/video/source/h264/*")]
		[AccHandler("start","/NVC/multicast/*/video/source/mpeg4/*")]
		[AccHandler("start","/NVE/multicast/*/video/source/h264/*")]
		[AccHandler("stop","/NVC/multicast/*/video/source/mpeg4/*")]
		[AccHandler("start","/NVC/multicast/*/video/source/mjpeg/*")]
		[AccHandler("stop","/NVC/multicast/*/video/source/mjpeg/*")]
		[AccHandler("start","/NVC/multicast/*/video/source/h264/*")]
		[AccHandler("stop","/NVC/multicast/*/video/source/h264/*")]
		[AccHandler("start","/NVE/multicast/*/video/source/mpeg4/*")]
		[AccHandler("stop","/NVE/multicast/*/video/source/mpeg4/*")]
		[AccHandler("start","/NVE/*/video/source/mjpeg/*")]
		[AccHandler("stop","/NVE/*/video/source/mjpeg/*")]
		[AccHandler("start","/NVE/*/video/source/mpeg4/*")]
		[AccHandler("stop","/NVE/*/video/source/mpeg4/*")]
		private AccResp StartRtspMediaStream (AccCmd cmd)
		{
			try
			{
				//Give defaults the username and password.
				string strUsername = "root";
				// The fallback credentials feed only the codec update and the PTZ control; the
				// forwarded command carries credentials only when the caller supplied them.
				string strPassword = "pass";
				if(cmd.HasParam("username"))
					strUsername = cmd["username"].ToString();
				if(cmd.HasParam("password"))
					strPassword = cmd["password"].ToString();


				ResPath rp = new ResPath(cmd.AccessTarget);
				string strTarget = rp[0].ToLower();
				
				string RtspTarget = null;
				
				if(strTarget == "nvc")
				{
					RtspTarget = GetNVCModifiedTarget(cmd.AccessTarget,true,true,strUsername,strPassword);
				}
				else if(strTarget =="nve")
				{
					RtspTarget =GetNVEModifiedTarget(cmd.AccessTarget,true,true,strUsername,strPassword);
				}
				else
				{
					// Caught below and returned as a failed response.
					throw new NotSupportedException(String.Format("Protocol {0} not supported",strTarget));
				}

				AccCmd rtspcmd = new AccCmd(cmd.Name,RtspTarget);
				rtspcmd.AddParam ("srcType", "sytatorsrc" );
				
				if(cmd.HasParam ("username"))
				{
					rtspcmd.AddParam ("username", cmd["username"]);
				}

				if(cmd.HasParam ("password"))
				{
					rtspcmd.AddParam ("password", cmd["password"]);
				}
				
                		// The lookup below runs after the command is sent; when it does not return
                		// a ClientMediaSession, no PTZ control is attached.
                		AccResp resp = Router.SendCommand (rtspcmd );
				
				IMediaSource medsrc = GetMediaSource(cmd.AccessTarget);

				
				if(medsrc is ClientMediaSession)
				{
					ClientMediaSession cms = medsrc as ClientMediaSession;
					rp = new ResPath(cmd.AccessTarget);
					bool is_udp_multi_or_tcp=false;
					switch(rp[1].ToLower())
					{
						case "udp":
						case "multicast":
						case "tcp":
							is_udp_multi_or_tcp=true;
							break;


					}

					// The host is hop 2 when hop 1 names a transport and hop 1 otherwise, matching
					// the builders' layout.
					NetNode node = new NetNode(is_udp_multi_or_tcp?rp[2]:rp[1]);
					node.Port = 80;
					// Passes channel 0 and NVC or NVE according to hop 0.
					cms.PtzMediaControl = new SytatorPtzSrcCtrl(node,strUsername, strPassword, "0",(strTarget=="nvc")?WBProtocol.NVC:WBProtocol.NVE);
				}

                		return resp;


			}
			catch (Exception e)
			{
				return new AccResp (cmd, false, "Exception caught in StartStopVideo:"+e.ToString() );
			}
		}


		/// <summary>
		/// Handles start and stop for the NVE TCP event data stream the way video is handled,
		/// always through the NVE builder with fSetMediaType set, but attaches no PTZ control.
		/// </summary>
		[AccHandler("start","/NVE/TCP/*/data/source/event/*")]
		[AccHandler("stop","/NVE/TCP/*/data/source/event/*")]
		private AccResp StartRtspDataStream (AccCmd cmd)
		{
			try
			{
				//Give defaults the username and password.
				string strUsername = "root";
				string strPassword = "pass";
				if(cmd.HasParam("username"))
					strUsername = cmd["username"].ToString();
				if(cmd.HasParam("password"))
					strPassword = cmd["password"].ToString();

				ResPath rp = new ResPath(cmd.AccessTarget);
				string strTarget = rp[0].ToLower();
				
				string RtspTarget = null;
				// Example: /NVE/TCP/host/data/source/event/0 becomes /mediastream/RTSP/TCP/{node
				// at 554}/data/source.
				RtspTarget =GetNVEModifiedTarget(cmd.AccessTarget,true,true,strUsername,strPassword);

				AccCmd rtspcmd = new AccCmd(cmd.Name,RtspTarget);
				rtspcmd.AddParam ("srcType", "sytatorsrc" );
				
				if(cmd.HasParam ("username"))
				{
					rtspcmd.AddParam ("username", cmd["username"]);
				}

				if(cmd.HasParam ("password"))
				{
					rtspcmd.AddParam ("password", cmd["password"]);
				}
				
                		AccResp resp = Router.SendCommand (rtspcmd );
				
				IMediaSource medsrc = GetMediaSource(cmd.AccessTarget);

				
				if(medsrc is ClientMediaSession)
				{
					rp = new ResPath(cmd.AccessTarget);
					bool is_udp_multi_or_tcp=false;
					switch(rp[1].ToLower())
					{
						case "udp":
						case "multicast":
						case "tcp":
							is_udp_multi_or_tcp=true;
							break;


					}

					NetNode node = new NetNode(is_udp_multi_or_tcp?rp[2]:rp[1]);
					node.Port = 80;
				}
				
                		return resp;

			}
			catch (Exception e)
			{
				return new AccResp (cmd, false, "Exception caught in StartStopVideo:"+e.ToString() );
			}
		}
		
		/// <summary>
		/// Creates a locally held HTTP source for NVC devices. Stop returns success at once. A
		/// repeated start for an already registered path succeeds without creating a new source.
		/// The path needs at least seven hops, as in /NVC/HTTP/host/video/source/codec/stream.
		/// </summary>
		[AccHandler("start","/NVC/HTTP/*/video/source/h264/*")]
		[AccHandler("stop","/NVC/HTTP/*/video/source/mjpeg/*")]
		[AccHandler("stop","/NVC/HTTP/*/video/source/mpeg4/*")]
		[AccHandler("start","/NVC/HTTP/*/video/source/mjpeg/*")]
		[AccHandler("stop","/NVC/HTTP/*/video/source/h264/*")]
		[AccHandler("start","/NVC/HTTP/*/video/source/mpeg4/*")]
		private AccResp StartHTTPMediaStream (AccCmd cmd)
		{
			if(cmd.Name=="stop")
				return new AccResp (cmd);
			
			ResPath rp = new ResPath(cmd.AccessTarget);
			if(rp.HopCount<7)
				return new AccResp(cmd,false,"Invalid target string specified!");
			if(GetSourceRef(cmd.AccessTarget)!=null)
				return new AccResp(cmd);
			
			MediaMinorType mt;
			
			// Hop 5 gives the codec, and anything other than mjpeg, mpeg4 or h264 is rejected
			// before the device is contacted.
			switch(rp[5].ToLower())
			{
				case "mjpeg":
					mt = MediaMinorType.MMT_VIDEO_MJPEG;
					break;
				case "mpeg4":
					mt = MediaMinorType.MMT_VIDEO_MPEG4;
					break;
				case "h264":
					mt = MediaMinorType.MMT_VIDEO_H264;
					break;
				default:
					return new AccResp(cmd,false,"Invalid media string specified!");
			}

			string username = null;
			string password = null;
			// The credentials stay null unless they are supplied as strings.
			if(cmd.HasParam("username",typeof(string)))
				username = (string)cmd["username"];
			if(cmd.HasParam("password",typeof(string)))
				password = (string)cmd["password"];

			//I discovered that the server configuration module
			//stops the HTTP source before killing the sources...
			//for real-time encoders you cannot specify the
			//video codec format.   SO...
			//I am going to set the video codec to whatever the user
			//is requesting.   If the device doesn't support it,
			//the http source will so fail when it can't get a valid
			//mjpeg stream, and get killed.
			
			string strActionUrl = "http://"+rp[2]+"/nvc-cgi/admin/param.cgi?action=update&group=VideoCodec.Ch0.St{0}&standard={1}";
			// Example: stream hop 1 and codec h264 give group VideoCodec.Ch0.St1 and
			// standard=h264. A non-numeric stream hop throws from int.Parse, and this method has
			// no outer catch.
			strActionUrl = string.Format(strActionUrl, int.Parse(rp[6]), rp[5]);
			HttpWebRequest req = WebRequest.Create(strActionUrl) as HttpWebRequest;
			req.Credentials = new NetworkCredential(username,password);
			req.KeepAlive = false;
			try
			{
				HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
				resp.Close();
			}
			catch(Exception e)
			{
				//probably happens if the device
				//says "No fair!   That media type's not avaliable!"
				//keep the request going...
			}

			// The source receives CommandTarget, while the table key below is AccessTarget.
			WbHTTPLiveSource tw = new WbHTTPLiveSource(
				cmd.CommandTarget,
				Convert.ToInt32(rp[6]),
				new NetNode(rp[2]),
				mt,
				this,username,password);

			if(tw != null)
				AddSource(cmd.AccessTarget, tw);

			return new AccResp (cmd, true);
		}

		/// <summary>
		/// startstream for HTTP sources only confirms that StartHTTPMediaStream has already
		/// registered the path.
		/// </summary>
		[AccHandler("startstream","/NVC/HTTP/*/video/source/mpeg4/*")]
		[AccHandler("startstream","/NVC/HTTP/*/video/source/h264/*")]
		[AccHandler("startstream","/NVC/HTTP/*/video/source/mjpeg/*")]
		private AccResp StartMediaStreamHttp(AccCmd cmd)
		{
			// Fails when no source is registered under the exact AccessTarget.
			if(GetSourceRef(cmd.AccessTarget)==null)
				return new AccResp(cmd,false,String.Format("Cannot start source it does not exist: {0}",cmd.AccessTarget));
			return new AccResp(cmd);
		}

		/// <summary>
		/// startstream for RTSP paths rewrites the target without the codec update or the PTZ step,
		/// then forwards it with srcType and any supplied credentials.
		/// </summary>
		[AccHandler("startstream","/NVE/UDP/*/video/source/mpeg4/*")]
		[AccHandler("startstream","/NVC/multicast/*/video/source/mpeg4/*")]
		[AccHandler("startstream","/NVC/UDP/*/video/source/mpeg4/*")]
		[AccHandler("startstream","/NVC/multicast/*/video/source/mjpeg/*")]
		[AccHandler("startstream","/NVC/UDP/*/video/source/mjpeg/*")]
		[AccHandler("startstream","/NVC/multicast/*/video/source/h264/*")]
		[AccHandler("startstream","/NVC/UDP/*/video/source/h264/*")]
		[AccHandler("startstream","/NVC/TCP/*/video/source/h264/*")]
		[AccHandler("startstream","/NVC/TCP/*/video/source/mjpeg/*")]
		[AccHandler("startstream","/NVC/TCP/*/video/source/mpeg4/*")]
		[AccHandler("startstream","/NVE/multicast/*/video/source/mjpeg/*")]
		[AccHandler("startstream","/NVE/UDP/*/video/source/mjpeg/*")]
		[AccHandler("startstream","/NVE/multicast/*/video/source/h264/*")]
		[AccHandler("startstream","/NVE/UDP/*/video/source/h264/*")]
		[AccHandler("startstream","/NVE/TCP/*/video/source/h264/*")]
		[AccHandler("startstream","/NVE/TCP/*/video/source/mjpeg/*")]
		[AccHandler("startstream","/NVE/TCP/*/video/source/mpeg4/*")]
		[AccHandler("startstream","/NVE/TCP/*/data/source/event/*")]
		[AccHandler("startstream","/NVE/multicast/*/video/source/mpeg4/*")]
		[AccHandler("startstream","/NVE/*/video/source/mjpeg/*")]
		[AccHandler("startstream","/NVE/*/video/source/mpeg4/*")]
		private AccResp StartMediaStreamRtsp(AccCmd cmd)
		{
            		try
            		{
				ResPath rp = new ResPath(cmd.AccessTarget);
				string strTarget = rp[0].ToLower();
				
				string RtspTarget = null;
				
				if(strTarget == "nvc")
				{
					RtspTarget = GetNVCModifiedTarget(cmd.AccessTarget,true);
				}
				else if(strTarget =="nve")
				{
					RtspTarget =GetNVEModifiedTarget(cmd.AccessTarget,true);
				}
				else
				{
					throw new NotSupportedException(String.Format("Protocol {0} not supported",strTarget));
				}
				
				AccCmd rtspcmd = new AccCmd(cmd.Name,RtspTarget);
				rtspcmd.AddParam ("srcType", "sytatorsrc" );

				if(cmd.HasParam ("username"))
				{
					rtspcmd.AddParam ("username", cmd["username"]);
				}

				if(cmd.HasParam ("password"))
				{
					rtspcmd.AddParam ("password", cmd["password"]);
				}

                		AccResp resp = Router.SendCommand (rtspcmd );
                		return resp;
            		}
            		catch (Exception e)
            		{
                		return new AccResp (cmd, false, "Exception caught in StartMediaStream:"+e.ToString() );
            		}
		}

		#region ISourceTable Members

		/// <summary>
		/// The explicit ISourceTable members pass each name through GetLocalName before reaching
		/// the base table; GetSources passes straight through.
		/// </summary>
		IMediaSource ISourceTable.GetSource(string name)
		{
			return GetSource(GetLocalName(name));
		}

		ICollection ISourceTable.GetSources()
		{
			return GetSources();
		}

		void ISourceTable.AddSource(string name, IMediaSource source)
		{
			AddSource(GetLocalName(name),source);
		}

		void ISourceTable.RemoveSource(string name)
		{
			RemoveSource(GetLocalName(name));
		}

		#endregion
	}
}
