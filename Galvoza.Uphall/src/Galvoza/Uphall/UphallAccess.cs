/*
 * Routes access commands for one camera type. Handlers marked with AccHandler attributes either
 * rewrite the incoming resource path into an RTSP-over-TCP stream path and forward the command
 * through Router, or drive the camera's binary outputs through UphallBioControl sinks kept in the
 * base layer's sink table. Before a stream is started, the camera is queried over HTTP on port 80
 * for its resolution and field-to-frame setting, which decides whether the forwarded command
 * carries a fieldmode flag. Segment 0 of each path is the network node; the handlers read the sink
 * mode, output index and channel from segments 2, 3 and 4.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Galvoza.Core.Messaging;

using Galvoza.Core.Media.RTSP;
using Galvoza.Core.Utilities;
using System.Net;

namespace Galvoza.Uphall
{
    public class UphallAccess : AccLayerBase
    {
        #region Eventually Constant Members

        private const string ACC_LAYER_NAME = "uphall";

        /// <summary>
        /// These default credentials are the only ones the binary output handlers use.
        /// StartStopVideo starts from them before calling GetCredentials.
        /// </summary>
        private const string DEF_USERNAME = "root";

        private const string DEF_PASSWORD = "password";

        #endregion

        #region Construction

        /// <summary>
        /// Construct a UphallAccess layer instance.
        /// </summary>
        public UphallAccess()
            : base("/uphall")
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Get the source being serviced by this instance.
        /// </summary>
        /// <remarks>
        /// This function should return the actual source, not a proxy.
        /// </remarks>
        /// <returns>
        /// The source for this layer instance.
        /// </returns>
        public override IMediaSource GetMediaSource(string orgTarget)
        {
            string target;
            //modify target
            lock (SyncRoot)
            {
                // The target is rewritten before CheckDisposed, so a malformed path throws from
                // parsing even on a disposed layer. The lock keeps the rewrite and the routing
                // lookup as one step.
                target = GetModifiedTarget(orgTarget, true);
                CheckDisposed();
                return Router.GetMediaSource(target);
            }
        }
        /// <summary>
        /// Path segment 0 is parsed as the node and segment 4 as the channel, and int.Parse throws
        /// on a non-numeric channel. A port of 0 becomes 554, the standard RTSP port. Channel 1
        /// selects live2.sdp and any other channel selects live.sdp. withAccess adds the
        /// /mediastream prefix used for routing to a media source.
        /// </summary>
        private string GetModifiedTarget(string target, bool withAccess)
        {            
            ResPath path = new ResPath(target);
            NetNode node = new NetNode(path[0]);
            int channel = int.Parse(path[4]);

            if (node.Port == 0)
            {
                node.Port = 554;
            }
            if (withAccess)
            {
                return string.Format(@"/mediastream/RTSP/TCP/{0}/video/source/live{1}.sdp", node.ToString(),
                                     (channel == 1) ? "2" : "");
            }
            
            return string.Format(@"/RTSP/TCP/{0}/video/source/live{1}.sdp", node.ToString(),
                                 (channel == 1) ? "2" : "");
            
        }
        #endregion

        #region Access Commands

        [AccHandler("startstream", @"/*/video/source/mpeg4/*")]
        private AccResp StartMediaStream(AccCmd cmd)
        {
            try
            {


                // The forwarded command uses the rewritten stream path. The original AccessTarget
                // is still used below for the field mode check.
                string target = GetModifiedTarget(cmd.AccessTarget, true);

                //forward command
                AccCmd cmd1 = new AccCmd(cmd.Name, target);
                
                if (cmd.HasParam("username", typeof(string)))
                {
                    cmd1.AddParam("username", (string)cmd["username"]);
                }

                if (cmd.HasParam("password", typeof(string)))
                {
                    cmd1.AddParam("password", (string)cmd["password"]);
                }

                // Before returning, this check may make two HTTP requests to the camera. Any
                // exception from it or from the forward becomes a failed response.
                if (IsFieldMode(cmd.AccessTarget, (string)cmd["username"], (string)cmd["password"]))
                {
                    cmd1.AddParam("fieldmode", true);
                }

                return Router.SendCommand(cmd1);
            }
            catch (Exception ex)
            {
                //ex.ToString() will also dump stack info
                return new AccResp(cmd, false,
                    "Exception caught in StartMediaStream:" + ex.ToString());
            }
        }

        [AccHandler("stop", @"/*/video/source/mpeg4/*")]
        [AccHandler("start", @"/*/video/source/mpeg4/*")]
        private AccResp StartStopVideo(AccCmd cmd)
        {
            try
            {


                string target = GetModifiedTarget(cmd.AccessTarget, true);

                //forward command
                AccCmd cmd1 = new AccCmd(cmd.Name, target);

                if (cmd.HasParam("username", typeof(string)))
                {
                    cmd1.AddParam("username", (string)cmd["username"]);
                }

                if (cmd.HasParam("password", typeof(string)))
                {
                    cmd1.AddParam("password", (string)cmd["password"]);
                }

                // The srcType parameter is added only for start and stop. StartMediaStream does
                // not forward it.
                cmd1.AddParam("srcType", "uphallsrc");

                if (IsFieldMode(cmd.AccessTarget, (string)cmd["username"], (string)cmd["password"]))
                {
                    cmd1.AddParam("fieldmode", true);
                }
                

                AccResp retVal = Router.SendCommand(cmd1);
                
                //set ptzmediasourcecontrol
                IMediaSource source = GetMediaSource(cmd.AccessTarget);
                if ((source is ClientMediaSession))
                {
                    ClientMediaSession session = (source as ClientMediaSession);

                    //retrieve channel
                    ResPath path = new ResPath(cmd.AccessTarget);
                    NetNode node = new NetNode(path[0]);
                    // The channel is read here as a string, so it is not parsed or range-checked
                    // as it is in GetModifiedTarget.
                    string channel = path[4];

                    //in case of 20/20 which is channel 0
                    if (channel.Length  == 2)
                    {
                        // A two-character channel keeps only its first character, so "12" becomes
                        // "1".
                        channel = channel.Substring(0, 1);
                    }

                    //retrieve username and password
                    string username = DEF_USERNAME;
                    string password = DEF_PASSWORD;
                    // The defaults are passed by ref so GetCredentials can overwrite either one.
                    GetCredentials(cmd, ref username, ref password);

                    // The PTZ control is attached only when the routed source is a
                    // ClientMediaSession; for any other source type the response is returned
                    // unchanged.
                    session.PtzMediaControl = new UphallPtzSrcCtrl(node, username,
                                                                   password, channel);
                }
                return retVal;
            }
            catch (Exception ex)
            {
                //ex.ToString() will also dump stack info
                return new AccResp(cmd, false,
                    "Exception caught in StartStopVideo:" + ex.ToString());
            }
        }

        [AccHandler("start", @"/*/bio/sink/*")]
        [AccHandler("stop", @"/*/bio/sink/*")]
        private AccResp StartStopBinaryOutput(AccCmd cmd)
        {
            // The sink key is the access target with the sink-mode segment text replaced by
            // "sink". Replace swaps every occurrence of that text in the path, not just segment 2.
            ResPath path = new ResPath(cmd.AccessTarget);
            NetNode node = new NetNode(path[0]);
            string username, password, sinkMode;

            if (cmd.Name == "stop")
            {
                // Stop does not touch the device. It removes the registered sink and then reports
                // success.
                sinkMode = path[2];

                //remove the sink
                RemoveSink(cmd.AccessTarget.Replace(sinkMode, "sink"));

                return new AccResp(cmd);
            }
            
            lock (SyncRoot)
            {
                username = DEF_USERNAME;
                password = DEF_PASSWORD;
            
                // When the mode is already "sink" and a sink is registered for this target, start
                // returns success without toggling, so a repeated start has no effect on the
                // output.
                if ((sinkMode = path[2]) == "sink" && ContainsSink(cmd.AccessTarget))
                {
                    return new AccResp(cmd);
                }
             
            
                UphallBioControl bioCtrl = new UphallBioControl(node, 
                                                    cmd.CommandTarget.Replace(sinkMode,"sink"),
                                                    username, password);
                AddSink(cmd.AccessTarget.Replace(sinkMode, "sink"), bioCtrl.Sink);
            
                // Segment 3 is the output index. It is cast to a byte below, so values above 255
                // wrap.
                int bioOutput = int.Parse(path[3]);
            
                //toggle state
                bool state = !bioCtrl.GetState(bioOutput);
            
                SrcProfInfo profInfo = new SrcProfInfo();
                MediaPacket pkt = new MediaPacket(profInfo
                    , new byte[] { (byte)bioOutput, (byte)(state ? 1 : 0) }, 0);
            
                bioCtrl.Sink.SendMedia(pkt);
            }
            return new AccResp(cmd, true, "Set binary output command sucessful.");
        }

        [AccHandler("set", @"/*/bio/sink/*")]
        private AccResp SetBinaryOutput(AccCmd cmd)
        {
            ResPath path = new ResPath(cmd.AccessTarget);
            NetNode node = new NetNode(path[0]);
            string username = DEF_USERNAME;
            string password = DEF_PASSWORD;
            string sinkMode = path[2];
            
            lock (SyncRoot)
            {
                // Unlike start, this handler creates a sink, registers it, uses it once, then
                // removes and disposes it, all while holding the lock.
                UphallBioControl bioCtrl = new UphallBioControl(node, 
                    cmd.CommandTarget.Replace(sinkMode, "sink"), username, password);

                AddSink(cmd.AccessTarget.Replace(sinkMode, "sink"), bioCtrl.Sink);

                int bioOutput = int.Parse(path[3]);

                //toggle state
                bool state = !bioCtrl.GetState(bioOutput);

                SrcProfInfo profInfo = new SrcProfInfo();
                MediaPacket pkt = new MediaPacket(profInfo
                    , new byte[] { (byte)bioOutput, (byte)(state ? 1 : 0) }, 0);

                bioCtrl.Sink.SendMedia(pkt);
                
                //remove sink
                RemoveSink(cmd.AccessTarget.Replace(sinkMode, "sink"));
                bioCtrl.Dispose();
            }
            return new AccResp(cmd, true, "Binary output successfully set");
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Returns whether the channel is field mode
        /// </summary>
        private bool IsFieldMode(string target, string username, string password)
        {
            ResPath path = new ResPath(target);
            NetNode node = new NetNode(path[0]);
            int channel = int.Parse(path[4]);
           
            bool retVal = true;
           
            // Any port other than 554 or 0 is not treated as this camera's RTSP port, and such a
            // target is reported as field mode without any query.
            if (node.Port != 554 && node.Port != 0)
            {
                return retVal;
            }
            // Only 4CIF can be field mode. GetResolution falls back to QCIF on any failure, so a
            // failed resolution query yields false here.
            if (GetResolution(target, username, password) != "4CIF")
            {
                return false;
            }

            //we do not currently consider quad mode
            StringBuilder builder = new StringBuilder().AppendFormat("/cgi-bin/admin/getparam.cgi?videoin_c0_s{0}_field2frame", channel);
            // Camera parameters are read over plain HTTP on port 80 of the same address, whatever
            // port the stream uses.
            NetNode httpport = new NetNode(node.Address, 80);
            try
            {
                using (HttpClientSession session = new HttpClientSession(httpport,
                    new OnHttpEvent(OnHttpEvent), false, username,
                    password))
                {
                    WebMsgResponse resp = session.GetResponse(builder.ToString(), null);

                    //set the content to string
                    if ((resp != null) && (resp.WebResponse.ContentType == "text/plain") &&
                        (resp.WebResponse.ContentSize > 0))
                    {
                        // The response is decoded as ASCII, and only a non-empty text/plain body
                        // is examined. Otherwise retVal stays true.
                        string content = Encoding.ASCII.GetString(resp.WebResponse.Content.ToArray());

                        string pattern = "videoin_c0_s\\w_field2frame='(\\w)'";
                        Regex regex = new Regex(pattern, RegexOptions.None);

                        //do the match
                        Match match = regex.Match(content);
                        Group subMatch = match.Groups[1];
                        CaptureCollection caps = subMatch.Captures;
                        // If the pattern does not match, the capture list is empty and indexing it
                        // throws. The empty catch then leaves retVal true.
                        Capture c = caps[0];

                        // A field2frame value of 0 means field mode, so the result is true. Any
                        // other number gives false, and a non-numeric value throws and leaves
                        // true.
                        retVal = ((Convert.ToInt32(c.Value) == 0) ? 1 : 0) != 0;

                    }
                }
            }
            catch
            {
            }
            return retVal;
        }

        /// <summary>
        /// Returns the resolution of the camera
        /// </summary>
        private string GetResolution(string target, string username, string password)
        {
            ResPath path = new ResPath(target);
            NetNode node = new NetNode(path[0]);
            int channel = int.Parse(path[4]);
           
            // QCIF is returned whenever the port is not 554 or 0, the request fails, the body is
            // empty or not text/plain, or the pattern does not match.
            string retVal = "QCIF";
            if (node.Port != 554 && node.Port != 0)
            {
                return retVal;
            }
            //we do not currently consider quad mode
            StringBuilder builder = new StringBuilder().AppendFormat("/cgi-bin/admin/getparam.cgi?videoin_c0_s{0}_resolution", channel);
              
            NetNode httpport = new NetNode(
               node.Address,
               80);

            try
            {
                using (HttpClientSession session = new HttpClientSession(httpport,
                    new OnHttpEvent(OnHttpEvent), false, username,
                    password))
                {
                    WebMsgResponse resp = session.GetResponse(builder.ToString(), null);

                    //set the content to string
                    if ((resp != null) && (resp.WebResponse.ContentType == "text/plain") &&
                        (resp.WebResponse.ContentSize > 0))
                    {
                        string content = Encoding.ASCII.GetString(resp.WebResponse.Content.ToArray());

                        // The pattern captures one or more word characters between the quotes, so
                        // a body such as videoin_c0_s0_resolution='4CIF' yields 4CIF.
                        string pattern = "videoin_c0_s\\w_resolution='(\\w+)'";
                        Regex regex = new Regex( pattern, RegexOptions.None);

                        //do the match
                        Match match = regex.Match( content);
                        Group subMatch = match.Groups[1];
                        CaptureCollection caps = subMatch.Captures;
                        Capture c = caps[0];

                        retVal = c.Value.ToString();

                    }
                }
            }
            catch
            {
            }
            return retVal;

        }
        /// <summary>
        /// HttpClientSession's constructor requires this callback. Both queries read their results
        /// from the value GetResponse returns, so events passed here are ignored.
        /// </summary>
        private void OnHttpEvent(MessageTransport trans,
                                 TransportEvent evt, WebMessage msg)
        {
            //no response
        }

        #endregion
    }
}
