/*
 * Translates access-layer paths such as /host/video/source/h264/0 into router RTSP source paths,
 * and forwards start, stop and startstream commands for them. Each handler first rewrites the
 * incoming target with GetModifiedTarget. It then copies the command name onto the rewritten path,
 * tags it with srcType and sends it through the shared Router. The start/stop handlers then look
 * the source up again through GetMediaSource. For video sessions a RaldetorPtzSrcCtrl is attached,
 * so PTZ bytes can later be sent over a separate data channel. The ISourceTable members map names
 * with GetLocalName before touching the inherited source table.
 */
namespace Galvoza.Raldetor
{
    using System;
    using System.Collections;
    using System.Net.Sockets;
    using Galvoza.Core.Media;
    using Galvoza.Core.Utilities;
    using Galvoza.Core.Access;
    using Galvoza.Core.Ptz;
    using Galvoza.Core.Media.RTSP;
    
    /// <summary>
    /// Access layer registered under "/raldetor". It rewrites incoming camera targets into RTSP
    /// stream paths on the router and forwards start/stop commands tagged with srcType
    /// "raldetorsrc".
    /// </summary>
    public class RaldetorAccess : AccLayerBase, ISourceTable
    {
        /// <summary>
        /// Layer name; the constructor prefixes it with a slash to form the path this layer
        /// registers under.
        /// </summary>
        private const string ACC_LAYER_NAME = "raldetor";

        public RaldetorAccess()
            : base("/" + ACC_LAYER_NAME)
        {
        }

        /// <summary>
        /// Rewrites the target and resolves it while holding SyncRoot, so the rewrite, the disposed
        /// check and the router lookup happen as one step relative to other callers that lock
        /// SyncRoot; a disposed layer throws before the router is asked.
        /// </summary>
        public override IMediaSource GetMediaSource(string orgTarget)
        {
            string target;

            lock (SyncRoot)
            {
                target = GetModifiedTarget(orgTarget);
                CheckDisposed();
                return Router.GetMediaSource(target);
            }
        }

        /// <summary>
        /// Builds the router path from segment 0 (device address), segment 1 (region), segment 3
        /// (target name) and an optional numeric segment 4 that is shifted up by one. Example:
        /// /host/video/source/h264/0 gives query /1 and returns
        /// /mediastream/RTSP/multicast/&lt;address&gt;/video/source/1, while /host/data/source/data
        /// returns /mediastream/RTSP/DEDICATED_TCP/&lt;address&gt;/data/source/data.
        /// </summary>
        private string GetModifiedTarget(string strTarget)
        {
            NetNode localAddress = null;
            string targetName = null;
            string region = "video";
            string strQuery = null;
            ResPath path = new ResPath(strTarget);

            localAddress = new NetNode(path[0]);
            region = path[1];
            targetName = path[3];

            strQuery = "";
            // Only paths with at least five segments carry an index; a non-numeric segment falls
            // back to no suffix instead of failing the whole rewrite.
            if (path.HopCount >= 5)
            {
                try
                {
                    strQuery = "/" + ((int.Parse(path[4]) + 1).ToString());
                }
                catch
                {
                    strQuery = "";
                }
            }

            //if the address doesn't specify a port number, using
            //the default port 554 as specified by the RTSP
            //standard (the RECOMMENDED port to be used in the
            //TCP binding for RTSP).
            if (localAddress.Port == 0)
                localAddress.Port = 554;

            //The data channel is always DEDICATED_TCP
            string sourceMode;
            // Any region other than data, not only video, selects multicast.
            if (region  == "data")
                sourceMode = "DEDICATED_TCP";
            else
                sourceMode = "multicast";

            string strSourceBase = string.Format("/mediastream/RTSP/{0}/{1}/{2}/source",
                sourceMode,
                localAddress.ToString(),
                region);

            // Data targets append the target name, while every other region appends only the
            // shifted index, which may be empty, so the codec segment never appears in video
            // paths.
            if ( targetName != null)
            {
                if (region == "data")
                    return string.Format("{0}/{1}",
                        strSourceBase,
                        targetName);
                else
                    return string.Format("{0}{1}", 
                        strSourceBase,
                        strQuery);
            }
            else
            {
                return strSourceBase;
            }

        }

        /// <summary>
        /// Start and stop share this body; the original command name is copied to the forwarded
        /// command, so one handler serves both directions.
        /// </summary>
        [AccHandler("start", "/*/video/source/mjpeg/*")]
        [AccHandler("start", "/*/video/source/h264/*")]
        [AccHandler("start", "/*/video/source/mpeg4/*")]
        [AccHandler("stop", "/*/video/source/mpeg4/*")]
        [AccHandler("stop", "/*/video/source/h264/*")]
        [AccHandler("stop", "/*/video/source/mjpeg/*")]
        private AccResp StartStopVideo(AccCmd cmd)
        {
            try
            {
                string userName = "";
                string password = "";
                // Credentials start as empty strings and are read before the rewrite so they can
                // be handed to the PTZ controller below.
                GetCredentials(cmd, ref userName, ref password);
                string modifiedTarget = GetModifiedTarget(cmd.AccessTarget);
                AccCmd startCmd = new AccCmd(cmd.Name, modifiedTarget);
                startCmd.AddParam("srcType", "raldetorsrc");
                AccResp resp = Router.SendCommand(startCmd);

                // The lookup uses the original target; GetMediaSource applies the same rewrite, so
                // it finds the source the forwarded command addressed, and this lookup also runs
                // after a stop.
                IMediaSource source = GetMediaSource(cmd.AccessTarget);
                if (source is ClientMediaSession)
                {
                    ClientMediaSession session = (ClientMediaSession) source;

                    ResPath path = new ResPath(cmd.AccessTarget);

                    //determine if we have a local address
                    bool localBinding = false;
                    // When the first segment names a transport, the device address sits in the
                    // second segment instead.
                    switch (path[0].ToLower())
                    {
                        case "udp":
                        case "multicast":
                        case "tcp":
                            localBinding = true;
                            break;
                    }

                    NetNode localAddress = new NetNode(localBinding ? path[1] : path[0]);


                    //if the address doesn't specify a port number, using
                    //the default port 554 as specified by the RTSP
                    //standard (the RECOMMENDED port to be used in the
                    //TCP binding for RTSP).
                    if (localAddress.Port == 0)
                        localAddress.Port = 554;

                    int nDataPort = localAddress.Port;
                    // Camera is fixed to "0"; the controller keeps the address and credentials to
                    // open its own data channel later.
                    session.PtzMediaControl = new RaldetorPtzSrcCtrl(localAddress, userName, password, "0");

                }
                return resp;
            }
            catch (Exception e)
            {
                // Any failure, from a bad address to a router error, is returned as an
                // unsuccessful response carrying the exception text instead of being thrown.
                return new AccResp(cmd, false, "Exception caught in StartStopVideo:" + e.ToString());
            }
        }

        /// <summary>
        /// Same forwarding and lookup steps as StartStopVideo, but no PTZ controller is attached to
        /// the session.
        /// </summary>
        [AccHandler("start", "/*/data/source/*")]
        [AccHandler("stop", "/*/data/source/*")]
        private AccResp StartStopData(AccCmd cmd)
        {
            try
            {
                string userName = "";
                string password = "";
                GetCredentials(cmd, ref userName, ref password);
                string modifiedTarget = GetModifiedTarget(cmd.AccessTarget);
                AccCmd startCmd = new AccCmd(cmd.Name, modifiedTarget);
                startCmd.AddParam("srcType", "raldetorsrc");
                AccResp resp = Router.SendCommand(startCmd);

                IMediaSource source = GetMediaSource(cmd.AccessTarget);
                if (source is ClientMediaSession)
                {
                    ResPath path = new ResPath(cmd.AccessTarget);

                    //determine if we have a local address
                    bool localBinding = false;
                    switch (path[0].ToLower())
                    {
                        case "udp":
                        case "multicast":
                        case "tcp":
                            localBinding = true;
                            break;
                    }

                    NetNode localAddress = new NetNode(localBinding ? path[1] : path[0]);


                    //if the address doesn't specify a port number, using
                    //the default port 554 as specified by the RTSP
                    //standard (the RECOMMENDED port to be used in the
                    //TCP binding for RTSP).
                    if (localAddress.Port == 0)
                        localAddress.Port = 554;

                    int nDataPort = localAddress.Port;

                }
                return resp;
            }
            catch (Exception e)
            {
                return new AccResp(cmd, false, "Exception caught in StartStopVideo:" + e.ToString());
            }
        }

        /// <summary>
        /// Forwards startstream without reading credentials or inspecting the resulting source;
        /// unlike the start/stop handlers it has no catch, so exceptions reach the caller.
        /// </summary>
        [AccHandler("startstream", "/*/video/source/mpeg4/*")]
        [AccHandler("startstream", "/*/video/source/h264/*")]
        [AccHandler("startstream", "/*/video/source/mjpeg/*")]
        [AccHandler("startstream", "/*/data/source/*")]
        private AccResp HandleSourceStart(AccCmd cmd)
        {
            string modifiedTarget = GetModifiedTarget(cmd.AccessTarget);
            AccCmd startCmd = new AccCmd(cmd.Name, modifiedTarget);
            startCmd.AddParam("srcType", "raldetorsrc");
            AccResp resp = Router.SendCommand(startCmd);
            return resp;
        }

        #region ISourceTable Members

        /// <summary>
        /// Names pass through GetLocalName before the inherited table is used, and GetSources
        /// returns the inherited collection as is.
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
            AddSource(GetLocalName(name), source);
        }

        void ISourceTable.RemoveSource(string name)
        {
            RemoveSource(GetLocalName(name));
        }

        #endregion
    }
}
