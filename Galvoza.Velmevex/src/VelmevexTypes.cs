using System.Net.Sockets;
using System.Runtime.InteropServices;
using Galvoza.Core.Utilities;
using Galvoza.Core.Messaging;
using System.Timers;

namespace Galvoza.Velmevex
{
    public enum DigimasterResolution : byte {
        NTSC_CIF  = 1,
        NTSC_2CIF = 2,
        NTSC_4CIF = 4,
        /// <summary>
        /// PAL values are 17 and up, from letter offsets: 'A' gives 17, 'B' gives 18 and 'D' gives
        /// 20.
        /// </summary>
        PAL_CIF   = (byte)'A' - (byte)'A' + 17,
        PAL_2CIF  = (byte)'B' - (byte)'A' + 17,
        PAL_4CIF  = (byte)'D' - (byte)'A' + 17,
    }
    public enum DigimasterRecReason : byte {
        NOT_REC      = 0,
        TIME_REC     = 1,
        ALARM_REC    = 2,
        MOTION_REC   = 3,
        USER_REC     = 4,
        MANUAL_REC   = 5,
        PREVIOUS_REC = 6,      
    }

    public enum DigimasterFlags : byte {
        FRAME_NOFLAGS  = 0,
        FRAME_FLAG_SORB= 2,
    }

    /// <summary>
    /// Camera (channel) numbers in a frame header are zero based; the channel masks sent to the
    /// recorder are 32 bits wide, so the highest is 31.
    /// </summary>
    public enum eChanID : byte {
       CHANNEL_MAX = 31,
    }

    public enum DigimasterFrameType : byte {
       FRAME_TYPE_IFRAME  = 1,
       FRAME_TYPE_PFRAME  = 0,
       FRAME_TYPE_NULL    = 2,
       FRAME_TYPE_CHSTART = 3,
       FRAME_TYPE_CHEND   = 4,
       FRAME_TYPE_RIFRAME = 5,
       FRAME_TYPE_BLANK   = 6,
       FRAME_TYPE_EVENT   = 7,
       FRAME_TYPE_END     = 8,
       FRAME_TYPE_START   = 9,
       FRAME_TYPE_AUDIO   = 10,
       FRAME_TYPE_AUDIO_START=11,
       FRAME_TYPE_AUDIO_END  =12,
    }
    
    /// <summary>
    /// Digimaster Video Frame
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack=1)]
    public struct sDVRIN_VFRAME {
        [FieldOffset(0)]  public byte cid;        //camera number
        [FieldOffset(1)]  public byte codec;      //compression resolution 
        [FieldOffset(2)]  public byte flags;      //64-bit support etc. 
        [FieldOffset(3)]  public byte version;    //version of frame     
        [FieldOffset(4)]  public uint dataSize;   //image data size    (Network byte order)
        /// <summary>
        /// Stored as one byte, at offset 8, because the enum's underlying type is byte.
        /// </summary>
        [FieldOffset(8)]  public DigimasterFrameType frameType;//frame type      P-Frame, I-Frame, Blank, etc. 
        [FieldOffset(9)]  public byte subsec;     //subsecond (100th of second)
        [FieldOffset(10)] public DigimasterResolution resolution;//image resolution
        [FieldOffset(11)] public byte frameRate;  //playback speed of frame
        [FieldOffset(12)] public uint sec;        //second part of timestamp   (Network byte order)
        /// <summary>
        /// The 8-byte sequence field ends at offset 24, which sets the header size.
        /// </summary>
        [FieldOffset(16)] public ulong seq;       //sequence number of frame    (Network byte order)
    }
    
    public enum VelmevexSessionType 
    {
        LIVE,
        PLAYBACK
    };
    
    /// <summary>
    /// Connection State machine for a Velmevex application session
    /// </summary>
    public enum VelmevexSessionState {
        IDLE,
        NEGOTIATING_CONNECTION,
        OPENING_MEDIA_STREAM,
        RESTARTING_SOURCE,
        STREAMING,
        STOPPED,
        PAUSED
    };
}
