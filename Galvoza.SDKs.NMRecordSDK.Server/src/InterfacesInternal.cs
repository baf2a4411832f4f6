/*
 * Declares internal contracts for recording, playback, the recording database and the server, plus
 * delegates, byte- and uint-backed enums and a metadata query struct. Each interface extends a
 * public NMR contract together with IDisposable. An implementation can therefore be passed around
 * through its public face and still be released through Dispose.
 */
using System;
using Galvoza.Core.Data;
using Galvoza.Core.Media;
using Galvoza.Core.Utilities;
using Galvoza.Shared;
using Galvoza.Core.Events;
using Galvoza.Shared.Data;
using Galvoza.Core.Validate;

namespace Galvoza.SDKs.NMRecordSDK
{
    /// <summary>
    /// Adds recording sinks, keyed by recording id, to the public recorder. Creation also takes the
    /// media type, source target, location and a restart flag.
    /// </summary>
    interface IRecorderInternal : INmrRecorder, IDisposable
    {
        IMediaSink GetRecordingSink( string recid );
        IMediaSink CreateRecordingSink( string recid, NamedValue[] props, string strMediaType, string strSourceTarget, string strLocation, bool fRestart );
        void StopRecordingSink( string recid, NamedValue[] props );
    }

    /// <summary>
    /// A media source that can also be controlled, carries recording and play ids, and accepts an
    /// EventHandler through SetLastdetachCallback.
    /// </summary>
    interface IPlayback : IMediaSource, IMediaSourceControl, IDisposable
    {
        void AddInfo( NmrPlaySet returnSet );
        string RecID { get; }
        string PlayID { get; }
        void SetLastdetachCallback( EventHandler handler );
    }

    /// <summary>
    /// Playback sources are looked up by ResPath, created from a recording id and play id, and
    /// stopped by play id alone.
    /// </summary>
    interface IPlayerInternal : INmrPlayer, IDisposable
    {
        IMediaSource GetPlayback( ResPath path );
        IMediaSource CreatePlaybackSource( string recid, string playid, NamedValue[] props );
        IMediaContainer CreateMultiSession( StreamParams[] srcParams, string playid );
        void StopPlaybackSource( string playid );
    }

    /// <summary>
    /// Unlike the other interfaces here, this one is public, so its write operations are visible
    /// outside the assembly.
    /// </summary>
    public interface IRecDbInternal : INmrDatabase, IDisposable
    {
        void CreateRecording( string id, string meta, string file, string sourceTarget, Galvoza.Core.Data.NamedValue[] extData );
        /// <summary>
        /// Returns a bool, unlike the other write methods; times here and in CompleteRecording come
        /// with a utc flag.
        /// </summary>
        bool UpdateRecording( string id, DateTime newStartTime, bool utc, string sourceTarget );
        void CompleteRecording( string id, string meta, DateTime endTime, bool utc );
        void CompleteSegment( string recid, DateTime start, DateTime end, NmrRecSet metaData, string sourceName );
        void RemoveEntry( string id );
        void UpdateOnRestart( string id );
        void AddMetaData( string id, string meta, NmrMetaFlags flags );
        string ImportRecording( NmrRecSet rec );
    }

    /// <summary>
    /// The server object as the library holds it: the public server contract, its licence
    /// information and disposal.
    /// </summary>
    interface IServerInternal : INmrServer, ICsLicInfo, IDisposable
    {
    }

    delegate void OnSessionEnd( PlaySession sess );

    delegate void SrcStoppedHandler( string recid );

    /// <summary>
    /// Values follow declaration order, 0 to 2, so inserting or reordering members changes the
    /// numbers they stand for.
    /// </summary>
    enum SessionState : byte
    {
        PBS_IDLE,
        PBS_PLAYING,
        PBS_PAUSED
    }

    enum PlaybackEvent : uint
    {
        PLYBK_STOP,
        PLYBK_REQUEST,
        PLYBK_UNPAUSE
    }

    enum PlaybackMode : byte
    {
        PLYBK_NORMAL,
        PLYBK_IFRAME_FWD,
        PLYBK_IFRAME_RWD,
    }

    enum PlaybackCommandType : byte
    {
        PLYCMD_GOTO_POS_ABS,
        PLYCMD_ALTER_MLPY,
        PLYCMD_STEP_FWD_ONE,
        PLYCMD_STEP_IFRAME_BACK,
    }

    /// <summary>
    /// The bool fields come in pairs, SearchOnPersist with Persist and SearchOnActive with Active.
    /// A default-constructed value has every flag false and both arrays null.
    /// </summary>
    struct MetaDataQuery
    {
        public bool SearchOnPersist;
        public bool Persist;
        public string[] Categories;
        public string[] Authors;
        public bool SearchOnActive;
        public bool Active;
    }
}
