/*
 * Three IStatHandler classes keep named counters in the shared registry
 * MediaStatsHandler.StatHandler, keyed by a target string plus a counter name. Each constructor
 * registers a fixed set of counter names with itself as handler, and Dispose removes the same
 * names. RefreshStats copies the registry's current values into private double fields; the
 * read-only properties and LogStats read only those copies, so RefreshStats must run first for
 * current numbers. UpdateStat and GetStat pass any counter name straight to the registry under the
 * instance's target. The finalizer only marks the instance disposed and leaves its counters
 * registered.
 */
namespace Galvoza.Core.Media
{
    using System;
    using Galvoza.Core.Logging;

    /// <summary>
    /// Tracks either audio or video decoding for one target, chosen once by the constructor flag.
    /// Each choice has six counter names, all registered as STATS_LAST. Registration, removal,
    /// refresh and ListAvailableStats list those names in the same order, so a counter added to one
    /// list must be added to the others.
    /// </summary>
    public class DecoderStats : IStatHandler, IDisposable
    {
        /// <summary>
        /// These fields change only in RefreshStats. They read zero until the first refresh and
        /// keep old values between refreshes.
        /// </summary>
        private double m_nDecodedBlocks = 0;
        private double m_nAvgDecodeTime = 0;
        private double m_nDecodeFailures = 0;
        /// <summary>
        /// Takes the frame rate counter for video or the sample rate counter for audio, so its
        /// meaning depends on m_fVideo.
        /// </summary>
        private double m_nMediaRate = 0;
        private double m_nMediaCount = 0;
        private double m_nDecoderSessionTime = 0;
        /// <summary>
        /// Starts true and changes only through GlobalHandler.
        /// </summary>
        private bool m_fGlobalStat = true;

        /// <summary>
        /// Holds the enum's default value unless HandlerContext is assigned.
        /// </summary>
        private STAT_CONTEXT_TYPE m_ctx;
        private string m_strTarget;
        /// <summary>
        /// Set only in the constructor; every method branches on it to pick the audio or the video
        /// counter names.
        /// </summary>
        private bool m_fVideo = false;
        /// <summary>
        /// Set by InternalDispose so counter removal runs at most once.
        /// </summary>
        private bool m_fIsDisposed = false;

        public double DecodedBlocks { get { return m_nDecodedBlocks; } }
        public double DecodeFailures { get { return m_nDecodeFailures; } }
        public double AverageDecodeTime { get { return m_nAvgDecodeTime; } }

        public double MediaRate { get { return m_nMediaRate; } }
        public double MediaCount { get { return m_nMediaCount; } }
        public double DecoderSessionTime { get { return m_nDecoderSessionTime; } }

        public STAT_CONTEXT_TYPE HandlerContext
        {
            get { return m_ctx; }
            set { m_ctx = value; }
        }

        public bool GlobalHandler
        {
            get { return m_fGlobalStat; }
            set { m_fGlobalStat = value; }
        }

        /// <summary>
        /// m_strTarget is assigned before the Create call because every registry call pairs the
        /// target with a counter name. Passing false registers the counters; this instance goes to
        /// the registry as their handler.
        /// </summary>
        public DecoderStats(string strTarget, bool fVideo)
        {
            m_fVideo = fVideo;
            m_strTarget = strTarget;

            if(m_fVideo)
                CreateVideoDecoderStats(false);
            else
                CreateAudioDecoderStats(false);
        }

        /// <summary>
        /// One method does both jobs: false registers the six audio names and true removes the same
        /// six. The constructor passes false and InternalDispose passes true.
        /// </summary>
        private void CreateAudioDecoderStats(bool fRemove)
        {
            if(!fRemove)
            {
                // The audio set is registered with STATS_LAST, the same compute type as every
                // video counter.
                MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_DECODED_AUDIO_BLOCKS.ToString(), STAT_COMPUTE_TYPE.STATS_LAST, this);
                MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_DECODED_AUDIO_ERR.ToString(), STAT_COMPUTE_TYPE.STATS_LAST, this);
                MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_DECODED_AUDIO_COUNT.ToString(), STAT_COMPUTE_TYPE.STATS_LAST, this);
                MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_DECODED_SESSION_TIME.ToString(), STAT_COMPUTE_TYPE.STATS_LAST, this);
                MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_AUDIO_SAMPLE_RATE.ToString(), STAT_COMPUTE_TYPE.STATS_LAST, this);
                MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_AVG_AUDIO_DECODE_TIME.ToString(), STAT_COMPUTE_TYPE.STATS_LAST, this);
            }
            else
            {
                // Removal uses the same target and names as registration, so each call here
                // matches one CreateStat above.
                MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_DECODED_AUDIO_BLOCKS.ToString());
                MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_DECODED_AUDIO_ERR.ToString());
                MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_DECODED_AUDIO_COUNT.ToString());
                MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_DECODED_SESSION_TIME.ToString());
                MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_AUDIO_SAMPLE_RATE.ToString());
                MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_AVG_AUDIO_DECODE_TIME.ToString());
            }
        }

        /// <summary>
        /// Mirrors the audio method with video names. The session time name is the same in both
        /// sets; only the other five differ.
        /// </summary>
        private void CreateVideoDecoderStats(bool fRemove)
        {
            if(!fRemove)
            {
                MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_DECODED_VIDEO_BLOCKS.ToString(), STAT_COMPUTE_TYPE.STATS_LAST, this);
                MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_DECODED_VIDEO_ERR.ToString(), STAT_COMPUTE_TYPE.STATS_LAST, this);
                MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_DECODED_VIDEO_COUNT.ToString(), STAT_COMPUTE_TYPE.STATS_LAST, this);
                MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_DECODED_SESSION_TIME.ToString(), STAT_COMPUTE_TYPE.STATS_LAST, this);
                MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_VIDEO_FRAME_RATE.ToString(), STAT_COMPUTE_TYPE.STATS_LAST, this);
                MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_AVG_VIDEO_DECODE_TIME.ToString(), STAT_COMPUTE_TYPE.STATS_LAST, this);
            }
            else
            {
                MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_DECODED_VIDEO_BLOCKS.ToString());
                MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_DECODED_VIDEO_ERR.ToString());
                MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_DECODED_VIDEO_COUNT.ToString());
                MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_DECODED_SESSION_TIME.ToString());
                MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_VIDEO_FRAME_RATE.ToString());
                MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_AVG_VIDEO_DECODE_TIME.ToString());
            }
        }

        /// <summary>
        /// Each registry value is written into its field through an out argument. The bool that
        /// GetStat returns is ignored, so a field takes whatever the registry writes to it.
        /// </summary>
        private void RefreshVideoStats()
        {
            MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_DECODED_VIDEO_BLOCKS.ToString(), out m_nDecodedBlocks);
            MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_DECODED_VIDEO_ERR.ToString(), out m_nDecodeFailures);
            // The video count goes into m_nMediaCount. The log labels it as decoded frames.
            MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_DECODED_VIDEO_COUNT.ToString(), out m_nMediaCount);
            MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_DECODED_SESSION_TIME.ToString(), out m_nDecoderSessionTime);
            MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_VIDEO_FRAME_RATE.ToString(), out m_nMediaRate);
            MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_AVG_VIDEO_DECODE_TIME.ToString(), out m_nAvgDecodeTime);
        }

        /// <summary>
        /// Matches RefreshVideoStats, except m_nMediaRate receives the sample rate and
        /// m_nMediaCount the audio count.
        /// </summary>
        private void RefreshAudioStats()
        {
            MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_DECODED_AUDIO_BLOCKS.ToString(), out m_nDecodedBlocks);
            MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_DECODED_AUDIO_ERR.ToString(), out m_nDecodeFailures);
            MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_DECODED_AUDIO_COUNT.ToString(), out m_nMediaCount);
            MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_DECODED_SESSION_TIME.ToString(), out m_nDecoderSessionTime);
            MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_AUDIO_SAMPLE_RATE.ToString(), out m_nMediaRate);
            MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_AVG_AUDIO_DECODE_TIME.ToString(), out m_nAvgDecodeTime);
        }

        /// <summary>
        /// A constant, the same for audio and video instances.
        /// </summary>
        public STAT_HANDLER_TYPE HandlerType { get { return STAT_HANDLER_TYPE.STAT_HANDLER_DECODE; } }

        /// <summary>
        /// Builds a new array on each read. Names and order match the set registered for m_fVideo.
        /// </summary>
        public string[] ListAvailableStats
        {
            get
            {
                if(m_fVideo)
                {
                    return (new string[]{STAT_COUNTER_TYPE.STATS_DECODED_VIDEO_BLOCKS.ToString(), STAT_COUNTER_TYPE.STATS_DECODED_VIDEO_ERR.ToString(), STAT_COUNTER_TYPE.STATS_DECODED_VIDEO_COUNT.ToString(), STAT_COUNTER_TYPE.STATS_DECODED_SESSION_TIME.ToString(), STAT_COUNTER_TYPE.STATS_VIDEO_FRAME_RATE.ToString(), STAT_COUNTER_TYPE.STATS_AVG_VIDEO_DECODE_TIME.ToString()});
                }
                else
                {
                    return (new string[]{STAT_COUNTER_TYPE.STATS_DECODED_AUDIO_BLOCKS.ToString(), STAT_COUNTER_TYPE.STATS_DECODED_AUDIO_ERR.ToString(), STAT_COUNTER_TYPE.STATS_DECODED_AUDIO_COUNT.ToString(), STAT_COUNTER_TYPE.STATS_DECODED_SESSION_TIME.ToString(), STAT_COUNTER_TYPE.STATS_AUDIO_SAMPLE_RATE.ToString(), STAT_COUNTER_TYPE.STATS_AVG_AUDIO_DECODE_TIME.ToString()});
                }
            }
        }

        /// <summary>
        /// Builds the text through the ref overload, starting from null. Using += on a null string
        /// yields just the formatted block, so strLog is non-null after the call and is passed to
        /// LOG.INFO_SDK.
        /// </summary>
        public void LogStats()
        {
            string strLog = null;

            LogStats(ref strLog);
            if(strLog != null) LOG.INFO_SDK(strLog);
        }

        /// <summary>
        /// Appends to strLog instead of replacing it, so one string can collect blocks from several
        /// handlers. Each block starts with a newline. It prints the cached fields, so values are
        /// stale or zero unless RefreshStats ran first.
        /// </summary>
        public void LogStats(ref string strLog)
        {
            if(m_fVideo)
            {
                // Only the session time is scaled: it is divided by 1000.0, so a stored 2500000
                // prints as 2500. The other fields print as stored.
                strLog += string.Format("\n" + 
                    "VIDEO DECODE STATS {0}\n" + 
                    "\t\tDecoded Blocks:\t\t\t\t\t\t{1}\n" + 
                    "\t\tDecode Failures:\t\t\t\t\t\t{2}\n" + 
                    "\t\tDecoded Frames:\t\t\t\t\t\t{3}\n" + 
                    "\t\tFrame Rate:\t\t\t\t\t\t\t{4}\n" + 
                    "\t\tDecode Session Time (ms):\t\t\t\t{5}\n" + 
                    "\t\tAverage Frame Decode Time (microsec):\t{6}",
                m_strTarget, m_nDecodedBlocks, m_nDecodeFailures, m_nMediaCount, m_nMediaRate, m_nDecoderSessionTime/1000.0, m_nAvgDecodeTime);
            }
            else
            {
                // Same layout as the video block. Labels change to samples and sample rate, and
                // the same division by 1000.0 applies to session time.
                strLog += string.Format("\n" + 
                    "AUDIO DECODE STATS {0}\n" + 
                    "\t\tDecoded Blocks:\t\t\t\t\t\t{1}\n" + 
                    "\t\tDecode Failures:\t\t\t\t\t\t{2}\n" + 
                    "\t\tDecoded Samples:\t\t\t\t\t\t{3}\n" + 
                    "\t\tSample Rate:\t\t\t\t\t\t\t{4}\n" + 
                    "\t\tDecode Session Time (ms):\t\t\t\t{5}\n" + 
                    "\t\tAverage Block Decode Time (microsec):\t{6}",
                m_strTarget, m_nDecodedBlocks, m_nDecodeFailures, m_nMediaCount, m_nMediaRate, m_nDecoderSessionTime/1000.0, m_nAvgDecodeTime);
            }
        }
        
        /// <summary>
        /// Calls the refresh for the counter set chosen at construction. Call it before reading the
        /// properties or LogStats.
        /// </summary>
        public void RefreshStats()
        {
            if(m_fVideo)
                RefreshVideoStats();
            else
                RefreshAudioStats();
        }

        /// <summary>
        /// Forwards to the registry under this target. strMediaStat is not checked against the six
        /// registered names. The fields do not change until the next RefreshStats, even when the
        /// update succeeds.
        /// </summary>
        public bool UpdateStat(string strMediaStat, double nUpdateVal, out double nNewVal)
        {
            nNewVal = 0;
            return MediaStatsHandler.StatHandler.UpdateStat(m_strTarget, strMediaStat, nUpdateVal, out nNewVal);
        }

        /// <summary>
        /// Reads the live registry value, unlike the properties, which return the last refreshed
        /// copy.
        /// </summary>
        public bool GetStat(string strMediaStat, out double nStatVal)
        {
            nStatVal = 0;
            return MediaStatsHandler.StatHandler.GetStat(m_strTarget, strMediaStat, out nStatVal);
        }

        
        /// <summary>
        /// Passes false, so the registry's counters stay in place and only the disposed flag is
        /// set.
        /// </summary>
        ~DecoderStats()
        {
            InternalDispose(false);
        }

        /// <summary>
        /// Counters are removed only when fDisposing is true. The flag is set on both paths, so a
        /// later call in either mode does nothing.
        /// </summary>
        protected void InternalDispose(bool fDisposing)
        {
            if(!m_fIsDisposed)
            {
                if(fDisposing)
                {
                    if(m_fVideo)
                        CreateVideoDecoderStats(true);
                    else
                        CreateAudioDecoderStats(true);
                }

                m_fIsDisposed = true;
            }
        }

        /// <summary>
        /// GC.SuppressFinalize runs first, so the finalizer will not call InternalDispose again. A
        /// second Dispose is a no-op because of m_fIsDisposed.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            InternalDispose(true);
        }
    }

    /// <summary>
    /// Tracks writes for one target with five counters: three plain counters, one derivative for
    /// bitrate and one average for time per unit. Unlike the other two classes, its constructor
    /// sets the handler context to disk.
    /// </summary>
    public class WriteStats : IStatHandler, IDisposable
    {
        /// <summary>
        /// Fields fill only in RefreshStats and read zero before the first refresh.
        /// </summary>
        private double m_nWrittenPackets = 0;
        private double m_nWrittenBlocks = 0;
        private double m_nWrittenBytes = 0;
        private double m_nWriteBitrate = 0;
        private double m_nAvgWriteTime = 0;

        private bool m_fGlobalStat = true;

        /// <summary>
        /// Assigned STAT_CONTEXT_DISK at the end of the constructor; HandlerContext can overwrite
        /// it later.
        /// </summary>
        private STAT_CONTEXT_TYPE m_ctx;
        private string m_strTarget;
        private bool m_fIsDisposed = false;

        public double WrittenPackets { get { return m_nWrittenPackets; } }
        public double WrittenBlocks { get { return m_nWrittenBlocks; } }
        public double WrittenBytes { get { return m_nWrittenBytes; } }
        public double WriteBitrate { get { return m_nWriteBitrate; } }
        public double AverageWriteTime { get { return m_nAvgWriteTime; } }

        public STAT_CONTEXT_TYPE HandlerContext
        {
            get { return m_ctx; }
            set { m_ctx = value; }
        }

        public bool GlobalHandler
        {
            get { return m_fGlobalStat; }
            set { m_fGlobalStat = value; }
        }

        /// <summary>
        /// All five counters are registered with this instance as handler before the context is
        /// set.
        /// </summary>
        public WriteStats(string strTarget)
        {
            m_strTarget = strTarget;

            // Packets, blocks and bytes use STATS_COUNTER.
            MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_WOUT_SENT_PACKETS.ToString(), STAT_COMPUTE_TYPE.STATS_COUNTER, this);
            MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_WOUT_SENT_BLOCKS.ToString(), STAT_COMPUTE_TYPE.STATS_COUNTER, this);
            MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_WOUT_SENT_BYTES.ToString(), STAT_COMPUTE_TYPE.STATS_COUNTER, this);

            // Bitrate uses STATS_DERIVATIVE.
            MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_WOUT_SENT_BITRATE.ToString(), STAT_COMPUTE_TYPE.STATS_DERIVATIVE, this);

            // This lookup must follow the CreateStat call above because it fetches the counter
            // that call registered. The result goes into a local variable, and setting
            // UpdateInterval to one second changes that registry counter.
            MediaCounter m_theDerivative = MediaStatsHandler.StatHandler.GetMediaCounter(m_strTarget, STAT_COUNTER_TYPE.STATS_WOUT_SENT_BITRATE.ToString());
            m_theDerivative.UpdateInterval = TimeSpan.FromSeconds(1);

            // The write time uses STATS_AVERAGE and the counter name STATS_AVG_SEND_TIME.
            MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_AVG_SEND_TIME.ToString(), STAT_COMPUTE_TYPE.STATS_AVERAGE, this);

            // Set after registration, so HandlerContext still holds the enum default while the
            // CreateStat calls run.
            m_ctx = STAT_CONTEXT_TYPE.STAT_CONTEXT_DISK;
        }

        public STAT_HANDLER_TYPE HandlerType { get { return STAT_HANDLER_TYPE.STAT_HANDLER_WRITE; } }

        public string[] ListAvailableStats
        {
            get
            {
                // Same five names, in the same order, as the constructor registers and
                // InternalDispose removes.
                return (new string[]{STAT_COUNTER_TYPE.STATS_WOUT_SENT_PACKETS.ToString(), STAT_COUNTER_TYPE.STATS_WOUT_SENT_BLOCKS.ToString(), STAT_COUNTER_TYPE.STATS_WOUT_SENT_BYTES.ToString(), STAT_COUNTER_TYPE.STATS_WOUT_SENT_BITRATE.ToString(), STAT_COUNTER_TYPE.STATS_AVG_SEND_TIME.ToString()});
            }
        }

        /// <summary>
        /// Same flow as DecoderStats.LogStats: starts from null, appends, then logs.
        /// </summary>
        public void LogStats()
        {
            string strLog = null;

            LogStats(ref strLog);
            if(strLog != null) LOG.INFO_SDK(strLog);
        }

        /// <summary>
        /// Appends one block built from cached fields. Bitrate is divided by 8.0, so a stored 8000
        /// prints as 1000. The other values print unscaled.
        /// </summary>
        public void LogStats(ref string strLog)
        {
            strLog += string.Format("\n" + 
                "OUTPUT VIDEO STATS  {0}\n" + 
                "\t\tWritten Packets:\t\t\t\t\t\t{1}\n" + 
                "\t\tWritten Media Blocks:\t\t\t\t\t{2}\n" + 
                "\t\tWritten Bytes:\t\t\t\t\t\t\t{3}\n" + 
                "\t\tWrite Throughput (kB/s):\t\t\t\t{4}\n" + 
                "\t\tAverage Write Time (microsec):\t\t\t{5}",
            m_strTarget, m_nWrittenPackets, m_nWrittenBlocks, m_nWrittenBytes, m_nWriteBitrate/8.0, m_nAvgWriteTime);
        }
        
        /// <summary>
        /// Copies the five counters into their fields. GetStat's bool result is ignored.
        /// </summary>
        public void RefreshStats()
        {
            MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_WOUT_SENT_PACKETS.ToString(), out m_nWrittenPackets);
            MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_WOUT_SENT_BLOCKS.ToString(), out m_nWrittenBlocks);
            MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_WOUT_SENT_BYTES.ToString(), out m_nWrittenBytes);
            MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_WOUT_SENT_BITRATE.ToString(), out m_nWriteBitrate);
            MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_AVG_SEND_TIME.ToString(), out m_nAvgWriteTime);
        }

        /// <summary>
        /// Passes any counter name to the registry under this target. Fields update only on the
        /// next RefreshStats.
        /// </summary>
        public bool UpdateStat(string strMediaStat, double nUpdateVal, out double nNewVal)
        {
            nNewVal = 0;
            return MediaStatsHandler.StatHandler.UpdateStat(m_strTarget, strMediaStat, nUpdateVal, out nNewVal);
        }

        /// <summary>
        /// Returns the live registry value, not the cached field.
        /// </summary>
        public bool GetStat(string strMediaStat, out double nStatVal)
        {
            nStatVal = 0;
            return MediaStatsHandler.StatHandler.GetStat(m_strTarget, strMediaStat, out nStatVal);
        }

        
        /// <summary>
        /// The finalizer path passes false and removes nothing from the registry.
        /// </summary>
        ~WriteStats()
        {
            InternalDispose(false);
        }

        /// <summary>
        /// On the disposing path, removes the five names the constructor registered. The flag makes
        /// repeat calls no-ops.
        /// </summary>
        protected void InternalDispose(bool fDisposing)
        {
            if(!m_fIsDisposed)
            {
                if(fDisposing)
                {
                    MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_WOUT_SENT_PACKETS.ToString());
                    MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_WOUT_SENT_BLOCKS.ToString());
                    MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_WOUT_SENT_BYTES.ToString());
                    MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_WOUT_SENT_BITRATE.ToString());
                    MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_AVG_SEND_TIME.ToString());
                }

                m_fIsDisposed = true;
            }
        }

        /// <summary>
        /// Suppresses finalization, then removes the counters once.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            InternalDispose(true);
        }
    }

    /// <summary>
    /// Same layout as WriteStats with the SOUT counter names and handler type OUTPUT. The
    /// constructor does not set m_ctx. The average-time counter uses the same STATS_AVG_SEND_TIME
    /// name that WriteStats registers.
    /// </summary>
    public class OutputStats : IStatHandler, IDisposable
    {
        /// <summary>
        /// Cached copies filled by RefreshStats; zero before the first refresh.
        /// </summary>
        private double m_nSendPackets = 0;
        private double m_nSendBlocks = 0;
        private double m_nSendBytes = 0;
        private double m_nSendBitrate = 0;
        private double m_nAvgSendTime = 0;

        private bool m_fGlobalStat = true;

        /// <summary>
        /// Keeps the enum default unless HandlerContext is assigned.
        /// </summary>
        private STAT_CONTEXT_TYPE m_ctx;
        private string m_strTarget;
        private bool m_fIsDisposed = false;

        public double SendPackets { get { return m_nSendPackets; } }
        public double SendBlocks { get { return m_nSendBlocks; } }
        public double SendBytes { get { return m_nSendBytes; } }
        public double SendBitrate { get { return m_nSendBitrate; } }
        public double AverageSendTime { get { return m_nAvgSendTime; } }

        public STAT_CONTEXT_TYPE HandlerContext
        {
            get { return m_ctx; }
            set { m_ctx = value; }
        }

        public bool GlobalHandler
        {
            get { return m_fGlobalStat; }
            set { m_fGlobalStat = value; }
        }

        public OutputStats(string strTarget)
        {
            m_strTarget = strTarget;

            // Packets, blocks and bytes are registered as STATS_COUNTER.
            MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_SOUT_SENT_PACKETS.ToString(), STAT_COMPUTE_TYPE.STATS_COUNTER, this);
            MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_SOUT_SENT_BLOCKS.ToString(), STAT_COMPUTE_TYPE.STATS_COUNTER, this);
            MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_SOUT_SENT_BYTES.ToString(), STAT_COMPUTE_TYPE.STATS_COUNTER, this);

            // Bitrate is a STATS_DERIVATIVE counter.
            MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_SOUT_SENT_BITRATE.ToString(), STAT_COMPUTE_TYPE.STATS_DERIVATIVE, this);

            // Must follow the CreateStat call for the bitrate name. The fetched registry counter
            // gets a one-second UpdateInterval through this local.
            MediaCounter m_theDerivative = MediaStatsHandler.StatHandler.GetMediaCounter(m_strTarget, STAT_COUNTER_TYPE.STATS_SOUT_SENT_BITRATE.ToString());
            m_theDerivative.UpdateInterval = TimeSpan.FromSeconds(1);

            // Average time per unit uses STATS_AVERAGE.
            MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_AVG_SEND_TIME.ToString(), STAT_COMPUTE_TYPE.STATS_AVERAGE, this);
        }

        public STAT_HANDLER_TYPE HandlerType { get { return STAT_HANDLER_TYPE.STAT_HANDLER_OUTPUT; } }

        public string[] ListAvailableStats
        {
            get
            {
                // A new array on each read, in registration order.
                return (new string[]{STAT_COUNTER_TYPE.STATS_SOUT_SENT_PACKETS.ToString(), STAT_COUNTER_TYPE.STATS_SOUT_SENT_BLOCKS.ToString(), STAT_COUNTER_TYPE.STATS_SOUT_SENT_BYTES.ToString(), STAT_COUNTER_TYPE.STATS_SOUT_SENT_BITRATE.ToString(), STAT_COUNTER_TYPE.STATS_AVG_SEND_TIME.ToString()});
            }
        }

        /// <summary>
        /// Same null-start, append-then-log flow as the other classes.
        /// </summary>
        public void LogStats()
        {
            string strLog = null;

            LogStats(ref strLog);
            if(strLog != null) LOG.INFO_SDK(strLog);
        }

        public void LogStats(ref string strLog)
        {
            // Prints the bitrate as stored, without the division by 8.0 that WriteStats applies.
            // Values come from the last RefreshStats.
            strLog += string.Format("\n" + 
                "OUTPUT VIDEO STATS {0}\n" + 
                "\t\tSent Packets:\t\t\t\t\t\t\t  {1}\n" + 
                "\t\tSent Media Blocks:\t\t\t\t\t\t  {2}\n" + 
                "\t\tSent Bytes:\t\t\t\t\t\t\t  {3}\n" + 
                "\t\tSend Bitrate:\t\t\t\t\t\t\t  {4}\n" + 
                "\t\tAverage Unit Send Time (microsec):\t\t  {5}",
            m_strTarget, m_nSendPackets, m_nSendBlocks, m_nSendBytes, m_nSendBitrate, m_nAvgSendTime);
        }
        
        /// <summary>
        /// Copies the five SOUT counters and the shared average-time counter into the fields.
        /// </summary>
        public void RefreshStats()
        {
            MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_SOUT_SENT_PACKETS.ToString(), out m_nSendPackets);
            MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_SOUT_SENT_BLOCKS.ToString(), out m_nSendBlocks);
            MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_SOUT_SENT_BYTES.ToString(), out m_nSendBytes);
            MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_SOUT_SENT_BITRATE.ToString(), out m_nSendBitrate);
            MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_AVG_SEND_TIME.ToString(), out m_nAvgSendTime);
        }

        /// <summary>
        /// Forwards the update under this target. The cached fields stay as they are until the next
        /// refresh.
        /// </summary>
        public bool UpdateStat(string strMediaStat, double nUpdateVal, out double nNewVal)
        {
            nNewVal = 0;
            return MediaStatsHandler.StatHandler.UpdateStat(m_strTarget, strMediaStat, nUpdateVal, out nNewVal);
        }

        /// <summary>
        /// Reads the registry directly and bypasses the cached fields.
        /// </summary>
        public bool GetStat(string strMediaStat, out double nStatVal)
        {
            nStatVal = 0;
            return MediaStatsHandler.StatHandler.GetStat(m_strTarget, strMediaStat, out nStatVal);
        }

        
        /// <summary>
        /// Leaves the counters registered; only the disposed flag is set.
        /// </summary>
        ~OutputStats()
        {
            InternalDispose(false);
        }

        /// <summary>
        /// Removes the five names from the constructor only when fDisposing is true, and only once.
        /// </summary>
        protected void InternalDispose(bool fDisposing)
        {
            if(!m_fIsDisposed)
            {
                if(fDisposing)
                {
                    MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_SOUT_SENT_PACKETS.ToString());
                    MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_SOUT_SENT_BLOCKS.ToString());
                    MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_SOUT_SENT_BYTES.ToString());
                    MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_SOUT_SENT_BITRATE.ToString());
                    MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_AVG_SEND_TIME.ToString());
                }

                m_fIsDisposed = true;
            }
        }

        /// <summary>
        /// Finalization is suppressed before the counters are removed.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            InternalDispose(true);
        }
    }
}
