/*
 * Routes start, stop, startstream, connect and disconnect commands, matched by path patterns, to
 * handlers that build media sources for remote hosts. A connect command has to come first. It
 * opens a RensavanSession to the host in path[0] and stores it as a controller under the key from
 * MakeSessionKey. The source handlers later look that controller up and fail when it is absent.
 * CreateSource picks a live, recorded or export source from the target's hop count and segments,
 * and the PTZ handlers build control sources and sinks. New entries go into the inherited source
 * table under SyncRoot, and the source-building paths answer success without creating anything
 * when the target is already present.
 */
using System;
using System.Net;
using Galvoza.Rensavan;
using Galvoza.Core;
using Galvoza.Core.Access;
using Galvoza.Core.DataConn;
using Galvoza.Core.Logging;
using Galvoza.Core.Media;
using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;

namespace Galvoza.Rensavan
{
    /// <summary>
    /// Basic command access layer for rensavan drivers
    /// </summary>
    public class RensavanAccess : AccLayerBase, ISourceTable
    {
        /// <summary>
        /// CONTROL does two jobs: it is the session-type suffix in controller keys, and it marks
        /// the record/export branch in CreateSource. LIVE is used only as the marker for the live
        /// branch.
        /// </summary>
        private const string CONTROL = "/control";
        private const string LIVE = "/live";

        #region Constructor

        /// <summary>
        /// Constructs an access layer handling connection and config
        /// </summary>
        public RensavanAccess() : base("/rensavan")
        {
        }

        #endregion

        #region Acc Handlers

        /// <summary>
        /// Export targets carry a channel number in path[5] and a begin time in path[6]. With more
        /// than eight hops they also carry an end time in path[7]. CreateSource reads all of these.
        /// </summary>
        [AccHandler("start", "/*/*/export/source/*/*/*/*/*")]
        [AccHandler("stop", "/*/*/export/source/*/*/*/*/*")]
        private AccResp HandleExportSource(AccCmd cmd)
        {
            // Stop is acknowledged without touching the source table.
            if (cmd.Name == "stop")
            {
                return new AccResp(cmd);
            }

            var path = new ResPath(cmd.AccessTarget);
            // A target with fewer than seven hops is rejected with a failure response.
            if (path.HopCount < 7)
            {
                return new AccResp(cmd, false, "Invalid target path");
            }

            // path[0] is taken as the remote host and parsed by NetNode.
            var remote = new NetNode(path[0]);

            // Passing true makes CreateSource call GetExportSource instead of GetRecordSource.
            return CreateSource(cmd, remote, true);
        }
        #region Record/Playback

        /// <summary>
        /// Handles the start/stop commands for a given relative path.
        /// </summary>
        /// <param name="cmd">Handle cmd relative to base command path.</param>
        /// <returns></returns>
        [AccHandler("start", "/*/*/video/source/*/*/*"), AccHandler("stop", "/*/*/video/source/*/*/*")]
        private AccResp HandleRecordSource(AccCmd cmd)
        {
            // Stop is acknowledged without touching the source table.
            if (cmd.Name == "stop")
            {
                return new AccResp(cmd);
            }

            var path = new ResPath(cmd.AccessTarget);
            // A seven-hop target such as /h/udp/video/source/a/b/t has path[3] == "source", so
            // CreateSource treats it as a recording that begins at t and has no end time.
            if (path.HopCount < 7)
            {
                return new AccResp(cmd, false, "Invalid target path");
            }

            var remote = new NetNode(path[0]);

            return CreateSource(cmd, remote, false);
        }

        #endregion

        #region Live

        /// <summary>
        /// Handles instructions as constructed by media server for streaming.
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        [AccHandler("start", "/*/*/video/source/*/*"), AccHandler("stop", "/*/*/video/source/*/*"),
         AccHandler("start", "/*/*/*/video/source/*/*"), AccHandler("stop", "/*/*/*/video/source/*/*")]
        private AccResp HandleLiveSource(AccCmd cmd)
        {
            if (cmd.Name == "stop")
            {
                return new AccResp(cmd);
            }

            var path = new ResPath(cmd.AccessTarget);
            // Six hops is the short live form. CreateSource takes the live branch for HopCount 6,
            // or for 7 when path[3] is "video".
            if (path.HopCount < 6)
            {
                return new AccResp(cmd, false, "Invalid target path");
            }

            var remote = new NetNode(path[0]);

            return CreateSource(cmd, remote, false);
        }

        #endregion

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets control session instantiated onto a specific host port.
        /// </summary>
        private RensavanSession GetRensavanSession(string remoteAddr, string sessionType)
        {
            RensavanSession session = null;

            try
            {
                // The key must match the one ConnectionManagement registered, so a session exists
                // only after a successful connect command for this host.
                session = GetController(MakeSessionKey(remoteAddr, sessionType)) as RensavanSession;
                if (session == null)
                {
                    string str = string.Format("No connection available");
                    LOG.ERROR(str);
                    throw new InvalidOperationException(str);
                }
            }
            catch (InvalidOperationException e)
            {
                // The missing-session case is rethrown with the same message, so it is logged once
                // here and not again by the general catch below.
                throw new Exception(e.Message);
            }
            catch (Exception e)
            {
                // Any other lookup failure is logged and wrapped, with the original kept as the
                // inner exception.
                string str = string.Format("Error while attempting to get or create a rensavan session.");
                LOG.ERROR(str, e);
                throw new Exception(str, e);
            }

            return session;
        }

        /// <summary>
        /// Builds and registers one media source for cmd.AccessTarget using the host's control
        /// session. Failures inside the try come back as a failure response naming the target, not
        /// as an exception. This includes a missing session and a non-numeric path[5] on export.
        /// </summary>
        private AccResp CreateSource(AccCmd cmd, NetNode remote, bool fExport)
        {
            IMediaSource src = null;

            var path = new ResPath(cmd.AccessTarget);
            // Examples: /h/udp/video/source/a/b has 6 hops and gives LIVE.
            // /h/udp/x/video/source/a/b has 7 hops with path[3] "video" and gives LIVE.
            // /h/udp/video/source/a/b/t has 7 hops with path[3] "source" and gives CONTROL, the
            // record/export branch.
            var end = (path.HopCount == 6 || (path.HopCount == 7 && path[3] == "video")) ? LIVE : CONTROL;

            // The existence check and the AddSource call share one lock on SyncRoot; the early
            // returns inside it release the lock.
            lock (SyncRoot)
            {
                // An existing entry is answered with success and no new source.
                if (GetSource(cmd.AccessTarget) != null)
                {
                    return new AccResp(cmd);
                }

                try
                {
                    // The control session is looked up even for live sources.
                    var rensavanSession = GetRensavanSession(remote.Address.ToString(), CONTROL);

                    // The segment is compared in lowercase. Anything other than "tcp" or "udp"
                    // leaves the default UDP.
                    var connProto = ConnectionProtocol.UDP;
                    switch (path[1].ToLower())
                    {
                        case "tcp":
                            connProto = ConnectionProtocol.TCP;
                            break;
                        case "udp":
                            connProto = ConnectionProtocol.UDP;
                            break;
                    }

                    if (end == LIVE)
                    {
                        // The local endpoint is IPAddress.Any with port 0. path[5] is passed
                        // through as given.
                        src = rensavanSession.GetLiveSource(cmd.CommandTarget, this,
                                                                 remote, new NetNode(IPAddress.Any, 0), connProto,
                                                                 path[5]);
                    }
                    else
                    {
                        var strBegin = path[6];
                        // Both bounds start at the widest range, so a target without an end time
                        // keeps DateTime.MaxValue.
                        var dtmBegin = DateTime.MinValue;
                        var dtmEnd = DateTime.MaxValue;
                        // On failure the response names the two accepted time forms, and no source
                        // is added.
                        if (!GetDateTime(strBegin, out dtmBegin))
                        {
                            return new AccResp(cmd, false, "Invalid time specified, use YYYY:MM:DD:HH:mm:SS:FFF or DateTime ticks");
                        }

                        // Only targets with nine or more hops carry an end time, read from
                        // path[7].
                        if (path.HopCount > 8)
                        {
                            var strEnd = path[7];
                            if (!GetDateTime(strEnd, out dtmEnd))
                            {
                                return new AccResp(cmd, false, "Invalid time specified, use YYYY:MM:DD:HH:mm:SS:FFF or DateTime ticks");
                            }
                        }

                        if (fExport)
                        {
                            // Each export gets a fresh GUID in "N" format (32 hex digits). path[5]
                            // must parse as an Int32; a parse failure lands in the catch below.
                            src = rensavanSession.GetExportSource(cmd.CommandTarget,
                                                                       this,
                                                                       Guid.NewGuid().ToString("N"),
                                                                       Int32.Parse(path[5]),
                                                                       dtmBegin, dtmEnd);
                        }
                        else
                        {
                            // For recordings, path[5] is passed as a string and the same
                            // any-address local endpoint is used as in the live branch.
                            src = rensavanSession.GetRecordSource(cmd.CommandTarget,
                                                                      this,
                                                                      remote, new NetNode(IPAddress.Any, 0),
                                                                      connProto,
                                                                      path[5],
                                                                      dtmBegin, dtmEnd);
                        }
                    }
                }
                catch
                {
                    // The caught exception is not logged here; only errors that GetRensavanSession
                    // logged before rethrowing leave a trace.
                    return new AccResp(cmd, false,
                                       string.Format("Failed to connect to stream: {0}", cmd.AccessTarget));
                }

                ((ISourceTable)this).AddSource(cmd.AccessTarget, src);
            }

            return new AccResp(cmd, true);
        }

        /// <summary>
        /// Handles connecting/disconnecting of control session.
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        [AccHandler("connect", "/*/control/*")]
        [AccHandler("disconnect", "/*/control/*")]
        private AccResp ConnectionManagement(AccCmd cmd)
        {
            var path = new ResPath(cmd.AccessTarget);
            var remote = new NetNode(path[0]);
            // This uses the same key format as GetRensavanSession; for host "h" the key is
            // "/h/control".
            var sesKey = MakeSessionKey(remote.Address.ToString(), CONTROL);

            if (cmd.Name == "disconnect")
            {
                // Disconnecting a host that has no session still answers success.
                ISessionControl sesCtl = GetController(sesKey);
                if (sesCtl != null)
                {
                    try
                    {
                        // Dispose errors are swallowed so that the controller is removed in every
                        // case.
                        sesCtl.Dispose();
                    }
                    catch
                    {
                    }

                    RemoveController(sesKey);
                }

                return new AccResp(cmd);
            }

            // fOwn records that the session connected. The finally block uses it to either
            // register the session or dispose of it.
            var fOwn = false;
            RensavanSession session = null;

            try
            {
                session = new RensavanSession(remote,
                                              sesKey);
                // A false result returns failure, and the finally block then disposes the
                // unconnected session.
                if (!session.Connect())
                {
                    return new AccResp(cmd, false,
                                              "Failed to connect to source!");
                }

                fOwn = true;

                return new AccResp(cmd);
            }
            finally
            {
                if (fOwn)
                {
                    // The session is registered under session.ControlName. GetRensavanSession
                    // finds it only if that name equals the sesKey given to the constructor.
                    AddController(session.ControlName,
                                      session);
                }
                else if (session != null)
                {
                    // If the constructor or Connect throws, a session that was created is disposed
                    // here and the exception still propagates.
                    try
                    {
                        session.Dispose();
                    }
                    catch
                    {
                    }
                }
            }
        }

        private string MakeSessionKey(string strAddr, string strType)
        {
            // For example, strAddr "h" with strType "/control" gives "/h/control".
            return ('/' + strAddr + strType);
        }

        #region PTZ

        /// <summary>
        /// Creates one PTZ source through the host's control session and registers it. Unlike
        /// CreateSource, errors are logged and their message is put into the failure response.
        /// </summary>
        private AccResp CreatePtzSource(AccCmd cmd, NetNode remote, bool fExport)
        {
            AccResp resp = null;
            IMediaSource src = null;
            var path = new ResPath(cmd.AccessTarget);

            lock (SyncRoot)
            {
                if (GetSource(cmd.AccessTarget) != null)
                {
                    return new AccResp(cmd);
                }

                try
                {
                    var rensavanSession = GetRensavanSession(remote.Address.ToString(), CONTROL);
                    // Each PTZ source is given a new GUID name in "N" format.
                    src = rensavanSession.GetPtzSource(cmd.CommandTarget, this, Guid.NewGuid().ToString("N"));

                    // A null source is turned into an exception so it follows the same logged
                    // failure path as other errors.
                    if (src == null)
                    {
                        var str = string.Format("Could not get the PTZ Source from session");
                        throw new Exception(str);
                    }
                    ((ISourceTable)this).AddSource(cmd.AccessTarget, src);
                    resp = new AccResp(cmd);
                }
                catch (Exception e)
                {
                    LOG.ERROR(e);
                    resp = new AccResp(cmd, false, string.Format("Error creating Ptz Source:{0}", e.Message));
                }
            }

            return resp;
        }

        #endregion

        /// <summary>
        /// Instructions like start/startstream cannot specify a remote network node like
        /// source/sink connset instructions. 
        /// 
        /// This method intercepts the start and startstream instructions and returns 
        /// a valid result if a stream exists in the source table. This is then handled internally by 
        /// the infobus when atached to an outgoing result.
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        [AccHandler("startstream", "/*/*/video/source/*")]
        [AccHandler("startstream", "/*/*/export/source/*")]
        [AccHandler("startstream", "/*/*/*/video/source/*")]
        private AccResp HandleSourceStart(AccCmd cmd)
        {
            // This only checks that the source exists; nothing is started here, and success tells
            // the caller the source is present.
            var src = GetSourceRef(cmd.AccessTarget);
            if (src == null)
            {
                return new AccResp(cmd, false,
                                   "Cannot start source it does not exist: " +
                                   cmd.AccessTarget);
            }

            return new AccResp(cmd);
        }

        /// <summary>
        /// /*/ptzProxy/source/*
        /// /*/ptzProxy/sink/*
        /// /*/ptzProxy/source/*
        /// /*/ptzProxy/sink/*
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        [AccHandler("start", "/*/ptzProxy/source/*")]
        [AccHandler("start", "/*/ptzProxy/sink/*")]
        [AccHandler("stop", "/*/ptzProxy/sink/*")]
        [AccHandler("stop", "/*/ptzProxy/source/*")]
        private AccResp OnStartPtzProxy(AccCmd cmd)
        {
            if (cmd.Name == "stop")
            {
                // Stop is acknowledged without touching the source table.
                return new AccResp(cmd);
            }

            var path = new ResPath(cmd.AccessTarget);
            // Four hops, as in /h/ptzProxy/source/1, is the minimum; path[0] is the host.
            if (path.HopCount < 4)
            {
                return new AccResp(cmd, false, "Invalid target string specified!");
            }

            var addr = new NetNode(path[0]);
            var response = CreatePtzSource(cmd, addr, false);
            return response;
        }


        /// <summary>
        /// /*/ptz/source/*
        /// /*/ptz/sink/*
        /// /*/ptz/source/*
        /// /*/ptz/sink/*
        /// </summary>
        /// <param name="cmd"></param>
        [AccHandler("stop", "/*/ptz/source/*")]
        [AccHandler("stop", "/*/ptz/sink/*")]
        [AccHandler("start", "/*/ptz/source/*")]
        [AccHandler("start", "/*/ptz/sink/*")]
        private AccResp OnStartPTZ(AccCmd cmd)
        {
            var path = new ResPath(cmd.AccessTarget);
            var addr = new NetNode(path[0]);

            lock (SyncRoot)
            {
                // By the handler patterns, path[2] is "source" or "sink", and it selects which
                // table to check.
                var type = path[2];

                if (type == "source" && ContainsSource(cmd.AccessTarget))
                {
                    return new AccResp(cmd);
                }
                if (type == "sink" && ContainsSink(cmd.AccessTarget))
                {
                    return new AccResp(cmd);
                }

                const int nHopIdx = 3;
                // Convert.ToInt32 throws on a non-numeric segment, and nothing in this method
                // catches that.
                var nIndex = Convert.ToInt32(path[nHopIdx]);
                // Replace swaps every occurrence of the type text. So /h/ptz/sink/2 yields both
                // /h/ptz/source/2 and /h/ptz/sink/2, and the pair is built together whichever one
                // was requested.
                var ptz = new RensavanPtzControl(cmd.CommandTarget.Replace(type, "source"), cmd.CommandTarget.Replace(type, "sink"), addr, null,
                                                 nIndex);
                // These calls go straight to the inherited AddSource and AddSink, without the
                // GetLocalName step that the ISourceTable members apply.
                AddSource(cmd.AccessTarget.Replace(type, "source"), ptz.Source);
                AddSink(cmd.AccessTarget.Replace(type, "sink"), ptz.Sink);
            }

            return new AccResp(cmd, true, "PTZ command sucessful.");
        }
        #endregion

        #region ISourceTable

        /// <summary>
        /// The explicit ISourceTable members translate names with GetLocalName before reaching the
        /// inherited table. Calls by simple name inside this class reach the inherited methods and
        /// skip that step.
        /// </summary>
        IMediaSource ISourceTable.GetSource(string name)
        {
            return GetSource(GetLocalName(name));
        }

        System.Collections.ICollection ISourceTable.GetSources()
        {
            // The collection is passed through without any name translation.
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
