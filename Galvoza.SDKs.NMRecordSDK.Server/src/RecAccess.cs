/*
 * Exposes the recorder's command and event access point as a single process-wide instance, plus
 * helpers for typed parameter names and a shared cache of opened media files. RecAccess is
 * installed once with SetGlobal and removed with DisposeGlobal. While it is installed, the static
 * Fire* helpers build AccEvent objects with "<access>/<media>/sink|source/..." names and push them
 * through its router; with no instance they do nothing. Start and stop commands on source paths
 * are answered by looking the playback up through the player. MedFileMgr keeps one
 * reference-counted RecFileRef per path, so a container is shared between users and closed only
 * when its last reference is released.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using Galvoza.Core.Access;
using Galvoza.Core.Data;
using Galvoza.Core.Media;
using Galvoza.Core.Media.Recording;
using Galvoza.Core.Utilities;
using Galvoza.Core.Logging;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.SDKs.NMRecordSDK
{
    /// <summary>
    /// Defines the access point for recoring operations
    /// </summary>
    internal sealed class RecAccess : BasicAccessLayer
    {
        /// <summary>
        /// Set only by SetGlobal and cleared by DisposeGlobal; every static helper treats null as
        /// "no access point" rather than failing.
        /// </summary>
        private static RecAccess sm_instance;

        /// <summary>
        /// Install the process-wide instance, which may be set only once; DisposeGlobal must clear
        /// the current one before another can be installed. The null check sits inside the lock, so
        /// a failed call leaves the existing state untouched.
        /// </summary>
        internal static void SetGlobal(RecAccess instance)
        {
            lock (typeof(RecAccess))
            {
                if (instance == null)
                    throw new ArgumentNullException();
                else if (sm_instance != null)
                    throw new InvalidOperationException("Global instance has already been set");

                sm_instance = instance;
            }
        }

        /// <summary>
        /// Dispose and clear the global instance under the same lock as SetGlobal; a no-op when
        /// none is set, so repeated calls are harmless.
        /// </summary>
        internal static void DisposeGlobal()
        {
            lock (typeof(RecAccess))
            {
                if (sm_instance != null)
                {
                    sm_instance.Dispose();
                    sm_instance = null;
                }
            }
        }

        /// <summary>
        /// Read without the lock, so callers may get null before SetGlobal or after DisposeGlobal
        /// and must check for it.
        /// </summary>
        internal static RecAccess GetGlobal()
        {
            return sm_instance;
        }

        /// <summary>
        /// Raise an event whose source is the access point's own name. Each entry of props becomes
        /// a parameter in array order, and a null props adds none. Router failures are logged as
        /// warnings and never reach the caller.
        /// </summary>
        internal static void FireEvent(string name, NamedValue[] props)
        {
            RecAccess entry = GetGlobal();
            if (entry == null)
                return;

            AccEvent evt = new AccEvent(name, entry.AccName);
            if (props != null)
            {
                for (int i = 0; i < props.Length; i++)
                    evt.AddParam(props[i].Name, props[i].Value);
            }

            try
            {
                entry.Router.SendEvent(evt, entry);
            }
            catch (Exception ex)
            {
                LOG.WARN("Failed to send event", ex);
            }
        }

        /// <summary>
        /// Same as FireEvent, but the event source is the caller-supplied name, used as given.
        /// </summary>
        internal static void FirePlayEvent(string name, string strSourceName, NamedValue[] props)
        {
            RecAccess entry = GetGlobal();
            if (entry == null)
                return;

            AccEvent evt = new AccEvent(name, strSourceName);
            if (props != null)
            {
                for (int i = 0; i < props.Length; i++)
                    evt.AddParam(props[i].Name, props[i].Value);
            }

            try
            {
                entry.Router.SendEvent(evt, entry);
            }
            catch (Exception ex)
            {
                LOG.WARN("Failed to send event", ex);
            }
        }

        /// <summary>
        /// Same as FirePlayEvent, with the caller-supplied sink name as the event source.
        /// </summary>
        internal static void FireRecEvent(string name, string sinkName, NamedValue[] props)
        {
            RecAccess entry = GetGlobal();
            if (entry == null)
                return;

            AccEvent evt = new AccEvent(name, sinkName);
            if (props != null)
            {
                for (int i = 0; i < props.Length; i++)
                    evt.AddParam(props[i].Name, props[i].Value);
            }

            try
            {
                entry.Router.SendEvent(evt, entry);
            }
            catch (Exception ex)
            {
                LOG.WARN("Failed to send event", ex);
            }
        }

        internal static void FirePlayEvent(string name, string recid, string playid, string strMediatype, NamedValue[] props)
        {
            RecAccess entry = GetGlobal();
            if (entry == null)
                return;

            // The path is built exactly as in GetSourceName; for example, with AccName
            // "/recorder", recid "r1", playid "p2" and media type "video", the result is
            // "/recorder/video/source/r1/p2".
            string sourceName = entry.AccName + "/" + strMediatype + "/source/" + recid + "/" + playid;
            AccEvent evt = new AccEvent(name, sourceName);
            if (props != null)
            {
                for (int i = 0; i < props.Length; i++)
                    evt.AddParam(props[i].Name, props[i].Value);
            }

            try
            {
                entry.Router.SendEvent(evt, entry);
            }
            catch (Exception ex)
            {
                LOG.WARN("Failed to send event", ex);
            }
        }

        /// <summary>
        /// Raise an event for a recording sink, naming it as GetSinkName does, unless no global
        /// instance exists, in which case nothing is sent.
        /// </summary>
        internal static void FireRecEvent(string name, string recid, string strMediaType, NamedValue[] props)
        {
            RecAccess entry = GetGlobal();
            if (entry == null)
                return;

            // For example, AccName "/recorder", media type "audio" and recid "r1" give
            // "/recorder/audio/sink/r1".
            string sinkName = entry.AccName + "/" + strMediaType + "/sink/" + recid;
            AccEvent evt = new AccEvent(name, sinkName);
            if (props != null)
            {
                for (int i = 0; i < props.Length; i++)
                    evt.AddParam(props[i].Name, props[i].Value);
            }

            try
            {
                entry.Router.SendEvent(evt, entry);
            }
            catch (Exception ex)
            {
                LOG.WARN("Failed to send event", ex);
            }
        }

        /// <summary>
        /// Unlike the GetSourceName overloads, which return null without a global instance, this
        /// one falls back to the bare recid.
        /// </summary>
        internal static string GetSinkName(string recid, string strMediaType)
        {
            if (sm_instance == null)
                return recid;
            return sm_instance.AccName + "/" + strMediaType + "/sink/" + recid;
        }

        internal static string GetSourceName(string recid, string playid, string strMediaType)
        {
            if (sm_instance == null)
                return null;
            return sm_instance.AccName + "/" + strMediaType + "/source/" + recid + "/" + playid;
        }

        /// <summary>
        /// strName is appended unchanged, so it may already carry "recid/playid" or any deeper
        /// suffix.
        /// </summary>
        internal static string GetSourceName(string strName, string strMediaType)
        {
            if (sm_instance == null)
                return null;
            return sm_instance.AccName + "/" + strMediaType + "/source/" + strName;
        }

        private IPlayerInternal m_player;
        private IRecorderInternal m_recorder;

        /// <summary>
        /// Registers under "/recorder" with the shared lock, and both player and recorder are
        /// required. The command handlers below reach media only through these two objects.
        /// </summary>
        public RecAccess(IPlayerInternal player, IRecorderInternal recorder, SafeLock lockObj)
            : base(lockObj, "/recorder")
        {
            if (player == null || recorder == null)
                throw new ArgumentNullException();

            m_player = player;
            m_recorder = recorder;
        }

        /// <summary>
        /// Events sent to this access point are dropped; outgoing events go only through the static
        /// Fire* helpers.
        /// </summary>
        public override void SendEvent(AccEvent evt)
        {
            // Not supported
        }

        /// <summary>
        /// Throws if disposed. Only the element at index 2 of the parsed target path is passed to
        /// the recorder as the sink key; the rest of the path is ignored.
        /// </summary>
        public override IMediaSink GetMediaSink(string target)
        {
            lock (this.SyncRoot)
            {
                this.CheckDisposed();

                ResPath path = new ResPath(target);
                return m_recorder.GetRecordingSink(path[2]);
            }
        }

        /// <summary>
        /// Only absolute leaf paths are accepted, and anything else throws ArgumentException; the
        /// whole parsed path goes to the player, which decides whether a playback exists.
        /// </summary>
        public override IMediaSource GetMediaSource(string target)
        {
            lock (this.SyncRoot)
            {
                this.CheckDisposed();

                ResPath path = new ResPath(target);
                if (!path.IsAbsolute || !path.IsLeaf)
                    throw new ArgumentException("Not a valid media source path");

                return m_player.GetPlayback(path);
            }
        }

        /// <summary>
        /// Bound for "start" on every media type's source path with two wildcard levels. Success
        /// means only that the player returned a non-null playback; exceptions from GetMediaSource,
        /// such as an invalid path or a disposed object, propagate out of the handler.
        /// </summary>
        [AccHandler("start", "/multiplex/source/*/*")]
        [AccHandler("start", "/video/source/*/*")]
        [AccHandler("start", "/audio/source/*/*")]
        private AccResp OnStartPlay(AccCmd cmd)
        {
            if (this.GetMediaSource(cmd.AccessTarget) != null)
                return new AccResp(cmd);
            return new AccResp(cmd, false, "Cannot create playback session");
        }

        /// <summary>
        /// Uses the same lookup as OnStartPlay and reports failure when the player returns null for
        /// the target.
        /// </summary>
        [AccHandler("stop", "/audio/source/*/*")]
        [AccHandler("stop", "/video/source/*/*")]
        [AccHandler("stop", "/multiplex/source/*/*")]
        private AccResp OnStopPlay(AccCmd cmd)
        {
            if (this.GetMediaSource(cmd.AccessTarget) != null)
                return new AccResp(cmd);
            return new AccResp(cmd, false, "No such playback session");
        }
    }


    /// <summary>
    /// Defines recognized meta categories
    /// </summary>
    internal sealed class RecDbMetaCategory
    {
        /// <summary>
        /// Segment markers; the meta value of each is the segment's recording ID.
        /// </summary>
        public const string Start = "internal:start";              // Value: Segment recording ID
        public const string End = "internal:end";                  // Value: Segment recording ID
        public const string Restart = "internal:restart";          // Value: Segment recording ID

        private RecDbMetaCategory()
        {
            throw new InvalidOperationException("Cannot instantiate class");
        }
    }

    /// <summary>
    /// Defines known meta authors
    /// </summary>
    internal sealed class RecDbMetaAuthor
    {
        /// <summary>
        /// Identifies which internal service produced a meta event.
        /// </summary>
        public const string Database = "internal:db";               // Event generated by the database service
        public const string Player = "internal:player";             // Event generated by the media player service
        public const string Recorder = "internal:recorder";         // Event generated by the recording service

        private RecDbMetaAuthor()
        {
            throw new InvalidOperationException("Cannot instantiate class");
        }
    }

    /// <summary>
    /// Defines parameter names
    /// </summary>
    internal sealed class RecDbParams
    {
        /// <summary>
        /// Each name has the form "name.type", where the text after the last dot is one of the
        /// RecDbParamTypes strings.
        /// </summary>
        public const string Source = "Source.string";

        public const string ChunkCount = "recChunkCount.int32";
        public const string ChunkDuration = "recChunkSpan.timespan";
        public const string ChunkLength = "recChunkLength.int64";
        public const string RecordingDir = "recFileStore.string";
        public const string StartMeta = "recStartMeta.string";
        public const string EndMeta = "recEndMeta.string";
        public const string KeyFramePeriod = "recKeyFramePeriod.int32";
        public const string SegmentRecId = "recSegRecID.string";
        public const string NoThrottle = "recNoThrottle.boolean";

        /// <summary>
        /// Validates type before any trimming, then strips trailing dots from name and leading dots
        /// from type; for example, ("recChunkCount..", "int32") gives "recChunkCount.int32". An
        /// unknown or null type throws ArgumentException.
        /// </summary>
        public static string MakeName(string name, string type)
        {
            RecDbParamTypes.CheckType(type);

            while (name.EndsWith("."))
                name = name.Remove(name.Length - 1, 1);
            while (type.StartsWith("."))
                type = type.Remove(0, 1);

            return name + "." + type;
        }

        /// <summary>
        /// Splits at the last dot, so "a.b.int32" gives "a.b"; a string with no dot throws
        /// ArgumentException.
        /// </summary>
        public static string GetName(string nameType)
        {
            int index = nameType.LastIndexOf(".");
            if (index < 0)
                throw new ArgumentException("Not a valid name-type string", "nameType");

            return nameType.Substring(0, index);
        }

        /// <summary>
        /// Returns the text after the last dot; "recChunkSpan.timespan" gives "timespan".
        /// </summary>
        public static string GetType(string nameType)
        {
            int index = nameType.LastIndexOf(".");
            if (index < 0)
                throw new ArgumentException("Not a valid name-type string", "nameType");

            return nameType.Substring(index + 1);
        }

        private RecDbParams()
        {
            throw new InvalidOperationException("Cannot instantiate class");
        }
    }

    /// <summary>
    /// Defines parameter types
    /// </summary>
    internal sealed class RecDbParamTypes
    {
        public const string SByte = "int08";
        public const string Int16 = "int16";
        public const string Int32 = "int32";
        public const string Int64 = "int64";

        public const string Byte = "uint08";
        public const string UInt16 = "uint16";
        public const string UInt32 = "uint32";
        public const string UInt64 = "uint64";

        public const string ByteArray = "binary";
        public const string DateTime = "datetime";
        public const string TimeSpan = "timespan";
        public const string Guid = "guid";

        public const string String = "string";
        public const string Boolean = "boolean";

        public const string Single = "float32";
        public const string Double = "float64";

        /// <summary>
        /// Accepts exactly the sixteen listed strings, compared case-sensitively, and throws
        /// ArgumentException for anything else, including null.
        /// </summary>
        public static void CheckType(string type)
        {
            switch (type)
            {
                case RecDbParamTypes.SByte:
                case RecDbParamTypes.Int16:
                case RecDbParamTypes.Int32:
                case RecDbParamTypes.Int64:

                case RecDbParamTypes.Byte:
                case RecDbParamTypes.UInt16:
                case RecDbParamTypes.UInt32:
                case RecDbParamTypes.UInt64:

                case RecDbParamTypes.ByteArray:
                case RecDbParamTypes.DateTime:
                case RecDbParamTypes.TimeSpan:
                case RecDbParamTypes.Guid:

                case RecDbParamTypes.String:
                case RecDbParamTypes.Boolean:

                case RecDbParamTypes.Single:
                case RecDbParamTypes.Double:
                    break;
                default:
                    throw new ArgumentException("Unknown parameter type " + type, "type");
            }
        }

        private RecDbParamTypes()
        {
            throw new InvalidOperationException("Cannot instantiate class");
        }
    }

    /// <summary>
    /// Reference counter around one shared container; the container is closed once the count falls
    /// to zero.
    /// </summary>
    internal class RecFileRef
    {
        private MediaFileContainer m_file;
        private int m_refCount;
        private object m_lock = new object();

        internal RecFileRef(MediaFileContainer file)
        {
            m_file = file;
            // The count starts at 1, standing for the creator's reference, so each holder, the
            // creator included, owes one Release.
            m_refCount = 1;
        }

        internal bool IsAlive
        {
            get
            {
                lock (m_lock)
                    return (m_refCount > 0);
            }
        }

        /// <summary>
        /// Adds a reference and returns the same container. Once the count has reached zero the
        /// object is dead and this throws instead of reviving it.
        /// </summary>
        internal MediaFileContainer GetRef()
        {
            lock (m_lock)
            {
                if (!this.IsAlive)
                    throw new Exception("RecFileRef has been released");

                m_refCount++;
                return m_file;
            }
        }

        /// <summary>
        /// At zero the container is closed, any close error is swallowed, and the field is cleared.
        /// Extra releases only push the count below zero and close nothing again.
        /// </summary>
        internal void Release()
        {
            lock (m_lock)
            {
                m_refCount--;
                if (!this.IsAlive)
                {
                    try
                    {
                        if (m_file != null)
                            m_file.Close();
                    }
                    catch { }
                    finally
                    {
                        m_file = null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Manages media files
    /// </summary>
    internal sealed class MedFileMgr
    {
        private static MedFileMgr sm_manager;

        /// <summary>
        /// Created lazily on first access under a type lock, so concurrent first callers share one
        /// manager.
        /// </summary>
        internal static MedFileMgr Instance
        {
            get 
            {
                lock (typeof(MedFileMgr))
                {
                    if (sm_manager == null)
                        sm_manager = new MedFileMgr();
                    return sm_manager;
                }
            }
        }

        /// <summary>
        /// Maps a path string to its RecFileRef. GetMediaFile keys by the requested path, while
        /// ManageMediaFile and ReleaseMediaFile key by the container's IndexFileName.
        /// </summary>
        private Hashtable m_files = new Hashtable();
        private object m_lock = new object();

        private MedFileMgr()
        {
        }

        internal MediaFileContainer GetMediaFile(string filepath, bool fRead)
        {
            lock (m_lock)
            {
                // A cached path returns the shared container and adds one reference, which the
                // caller must later release.
                if (m_files.ContainsKey(filepath))
                    return (m_files[filepath] as RecFileRef).GetRef();

                // A new container is cached only after Read succeeds; on failure it is closed and
                // the exception rethrown, and nothing is stored.
                if (fRead)
                {
                    MediaFileContainer file = new MediaFileContainer();
                    try
                    {
                        file.Read(filepath);
                    }
                    catch (Exception)
                    {
                        file.Close(true);
                        throw;
                    }
                    m_files.Add(filepath, new RecFileRef(file));
                    return file;
                }

                // Not cached and fRead is false: null tells the caller no open container exists.
                return null;
            }
        }

        internal MediaFileContainer GetMediaFile(string filepath)
        {
            return this.GetMediaFile(filepath, true);
        }

        /// <summary>
        /// Deletes the data files listed by the container and its index file, but refuses with
        /// InvalidOperationException while a live reference exists. A missing path is silently
        /// ignored.
        /// </summary>
        internal void DeleteMediaFiles(string filepath)
        {
            lock (m_lock)
            {
                RecFileRef fileRef = (RecFileRef)m_files[filepath];
                if (fileRef != null && fileRef.IsAlive)
                    throw new InvalidOperationException("Recording is either active or being played");

                if (!System.IO.File.Exists(filepath))
                    return;

                MediaFileContainer file = new MediaFileContainer();
                try
                {
                    file.Read(filepath);

                    // If listing the names fails, the swallowed exception leaves whatever list was
                    // assigned so far, which may be empty, so deletion continues with that.
                    ArrayList list = new ArrayList();
                    try
                    {
                        list = file.MediaFileNames;
                        list.Add(file.IndexFileName);
                    }
                    catch { }
                    finally
                    {
                        // The container is closed before deleting, so it does not hold the files
                        // it is about to remove.
                        try { file.Close(true); }
                        catch { }
                    }

                    // Each file is deleted independently; a failure is logged and the loop moves
                    // on.
                    foreach (string s in list)
                    {
                        try { System.IO.File.Delete(s); }
                        catch (Exception ex)
                        {
                            LOG.WARN("Failed to delete file: " + s, ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors from reading the container are logged and not rethrown, so the caller
                    // cannot tell a failed delete from a successful one.
                    LOG.WARN("Failed to read media file", ex);
                }
            }
        }

        /// <summary>
        /// Registers an externally created container, with a starting count of 1, under its
        /// IndexFileName. If the key already exists, nothing changes and no reference is added.
        /// </summary>
        internal void ManageMediaFile(MediaFileContainer file)
        {
            lock (m_lock)
            {
                if (!m_files.ContainsKey(file.IndexFileName))
                    m_files.Add(file.IndexFileName, new RecFileRef(file));
            }
        }

        /// <summary>
        /// Drops one reference. When it was the last, RecFileRef has already closed the container
        /// and the entry is removed, so a later GetMediaFile for that path opens it afresh; an
        /// unknown container is ignored.
        /// </summary>
        internal void ReleaseMediaFile(MediaFileContainer file)
        {
            lock (m_lock)
            {
                if (m_files.ContainsKey(file.IndexFileName))
                {
                    RecFileRef fileRef = (RecFileRef)m_files[file.IndexFileName];
                    fileRef.Release();
                    if (!fileRef.IsAlive)
                        m_files.Remove(file.IndexFileName);
                }
            }
        }
    }
}
