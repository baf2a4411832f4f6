/*
 * Declares the sink interface that transport stream packets are pushed into, a packed MJPEG scan
 * header, and enums for file creation, encoder format, bit rate limiting, video format and JPEG
 * quantization tables.
 */
using System.Runtime.InteropServices;

using Galvoza.Core.Media;

namespace Galvoza.Calder
{
    internal interface ITsPktSink
    {
        /// <summary>
        /// Called with each TS packet; MPTSElemenSource drops packets whose PID differs from its
        /// own stream.
        /// </summary>
        void SendPacket(Galvoza.Core.Media.Mpeg2TS.TSPacket tsp);
        BaseMedSrc[] GetSources();
        ushort[] GetHandledPids();
    }

    /// <summary>
    /// Sequential layout with Pack = 1 keeps the four ushorts and the uint adjacent in field order
    /// with no padding, so the struct takes 12 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct MJpegScanHeader
    {
        public ushort nSOS;
        public ushort nPduLen;
        public ushort nHeaderLen;
        public ushort nSequence;
        public uint nTimestamp;
    }

    internal enum FileCreationMode
    {
        VIDEO_ONLY = 0,
        AUDIO_ONLY = 1,
        AV_SYNC = 2,
        MULTI_CLIP = 3,
        MULTI_CLIP_SYNC = 4
    }

    internal enum EncoderFormat
    {
        NONE = 0,
        MPEG2 = 1,
        MJPEG = 2,
        G711 = 3
    }  

    internal enum BitRateLimitMethod
    {
        NONE = 0,
        DYNAMIC_Q_CONTROL = 1,
        SCALE = 2,
        UNKNOWN = 3
    }

    internal enum VideoFormat
    {
        UNKNOWN = 0,
        NTSC,
        PAL,
        PAL60,   
    }

    internal enum JpegQTable
    {
        CRCB = 0,
        Y = 1,
    }
}
