/*
 * Serves access paths under "/lorsavex" by rewriting them into RTSP multiplex paths and passing
 * them on to the router. GetMediaSource rewrites the target and asks the router for the media
 * source while holding SyncRoot. The two attributed handlers cover start, stop and startstream on
 * mjpeg and mpeg4 paths. Each builds a new command on the rewritten target, tags it with srcType
 * and any credentials, and returns the router's response. Both handlers and GetMediaSource rely on
 * GetModifiedTarget for the path translation.
 */
using System;

using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Galvoza.Core.Utilities;
using System.Net.Sockets;

namespace Galvoza.Lorsavex
{
    public class LorsavexAccess : AccLayerBase
    {
        const string ACC_LAYER_NAME = "lorsavex";

        public LorsavexAccess()
            : base("/lorsavex")
        {
        }

        public override IMediaSource GetMediaSource(string orgTarget)
        {
            String target;
     
            lock (this.SyncRoot)
            {
                // The target is rewritten before the disposed check, so a malformed path throws
                // from parsing rather than from CheckDisposed.
                target = GetModifiedTarget(orgTarget, true);

                this.CheckDisposed();

                return Router.GetMediaSource(target);
            }
        }

        private String GetModifiedTarget(String target, Boolean withAccess)
        {
            ResPath rp;

            rp = new ResPath(target);
             
            NetNode targetIP = null;
            var port = 0;
            String proto = String.Empty;

            // mviews connect using:
            //   lorsavex/multicast/<addr>:<port>/video/source/mjpeg/<videoChannel>
            // or
            //   lorsavex/<addr>:<port>/video/source/mjpeg/<videoChannel>

            switch(rp[0])
            {
                // With a leading protocol segment, the address is in segment 1 and the channel
                // moves from index 4 to index 5.
                case "multicast":
                    targetIP = new NetNode(rp[1]);
                    port = Int32.Parse(rp[5]);
                    proto = "multicast";
                    break;
                case "UDP":
                    targetIP = new NetNode(rp[1]);
                    port = Int32.Parse(rp[5]);
                    proto = "UDP";
                    break;
                // With no protocol segment, the address is in segment 0 and the stream is treated
                // as UDP.
                default:
                    targetIP = new NetNode(rp[0]);
                    port = Int32.Parse(rp[4]);
                    proto = "UDP";
                    break;
            }


            // An address given without a port falls back to a base port of 7070.
            if (targetIP.Port == 0)
            {
                targetIP.Port = 7070;
            }

            // Each channel takes two ports above the base, so channels 0, 1 and 2 map to base,
            // base+2 and base+4.
            targetIP.Port = targetIP.Port + (port * 2);

            // Both callers in this class pass true, so the "/mediastream" prefix is always added
            // here.
            if (withAccess)
            {
                return String.Format(@"/mediastream/RTSP/{0}/{1}/multiplex/source/video{2}", proto, targetIP, port);
            }
            else
            {
                return String.Format(@"/RTSP/{0}/{1}/multiplex/source/video{2}", proto, targetIP, port);
            }
        }

        /// <summary>
        /// Wildcard patterns bind start and stop for plain, UDP and multicast paths to one handler,
        /// and the command name is passed through unchanged.
        /// </summary>
        [AccHandler("stop", "/multicast/*/video/source/mjpeg/*")]
        [AccHandler("stop", "/*/video/source/mpeg4/*")]
        [AccHandler("start", "/UDP/*/video/source/mjpeg/*")]
        [AccHandler("stop", "/UDP/*/video/source/mjpeg/*")]
        [AccHandler("start", "/*/video/source/mpeg4/*")]
        [AccHandler("start", "/*/video/source/mjpeg/*")]
        [AccHandler("stop", "/*/video/source/mjpeg/*")]
        [AccHandler("start", "/multicast/*/video/source/mpeg4/*")]
        [AccHandler("stop", "/multicast/*/video/source/mpeg4/*")]
        [AccHandler("start", "/UDP/*/video/source/mpeg4/*")]
        [AccHandler("stop", "/UDP/*/video/source/mpeg4/*")]
        [AccHandler("start", "/multicast/*/video/source/mjpeg/*")]
        AccResp StartStopVideo(AccCmd cmd)
        {
            String modTarget;
            AccCmd lorsavexStart;
            AccResp resp;

            // Parse errors and router exceptions alike come back as a failed response for the
            // original command instead of propagating.
            try
            {
                modTarget = GetModifiedTarget(cmd.AccessTarget, true);

                lorsavexStart = new AccCmd(cmd.Name, modTarget);

                lorsavexStart.AddParam("srcType", "lorsavexsrc");

                // Credentials are copied only when the caller supplied them, and other parameters
                // of the incoming command are not carried over.
                if (cmd.HasParam("username"))
                {
                    lorsavexStart.AddParam("username", cmd["username"]);
                }

                if (cmd.HasParam("password"))
                {
                    lorsavexStart.AddParam("password", cmd["password"]);
                }

                resp = this.Router.SendCommand(lorsavexStart);

                return resp;
            }
            catch (Exception e)
            {
                return new AccResp(cmd, false, "Exception caught in StartStopVideo:" + e.ToString());
            }
        }

        /// <summary>
        /// Does the same forwarding as StartStopVideo, but for the startstream command.
        /// </summary>
        [AccHandler("startstream", "/UDP/*/video/source/mpeg4/*")]
        [AccHandler("startstream", "/multicast/*/video/source/mjpeg/*")]
        [AccHandler("startstream", "/UDP/*/video/source/mjpeg/*")]
        [AccHandler("startstream", "/*/video/source/mjpeg/*")]
        [AccHandler("startstream", "/multicast/*/video/source/mpeg4/*")]
        [AccHandler("startstream", "/*/video/source/mpeg4/*")]
        AccResp StartMediaStream(AccCmd cmd)
        {
            String modTarget;
            AccCmd lorsavexStart;
            AccResp resp;

            try
            {
                modTarget = GetModifiedTarget(cmd.AccessTarget, true);

                lorsavexStart = new AccCmd(cmd.Name, modTarget);

                lorsavexStart.AddParam("srcType", "lorsavexsrc");

                if (cmd.HasParam("username"))
                {
                    lorsavexStart.AddParam("username", cmd["username"]);
                }

                if (cmd.HasParam("password"))
                {
                    lorsavexStart.AddParam("password", cmd["password"]);
                }

                resp = this.Router.SendCommand(lorsavexStart);

                return resp;
            }
            catch (Exception e)
            {
                return new AccResp(cmd, false, "Exception caught in StartStopVideo:" + e.ToString());
            }
        }
    }
}
