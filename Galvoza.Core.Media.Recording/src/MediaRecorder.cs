/*
 * Records a live media stream into a MediaFileContainer. Packets arriving through SendMedia are
 * grouped into MediaFrame objects at frame boundaries, and each completed frame is held back until
 * the next one starts, so its duration can be taken from the timestamp gap. OnFrame then writes it
 * to the audio or video track. The expected sequence is construction, then CreateRecorder or
 * RestartRecording to open the file, then RegisterSource, which reads the source description and
 * calls StartRecording to add tracks unless that is deferred to the first packet. SendMedia,
 * OnFrame and ControlSink share the key frame wait flag, skip counter and start timestamps, and
 * Dispose ends recording through StopRecording.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;


using Galvoza.Core.Logging;


namespace Galvoza.Core.Media.Recording
{
    /// <summary>
    /// Implements a basic record/store component that can write segmented movies to a file
    /// </summary>
    public class MediaRecorder : IMediaSink
    {
        #region Member Variables

		/// <summary>
		/// All-ones value passed to AddVideoTrack and AddAudioTrack as the sample duration. Each
		/// WriteSample call passes its own converted duration.
		/// </summary>
		public static ulong  INVALID_SAMPLE_DURATION	=	0xffffffffffffffff;
		public static ulong  INVALID_TIMESTAMP			=	0xffffffffffffffff;
		/// <summary>
		/// StartRecording treats a returned track ID of zero as failure.
		/// </summary>
		public static uint   INVALID_TRACKID			=	0x00000000;
		public static uint   INVALID_SAMPLEID     		=   0x00000000;
		/// <summary>
		/// Number of frame-boundary packets skipped while waiting for a key frame before SendMedia
		/// asks the source for another one.
		/// </summary>
		public static UInt32 SKIP_THRESHOLD				=	50;
		
        private MediaFileContainer		m_RecSession;
        private RecordMode              m_RecordMode = RecordMode.V_RECORD;
        private RecordState				State;
        private bool                    m_canRecordAudio         = false;
        private string					FileName           = null;
        /// <summary>
        /// True while SendMedia must wait for a key frame before opening frames. It is cleared when
        /// a key packet opens the first frame or when a held I-frame is flushed, and RESYNC sets it
        /// again.
        /// </summary>
        private bool					m_fWaitForIFrame         = true;
        private bool                    Disposed            = false;

        /// <summary>
        /// Boxed DateTime from SET_UTC_STARTTIME. When set, its Ticks become the file CreationTime
        /// at the first frame.
        /// </summary>
        private object     m_utcSourceStartTime = null;

		private UInt32		videoTimeScale;
		private UInt32		audioTimeScale;
		private UInt32		movieTimeScale;
		private UInt32      encodedVideoTrackID;
        private UInt32      encodedAudioTrackID;

		private MediaMinorType VideoType;
		private MediaMinorType AudioType;

        /// <summary>
        /// Per-track frame counters. A value of 1 means the next frame is the first one and
        /// triggers the start handling in OnFrame; RestartRecording sets 2 to bypass it.
        /// </summary>
        private UInt32		encodedAudioFrameNumber;
		private UInt32		encodedVideoFrameNumber;
		
        private UInt64		encodedAudioDuration;
        private UInt64		encodedAudioStartTimestamp;
        private UInt64		encodedVideoStartTimestamp;

        /// <summary>
        /// Set by the first video I-frame, or by the first audio frame in audio-only mode. Audio
        /// durations are measured from it.
        /// </summary>
        private UInt64      movieStartTimestamp = 0xffffffffffffffff;

        private UInt64      m_nMetaChunkTime;
        /// <summary>
        /// True until the first packet after start or RESYNC records StartTimestamp and sets the
        /// track type.
        /// </summary>
        private Boolean     m_fInitial = true;

        private MediaSegmentationType   SegmentationType;
        private UInt64                  SegmentByteLimit;
        private UInt32                  SegmentDurationLimit;
        private UInt32                  SegmentChunkLimit;
        private uint                    SegmentLimit;
        private IRecObserver            Observer;
        private DateTime                m_lastUpdateTime = DateTime.UtcNow;
        private UInt32                  nPreAlarmTime;
        private Boolean                 fInitialPreAlarmMode;
        
        private MediaUnits              ChunkUnits;
        private UInt32                  ChunkValue;
        
        private UInt64                  StartTimestamp;
        /// <summary>
        /// A value of -1 means no key frame has been requested yet in the current wait, so the next
        /// skipped packet requests one at once. Values of 0 and above count skipped packets toward
        /// SKIP_THRESHOLD.
        /// </summary>
        private Int32                   nPacketSkipCount = -1;

        /// <summary>
        /// Set by SOURCE_SHUTDOWN. Once true, SendMedia and ControlSink ignore all further input.
        /// </summary>
        private Boolean                 fShuttingDown;

        /// <summary>
        /// Frame2Write is the completed frame held until the next one starts. CurrentFrame collects
        /// the packets of the frame being assembled.
        /// </summary>
        private MediaFrame              Frame2Write = null;
        private MediaFrame              CurrentFrame = null;

        private IMediaSource           m_mediaSource;
        private String                  m_strRecID;
        private WriteStats              m_writeStats;
        private bool                    m_fIFrameOnly = false;
        private bool                    m_fCreateOnMedia;

        private bool                    m_useNewFormat = false;
        private bool                    m_fRestart = false;

        #endregion
        #region Constructor
        /// <summary>
        /// Constructor for a recorder instance that will store media to a file
        /// </summary>
        public MediaRecorder(UInt64 nSegmentByteLimit, UInt32 nSegmentDurationLimit, UInt32 nSegmentLimit, UInt32 nWriteSize, uint nPreAlarmTime, String strFilePath, String strRecID, IRecObserver objObserver, bool fDisableThrottle, bool useNewFormat, MediaFileContainer file, bool fRestart, bool fPreAlarmMode)
        {
            m_useNewFormat = useNewFormat;
            Observer = objObserver;
            m_fRestart = fRestart;
            State = RecordState.IDLE;
            m_strRecID = strRecID;
            // One 90000 timescale serves video, audio and the movie, matching the 90000 given to
            // each new MediaFrame.
            videoTimeScale = 90000;
			audioTimeScale = movieTimeScale = videoTimeScale;
            encodedVideoTrackID = INVALID_TRACKID;
            encodedAudioTrackID = INVALID_TRACKID;
			FileName = strFilePath;
            SegmentationType = MediaSegmentationType.EXTERNAL;
            SegmentLimit = nSegmentLimit;
            SegmentByteLimit = nSegmentByteLimit;
            SegmentDurationLimit = nSegmentDurationLimit;
            this.nPreAlarmTime = nPreAlarmTime;
            fInitialPreAlarmMode = fPreAlarmMode;

            // A nonzero nWriteSize makes the container chunk by byte size. Zero falls back to one
            // unit per chunk.
            if (nWriteSize != 0)
            {
                ChunkUnits = MediaUnits.SIZE_BYTES;
                ChunkValue = nWriteSize;
            }
            else
            {
                ChunkUnits = MediaUnits.SIZE_UNITNBR;
                ChunkValue = 1;
            }

			VideoType		= MediaMinorType.MMT_VIDEO_H264;
			AudioType		= MediaMinorType.MMT_AUDIO_AMR;

            m_nMetaChunkTime = 600;


            // Without a supplied container, a new one is built from the meta chunk time. A
            // supplied container is reused and its RecID is replaced with this recording's ID.
            if (file == null)
            {
                m_RecSession = new MediaFileContainer(m_nMetaChunkTime, fDisableThrottle, strRecID);
            }
            else
            {
                m_RecSession = file;
                file.RecID = strRecID;
            }
           
            m_writeStats = new WriteStats(m_strRecID);
        }
    #endregion    

    public object SyncRoot
    {
        get
        {
            return this;
        }
    }    
      
    public MediaFileContainer RecSession
    {
        get
        {
            lock (SyncRoot)
            {
                return m_RecSession;
            }
        }
    }

    /// <summary>
    /// Opens the file with the constructor's settings and sets its timescale. State is not changed,
    /// so StartRecording still has to add tracks. While recording, the open session is returned
    /// unchanged, and any failure from Create is rethrown as MediaFileException with the original
    /// text appended.
    /// </summary>
    public MediaFileContainer CreateRecorder()
    {
        lock (SyncRoot)
        {
            if (State == RecordState.RECORDING)
            {
                return m_RecSession;
            }

            try
            {
                m_RecSession.Create(FileName, false, SegmentationType, SegmentByteLimit, SegmentDurationLimit, SegmentChunkLimit, SegmentLimit, nPreAlarmTime, ChunkUnits, ChunkValue, Observer, fInitialPreAlarmMode);
            }
            catch (Exception e)
            {
                throw new MediaFileException("Failed to create Vantiro File " + FileName + " " + e.ToString());
            }

            m_RecSession.Timescale = movieTimeScale;

            return m_RecSession;
        }
    }

    /// <summary>
    /// Reopens an existing recording through the container. Unlike CreateRecorder, it sets State to
    /// RECORDING itself and adds no tracks.
    /// </summary>
    public MediaFileContainer RestartRecording(Boolean fReaping)
    {
        lock (SyncRoot)
        {
            if (State == RecordState.RECORDING)
            {
                return m_RecSession;
            }


            try
            {
                m_RecSession.RestartRecording(FileName, SegmentByteLimit, SegmentDurationLimit, SegmentChunkLimit, SegmentLimit, nPreAlarmTime, ChunkUnits, ChunkValue, Observer, fReaping, fInitialPreAlarmMode);
            }
            catch (Exception e)
            {
                throw new MediaFileException("Failed to create Vantiro File " + FileName + " " + e.ToString());
            }

            m_RecSession.Timescale = movieTimeScale;

            State = RecordState.RECORDING;

            // Both track IDs are fixed at 1 and both frame counters at 2, so OnFrame skips its
            // first-frame handling. Video is not held to an I-frame there, audio is not gated on
            // m_canRecordAudio, and the start timestamp and CreationTime are left alone.
            encodedVideoTrackID = 1;
            encodedAudioTrackID = 1;
            encodedAudioFrameNumber = 2;
            encodedVideoFrameNumber = 2;

            return m_RecSession;
        }
    }


    /// <summary>
    /// Adds tracks for the current m_RecordMode, passing strConfig as UTF-8 bytes (or null) as the
    /// track configuration. A call while already recording does nothing. If a track cannot be
    /// added, the session is closed, the exception is thrown and State stays IDLE.
    /// </summary>
    public void StartRecording(string strConfig)
    {
        lock (SyncRoot)
        {
            if (State == RecordState.RECORDING)
            {
                return;
            }

            if (m_RecordMode == RecordMode.AV_RECORD || m_RecordMode == RecordMode.V_RECORD)
            {
                encodedVideoFrameNumber = 1;
                encodedVideoTrackID = m_RecSession.AddVideoTrack(videoTimeScale, INVALID_SAMPLE_DURATION, VideoType, 0, strConfig != null ? System.Text.Encoding.UTF8.GetBytes(strConfig) : null, m_fIFrameOnly);

                if (encodedVideoTrackID == INVALID_TRACKID)
                {
                    m_RecSession.Close();
                    throw new MediaFileException("StartRecording Failed", "Failed to add video track");
                }
            }

            // Audio counters are reset in every mode, so OnFrame's audio first-frame check starts
            // fresh.
            encodedAudioFrameNumber = 1;
            encodedAudioDuration = 0;


            if (m_RecordMode == RecordMode.AV_RECORD || m_RecordMode == RecordMode.A_RECORD)
            {
                encodedAudioTrackID = m_RecSession.AddAudioTrack(audioTimeScale, INVALID_SAMPLE_DURATION, AudioType, 0, strConfig != null ? System.Text.Encoding.UTF8.GetBytes(strConfig) : null);

                if (encodedAudioTrackID == INVALID_TRACKID)
                {
                    m_RecSession.Close();
                    throw new MediaFileException("StartRecording Failed", "Failed to add audio track");
                }
            }

            State = RecordState.RECORDING;
        }
    }

    public void StartRecording()
    {
        StartRecording(null);
    }



    /// <summary>
    /// Writes nothing when the session has an ImportFileName. Otherwise the frame duration is
    /// converted to the track's timescale.
    /// </summary>
    private void WriteMediaSample(UInt32 nTrackID, UInt32 nTimescale, MediaFrame mdiaFrame, Boolean fIFrame)
    {
        if (m_RecSession.ImportFileName == null)
        {
            m_RecSession.WriteSample(nTrackID, mdiaFrame.PayLoadData, mdiaFrame.DataLength, mdiaFrame.ConvertDuration(nTimescale), fIFrame);
        }
    }

    /// <summary>
    /// Routes a completed frame to a track. Audio frames matching AudioType go to the audio track
    /// only in AV or audio-only mode. In video-only mode any other frame goes to the video track
    /// whatever its minor type, while in AV mode only VideoType frames do. In audio-only mode,
    /// non-audio frames are dropped.
    /// </summary>
    private void OnFrame(MediaFrame mdiaFrame)
    {
        if (mdiaFrame == null)
        {
            return;
        }

        if (State == RecordState.IDLE)
        {
            return;
        }
            
        if (m_RecSession == null)
        {
            return;
        }

        Boolean fUseAudio           = false;
        UInt32  nTrackID            = INVALID_TRACKID; 
        UInt32  nCurrentFrameNumber = 0;

        if (mdiaFrame.MinorType == AudioType)
        {
            if (m_RecordMode == RecordMode.AV_RECORD || m_RecordMode == RecordMode.A_RECORD)
            {
                fUseAudio = true;
                nTrackID = encodedAudioTrackID;
                nCurrentFrameNumber = encodedAudioFrameNumber;
            }
        }

        if (fUseAudio)
        {
            // First audio frame. It is dropped until m_canRecordAudio is set, which in AV mode
            // happens only at the first video I-frame, so the audio track cannot begin before the
            // video track.
            if (nCurrentFrameNumber == 1)
            {
                if (m_canRecordAudio == false)
                {
                    return;
                }

                encodedAudioStartTimestamp = mdiaFrame.Timestamp;

                if (m_RecordMode == RecordMode.A_RECORD)
                {
                    if (encodedAudioFrameNumber == 1)
                    {
                        movieStartTimestamp = mdiaFrame.Timestamp;

                        if (m_utcSourceStartTime != null && m_fRestart == false)
                        {
                            m_RecSession.CreationTime = (ulong)((DateTime)m_utcSourceStartTime).Ticks;
                        }

                    }
                }
                else
                {
                    // In AV mode, an audio frame older than the video start is dropped, and the
                    // counter stays at 1 so the next frame is tried as the first.
                    if (mdiaFrame.Timestamp < movieStartTimestamp)
                    {
                        return;
                    }
                }
            }

            WriteMediaSample(nTrackID, audioTimeScale, mdiaFrame, true);
            encodedAudioFrameNumber++;

            // Duration runs from the movie start to the end of this frame, with the frame's own
            // duration converted to a 1000000 timescale. Example: a start of 1000, a timestamp of
            // 41000 and a converted duration of 20000 give 60000.
            encodedAudioDuration = mdiaFrame.Timestamp - movieStartTimestamp;
            encodedAudioDuration += mdiaFrame.ConvertDuration(1000000);
        }
        else if ((mdiaFrame.MinorType == VideoType && m_RecordMode == RecordMode.AV_RECORD) || m_RecordMode == RecordMode.V_RECORD)
        {
            // Video frames before the first I-frame are discarded. That I-frame fixes the movie
            // start and enables audio. Unless restarting, it also sets CreationTime from the UTC
            // start time if one was given, otherwise from MediaTime.GetAbsTimestamp().
            if (encodedVideoFrameNumber == 1)
            {
                if (mdiaFrame.FrmType != FrameType.VIDEO_FRM_I)
                {
                    return;
                }

                encodedVideoStartTimestamp = mdiaFrame.Timestamp;
                movieStartTimestamp = encodedVideoStartTimestamp;

                m_canRecordAudio = true;

                if (m_fRestart == false)
                {
                    if (m_utcSourceStartTime != null)
                    {
                        m_RecSession.CreationTime = (ulong)((DateTime)m_utcSourceStartTime).Ticks;
                    }
                    else
                    {
                        m_RecSession.CreationTime = MediaTime.GetAbsTimestamp();
                    }
                }
            }


            // The I-frame flag is true only for VIDEO_FRM_I frames here, while audio frames always
            // pass true.
            WriteMediaSample(encodedVideoTrackID, videoTimeScale, mdiaFrame, mdiaFrame.FrmType == FrameType.VIDEO_FRM_I);
            encodedVideoFrameNumber++;
        }
	}

    /// <summary>
    /// Returns TimeSpan.Zero once Dispose has released the session.
    /// </summary>
    public TimeSpan ReapRecording(DateTime dt)
    {
        lock (SyncRoot)
        {
            if (m_RecSession != null)
            {
                return m_RecSession.ReapRecordingMetaData(dt);
            }
            else
            {
                return TimeSpan.Zero;
            }
        }
    }

    /// <summary>
    /// Saves the session and returns to IDLE, and does nothing unless recording. Errors from
    /// SaveFile are swallowed, so State, m_fCreateOnMedia and the write statistics are still reset.
    /// Other errors are logged rather than thrown.
    /// </summary>
    public void StopRecording()
    {
        lock (SyncRoot)
        {
            try
            {
                if (State != RecordState.RECORDING)
                {
                    return;
                }

                if (m_RecSession != null)
                {
                    try
                    {
                        m_RecSession.SaveFile(true, true);
                    }
                    catch { }
                }

                State = RecordState.IDLE;
                m_fCreateOnMedia = false;

                if (m_writeStats != null)
                {
                    m_writeStats.Dispose();
                    m_writeStats = null;
                }
            }
            catch (Exception e)
            {
                LOG.ERROR(e.ToString());
            }
        }
    }

    #region IMediaSink Members

    public IStatHandler[] StatHandlers
    {
        get 
        {
            // A new one-element array is built on every call.
            IStatHandler[] stats = new IStatHandler[1];
            stats[0] = m_writeStats;
            return stats;
        }
    }


    public IMediaSource Source
    {
        get 
        {
            return m_mediaSource;
        }
    }

    private void ProcessMediaDescription()
    {
        ProcessMediaDescription(null);
    }

    /// <summary>
    /// Picks the record mode and track configuration from the description, then starts recording.
    /// With no argument, the registered source's description is used. An unknown major type is
    /// derived from the minor type and written back into the description.
    /// </summary>
    private void ProcessMediaDescription(MediaDescription medDesc)
    {
        string strConfig = null;
        MediaDescription description = null;

        if (medDesc == null)
        {
            description = m_mediaSource.Description;
        }
        else
        {
            description = medDesc;
        }


        if (description.MajorType == MediaMajorType.MMT_UNKNOWN)
        {
            description.MajorType = MediaDescription.GetMajorType(description.MinorType);
        }

        if (description.MajorType == MediaMajorType.MMT_VIDEO)
        {
            m_RecordMode = RecordMode.V_RECORD;

            // JPEG family video is marked I-frame only. Other listed codecs read their
            // configuration string from a codec-specific format parameter, and it stays null when
            // FormatParameters is null or empty.
            switch (description.MinorType)
            {
                case MediaMinorType.MMT_VIDEO_JPEG:
                case MediaMinorType.MMT_VIDEO_MJPEG:
                case MediaMinorType.MMT_VIDEO_MJPEG_INTERLACED:
                    m_fIFrameOnly = true;
                    break;
                case MediaMinorType.MMT_VIDEO_DIGIMASTER:                    
                    if (description.FormatParameters != null && description.FormatParameters.Count > 0)
                    {
                        strConfig = (string)description.FormatParameters["digires"];
                    }
                    break;
                case MediaMinorType.MMT_VIDEO_HIK:
                
                    if (description.FormatParameters != null && description.FormatParameters.Count > 0)
                    {
                        strConfig = (string)description.FormatParameters["hikdecconfig"];
                    }
                    break;
                case MediaMinorType.MMT_VIDEO_H264:
                    
                    if (description.FormatParameters != null && description.FormatParameters.Count > 0)
                    {
                        strConfig = (string)description.FormatParameters["h264fmtp"];
                    }
                    break;
                case MediaMinorType.MMT_VIDEO_MPEG4:
                case MediaMinorType.MMT_VIDEO_MPEG4_FIELDMODE:

                    if (description.FormatParameters != null && description.FormatParameters.Count > 0)
                    {
                        strConfig = (string)description.FormatParameters["config"];
                    }
                    break;
                default:
                    break;
            }
        }
        else
        {
            // Any major type other than video is recorded as audio only, with audio enabled from
            // the first frame.
            m_RecordMode = RecordMode.A_RECORD;
            m_canRecordAudio = true;
            m_fIFrameOnly = true;
        }


        StartRecording(strConfig);
    }

    /// <summary>
    /// Registering the same source again is allowed, but a different source throws. A null
    /// Description, or one with a CreateOnMedia parameter, defers ProcessMediaDescription to the
    /// first packet in SendMedia. Sources able to set an absolute position are started here, and a
    /// key frame is requested at the end.
    /// </summary>
    public void RegisterSource(IMediaSource src)
    {
        lock (SyncRoot)
        {
            if (m_mediaSource != null && m_mediaSource != src)
            {
                throw new InvalidOperationException("Cannot change the registered source");
            }
            
            m_mediaSource = src;

            if (m_mediaSource.Description != null)
            {
                if (m_mediaSource.Description.HasParameter("CreateOnMedia"))
                {
                    m_fCreateOnMedia = true;
                }
                else
                {
                    ProcessMediaDescription();
                }
            }
            else
            {
                m_fCreateOnMedia = true;
            }

            if (m_mediaSource.SourceControl != null)
            {
                if (m_mediaSource.SourceControl.IsCapable(MedSrcCaps.CAN_SET_POS_ABS))
                {
                    m_mediaSource.SourceControl.Start();
                }
            }

            RequestIFrame();

        }
    }

    /// <summary>
    /// The src argument is not checked. Unregistering disposes the whole recorder, which stops
    /// recording.
    /// </summary>
    public void UnregisterSource(IMediaSource src)
    {
        Dispose();
    }
    #endregion


    #region IMediaSink Members
    /// <summary>
    /// Once a non-null name is set, any later set throws, even with the same value.
    /// </summary>
    public string SinkName
    {
	    get {return m_name;}
	    set 
        {
            if (m_name != null)
            {
                throw new InvalidOperationException("Cannot change the name of the recorder");
            }
            m_name = value;
        }
    }
    #endregion
    

    private string m_name;
    #region IMediaSink Members

    /// <summary>
    /// RESYNC resets frame assembly only when not already waiting for a key frame. The held and
    /// current frames are dropped unwritten, m_fInitial restarts the first-packet handling in
    /// SendMedia, and a key frame request runs on a thread pool thread. SET_UTC_STARTTIME stores
    /// only DateTime values.
    /// </summary>
    public void ControlSink(MediaSnkCtrl ctrlType, object objData)
    {
        if (fShuttingDown)
        {
            return;
        }

        switch (ctrlType)
        {
            case MediaSnkCtrl.RESYNC:

                if (m_fWaitForIFrame == false)
                {
                    LOG.WARN_SDK("MediaSnkCtrl.RESYNC has occurred for recording {0}, resetting record engine!", m_strRecID);
                    StartTimestamp = 0;
                    m_fInitial = true;
                    CurrentFrame = null;
                    nPacketSkipCount = -1;
                    Frame2Write = null;
                    m_fWaitForIFrame = true;

                    ThreadPool.QueueUserWorkItem(new WaitCallback(RequestIFrame), this);
                }
                break;
            
            case MediaSnkCtrl.SOURCE_SHUTDOWN :
                fShuttingDown = true;
                break;

            case MediaSnkCtrl.SET_UTC_STARTTIME:
                if (objData is System.DateTime)
                {
                    m_utcSourceStartTime = objData;
                }
                break;

            default:
                break;
        }
    }

    #endregion




    #region IMediaSink Members

    /// <summary>
    /// Accepts any description.
    /// </summary>
    public bool CanHandle(MediaDescription desc)
    {
        return true;
    }

    #endregion


    
    /// <summary>
    /// WaitCallback adapter used by the RESYNC handling; the state argument is ignored.
    /// </summary>
    private void RequestIFrame(object objState)
    {
        RequestIFrame();
    }

    /// <summary>
    /// Does nothing for sources without a control or without CAN_REQUEST_KEYFRAME. A failing
    /// KeyFrame call is logged and not rethrown.
    /// </summary>
    private void RequestIFrame()
    {
        if (m_mediaSource == null || m_mediaSource.SourceControl == null)
        {
            return;
        }

        IMediaSourceControl mcontrol = m_mediaSource.SourceControl;
        if (!mcontrol.IsCapable(MedSrcCaps.CAN_REQUEST_KEYFRAME))
        {
            return;
        }

        try
        {
            LOG.WARN_SDK("Requesting key frame for recording {0}", m_strRecID);
            mcontrol.KeyFrame();
        }
        catch (Exception nr)
        {
            LOG.WARN_SDK("Failed to request key frame for recording {0} {1}", m_strRecID, nr);
        }
    }

    #region IDisposable Members

    public void Dispose()
    {
        GC.SuppressFinalize(this);

        InternalDispose(true);
    }

    /// <summary>
    /// Runs once, guarded by Disposed. Only the Dispose path stops recording and releases the
    /// session and frames; the finalizer path only marks the instance disposed.
    /// </summary>
    private void InternalDispose(Boolean fDisposing)
    {
        lock (SyncRoot)
        {
            if (!Disposed)
            {
                if (fDisposing)
                {
                    StopRecording();

                    m_RecSession = null;
                    CurrentFrame = null;
                    Frame2Write = null;
                }
                
                
                Disposed = true;
            }
        }
    }

    // Finalizer Method
    ~MediaRecorder()
    {
        InternalDispose(false);
    }

  #endregion


    /// <summary>
    /// Callers create CurrentFrame before calling this.
    /// </summary>
    private void ProcessMediaPacket(MediaPacket mPacket)
    {
        CurrentFrame.AddPacket(mPacket);
    }

    #region IMediaSink Members

    /// <summary>
    /// Packets are dropped unless the recorder is recording or waiting to set up on first media,
    /// and also after SOURCE_SHUTDOWN.
    /// </summary>
    public void SendMedia(MediaPacket mPacket)
    {
        if (State != RecordState.RECORDING && !m_fCreateOnMedia)
        {
            return;
        }

        if (fShuttingDown)
        {
            return;
        }

        // Deferred setup. The first packet's description picks the mode and starts the tracks.
        if (m_fCreateOnMedia)
        {
            ProcessMediaDescription(mPacket.ProfileInformation.Description);
            m_fCreateOnMedia = false;
        }


        // Packets whose major type does not match the mode are dropped. In AV mode no filter
        // applies.
        if (m_RecordMode == RecordMode.A_RECORD)
        {
            if (mPacket.ProfileInformation.Description.MajorType != MediaMajorType.MMT_AUDIO)
            {
                return;
            }
        }
        else if (m_RecordMode == RecordMode.V_RECORD)
        {
           if (mPacket.ProfileInformation.Description.MajorType != MediaMajorType.MMT_VIDEO)
           {
               return;
           }
        }


        // No frame is open yet. Either this is the first packet after start or RESYNC, or a later
        // packet while waiting for a boundary. The packet either opens CurrentFrame or is dropped,
        // and the return below keeps it from being added twice.
        if (CurrentFrame == null)
        {
            if (m_fInitial)
            {
                StartTimestamp = mPacket.ProfileInformation.Timestamp;

                m_fInitial = false;
                // Track 1 is given the media type code of the first packet.
                m_RecSession.SetTrackType(1, mPacket.ProfileInformation.Description.GetMediaTypeCode());

                // The first frame is opened only on a key packet marked PKT_STARTOFFRAME or
                // PKT_ENDOFFRAME, or on any JPEG family packet since every JPEG frame stands alone.
                // Other first packets are dropped, and later packets go through the key frame wait
                // below.
                if ((mPacket.Type & PacketType.PKT_KEYFRAME) != 0)
                {
                    if ((mPacket.Type & PacketType.PKT_STARTOFFRAME) != 0 || (mPacket.Type & PacketType.PKT_ENDOFFRAME) != 0)
                    {
                        CurrentFrame = new MediaFrame(90000, m_useNewFormat);
                        ProcessMediaPacket(mPacket);
                        m_fWaitForIFrame = false;
                    }
                }
                else
                {
                    switch (mPacket.ProfileInformation.Description.MinorType)
                    {
                        case MediaMinorType.MMT_VIDEO_JPEG:
                        case MediaMinorType.MMT_VIDEO_MJPEG:
                        case MediaMinorType.MMT_VIDEO_MJPEG_INTERLACED:
                            CurrentFrame = new MediaFrame(90000, m_useNewFormat);
                            ProcessMediaPacket(mPacket);
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {
                // A frame is opened only at a frame boundary, meaning a new timestamp or a
                // PKT_STARTOFFRAME or PKT_ENDOFFRAME flag. Packets that continue the first frame's timestamp are ignored.
                if (StartTimestamp != mPacket.ProfileInformation.Timestamp || (mPacket.Type & PacketType.PKT_STARTOFFRAME) != 0 || (mPacket.Type & PacketType.PKT_ENDOFFRAME) != 0)
                {
                    if (m_fWaitForIFrame == false)
                    {
                        CurrentFrame = new MediaFrame(90000, m_useNewFormat);
                        ProcessMediaPacket( mPacket);
                    }
                    else
                    {
                        if ((mPacket.Type & PacketType.PKT_KEYFRAME) != 0)
                        {
                            CurrentFrame = new MediaFrame(90000, m_useNewFormat);
                            // A key packet opens a frame and resets the skip counter.
                            // m_fWaitForIFrame stays set until that frame is flushed as an I-frame
                            // below.
                            nPacketSkipCount = 0;
       
                            ProcessMediaPacket( mPacket);
                        }
                        else
                        {
                            // A non-key boundary while waiting. The first one requests a key frame
                            // at once (the counter goes from -1 to 0), and after that every
                            // SKIP_THRESHOLD skipped packets request again. With 50, the counter
                            // climbs from 1 to 50, and the 50th triggers a request and resets it
                            // to 0.
                            if (nPacketSkipCount < 0)
                            {
                                RequestIFrame();
                                nPacketSkipCount++;
                            }
                            else
                            {
                                if (++nPacketSkipCount >= SKIP_THRESHOLD)
                                {
                                    RequestIFrame();
            
                                    nPacketSkipCount = 0;
                                }
                            }
                        }
                    }
                }
            }
            return;
        }

        // A new timestamp or a start or end flag closes CurrentFrame. The held Frame2Write is
        // written now, with its duration taken from the gap to CurrentFrame, so each frame is
        // written one frame late. Example: with a held frame at 3000, a current frame at 6000 and
        // a packet at 9000, the 3000 frame is written with duration 3000, the 6000 frame becomes
        // held, and the 9000 packet starts a new frame.
        if (CurrentFrame.Timestamp != mPacket.ProfileInformation.Timestamp || (mPacket.Type & PacketType.PKT_STARTOFFRAME) != 0 || (mPacket.Type & PacketType.PKT_ENDOFFRAME) != 0)
        {
            try
            {
                if (Frame2Write != null)
                {   
                    // If timestamps went backwards, the held frame is discarded instead of getting
                    // a negative duration.
                    if (CurrentFrame.Timestamp >= Frame2Write.Timestamp)
                    {
                        Frame2Write.Duration = CurrentFrame.Timestamp - Frame2Write.Timestamp;

                        // Flushing an I-frame ends the key frame wait and sets the skip counter
                        // back to -1, so the next wait requests a key frame immediately.
                        if (Frame2Write.FrmType == FrameType.VIDEO_FRM_I)
                        {
                            if (m_fWaitForIFrame)
                            {
                                m_fWaitForIFrame = false;
                                nPacketSkipCount  = -1;
                            }
                        }

                        // Equal timestamps with a start or end flag give a zero duration, which
                        // trips this assert in debug builds; the frame is still written.
                        Debug.Assert(Frame2Write.Duration > 0);
                        if (Frame2Write.DataLength == 0)
                        {
                            LOG.WARN_SDK("Frame length for recording {0} is 0 no frame data has been supplied!", m_strRecID);
                        }

                        OnFrame(Frame2Write);
                    }
                    else
                    {
                        LOG.WARN_SDK("Frame timestamp has restarted for recording {0} - Discard frame and wait for next! Old {1} New {2}", m_strRecID, Frame2Write.Timestamp, CurrentFrame.Timestamp);
                    }
                }
            }
            finally
            {
                // The finally block rotates frames even if OnFrame throws. CurrentFrame becomes
                // the held frame, and a fresh empty frame receives this packet.
                Frame2Write = null;
                Frame2Write = CurrentFrame;
                CurrentFrame = new MediaFrame(90000, m_useNewFormat);
            }
        }
        ProcessMediaPacket(mPacket);
    }
    #endregion
}
}
