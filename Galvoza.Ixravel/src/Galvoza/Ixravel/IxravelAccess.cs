/*
 * Routes access-layer commands for Ixravel devices to device sessions and media sources. A connect
 * command opens a control session and a live session to one device and registers both as
 * controllers under keys built from the device address; disconnect disposes and removes them.
 * Start commands parse hops of the target path to choose the session, codec, stream id and time
 * range, then ask that session for a live, record, export or PTZ source. The new source is added
 * to this table under the SyncRoot lock. A connect must come before any source start, because
 * session lookup fails when no controller is registered for the address.
 */
using System;
using System.Net;
using System.Net.Sockets;

using Galvoza.Core.Media;
using Galvoza.Core.Utilities;
using Galvoza.Core.Access;
using Galvoza.Core.Logging;
using Galvoza.Core.Messaging;

namespace Galvoza.Ixravel
{
    /// <summary>
    /// Access layer rooted at "/ixravel". It keeps one control and one live session per device
    /// address, and it also acts as the source table for the sources it creates.
    /// </summary>
    public class IxravelAccess : AccLayerBase, ISourceTable
    {
        /// <summary>
        /// Suffixes appended to the device address to form controller keys, so each address has at
        /// most one control key and one live key.
        /// </summary>
        private const string CONTROL = "/control";
        private const string LIVE = "/live";

        public IxravelAccess()
            : base("/ixravel")
        {

        }

        /// <summary>
        /// Builds a controller key by prefixing a slash to the address and appending the type
        /// suffix, for example ("cam1", LIVE) gives "/cam1/live".
        /// </summary>
        private string MakeSessionKey(string strAddr, string strType)
        {
            return string.Format("/{0}{1}", strAddr, strType);
        }

        /// <summary>
        /// Always uses the control session. The lock makes the existence check and the later add
        /// one step, so two concurrent starts cannot both create the source. An existing source
        /// returns success at once.
        /// </summary>
        private AccResp CreatePtzSource(AccCmd cmd, NetNode remote, bool fExport)
        {
            AccResp resp = null;
            IMediaSource m_source = null;
       
            ResPath accessRes = new ResPath(cmd.AccessTarget);
            // Lock the source table during this operation (GetSource(srcKey) ... AddSource(srcKey, source))
            lock (SyncRoot)
            {
                // Determine if the source already exists if it does immediate ok
                IMediaSource source = GetSource(cmd.AccessTarget);
                if (source != null)
                    return new AccResp(cmd);

                try
                {
                    IxravelSession session = GetIxravelSession(remote.Address.ToString(), CONTROL);

                    MediaDescription medDesc = new MediaDescription(MediaMajorType.MMT_DATA, MediaMinorType.MMT_UNKNOWN, MediaFamilyType.MFT_IXRAVEL, ProfileType.PFL_NONE);

                    // The PTZ id is a new GUID in "N" format: 32 hex digits with no hyphens.
                    m_source = session.GetPtzSource(cmd.CommandTarget, medDesc, this, Guid.NewGuid().ToString("N"));
                    
                    // A null source is turned into an exception so that the catch below logs it
                    // and returns a failure response, and nothing is added to the table.
                    if (m_source == null)
                    {
                        string strError = string.Format("Could not get the PTZ Source from session");
                        throw new Exception(strError);
                    }

                    // Add the new source to the table
                    ((ISourceTable)this).AddSource(cmd.AccessTarget, m_source);

                    resp = new AccResp(cmd);
                }
                catch (Exception ex)
                {
                    LOG.ERROR(ex);
                    resp = new AccResp(cmd, false, string.Format("Error creating Ptz Source:{0}", ex.Message));
                }
            }

            return resp;
        }

        /// <summary>
        /// Returns the session that a connect registered under the key for this address and type. A
        /// missing controller is logged and rethrown as a plain Exception carrying the same
        /// message. Any other failure is logged and wrapped under a generic message. Callers catch
        /// every exception and turn it into a failure response.
        /// </summary>
        private IxravelSession GetIxravelSession(string remoteAddr, string sessionType)
        {
            IxravelSession session = null;
            try 
            {
                session = base.GetController(MakeSessionKey(remoteAddr, sessionType)) as IxravelSession;
                if (session == null)
                {
                    string strError = string.Format("No connection available");
                    LOG.ERROR(strError);
                    throw new InvalidOperationException(strError);
                }
            }
            catch (InvalidOperationException ex)
            {
                throw new Exception(ex.Message);
            }
            catch (Exception ex)
            {
                string strError = string.Format("Error while attempting to get or create a Ixravel session.");
                LOG.ERROR(strError, ex);
                throw new Exception(strError, ex);
            }

            return session;
        }

        private AccResp CreateSource(AccCmd cmd, NetNode remote, bool fExport)
        {
            IMediaSource m_source = null;

            ResPath accessRes = new ResPath(cmd.AccessTarget);

            // The host counts as hop 0. A five-hop target such as "/cam1/video/source/j2k/42" uses
            // the live session; the seven- and eight-hop record and export targets use the control
            // session.
            string sessionType = (accessRes.HopCount == 5) ? LIVE : CONTROL;

            // Lock the source table during this operation (GetSource(srcKey) ... AddSource(srcKey, source))
            lock (SyncRoot)
            {
                // Determine if the source already exists if it does immediate ok
                IMediaSource source = GetSource(cmd.AccessTarget);
                if (source != null)
                    return new AccResp(cmd);

                try
                {
                    IxravelSession session = GetIxravelSession(remote.Address.ToString(), sessionType);

                    // Determine the MediaDescription
                    MediaDescription medDesc = null;
                    // Hop 3 holds the codec and is matched without regard to case. Any other value
                    // leaves medDesc null.
                    switch (accessRes[3].ToLower())
                    {
                        case "adv601":
                            medDesc = new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_ADV601, MediaFamilyType.MFT_IXRAVEL, ProfileType.PFL_NONE);
                            break;
                        case "j2k":
                            medDesc = new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_JPEG2000, MediaFamilyType.MFT_IXRAVEL, ProfileType.PFL_NONE);
                            break;
                    }                   

                    // Determine which source type will be created based on the connection
                    if (sessionType == LIVE)
                    {
                        // Hop 4 is passed to the live session as the live id.
                        m_source = session.GetLiveSource(cmd.CommandTarget, medDesc, this, accessRes[4]);
                    }
                    else
                    {
                        // These defaults mean an open range whenever no end time is given.
                        DateTime startTime = DateTime.MinValue;
                        DateTime endTime = DateTime.MaxValue;
                        string strStartTime = accessRes[5];

                        // This return and the next one leave the lock and the try without adding
                        // anything to the table.
                        if (!GetDateTime(strStartTime, out startTime))
                        {
                            return new AccResp(cmd, false, "Invalid time specified, use YYYY:MM:DD:HH:mm:SS:FFF or DateTime ticks");
                        }
                        // With seven hops only hop 5 is read, as the start, and the end stays
                        // MaxValue. With eight hops, as in "/cam1/video/source/j2k/42/start/end",
                        // hop 6 becomes the end.
                        if (accessRes.HopCount > 7)
                        {
                            string strEndTime = accessRes[6];
                            if (!GetDateTime(strEndTime, out endTime))
                            {
                                return new AccResp(cmd, false, "Invalid time specified, use YYYY:MM:DD:HH:mm:SS:FFF or DateTime ticks");
                            }
                        }
                        if (fExport)
                        {
                            // An export is named by a fresh GUID and takes no media description,
                            // while a record source takes the codec description and the hop 4 id.
                            m_source = session.GetExportSource(cmd.CommandTarget, this, Guid.NewGuid().ToString("N"), startTime, endTime);
                        }
                        else
                        {
                            m_source = session.GetRecordSource(cmd.CommandTarget, medDesc, this, accessRes[4], startTime, endTime);
                        }
                    }                    
                }
                catch
                {
                    // Every exception from session lookup or source creation ends here, including
                    // a missing connection. The response gives only the target, not the exception
                    // message.
                    return new AccResp(cmd, false, string.Format("Failed to connect to stream: {0}", cmd.AccessTarget));
                }

                // Add the new source to the table
                ((ISourceTable)this).AddSource(cmd.AccessTarget, m_source);
            }
            return new AccResp(cmd, true);
        }     

        // As this is an incoming stream we don't have to worry about trying to start it
        [AccHandler("startstream", "/*/video/source/j2k/*/*/*/*")]
        [AccHandler("startstream", "/*/video/source/j2k/*")]
        [AccHandler("startstream", "/*/export/source/adv601/*/*/*/*")]
        [AccHandler("startstream", "/*/video/source/adv601/*/*/*")]
        [AccHandler("startstream", "/*/video/source/adv601/*/*/*/*")]
        [AccHandler("startstream", "/*/video/source/j2k/*/*/*")]
        [AccHandler("startstream", "/*/export/source/j2k/*/*/*/*")]        
        [AccHandler("startstream", "/*/video/source/adv601/*")]
        private AccResp HandleSourceStart(AccCmd cmd)
        {
            // Determine the appropriate control source            
            if (GetSourceRef(cmd.AccessTarget) == null)
            {
                // startstream creates nothing. It fails when no earlier start command has put the
                // source in the table, and otherwise succeeds unchanged.
                return new AccResp(cmd, false, string.Format("Cannot start source it does not exist: {0}", cmd.AccessTarget));
            }

            return new AccResp(cmd);       
        }     

        [AccHandler("connect", "/*/control/*")]
        [AccHandler("disconnect", "/*/control/*")]
        private AccResp ConnectionManagement(AccCmd cmd)
        {
            // Hop 0 of the target names the device, and both controller keys are derived from its
            // address.
            ResPath resAccess = new ResPath(cmd.AccessTarget);
            NetNode remote = new NetNode(resAccess[0]);
            string strCntrlToken = MakeSessionKey(remote.Address.ToString(), CONTROL);
            string strLiveToken = MakeSessionKey(remote.Address.ToString(), LIVE);

            // Attempt to keep this transaction as an all or nothing property
            bool fSuccess = false;

            ISessionControl contol;
            // Disconnect disposes each session that exists and ignores dispose errors, so the key
            // is always removed afterwards. A missing session is skipped, and the command always
            // succeeds.
            if (cmd.Name == "disconnect")
            {
                contol = GetController(strCntrlToken);
                if (contol != null)
                {
                    try { contol.Dispose(); }
                    catch { }
                    RemoveController(strCntrlToken);
                }

                contol = GetController(strLiveToken);
                if (contol != null)
                {
                    try
                    {
                        contol.Dispose();
                    }
                    catch { }
                    RemoveController(strLiveToken);
                }

                return new AccResp(cmd);
            }

            IxravelSession session = null;
            IxravelSession session2 = null;

            try
            {
                // The control session connects first, then the live session. A failed Connect on
                // either returns a failure with fSuccess still false. If Connect throws, the
                // exception propagates after the finally block runs.
                session = new IxravelSession(IxravelSessionType.CONTROL, remote, strCntrlToken);
                if (!session.Connect())
                {
                    return new AccResp(cmd, false, "Failed to connect to source!");
                }

                session2 = new IxravelSession(IxravelSessionType.LIVE, remote, strLiveToken);
                if (!session2.Connect())
                {
                    return new AccResp(cmd, false, "Failed to connect to source!");
                }
                
                fSuccess = true;
                return new AccResp(cmd);
            }
            finally
            {
                // Both sessions are registered only when both connected, which keeps connect
                // all-or-nothing. Otherwise every session that was created is disposed, so a
                // failed live connect also closes the control session that had connected.
                if (fSuccess)
                {                    
                    base.AddController(session.ControlName, session);
                    base.AddController(session2.ControlName, session2);
                }
                else
                {
                    if (session != null)
                    {
                        try { session.Dispose(); }
                        catch { }
                    }
                    if (session2 != null)
                    {
                        try { session2.Dispose(); }
                        catch { }
                    }
                }
            }
        }

        // Used to start the live source that was connect
        // For connect for a live sesion the command should be live/(source to use)
        // while the target pathname should be the live ID of the source
        [AccHandler("start", "/*/video/source/adv601/*")]
        [AccHandler("stop", "/*/video/source/j2k/*")]
        [AccHandler("stop", "/*/video/source/adv601/*")]
        [AccHandler("start", "/*/video/source/j2k/*")]
        private AccResp HandleLiveSource(AccCmd cmd)
        {
            // Stop is acknowledged without touching the session or removing the source from the
            // table.
            if (cmd.Name == "stop")
            {
                return new AccResp(cmd);
            }
            
            ResPath accessRes = new ResPath(cmd.AccessTarget);

            // Five hops are the minimum, for example "/cam1/video/source/adv601/7". CreateSource
            // then picks the live session because the count is exactly five.
            if (accessRes.HopCount < 5)
            {                
                return new AccResp(cmd, false, "Invalid target string specified!");
            }

            NetNode remote = new NetNode(accessRes[0]);

            return CreateSource(cmd, remote, false);
        }

        [AccHandler("start", "/*/video/source/j2k/*/*/*/*")]
        [AccHandler("stop", "/*/video/source/j2k/*/*/*/*")]
        [AccHandler("stop", "/*/video/source/adv601/*/*/*")]
        [AccHandler("start", "/*/video/source/adv601/*/*/*/*")]
        [AccHandler("stop", "/*/video/source/adv601/*/*/*/*")]
        [AccHandler("start", "/*/video/source/j2k/*/*/*")]
        [AccHandler("stop", "/*/video/source/j2k/*/*/*")]
        [AccHandler("start", "/*/video/source/adv601/*/*/*")]
        private AccResp HandleRecordSource(AccCmd cmd)
        {
            if (cmd.Name == "stop")
            {
                return new AccResp(cmd);
            }

            ResPath accessRes = new ResPath(cmd.AccessTarget);

            // Seven hops are needed because CreateSource reads the start time from hop 5.
            if (accessRes.HopCount < 7)
            {
                return new AccResp(cmd, false, "Invalid target string specified!");
            }
            
            NetNode remote = new NetNode(accessRes[0]);            

            return CreateSource(cmd, remote, false);
        }

        [AccHandler("start", "/*/export/source/adv601/*/*/*/*")]
        [AccHandler("stop", "/*/export/source/adv601/*/*/*/*")]
        [AccHandler("stop", "/*/export/source/j2k/*/*/*/*")]
        [AccHandler("start", "/*/export/source/j2k/*/*/*/*")]
        private AccResp HandleExportSource(AccCmd cmd)
        {
            if (cmd.Name == "stop")
            {
                return new AccResp(cmd);
            }

            ResPath accessRes = new ResPath(cmd.AccessTarget);

            // Export targets always have eight hops, so CreateSource reads both a start and an end
            // time.
            if (accessRes.HopCount < 8)
            {
                return new AccResp(cmd, false, "Invalid target string specified!");
            }

            NetNode remote = new NetNode(accessRes[0]);            

            return CreateSource(cmd, remote, true);
        }

        /// <summary>
        /// Starts the PTZ sink and source for control
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        [AccHandler("stop", "/*/ptzProxy/sink/*")]
        [AccHandler("start", "/*/ptzProxy/source/*")]
        [AccHandler("start", "/*/ptzProxy/sink/*")]
        [AccHandler("stop", "/*/ptzProxy/source/*")]
        private AccResp OnStartPtzProxy(AccCmd cmd)
        {
            if (cmd.Name == "stop")
            {
                return new AccResp(cmd);
            }

            ResPath accessRes = new ResPath(cmd.AccessTarget);

            // Four hops are needed, as in "/cam1/ptzProxy/source/3". Hop 0 gives the device.
            if (accessRes.HopCount < 4)
            {
                return new AccResp(cmd, false, "Invalid target string specified!");
            }

            NetNode remote = new NetNode(accessRes[0]);
            // Goes through the control session. fExport is false because PTZ proxies have no time
            // range.
            AccResp resp = CreatePtzSource(cmd, remote, false);
            
            return resp;
        }

        [AccHandler("start", "/*/ptz/source/*")]
        [AccHandler("start", "/*/ptz/sink/*")]
        [AccHandler("stop", "/*/ptz/sink/*")]
        [AccHandler("stop", "/*/ptz/source/*")]
        // Starts a source/sink ptz object to drive the ptz control
        private AccResp OnStartPTZ(AccCmd cmd)
        {
            ResPath accessRes = new ResPath(cmd.AccessTarget);
            NetNode remote = new NetNode(accessRes[0]);

            lock (SyncRoot)
            {
                // cmd.AccessTarget is a resPath, therefore the server will be first element
                string strType = accessRes[2]; //2is the ptzsource/sink of the command it will be... ptz/vsource/controller
                // Hop 2 is "source" or "sink". If the requested side is already registered, the
                // command succeeds without creating another control.
                if ((strType == "source") && ContainsSource(cmd.AccessTarget))
                {
                    return new AccResp(cmd);
                }

                if ((strType == "sink") && ContainsSink(cmd.AccessTarget))
                {
                    return new AccResp(cmd);
                }

                int nVIDIndex = 3; // 3 is the video ource index in the command target address
                // Hop 3 must be an integer. A non-numeric value makes Convert.ToInt32 throw
                // FormatException, which nothing in this handler catches.
                int nVID = Convert.ToInt32(accessRes[nVIDIndex]);

                // One PTZ control provides both sides. Their names come from replacing strType in
                // the target, for example "/cam1/ptz/sink/3" yields "/cam1/ptz/source/3" for the
                // source and keeps "/cam1/ptz/sink/3" for the sink. Replace changes every
                // occurrence of strType in the string.
                IxravelPtzControl source = new IxravelPtzControl(cmd.CommandTarget.Replace(strType, "source"), cmd.CommandTarget.Replace(strType, "sink"), remote, null, nVID);

                // These are the base table methods called directly, so the names are not mapped
                // through GetLocalName as the ISourceTable methods below do.
                AddSource(cmd.AccessTarget.Replace(strType, "source"), source.Source);
                AddSink(cmd.AccessTarget.Replace(strType, "sink"), source.Sink);
            }

            return new AccResp(cmd, true, "PTZ command sucessful.");
        }

        // There are 2 seperate namespaces which we must handle here, access target is composed of
        // the SourceName when a source is being controlled and SinkName when a sink is being controlled.
        // This is because the access layer names the sink and source names differently and we need
        // to be able to handle incoming sources from different sources who are using identical IDs
        #region ISourceTable Members

        IMediaSource ISourceTable.GetSource(string name)
        {
            // Each named interface call maps the name with GetLocalName before using the base
            // table. This lets sources from different devices that share an id be stored apart.
            return GetSource(GetLocalName(name));
        }

        System.Collections.ICollection ISourceTable.GetSources()
        {
            // Returns the base collection with no name mapping.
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
