/*
 * Routes access commands for network cameras two ways: to live MPEG-4 and u-law sources that this
 * layer owns, or, after rewriting the target, on to other layers through the router.
 * StartStopVideo and StartMediaStream rewrite the target with GetModifiedTarget and forward a copy
 * of the command that carries any credentials. HandleLiveStream creates or reuses a
 * DrarenexMediaSrc, registered under a wildcarded key built by GetCommonTargetString.
 * GetMediaSource makes the same split: targets naming mpeg4 or ulaw at hop 3 are looked up locally
 * by that same key, and all others are rewritten and requested from the router. Source lookup,
 * creation and registration happen under SyncRoot.
 */
using System;
using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Galvoza.Core.Utilities;
using Galvoza.Core;


namespace Galvoza.Drarenex
{
    /// <summary>
    /// This transforms commands for accessing video from a network 
    /// video server.
    /// </summary>
    public class DrarenexAccess : AccLayerBase
    {
        const string ACC_LAYER_NAME = "Drarenex";

        public DrarenexAccess() 
            : base ("/" + ACC_LAYER_NAME)
        {
        }

        /// <summary>
        /// One sink instance is shared by every source and every subscribe or unsubscribe call, so
        /// the object detached on unsubscribe is the same one attached on subscribe.
        /// </summary>
        static NullMediaSink sm_nullSink = new NullMediaSink();

        /// <summary>
        /// Gets the source after translating the target to be valid for the
        /// embedded Hdx or HTTP server
        /// </summary>
        /// <param name="orgTarget">command to get the source</param>
        /// <returns>IMediaSource for the command</returns>
        public override IMediaSource GetMediaSource(string orgTarget)
        {
            string strNewTarget;
            IMediaSource source;
            // Live-stream targets (MPEG-4 or u-law at hop 3) name this layer's own sources; every
            // other target was forwarded by StartStopVideo or StartMediaStream, so it is translated.
            string codec = new ResPath(orgTarget).GetIndexOrNull(3);
            // For example, "host/video/source/mpeg4/0" has mpeg4 at hop 3 and is served locally,
            // while "tcp/host/video/source/mpeg4/0" has "source" there and goes through
            // translation.
            if (codec == null || (codec.ToLower() != "mpeg4" && codec.ToLower() != "ulaw"))
            {
                lock(SyncRoot)
                {
                    // Disposal is checked under the same lock before the router is used.
                    CheckDisposed();
                    strNewTarget = GetModifiedTarget( orgTarget);
                    source = Router.GetMediaSource( strNewTarget);
                }
                return source;
            }
            else
            {
                // The key is built exactly as HandleLiveStream builds it when registering, so this
                // lookup finds the source that call added.
                string target = GetCommonTargetString(orgTarget);
                return base.GetMediaSource(target);
            }
        }
        
        /// <summary>
        /// This will transform the target string with the specified prefix to the 
        /// target string which will be accepted by the Drarenex URI router.
        /// e.g.  usage:     old: /Drarenex/TCP/192.168.1.5:80/M2l/video
        ///                 new: /mediastream/tcp/192.168.1.5:554.network-camera/video/source/0
        /// </summary>
        /// <param name="strTarget">The target to modify.  (in format /tcp/server/camera/mjpeg/QVGA_15)</param>
        /// <returns>The string in the format ready for the Drarenex MediaStream system</returns>
        string GetModifiedTarget(string strTarget)

        {
            // Starting true means every target ends in the RTSP form except an old-style video
            // target whose codec is not mpeg4.
            bool bIsVideo = true;
            ResPath target = new ResPath(strTarget);

            // Only the multicast and tcp cases change this transport label; udp keeps "UDP".
            string strCodecType = "UDP";
            NetNode remEP = null;
            string mediaType = null;
            int nCamera = 0;
            string camPath = null;
            // Transport forms place the host at hop 1 and the camera at hop 5, so
            // "tcp/host/video/source/mpeg4/0" gives node "host", camera 0 and label "TCP".
            switch (target[0].ToLower())
            {
                case "multicast":
                    strCodecType = "multicast";
                    remEP = new NetNode(target[1]);
                    mediaType = target[2];
                    nCamera = Convert.ToInt32(target[5]);
                    break;
                case "udp":
                    remEP = new NetNode(target[1]);
                    mediaType = target[2];
                    nCamera = Convert.ToInt32(target[5]);
                    break;
                case "tcp":
                    strCodecType = "TCP";
                    remEP = new NetNode(target[1]);
                    mediaType = target[2];
                    nCamera = Convert.ToInt32(target[5]);
                    break;
                default:
                    // Actually not valid command, assume it is old HDX style target
                    remEP = new NetNode(target[0]);
                    mediaType = target[1].ToLower();
                    nCamera = Convert.ToInt32(target[4]);
                    switch (mediaType)
                    {
                        case "video":
                            if (!target[3].ToLower().Equals("mpeg4"))
                            {
                                bIsVideo = false;
                            }
                            break;
                        case "audio":
                            break;
                    }
                    break;
            }
            if (bIsVideo)
            {
                // A node without a port gets the RTSP default of 554.
                if (remEP.Port == 0)
                {
                    remEP.Port = 554;
                }
                // For example, "tcp/host/video/source/mpeg4/0" becomes
                // "/mediastream/RTSP/TCP/<node>/video/source/livestream"; neither the camera
                // number nor the media type appears in the result.
                return string.Format("/mediastream/RTSP/{0}/{1}/video/source/livestream", strCodecType, remEP.ToString());
            }
            // Dealing with a Drarenex HTTP camera here
            if (remEP.Port == 0)
            {
                // A node without a port gets the HTTP default of 80.
                remEP.Port = 80;
            }
            // "host/video/source/mjpeg/2" has five hops, so it falls back to the stock CGI path
            // and becomes "/valvitro/<node>/video/source/mjpeg/cgi-bin/getstream.cgi"; a longer
            // target uses SubPath(6) as the camera path instead.
            if (target.HopCount > 5)
            {
                camPath = target.SubPath(6);
            }
            else
            {
                nCamera++;
                camPath = "cgi-bin/getstream.cgi";
            }
            return string.Format("/valvitro/{0}/video/source/mjpeg/{1}", remEP.ToString(),
                                   camPath);
        }
        
        [AccHandler("stop", "/TCP/*/video/source/mjpeg/*")]
        [AccHandler("start", "/*/video/source/mjpeg/*")]
        [AccHandler("start", "/UDP/*/video/source/mpeg4/*")]
        [AccHandler("stop", "/UDP/*/video/source/mpeg4/*")]
        [AccHandler("start", "/TCP/*/video/source/mpeg4/*")]
        [AccHandler("stop", "/TCP/*/video/source/mpeg4/*")]
        [AccHandler("start", "/UDP/*/video/source/mjpeg/*")]
        [AccHandler("stop", "/UDP/*/video/source/mjpeg/*")]
        [AccHandler("start", "/TCP/*/video/source/mjpeg/*")]
        [AccHandler("stop", "/*/video/source/mjpeg/*")]
        AccResp StartStopVideo(AccCmd cmd)
        {
			try
			{
	            // A malformed target, such as a non-numeric camera hop, throws here; the catch
	            // below turns it into a failed response carrying the exception text.
	            string modTarget = GetModifiedTarget(cmd.AccessTarget);
	            AccCmd netCmd;
	            netCmd = new AccCmd( cmd.Name, modTarget);
	            // Every forwarded command is tagged with this source type, and credentials are
	            // copied under the same names only when the incoming command has them.
	            netCmd.AddParam("srcType", "drarenexsrc");
	            if(cmd.HasParam("username"))
	            {
	                netCmd.AddParam("username", cmd["username"]);
	            }
	            if(cmd.HasParam("password"))
	            {
	                netCmd.AddParam("password", cmd["password"]);
	            }
	            // The response from whichever handler the router picks for the rewritten target is
	            // returned unchanged.
	            AccResp resp = Router.SendCommand( netCmd);
	            return resp;
			}
			catch(Exception x)
			{
				return new AccResp(cmd, false, "Exception caught in StartStopVideo:" + x.ToString());
			}
        }
        
        [AccHandler("startstream", "/TCP/*/video/source/mjpeg/*")]
        [AccHandler("startstream", "/*/video/source/mjpeg/*")]
        [AccHandler("startstream", "/UDP/*/video/source/mpeg4/*")]
        [AccHandler("startstream", "/TCP/*/video/source/mpeg4/*")]
        [AccHandler("startstream", "/UDP/*/video/source/mjpeg/*")]
        AccResp StartMediaStream(AccCmd cmd)
        {
			try
			{
	            // Same forwarding as StartStopVideo, applied to "startstream" commands.
	            string modTarget = GetModifiedTarget( cmd.AccessTarget);
	            AccCmd netCmd;
	            netCmd = new AccCmd( cmd.Name, modTarget);
	            netCmd.AddParam( "srcType", "drarenexsrc");
	            if( cmd.HasParam( "username"))
	            {
	                netCmd.AddParam( "username", cmd[ "username"]);
	            }
	            if( cmd.HasParam( "password"))
	            {
	                netCmd.AddParam( "password", cmd[ "password"]);
	            }
	            AccResp resp = Router.SendCommand( netCmd);
	            return resp;
			}
			catch(Exception x)
			{
				return new AccResp( cmd, false, "Exception caught in StartMediaStream:" + x.ToString());
			}
		}

        /// <summary>
        /// Suspension and Resumption of stream.
        /// These will attach/detach null sinks to the source, so that 
        /// AttachMediaSink and DetachMediaSink will be called.  The video
        /// will then only be pulled from the camera if there is something 
        /// attached to the source.
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        [AccHandler("start", "/*/audio/source/ulaw/*")]
        [AccHandler("unsubscribe", "/*")]
        [AccHandler("stop", "/*/audio/source/ulaw/*")]
        [AccHandler("start", "/*/video/source/mpeg4/*")]
        [AccHandler("stop", "/*/video/source/mpeg4/*")]
        [AccHandler("subscribe", "/*")]
        AccResp HandleLiveStream(AccCmd cmd)
        {
            string strTarget = cmd.AccessTarget;
            // "stop" only acknowledges; it detaches nothing and leaves the source running. Only
            // "unsubscribe" removes the null sink.
            if (cmd.Name == "stop" ||
                cmd.Name == "unsubscribe")//suspend
            {
                if (cmd.Name == "unsubscribe")
                {
                    strTarget += "/*/source/*/0";
                    lock(SyncRoot)
                    {
                        DrarenexMediaSrc src = (DrarenexMediaSrc)GetSourceRef(strTarget);
                        if (src != null)
                        {
                            src.DetachMediaSink(sm_nullSink);
                        }
                    }
                }
                return new AccResp(cmd);
            }
            BaseMedSrc source = null;
            // A subscribe carries only the host, so the MPEG-4 camera 0 target is filled in.
            if (cmd.Name == "subscribe") // subscirbe is really start
            {
                strTarget += "/video/source/mpeg4/0";
            }

            DrarenexMediaSrc.MediaType mediaType;
            ResPath target = new ResPath(strTarget);
            // The codec comes from hop 3; anything other than mpeg4 or ulaw fails with a response
            // naming it.
            switch(target[3].ToLower())
            {
                case "mpeg4":
                    mediaType = DrarenexMediaSrc.MediaType.MPEG4;
                    break;
                case "ulaw":
                    mediaType = DrarenexMediaSrc.MediaType.ULAW;
                    break;
                default:
                    return new AccResp(cmd, false, "Invalid codec "+target[3]);
            }

            // Audio and video for the same host and camera collapse to one key, so one
            // DrarenexMediaSrc serves both, and an existing one is switched with RestartStreaming
            // rather than a second one being created.
            strTarget = GetCommonTargetString(strTarget);
            lock(SyncRoot)
            {
                DrarenexMediaSrc src = (DrarenexMediaSrc)GetSourceRef(strTarget);
                if (src != null)
                {
                    src.RestartStreaming(mediaType);
                    if (cmd.Name == "subscribe") // subscirbe is really start
                    {
                        src.AttachMediaSink(sm_nullSink);
                    }
                    return new AccResp(cmd);
                }
                NetNode remoteAddr = new NetNode(target[0]);
                // A non-numeric camera hop makes int.Parse throw out of this handler.
                int nCamera = int.Parse(target[4]);

                //parse optional framerate if supplied
                double framerate = -1;
                // The default of -1 stands for "no rate given" when the command has no double
                // framerate.
                if (cmd.HasParam("framerate", typeof(double)))
                {
                    framerate = (double)cmd["framerate"];
                }

                string username = null;
                string password = null;
                if (cmd.HasParam("username", typeof(string)))
                {
                    username = (string)cmd["username"];
                }
                if (cmd.HasParam("password", typeof(string)))
                {
                    password = (string)cmd["password"];
                }

                // Two empty strings are treated as no credentials; if only one is empty, both
                // values are passed on.
                if (username == string.Empty && password == string.Empty)
                {
                    username = null;
                    password = null;
                }
                source = new DrarenexMediaSrc(cmd.AccessLayer + strTarget,
                                               remoteAddr, nCamera, framerate,
                                               username, password, mediaType);
                // Registering inside the lock means a concurrent request for the same key finds
                // this source instead of building a second one. Start runs after the lock is
                // released.
                AddSource(strTarget, source);
            }
            if (!source.Start())
            {
                // The failed response is built first, then the source is disposed in finally; any
                // dispose exception is swallowed so the response is still returned.
                try
                {
                    return new AccResp(cmd, false,
                                   "Failed to start source");
                }
                finally
                {
                    try
                    {
                        source.Dispose();
                    }
                    catch
                    {
                    }
                }
            }
            if (cmd.Name == "subscribe") // subscirbe is really start
            {
                // The null sink is attached only after a successful start, so that a subscribed
                // source keeps pulling data.
                source.AttachMediaSink(sm_nullSink);
            }
            return new AccResp(cmd);
        }

        /// <summary>
        /// Replaces the media type and codec parts of a target with wildcards.
        /// </summary>
        /// <param name="accessTarget"></param>
        /// <returns></returns>
        string GetCommonTargetString(string accessTarget)
        {
            // Assumes no server or codec name contains audio, video, ulaw, mjpeg or mpeg4
            accessTarget = accessTarget.ToLower();
            string target = accessTarget.Replace("audio", "*");
            target = target.Replace("video", "*");
            target = target.Replace("ulaw", "*");
            target = target.Replace("mjpeg", "*");
            target = target.Replace("mpeg4", "*");
            return target;

        }
    }
}
