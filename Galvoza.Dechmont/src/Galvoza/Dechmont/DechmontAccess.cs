/*
 * Handles start and stop commands for Dechmont camera video. JPEG and MJPEG starts build a
 * DechmontMedSrc from the path and the command parameters, register it under SyncRoot, and start
 * it outside the lock. H.264 commands update layer-wide settings, map the target to an RTSP stream
 * path cached in m_h264Targets, and forward the command through Router. GetMediaSource uses the
 * same cache, so lookups of H.264 targets reach the RTSP source.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Galvoza.Core;
using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Galvoza.Core.Media.Http;
using Galvoza.Core.Logging;
using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;

namespace Galvoza.Dechmont
{
	public sealed class DechmontAccess : AccLayerBase
	{
		public const String DECHMONT_RESOLUTION	= "dechmont_resolution";
		public const String DECHMONT_QUALITY	= "dechmont_quality";
		public const String DECHMONT_DOUBLESCAN = "dechmont_doublescan";
		
    public DechmontAccess() : base("/dechmont") { }
    [ AccHandler("stop",	"/*/video/source/jpeg/*") ]
    [ AccHandler("start",	"/*/video/source/mjpeg/*") ]
    [ AccHandler("stop",	"/*/video/source/mjpeg/*") ]
    [ AccHandler("start",	"/*/video/source/jpeg/*") ]
    private AccResp HandleLiveMJPEGStream(AccCmd cmd) {
			// A stop needs no work here because the media source shuts itself down, so it is just
			// acknowledged.
			if (cmd.Name == "stop")
			{
				LOG.INFO_EX("Stop handled by media source");
				return new AccResp(cmd);
			}
			
			BaseMedSrc		medSrc = null;
			
			lock (base.SyncRoot)
			{
				// A second start for a target that already has a source succeeds without creating
				// another.
				if (GetSourceRef(cmd.AccessTarget) != null)
				{
					LOG.INFO_EX("Will reuse existing stream '{0}'", cmd.CommandTarget);
					return new AccResp(cmd);
				}
				
				ResPath				resPath = new ResPath(cmd.AccessTarget);
				NetNode				remAddr = new NetNode(resPath[0]);
				int						nCameraID = int.Parse(resPath[4]);
				double				fFramerate = -1;
				HTTP_TRANSFER_MODE	transferMode;
				
				if (cmd.HasParam("framerate", typeof(double)))
					fFramerate = (double)cmd["framerate"];

				// MJPEG is always server push; JPEG is plain pull unless a framerate is given. For
				// example, jpeg with framerate 5 gives CLIENT_PULL_THROTTLED.
				if (resPath[3] == "mjpeg")	transferMode = HTTP_TRANSFER_MODE.SERVER_PUSH;
				else if (fFramerate == -1)	transferMode = HTTP_TRANSFER_MODE.CLIENT_PULL;
				else 																transferMode= HTTP_TRANSFER_MODE.CLIENT_PULL_THROTTLED;
				
				String	strUserName = null;
				String	strPassword = null;
				
				if (cmd.HasParam("username", typeof(String)))	strUserName = (String)cmd["username"];
				if (cmd.HasParam("password", typeof(String)))	strPassword = (String)cmd["password"];
				
				// Credentials are dropped only when both are empty strings; if only one is empty
				// or either is missing, they are kept as given.
				if (strUserName == String.Empty && strPassword == String.Empty)
				{
					strUserName = null;
					strPassword = null;
				}
				
				String strResolution="full";
				if (cmd.HasParam(DECHMONT_RESOLUTION, typeof(String)))
					strResolution = (String)cmd[DECHMONT_RESOLUTION];

				int nQuality=15;
				if (cmd.HasParam(DECHMONT_QUALITY, typeof(int)))		
					nQuality = (int)cmd[DECHMONT_QUALITY];

				int nDoubleScan = 0;
				if (cmd.HasParam(DECHMONT_DOUBLESCAN, typeof(int)))		
					nDoubleScan = (int)cmd[DECHMONT_DOUBLESCAN];
				
				bool fMulticast = (transferMode == HTTP_TRANSFER_MODE.SERVER_PUSH);
				medSrc = new DechmontMedSrc(cmd.CommandTarget, transferMode, fMulticast,
						                        			remAddr, nCameraID, fFramerate, nQuality,
						                        			strResolution, nDoubleScan, strUserName, strPassword);
				// The source is registered inside the lock, so a concurrent start for the same
				// target takes the reuse path.
				base.AddSource(cmd.AccessTarget, medSrc);
			}
			
			// If the start fails, the source is disposed, any exception from Dispose is ignored,
			// and a failure response is returned.
			if (medSrc.Start() == false) {
				AccResp resp = new AccResp(cmd, false, "Failed to start source");
				try { medSrc.Dispose(); 
				} catch {}
				return resp;
			}
			
			return new AccResp(cmd);
		}
		
		public override IMediaSource GetMediaSource(String orgTarget) {
			lock (base.SyncRoot) {
				ResPath				res = new ResPath(orgTarget);
				IMediaSource	src;
				
				if (res[4] != "h264") {
					src = base.GetMediaSource(orgTarget);
				}
				else {
					String	target;
					if (!m_h264Targets.TryGetValue(orgTarget, out target))
						target = GetModifiedTarget(orgTarget);
					
					base.CheckDisposed();
					src = base.Router.GetMediaSource(target);
				}
				
				return src;
			}
		}
		
		//
		//	Dechmont H.264 streams are set up through RTSP (default port 554).
		//
		private String GetModifiedTarget(String target) {
			// Segment [0] gives the address and [1] the camera name. With the default settings and
			// no port, camera "cam" gives "/mediastream/RTSP/cam/", then the address on port 554,
			// then "...res=full...&qp=12&ssn=32000&doublescan=0".
			ResPath		resPath = new ResPath(target);
			NetNode		remAddr = new NetNode(resPath[0]);
			int				nCameraID = int.Parse(resPath[5]);
			String		camera = resPath[1]; 
				
			if (remAddr.Port == 0)
				remAddr.Port = 554;
				
			return String.Format("/mediastream/RTSP/{0}/{1}/video/source/h264.sdp?res={2}&x0=0&y0=0&x1=1280&y1=1024&qp={3}&ssn=32000&doublescan={4}",
													 camera, remAddr.ToString(), m_strH264Resolution, m_nH264Quality, m_nH264DoubleScan);
		}
		
    [ AccHandler("stop",				"/*/*/video/source/h264/*") ]
    [ AccHandler("start",			"/*/*/video/source/h264/*") ]
    [ AccHandler("startstream",	"/*/*/video/source/h264/*") ]
    private AccResp HandleLiveH264Stream(AccCmd cmd) {
			try {
				String	target;
				lock (base.SyncRoot) {
				// These settings are shared by every H.264 target of this layer, so a parameter
				// sent with one command changes the paths built for later starts of other cameras.
				if (cmd.HasParam(DECHMONT_RESOLUTION, typeof(String)))
					m_strH264Resolution = (String)cmd[DECHMONT_RESOLUTION];

				if (cmd.HasParam(DECHMONT_QUALITY, typeof(int)))		
					m_nH264Quality = (int)cmd[DECHMONT_QUALITY];

				if (cmd.HasParam(DECHMONT_DOUBLESCAN, typeof(int)))		
					m_nH264DoubleScan = (int)cmd[DECHMONT_DOUBLESCAN];
					
				// A start always rebuilds and re-caches the path. Stop and startstream reuse the
				// cached path so they reach the stream that start set up.
				if (cmd.Name == "start" || !m_h264Targets.TryGetValue(cmd.AccessTarget, out target)) {
					target = GetModifiedTarget(cmd.AccessTarget);
					m_h264Targets[cmd.AccessTarget] = target;
				}
				}
				AccCmd	rtspCmd = new AccCmd(cmd.Name, target);
				
				rtspCmd.AddParam("srcType", "dechmontsrc");
				
				if (cmd.HasParam("username", typeof(String)))
					rtspCmd.AddParam("username", (String)cmd["username"]);

				if (cmd.HasParam("password", typeof(String)))
					rtspCmd.AddParam("password", (String)cmd["password"]);
				
				return Router.SendCommand(rtspCmd);
			}
			catch (Exception e) {
				// Any exception, such as a non-numeric camera segment, becomes a failed response.
				return new AccResp(cmd, false, "Exception caught in HandleLiveH264Stream:" + e.ToString());
			}
		}
		
   	private			String	m_strH264Resolution	= "full";
   	private			int			m_nH264Quality	= 12;
   	private			int			m_nH264DoubleScan	= 0;
   	/// <summary>
   	/// Maps each original H.264 access target to the RTSP path built for it.
   	/// </summary>
   	private			Dictionary<String, String>	m_h264Targets	= new Dictionary<String, String>();
   
	}
}
