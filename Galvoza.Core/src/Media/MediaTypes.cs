using System;
using Galvoza.Core.Media.RTSP;
using Galvoza.Core.Media.RTP;
using Galvoza.Core.Utilities;

namespace Galvoza.Core.Media
{
    /// <summary>
    /// Enumerator of RTP Profile types.
    /// </summary>
    public enum ProfileType : uint
    {
        /// <summary>
        /// Values are explicit: 0 means no profile.
        /// </summary>
        PFL_NONE = 0,
        PFL_RTP_AVP = 1,
        PFL_RTP_CDSF = 2,
    }

    /// <summary>
    /// Values are sequential from 0, with MMT_UNKNOWN as the default.
    /// </summary>
    public enum MediaMajorType : uint
    {
        MMT_UNKNOWN = 0,
        MMT_VIDEO,
        MMT_AUDIO,
        MMT_MULTIPLEXED,
        MMT_DATA,
    };

    /// <summary>
    /// Values are sequential from 0, so inserting a member renumbers every codec after it.
    /// </summary>
    public enum MediaMinorType : uint
    {
        MMT_UNKNOWN = 0,
        MMT_AUDIO_G711_ULAW,
        MMT_AUDIO_PCM16,
        MMT_AUDIO_G728,
        MMT_VIDEO_H261,
        MMT_VIDEO_MPEG4,
        MMT_VIDEO_JPEG,
        MMT_VIDEO_H263,
        MMT_VIDEO_MPEG2,
        MMT_VIDEO_MPEG2_ES,
        MMT_MULTI_MPEG_TS,
        MMT_MULTI_MPEG_TS_PROG,
        MMT_MULTI_MPEG_PS,
        MMT_MULTI_MPEG_PS_PROG,
        MMT_VIDEO_MPEG1_ES,
        MMT_AUDIO_MPEG1,
        MMT_AUDIO_MPEG2,
        MMT_VIDEO_MJPEG,
        MMT_AUDIO_G711_ALAW,
        MMT_DATA_SERIAL,
        MMT_DATA_BIO,
        MMT_AUDIO_AAC,
        MMT_VIDEO_MJPEG_INTERLACED,
        MMT_VIDEO_MPEG1,
        MMT_MEDIA_MULTIPLE,
        MMT_VIDEO_JPEG2000,
        MMT_VIDEO_WMV8,
        MMT_AUDIO_WMA2,
        MMT_VIDEO_H263_PREINTERLACED,
        MMT_VIDEO_MSMPEG4V3,
        MMT_VIDEO_H264,
        MMT_VIDEO_ADV601,
        MMT_VIDEO_DIGIMASTER,
        MMT_VIDEO_FLV,
        MMT_DATA_EVENT,
        MMT_VIDEO_HIK,
        MMT_VIDEO_MPEG4_FIELDMODE,
        MMT_VIDEO_TRIPLEX_60D,
        MMT_VIDEO_BLADE_MPEG4,
        ASF,
        MMT_AUDIO_AMR,
        MMT_VIDEO_BITMAP,
        /// <summary>
        /// Record server playback types: MPEG-4 part 10 without a stored config, H.264 baseline
        /// (PSP), MPEG with timestamps (sent as already interlaced).
        /// </summary>
        Mpeg4Part10,
        H264BaselinePSP,
        MPGTimestamp,
    };

    /// <summary>
    /// Values are explicit, from 0 to 29.
    /// </summary>
    public enum MediaFamilyType : ushort
    {
        MFT_UNKNOWN                 =       0,
        MFT_BOGHALL                 =       1,
        MFT_CYDARIA                 =       2,
        MFT_LORVALIA                 =       3,
        MFT_ADDIEWELL               =       4,
        MFT_CALDER                  =       5,
        MFT_HILLEND                 =       6,
        MFT_EVROZA                =       7,
        MFT_LINNBURN                =       8,
        MFT_DEERPARK                =       9,
        MFT_WESTWOOD                =       10,
        MFT_IXRAVEL                =       11,
        MFT_TALDAZO_LIVE          =       12,
        MFT_TALDAZO_RECORD        =       13,
        MFT_LORSAVEX              =       14,
        MFT_DECHMONT                =       15,
        MFT_WELVARA                 =       16,
        MFT_RENSAVAN_LIVE           =       17,
        MFT_RENSAVAN_RECORD         =       18,
        MFT_VALVITRO              =       19,
        MFT_MIVITRO               =       20,
        MFT_FENBEDEX               =       21,
        MFT_UPHALL                  =       22,
        MFT_LINLITHGOW              =       23,
        MFT_DALMENY                 =       24,
        MFT_VELMEVEX                =       25,
        MFT_LANRIRIX            =       26,
        MFT_RALDETOR               =       27,
        MFT_SYTATOR                =       28,
        MFT_DRARENEX               =       29,
        /// <summary>
        /// Caller spellings of "no particular family" (MultiSession, MPProgSource).
        /// </summary>
        MMFT_ANY                    =       MFT_UNKNOWN,
        MFT_STANDARD                =       MFT_UNKNOWN,
        /// <summary>
        /// Rensavan layer spellings: its live and record streams, with RawMPEGV ORed in as no
        /// family of its own.
        /// </summary>
        LiveMPEGV                   =       MFT_RENSAVAN_LIVE,
        RecordMPEGV                 =       MFT_RENSAVAN_RECORD,
        RawMPEGV                    =       MFT_UNKNOWN,
        /// <summary>
        /// An audio stream played back by the record server (its decoder is created on media).
        /// </summary>
        Audio                       =       30
    }

    /// <summary>
    /// Values are explicit, 0 to 9, stored as a long; NONE is 9, not 0.
    /// </summary>
    public enum MediaSnkCtrl : long
    {
        RESYNC = 0,
        POSITION_CHANGED = 1,
        SPEED_CHANGED = 2,
        STOPPED = 3,
        SOURCE_SHUTDOWN = 4,
        STARTED = 5,
        PAUSED = 6,
        UNPAUSED = 7,
        SET_UTC_STARTTIME = 8,
        NONE = 9,
        /// <summary>
        /// Stream states the RTSP server session reports to its sinks (10 to 17) and the channel
        /// commands of MediaChannel (18 to 21).
        /// </summary>
        CTRL_STREAM_INIT = 10,
        CTRL_STREAM_REINIT = 11,
        CTRL_STREAM_BUFFERING = 12,
        CTRL_STREAM_TIMEOUT = 13,
        CTRL_STREAM_BEGIN = 14,
        CTRL_STREAM_PLAY = 15,
        CTRL_STREAM_END = 16,
        CTRL_STREAM_TIMED_BUFFERING = 17,
        STOP_RECEIVE = 18,
        STOP_TRANSMIT = 19,
        DETACH = 20,
        RESTART = 21,
        /// <summary>
        /// Flush: the sink drops what it holds undecoded. RequestKeyFrame: the sink has a key frame
        /// requested from its source (both handled by the client SDK's VideoControl).
        /// </summary>
        Flush = 22,
        RequestKeyFrame = 23,
        /// <summary>
        /// The record server's segment export hands its recording info to the export sink as the
        /// export ends.
        /// </summary>
        ExportCancel = 24
    }

    /// <summary>
    /// StartTimeout is 0, so a default reason reads as StartTimeout.
    /// </summary>
    public enum SrcDispReason
    {
        StartTimeout,
        LastSinkDetach,
        RxTimeout,
        UserDisposal,
        RefreshTimeout
    }

    /// <summary>
    /// Flags to indicate status of sample delivered by media entry.
    /// </summary>
    [Flags]
    public enum PacketType : uint
    {
        /// <summary>
        /// PKT_DEFAULT is 0 and so cannot be tested with a mask; a whole keyframe ending a frame
        /// sets 0x0001 | 0x0002 | 0x0020 = 0x0023.
        /// </summary>
        PKT_DEFAULT = 0,
        PKT_ENDOFFRAME = 0x0001,
        PKT_KEYFRAME = 0x0002,
        PKT_PFRAME = 0x0004,
        PKT_BFRAME = 0x0008,
        PKT_RTPCTRL = 0x0010,
        PKT_WHOLEFRAME = 0x0020,
        PKT_STARTOFFRAME = 0x0040,
        /// <summary>
        /// The hex values are written at different widths, but each is still a single bit.
        /// </summary>
        PKT_RESYNC = 0x80,
        PKT_SEG_LAST = 0x0100,
        PKT_IFRAMEWAIT = 0x200,
        PKT_PREINTERLACED = 0x400,
        PKT_OSDTEXTANDWM = 0x800,
        PKT_WATERMARKED = 0x1000,
        PKT_DATALOSS = 0x2000,
        PKT_RTP_PACKETISED = 0x4000,
        PKT_INTERLACED = 0x8000,
        /// <summary>
        /// The bit 0x10000 does not fit in 16 bits, so the type needs to be wider than ushort.
        /// </summary>
        PKT_DONOTDISPLAY = 0x10000,
        /// <summary>
        /// The payload is audio (set by the segment session; the recorder tags such blocks as
        /// audio).
        /// </summary>
        Audio = 0x20000,
        /// <summary>
        /// The stream format changed from this packet on; the file export sink drops such packets.
        /// </summary>
        FormatChange = 0x40000,
        /// <summary>
        /// The first packet of a new stream; a key frame that the decoder must decode and show
        /// (both set by the client SDK's VideoControl).
        /// </summary>
        Begin = 0x80000,
        ForceDecode = 0x100000,
        /// <summary>
        /// Access-layer spelling of a whole frame in one packet.
        /// </summary>
        MediaPacket = PKT_STARTOFFRAME | PKT_ENDOFFRAME | PKT_WHOLEFRAME,
        /// <summary>
        /// Access-layer spellings that set no flag of their own (the sources OR them in beside
        /// the frame flags).
        /// </summary>
        MEDIA_datATTR = PKT_DEFAULT,
        MediaTime = PKT_DEFAULT,
        Data = PKT_DEFAULT,
        None = PKT_DEFAULT,
        Normal = PKT_DEFAULT,
        MediaHeader = PKT_DEFAULT,
        MediaInit = PKT_DEFAULT,
        MediaType = PKT_DEFAULT,
        MPEG4I = PKT_DEFAULT,
        Synced = PKT_DEFAULT,
        Valid = PKT_DEFAULT,
        SkipPacing = PKT_DEFAULT,
        UserDefinedData = PKT_DEFAULT,
        /// <summary>
        /// Record server flags (playback and segment sessions): MetaXml and MarkerThisNTP tag an
        /// inline XML metadata packet and its NTP time mark.
        /// </summary>
        MetaXml = 0x200000,
        MarkerThisNTP = 0x400000
    }

    /// <summary>
    /// Picture coding type codes
    /// </summary>
    public enum PictureCodingType
    {
        /// <summary>
        /// The explicit 0 marks an unknown type; I, P and B frames follow as 1, 2 and 3.
        /// </summary>
        PCT_UNKNOWN = 0,			// type unknown
        PCT_INTRA,					// I-frame
        PCT_PREDICTIVE,				// P-frame
        PCT_BIDIRECTIONALY_PREDICTIVE,// B-frame		
    }

    /// <summary>
    /// Transport protocol type
    /// </summary>
    [Flags]
    public enum TransportProtocol : byte
    {
        /// <summary>
        /// RTP is 0 and so has no bit of its own; test for it by equality, not by mask.
        /// </summary>
        RTP = 0,
        VSIP = 1
    };

    /// <summary>
    /// PCM audio format
    /// </summary>
    public struct PCMAUDIOFORMAT
    {
        /// <summary>
        /// All fields are int; a default instance has every field set to zero.
        /// </summary>
        public int nClockFreq;
        public int nSamples;
        public int nChannels;
        public int nBpSample;
        public int wFlags;
    }

    /// <summary>
    /// YUV video format
    /// </summary>
    public struct YUVVIDEOFORMAT
    {
        /// <summary>
        /// All fields are int; a default instance has zero width and height.
        /// </summary>
        public int nWidth;
        public int nHeight;
        public int nColResDivH;
        public int nColResDivV;
        public int nFormat;
        public int nBpp;
        public int nFourCC;
        public int wFlags;
    }

    /// <summary>
    /// RGB video format
    /// </summary>
    public struct RGBVIDEOFORMAT
    {
        /// <summary>
        /// All fields are int; a default instance has zero size and zero masks.
        /// </summary>
        public int nWidth;
        public int nHeight;
        public int nMaskRed;
        public int nMaskGreen;
        public int nMaskBlue;
        public int nMaskAlpha;
        public int nBpp;
        public int wFlags;
        public int nFormat;
    }

    public enum MediaFormatType
    {
        /// <summary>
        /// MFT_VIDEO_RGB is 0, so an unset format type reads as RGB.
        /// </summary>
        MFT_VIDEO_RGB = 0,
        MFT_VIDEO_YUV = 1,
        MFT_VIDEO_RGBA = 2,
        MFT_DATA_OSDTEXT = 3,
        MFT_AUDIO_PCM = 4
    }

    public struct MEDIA_SAMPLE_TYPE
    {
        /// <summary>
        /// objFormatData is typed as object, so reading it needs a cast.
        /// </summary>
        public MediaMajorType nMajorType;
        public MediaFormatType nFormatType;
        public object objFormatData;
    }

    public enum STAT_HANDLER_TYPE
    {
        /// <summary>
        /// Values are explicit, from 0 to 4.
        /// </summary>
        STAT_HANDLER_INPUT = 0,
        STAT_HANDLER_OUTPUT = 1,
        STAT_HANDLER_WRITE = 2,
        STAT_HANDLER_DECODE = 3,
        STAT_HANDLER_RENDER = 4
    }

    public enum STAT_CONTEXT_TYPE
    {
        /// <summary>
        /// Values are explicit, from 0 to 2.
        /// </summary>
        STAT_CONTEXT_NETWORK = 0,
        STAT_CONTEXT_DISK = 1,
        STAT_CONTEXT_CAPTUREDEVICE = 2,
    }

    public enum STAT_COMPUTE_TYPE
    {
        /// <summary>
        /// STATS_LAST is 0, so it is the default compute type.
        /// </summary>
        STATS_LAST = 0,
        STATS_COUNTER = 1,
        STATS_MAX = 2,
        STATS_MIN = 3,
        STATS_DERIVATIVE = 4,
        STATS_AVERAGE = 5
    }

    public enum STAT_COUNTER_TYPE
    {
        /// <summary>
        /// Values are explicit, from 0 to 33, and the blank lines group related counters.
        /// </summary>
        STATS_INPUT_BITRATE = 0,
        STATS_READ_BYTES = 1,
        STATS_READ_PACKETS = 2,
        STATS_READ_BLOCKS = 3,
        STATS_READ_DROPPED_PACKETS = 4,
        STATS_READ_OUTOFSEQ_PACKETS = 5,

        STATS_AVG_BLOCK_READ_TIME = 6,
        STATS_PLAYED_AUDIO_BUFFERS = 7,
        STATS_DROPPED_AUDIO_BUFFERS = 8,

        STATS_DECODED_AUDIO_BLOCKS = 9,
        STATS_DECODED_VIDEO_BLOCKS = 10,

        STATS_DECODED_VIDEO_COUNT = 11,
        STATS_DECODED_AUDIO_COUNT = 12,
        STATS_DECODED_SESSION_TIME = 13,

        STATS_DECODED_AUDIO_ERR = 14,
        STATS_DECODED_VIDEO_ERR = 15,

        STATS_AVG_VIDEO_DECODE_TIME = 16,
        STATS_AVG_AUDIO_DECODE_TIME = 17,

        STATS_DECODED_SUBTITLES = 18,

        STATS_SOUT_SENT_PACKETS = 19,
        STATS_SOUT_SENT_BYTES = 20,
        STATS_SOUT_SENT_BLOCKS = 21,
        STATS_SOUT_SENT_BITRATE = 22,

        STATS_WOUT_SENT_PACKETS = 23,
        STATS_WOUT_SENT_BYTES = 24,
        STATS_WOUT_SENT_BLOCKS = 25,
        STATS_WOUT_SENT_BITRATE = 26,
        STATS_AVG_SEND_TIME = 27,

        STATS_DISPLAYED_PICTURES = 28,
        STATS_DROPPED_PICTURES = 29,

        STATS_VIDEO_AVG_FRAME_RENDER_TIME = 30,
        STATS_AUDIO_AVG_BUFFER_RENDER_TIME = 31,

        STATS_VIDEO_FRAME_RATE = 32,
        STATS_AUDIO_SAMPLE_RATE = 33,

        /// <summary>
        /// The native decoder's and renderer's own counters, which the client SDK's VideoControl
        /// copies out by name.
        /// </summary>
        STAT_PACKETS_FOR_PROCESSING = 34,
        STAT_PACKETS_DISCARDED = 35,
        STAT_PACKETS_PROCESSED = 36,
        STAT_PACKETS_REPAIRED = 37,
        STAT_BYTES_RECEIVED = 38,
        STAT_BYTES_DISCARDED = 39,
        STAT_RENDER_FRAMES_READY = 40,
        STAT_RENDER_FRAMES_DROPPED = 41,
        STAT_RENDERED_FRAMES_PER_SECOND = 42
    }

    /// <summary>
    /// This handler takes no arguments and returns nothing.
    /// </summary>
    public delegate void KeyframeRequestHandler();

    /// <summary>
    /// The stat handler is IDisposable, so whoever owns an instance disposes of it.
    /// </summary>
    public interface IStatHandler : IDisposable
    {
        bool GlobalHandler { get; set; }
        STAT_CONTEXT_TYPE HandlerContext { get; set; }
        STAT_HANDLER_TYPE HandlerType { get; }

        string[] ListAvailableStats { get; }

        void LogStats();
        void LogStats(ref string strLogString);
        void RefreshStats();

        /// <summary>
        /// Stats are looked up by name; the new value comes back through an out parameter and the
        /// bool is the result of the call.
        /// </summary>
        bool UpdateStat(string strMediaStat, double nUpdateVal, out double nNewVal);
        bool GetStat(string strMedaStat, out double nStatVal);
    }

    /// <summary>
    /// This delegate is internal, so it is visible only within this assembly.
    /// </summary>
    internal delegate void StartSend(MediaEntry mPacket);
    
}
