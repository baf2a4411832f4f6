/*
 * Adapts commands and media-source requests for a Drabevex device into an RTSP-over-UDP media
 * stream target and passes them to the Router. Every entry point rewrites the incoming target
 * through GetModifiedTarget. The command handlers then copy the command name and any string
 * username and password into a fresh command, and start and stop also tag it with a source type.
 * Errors in the handlers come back as unsuccessful responses rather than exceptions.
 */
using System;
using System.Net.Sockets;

using Galvoza.Core.Utilities;
using Galvoza.Core.Access;

namespace Galvoza.Drabevex {
    /// <summary>
    /// Access to a networked Drabevex device
    /// </summary>
    public class DrabevexAccess : AccLayerBase {
        #region Member Variables


        const string ACC_LAYER_NAME = "drabevex";
        const string DEF_USERNAME = "admin";
        const string DEF_PASSWORD = "password";

        /// <summary>
        /// Constructor
        /// </summary>
        public DrabevexAccess() : base("/drabevex") {
        }

        public override Galvoza.Core.Media.IMediaSource GetMediaSource(string orgTarget) {
            string target;

            // Rewriting, the disposed check and the router lookup all run under SyncRoot; unlike
            // in the handlers, an exception from parsing the target reaches the caller here.
            lock (SyncRoot) {
                target = GetModifiedTarget(orgTarget);
                this.CheckDisposed();
                return Router.GetMediaSource(target);
            }
        }

        /// <summary>
        /// Modify the target we know about to pass to the routed destination
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        private string GetModifiedTarget(string target) {
            ResPath res = new ResPath(target);
            NetNode node = new NetNode(res[0]);
            // int.Parse throws if element 4 is not an integer, so such targets fail here.
            int stream = int.Parse(res[4]);
            // A port of 0 becomes 554, the standard RTSP port, before the node is written into the
            // stream path.
            if (node.Port == 0) node.Port = 554;
            return string.Format("/mediastream/RTSP/UDP/{0}/video/source/mpeg4/media.amp", node.ToString());
        }



        #region Command Handlers

        /// <summary>
        /// Start a stream from a Drabevex device networked in UDP routed mode
        /// e.g. start/myDrabevex/video/source/mpeg4/1
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        [AccHandler("startstream", "/*/video/source/mpeg4/*")]
        private AccResp StartMediaStream(AccCmd cmd) {
            try {
                string target = GetModifiedTarget(cmd.AccessTarget);
                // Only the name and string credentials carry over; any other parameters of the
                // original command are dropped.
                AccCmd newCmd = new AccCmd(cmd.Name, target);
                if (cmd.HasParam("username", typeof(string)))
                    newCmd.AddParam("username", (string)cmd["username"]);
                if (cmd.HasParam("password", typeof(string)))
                    newCmd.AddParam("password", (string)cmd["password"]);
                return Router.SendCommand(newCmd);
            } catch (Exception ex) {
                return new AccResp(cmd, false, "Exception caught in StartMediaStream:" + ex.ToString());
            }
        }

        [AccHandler("start", "/*/video/source/mpeg4/*")]
        [AccHandler("stop", "/*/video/source/mpeg4/*")]
        private AccResp StartStopVideo(AccCmd cmd) {
            try {
                string target = GetModifiedTarget(cmd.AccessTarget);
                AccCmd newCmd = new AccCmd(cmd.Name, target);
                if (cmd.HasParam("username", typeof(string)))
                    newCmd.AddParam("username", (string)cmd["username"]);
                if (cmd.HasParam("password", typeof(string)))
                    newCmd.AddParam("password", (string)cmd["password"]);
                // Start and stop share this handler and are told apart by cmd.Name; unlike
                // startstream, the forwarded command also carries this source type.
                newCmd.AddParam("srcType", "drabevexsrc");
                AccResp resp = Router.SendCommand(newCmd);

                return resp;
            } catch (Exception ex) {
                return new AccResp(cmd, false, "Exception caught in StartStopVideo:" + ex.ToString());
            }
        }

        #endregion Command Handlers

        #endregion Member Variables
    }
}
