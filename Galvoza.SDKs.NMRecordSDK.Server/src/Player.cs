/*
 * Manages playback over stored recordings. Single playback sources are kept in one table keyed by
 * play id. Multi-sessions, which group several such sources under one container, are kept in a
 * second table. The public INmrPlayer calls route through the IPlayerInternal members via m_iThis.
 * A typical path: CreateSessionEx makes an id, CreateNamedSession builds the source through
 * CreatePlaybackSource, optionally attaches a sink started through Router and starts it, then
 * returns the session info. SyncRoot guards both tables, but it is only held around lookups and
 * edits, so source creation and disposal happen outside it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Galvoza.Core.Access;
using Galvoza.Core.Data;
using Galvoza.Core.Media;
using Galvoza.Core.Utilities;
using Galvoza.Core.Logging;
using Galvoza.NetMedEx.Utility;
using Galvoza.Shared;
using Galvoza.Shared.Data;

namespace Galvoza.SDKs.NMRecordSDK
{
    internal sealed class Player : ComponentBase, IPlayerInternal, INmrPlayer, IDisposable
    {
        /// <summary>
        /// Explicit interface members can't be called on plain this, so this field lets the class
        /// call its own IPlayerInternal and INmrPlayer members.
        /// </summary>
        private IPlayerInternal m_iThis;

        /// <summary>
        /// Play id to PlaySession. The child sources of every multi-session also live here under
        /// their generated ids, so counts and session lists include them.
        /// </summary>
        private Hashtable m_plays = new Hashtable();
        /// <summary>
        /// Multi-session play id to the MultiSession container that groups its child sources.
        /// </summary>
        private Hashtable m_multiplays = new Hashtable();

        private IRecDbInternal m_db;

        /// <summary>
        /// Only read by GetMaxSessionCount.
        /// </summary>
        private readonly int m_maxSessions = 0;

        public Player(IPropertyTable props, string location, IRecDbInternal db, int maxSessions, SafeLock syncRoot): base(props, syncRoot, location)
		{
            m_iThis = this;

            // Every recording lookup in CreatePlaybackSource goes through m_db, so a null one is
            // refused here.
            if (db == null)
            {
                throw new ArgumentNullException();
            }

            m_db = db;

            m_maxSessions = maxSessions;

            // Makes sure playMaxSinks has a value, with 64 as the default used here, because
            // CreatePlaybackSource casts Props["playMaxSinks"] to int for each new session.
            Props.GetOrSet("playMaxSinks", 64);

        }

        /// <summary>
        /// The sink is fetched before the try block. If GetSink throws, the exception leaves
        /// directly and no stop command is sent for that target.
        /// </summary>
        private NmrPlaySet CreateNamedSession(string recid, string playid, bool startSource,
            string sinkTarget, Galvoza.Core.Data.NamedValue[] sinkParams, Galvoza.Core.Data.NamedValue[] playProps)
        {
            LOG.INFO_SDK("Creating PLAYBACK {0} for RECORDING {1}", playid, recid);

            IMediaSink sink = null;
            if (sinkTarget != null)
            {
                LOG.INFO_SDK("Looking for destination sink: {0}", sinkTarget);
                sink = GetSink(sinkTarget, sinkParams);
            }

            // The session key defaults to playid, but the first "sessionName" entry in playProps
            // replaces it. For example, playProps with sessionName "ward3" stores the source under
            // "ward3", and the final info lookup uses "ward3".
            string sessionName = playid;

            try
            {
                LOG.INFO_SDK("Creating playback source");

                for (int i = 0; playProps != null && i < playProps.Length; i++)
                {
                    if (playProps[i].Name == "sessionName")
                    {
                        sessionName = playProps[i].ValueString;
                        break;
                    }
                }

                // If a source with this name already exists, CreatePlaybackSource hands back that
                // existing one instead of making a new source.
                IMediaSource source
                    = m_iThis.CreatePlaybackSource(recid, sessionName, playProps);

                try
                {
                    if (sink != null)
                    {
                        source.AttachMediaSink(sink);
                    }

                    if (startSource && source.SourceControl != null)
                    {
                        LOG.INFO_SDK("Starting the source");
                        source.SourceControl.Start();
                    }
                }
                catch (Exception x)
                {
                    // Removes and disposes the just-created source before rethrowing, so a failed
                    // attach or start leaves no entry in the play table.
                    LOG.ERROR_SDK("Failed to attach sink: {0}", x.Message);
                    m_iThis.StopPlaybackSource(sessionName);
                    throw;
                }
            }
            catch (Exception ex)
            {
                LOG.ERROR_SDK("Failed to create PLAYBACK session: {0}", ex.Message);
                LOG.ERROR("Failed to create playback session", ex);
                // *Must* delete sink, we don't know about this target
                try
                {
            	    // The stop is sent without the original sink parameters. Any failure here is
            	    // only logged, so the caller still sees the original exception.
            	    this.StopSink(sinkTarget,null);
                }
                catch(Exception e)
                {
                    LOG.WARN("Failed to stop the sink",e);
                }

                throw;
            }

            // Looked up by sessionName rather than playid, so an overridden name still finds its
            // session.
            return m_iThis.GetSessionInfo(sessionName);
        }

        /// <summary>
        /// Builds a "stop" command with each given parameter copied in. It throws with the router's
        /// message when the command fails.
        /// </summary>
        private void StopSink(string target,Galvoza.Core.Data.NamedValue[] props)
        {
            AccCmd cmd = new AccCmd("stop", target);

            if (props != null)
            {
                foreach (NamedValue param in props)
                {
                    cmd.AddParam(param.Name, param.Value);
                }
            }

            AccResp resp = Router.SendCommand(cmd);

            if (!resp.Success)
            {
                throw new Exception(resp.Message);
            }
        }

        /// <summary>
        /// Two steps are needed: the "start" command must succeed, and then the router must hold a
        /// sink under the same target name. A failure at either step throws.
        /// </summary>
        private IMediaSink GetSink(string target, Galvoza.Core.Data.NamedValue[] props)
        {
            AccCmd cmd = new AccCmd("start", target);

            if (props != null)
            {
                foreach (Galvoza.Core.Data.NamedValue param in props)
                {
                    cmd.AddParam(param.Name, param.Value);
                }
            }

            AccResp resp = Router.SendCommand(cmd);

            if (!resp.Success)
            {
                throw new Exception(resp.Message);
            }

            IMediaSink sink = Router.GetMediaSink(target);
            if (sink == null)
            {
                throw new Exception("Media sink not found");
            }

            return sink;
        }

        #region  IPlayerInternal members
        /// <summary>
        /// Each disposal failure is logged and skipped so the rest still get disposed.
        /// Multi-session children sit in m_plays, so they are disposed in the first loop, before
        /// their containers.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (IPlayback s in m_plays.Values)
                {
                    try
                    {
                        s.Dispose();
                    }
                    catch (Exception e)
                    {
                        LOG.WARN("Failed to dipose of playback", e);
                    }
                }
                m_plays.Clear();
                m_plays = null;

                foreach (IDisposable ms in m_multiplays.Values)
                {
                    try
                    {
                        ms.Dispose();
                    }
                    catch (Exception e)
                    {
                        LOG.WARN("Failed to dipose of playback", e);
                    }
                }
                m_multiplays.Clear();
                m_multiplays = null;
            }
        }

        /// <summary>
        /// Decodes the resource path with zero-based hops. With 3 hops a/b/X, the play id is "X"
        /// and isMulti is set. If X isn't a single session, m_multiplays["X"] is tried and its "*"
        /// source returned. With 5 hops a/b/M/S/..., m_plays["S"] is tried first, then
        /// m_multiplays["M"].GetSource("S"). Null means neither table matched.
        /// </summary>
        IMediaSource IPlayerInternal.GetPlayback(ResPath resPath)
        {
            string playId = null;
            bool isMulti = false;

            if (resPath.HopCount < 4)
            {
                playId = resPath[resPath.HopCount - 1];
                isMulti = true;
            }
            else
            {
                playId = resPath[3];
            }

            object oPlay = null;
            using (SyncRoot.Enter())
            {
                oPlay = m_plays[playId];
            }

            if (oPlay == null)
            {
                // try multi-playback source
                playId = resPath[2];
                using (SyncRoot.Enter())
                {
                    oPlay = m_multiplays[playId];
                }
                if(oPlay != null)
                {
                    return (oPlay as IMediaContainer).GetSource(isMulti? "*" : resPath[3]);
                }
            }
            else
            {
                return (IMediaSource)oPlay;
            }

            return null;
        }

        IMediaContainer IPlayerInternal.CreateMultiSession(StreamParams[] srcParams, string playid)
        {
            using (SyncRoot.Enter())
            {
                CheckDisposed();

                if (this.m_plays.Contains(playid))
                {
                    return this.m_plays[playid] as IMediaContainer;
                }

                // Empty or null input is refused under the lock, before any child source is
                // created.
                if (srcParams == null ||
                    srcParams.Length == 0)
                {
                    throw new ArgumentException("No recordings specified", "StreamParams");
                }
            }

            ArrayList sourceList = new ArrayList();
            ArrayList createdIds = new ArrayList();

            try
            {
            for (int i = 0; i < srcParams.Length; i++)
            {
                // Each child gets a fresh 32-hex-digit id. It is recorded in createdIds so the
                // catch block can delete every child already made if a later one fails.
                string srcPlayId = Guid.NewGuid().ToString("N");
                IMediaSource playbacksource = ((IPlayerInternal)this).CreatePlaybackSource(srcParams[i].MediaTarget,
                                                       srcPlayId,
                                                       srcParams[i].Params);
                createdIds.Add(srcPlayId);
                // Pairs the caller's StreamID with its source so the container can address each
                // child by stream id.
                KeyValuePair<string, IMediaSource> oPair = new KeyValuePair<string, IMediaSource>(srcParams[i].StreamID, playbacksource);
                sourceList.Add(oPair);
            }

            if (sourceList.Count == 0)
            {
                throw new ArgumentException("No recordings specified");
            }

            IMediaContainer mserv =
                new MultiSession((KeyValuePair<string, 
                    IMediaSource>[])sourceList.ToArray(typeof(KeyValuePair<string, IMediaSource>)),
                    playid);
            sourceList.Clear();
            sourceList = null;
            
            {
                using (SyncRoot.Enter())
                {
                    // Hashtable.Add throws if playid is already in m_multiplays. The catch below
                    // then deletes all the children just created.
                    m_multiplays.Add(playid, mserv);

                    return mserv;
                }
            }
            }
            catch
            {
                // Rollback: each child was registered in m_plays by CreatePlaybackSource, so
                // DeleteSession finds and disposes it there.
                foreach (string createdId in createdIds)
                {
                    ((INmrPlayer)this).DeleteSession(createdId);
                }
                throw;
            }
        }

        IMediaSource IPlayerInternal.CreatePlaybackSource(string recid, string playid, NamedValue[] props)
        {
            using (SyncRoot.Enter())
            {
                CheckDisposed();
                if (m_plays.Contains(playid))
                {
                    return m_plays[playid] as IMediaSource;
                }
            }

            // The recording must exist as a primary-key row in the set the database returns;
            // otherwise no source is made.
            NmrRecSet rs = m_db.GetSessionInfo(recid);
            NmrRecSet.RecsRow row = (NmrRecSet.RecsRow)rs.Recs.Rows.Find(recid);
            if (row == null)
            {
                throw new ArgumentException("No such recording");
            }

            // ok...try and create the media target based on the recid
            PlaySession sess = new PlaySession(row.Location,
                "1",  // always default to playing the first stream
                playid, recid, props, (int)Props["playMaxSinks"]);
     
            // The lock was released after the first check. If another caller added the same playid
            // meanwhile, Hashtable.Add throws here.
            using (SyncRoot.Enter())
            {
                m_plays.Add(playid, sess);
            }
            
            return sess;
        }

        /// <summary>
        /// DeleteSession handles both single and multi ids, so this works for either kind.
        /// </summary>
        void IPlayerInternal.StopPlaybackSource(string playid)
        {
            m_iThis.DeleteSession(playid);
        }
        #endregion


        #region INmrPlayer Members

        int INmrPlayer.GetMaxSessionCount()
        {
            return m_maxSessions;
        }

        NmrPlaySet INmrPlayer.CreateSession(string recid)
        {
            return m_iThis.CreateSessionEx(recid, false, null, null, null);
        }

        void INmrPlayer.GetAggregateStats(out double nDiskReadThroughput, out double nDiskWriteThroughput, out double nNetInputBitrate, out double nNetOutputBitrate)
        {
            // Aggregate figures come from the global stats handler: disk read and network input
            // bitrates by context type, plus the global write throughput and send bitrate.
            nDiskReadThroughput = MediaStatsHandler.StatHandler.GlobalInputBitRate(STAT_CONTEXT_TYPE.STAT_CONTEXT_DISK);
            nDiskWriteThroughput = MediaStatsHandler.StatHandler.GlobalWriteThroughput;
            nNetInputBitrate = MediaStatsHandler.StatHandler.GlobalInputBitRate(STAT_CONTEXT_TYPE.STAT_CONTEXT_NETWORK);
            nNetOutputBitrate = MediaStatsHandler.StatHandler.GlobalSendBitRate;
        }

        void INmrPlayer.GetSessionStats(string id, out ReadStatistics readStats, out NetSendStatistics[] aSendStats)
        {
            IPlayback p = null;

            using (SyncRoot.Enter())
            {
                // Only single sessions are looked up, so a multi-session id ends in the
                // ArgumentException below.
                p = m_plays[id] as IPlayback;
            }

            if (p == null)
            {
                throw new ArgumentException("No such playback session id or multi-session ID specified");
            }

            readStats = new ReadStatistics();

            IStatHandler statHandler = MediaStatsHandler.GetStatHandler(p.StatHandlers, STAT_HANDLER_TYPE.STAT_HANDLER_INPUT);

            if (statHandler != null)
            {
                InputStats pStats = (InputStats)statHandler;

                readStats.nPackets = (ulong)pStats.ReadPackets;
                readStats.nBytes = (ulong)pStats.ReadBytes;
                readStats.nBlocks = (ulong)pStats.ReadBlocks;
                // Converts bits to bytes per second; for example, 8,000,000 becomes 1,000,000.
                readStats.nReadThroughput = pStats.InputBitRate / 8;
                readStats.nAvgBlockTime = pStats.AvgBlockTime;
            }

            if (p.Sinks != null && p.Sinks.Count > 0)
            {
                // The array has one slot per sink. Entries are packed in order, and sinks without
                // an output handler leave trailing nulls. Three sinks with the middle one lacking
                // a handler give [first, third, null].
                aSendStats = new NetSendStatistics[p.Sinks.Count];
            }
	        else
	        {
		        aSendStats = new NetSendStatistics[0];
	        }

            int count = 0;
            foreach (IMediaSink g in p.Sinks)
            {
                statHandler = MediaStatsHandler.GetStatHandler(g.StatHandlers, STAT_HANDLER_TYPE.STAT_HANDLER_OUTPUT);
                if (statHandler != null)
                {
                    OutputStats osp = (OutputStats)statHandler;
                    aSendStats[count] = new NetSendStatistics();
                    aSendStats[count].nAvgBlockSendTime = osp.AverageSendTime;
                    aSendStats[count].nSendBitrate = osp.SendBitrate;
                    aSendStats[count].nBlocks = (ulong)osp.SendBlocks;
                    aSendStats[count].nBytes = osp.SendBytes;
                    aSendStats[count].nPackets = (ulong)osp.SendPackets;
                    count++;
                }
            }
        }

        /// <summary>
        /// The play id is random unless playProps supplies "sessionName". The returned value is the
        /// container's SourceName prefixed with "/recorder", not the bare id.
        /// </summary>
        string INmrPlayer.CreateMultiSession(StreamParams[] aStreamParams, bool fStart, NamedValue[] playProps)
        {
            // set a random input name to be in the record data
            string playid = Guid.NewGuid().ToString("N");

            for (int i = 0; playProps != null && i < playProps.Length; i++)
            {
                if (playProps[i].Name == "sessionName")
                {
                    playid = playProps[i].ValueString;
                    break;
                }
            }

            LOG.INFO_SDK("Creating MULTI-PLAYBACK {0} for RECORDINGS ", playid);

            for( int i=0;i<aStreamParams.Length;i++)
            {
                LOG.INFO_SDK("RecID {0} ", aStreamParams[i].MediaTarget);
            }

            IMediaContainer source = null;
            try
            {
                LOG.INFO_SDK("Creating multi-playback source");
                source = m_iThis.CreateMultiSession(aStreamParams, playid);

                try
                {
                    if (fStart && source.SourceControl != null)
                    {
                        LOG.INFO_SDK("Starting the multi-source");
                        source.SourceControl.Start();
                    }
                }
                catch (Exception x)
                {
                    LOG.ERROR_SDK("Failed to start multi source: {0}", x.Message);
                    // DeleteSession finds the id in m_multiplays, deletes each child session, then
                    // disposes the container.
                    m_iThis.StopPlaybackSource(playid);
                    throw;
                }
            }
            catch (Exception ex)
            {
                LOG.ERROR_SDK("Failed to create MULTI-PLAYBACK session: {0}", ex.Message);
                throw;
            }

            string sessionPathFromServerRoot = "/recorder" +source.SourceName;
            return sessionPathFromServerRoot;
        }

        NmrPlaySet INmrPlayer.CreateSessionEx(string recid, bool startSource,
            string sinkTarget, Galvoza.Core.Data.NamedValue[] sinkParams, Galvoza.Core.Data.NamedValue[] playProps)
        {
            // A new random id per call, although a "sessionName" in playProps takes precedence
            // inside CreateNamedSession.
            string playid = Guid.NewGuid().ToString("N");
            return this.CreateNamedSession(recid, playid, startSource, sinkTarget, sinkParams, playProps);
        }

        int INmrPlayer.GetCurrentSessionCount()
        {
            int sessionCount;
            using (SyncRoot.Enter())
            {
                CheckDisposed();
                // Counts single-session entries, including multi-session children; multi-session
                // containers themselves are not counted.
                sessionCount = m_plays.Count;
            }
            return sessionCount;
        }


        NmrPlaySet INmrPlayer.GetSessionInfo(string playid)
        {
            IPlayback p = null;
            using (SyncRoot.Enter())
            {
                p = m_plays[playid] as IPlayback;
            }
            if (p == null)
            {
                throw new ArgumentException("No such playback session id or multi-session ID specified");
            }

            NmrPlaySet ps = new NmrPlaySet();
            // The playback writes its own rows into the fresh set.
            p.AddInfo(ps);

            return ps;
        }


        void INmrPlayer.DeleteSession(string playid)
        {
            LOG.INFO_SDK("Deleting PLAYBACK session {0}", playid);

            // A null id is logged and ignored rather than treated as an error.
            if(playid == null)
            {
                return;
            }

            IMediaContainer mediaContainer = null;
            using (SyncRoot.Enter())
            {
                // Multi-sessions are checked first. The container is removed under the lock, and
                // its children are deleted afterwards outside it.
                if (m_multiplays.Contains(playid))
                {
                    mediaContainer = (IMediaContainer)m_multiplays[playid];
                    LOG.INFO_SDK("Removing MULTI-PLAYBACK session {0} from play list", playid);
                    m_multiplays.Remove(playid);
                }
            }

            if (mediaContainer != null)
            {
                try
                {
                    ICollection channels = mediaContainer.Sources;
                    foreach (MediaChannel channel in channels)
                    {
                        // Each child is deleted by its PlayID through the single-session branch of
                        // this method. Errors per child are swallowed so the remaining children
                        // and the container are still handled.
                        IPlayback playback = channel.SinkSource as IPlayback;
                        try
                        {
                            ((INmrPlayer)this).DeleteSession(playback.PlayID);
                        }
                        catch
                        {
                        }
                    }
                }
                catch (Exception)
                {

                }
                try
                {
                    mediaContainer.Dispose();
                }
                catch
                {

                }
            }
            else
            {
                // Single-session path: removal happens under the lock, and disposal happens after
                // it is released. An unknown id only logs a warning.
                IDisposable sess = null;
                using (SyncRoot.Enter())
                {
                    sess = m_plays[playid] as IDisposable;
                    if (sess == null)
                    {
                        LOG.WARN_SDK("No such playback session {0}", playid);
                        return;
                    }

                    LOG.INFO_SDK("Removing PLAYBACK session from play list");
                    m_plays.Remove(playid);
                }

                try
                {
                    // Dispose failures are swallowed because the session is already off the play
                    // list.
                    sess.Dispose();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// A null record id is what GetSessionsByRec treats as "every session".
        /// </summary>
        NmrPlaySet INmrPlayer.GetSessions()
        {
            // pass null out as no record id means all
            return m_iThis.GetSessionsByRec(null);
        }

        NmrPlaySet INmrPlayer.GetSessionsByRec(string recid)
        {
            ArrayList pl = null;
            NmrPlaySet list = new NmrPlaySet();
            // The values are copied into a list under the lock. AddInfo then runs on each session
            // after the lock is released.
            using (SyncRoot.Enter())
            {
                CheckDisposed();
                // Copy the sessions - need to fill them to avoid a deadlock
                // n.b. we don't create a copy of them.
                pl = new ArrayList(m_plays.Values);
            }

            if (pl != null)
            {
                for (int i = 0; i < pl.Count; i++)
                {
                    IPlayback p = (IPlayback)pl[i];

                    // A null recid matches every session; otherwise the session's RecID must equal
                    // it exactly.
                    if (recid == null ||
                        recid == p.RecID)
                    {
                        p.AddInfo(list);
                    }
                }
            }

            return list;
        }

        void INmrPlayer.AddMetaData(string playid, string metaData, bool persistent)
        {
            LOG.INFO_SDK("Adding meta data {0} to PLAYBACK {1}: persistent={2}", metaData, playid, persistent);

            IPlayback p = null;

            using (SyncRoot.Enter())
            {
                // Only single sessions are accepted; an id missing from m_plays throws.
                p = (IPlayback)m_plays[playid];
                if (p == null)
                {
                    throw new ArgumentException("No such playback session or a  multi-session ID specified");
                }
            }

            // Add the meta to the current play list
            NmrMetaFlags fl = NmrMetaFlags.PERSIST;
            if (persistent)
            {
                fl |= NmrMetaFlags.PERSIST;
            }

            // Metadata is stored against the recording behind the playback, not against the
            // playback session itself.
            m_db.AddMetaData(p.RecID, metaData, fl);
        }

        #endregion
    }
}
