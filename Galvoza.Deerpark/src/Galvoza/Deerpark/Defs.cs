/*
 * Declares the shared encoder, video and parse enums, the callback raised when a stream loses its
 * sinks, and the five-field MJPEG scan header.
 */
using System;

namespace Galvoza.Deerpark
{
    delegate void SinkDetached();

    enum EncoderFormat
    {
        NONE, MPEG2, MJPEG, G711
    }

    enum VideoFormat
    {
        UNKNOWN, NTSC, PAL, PAL60
    }

    enum JpegQTable
    {
        CRCB, Y
    }

    enum BitRateLimitMethod
    {
        NONE, DYNAMIC_Q_CONTROL, SCALE, UNKNOWN
    }

    enum ParseState
    {
        HEADER, CONTENT
    }

    struct MJpegScanHeader
    {
        public UInt16 nSOS;
        public UInt16 nPduLen;
        public UInt16 nHeaderLen;
        public UInt16 nSequence;
        public UInt32 nTimestamp;
    }
}
