#define NMX_ASSERT

using System;
using Galvoza.Core.Logging;

namespace Galvoza.Core.Media
{
    /// <summary>
    /// Class represents a block container
    /// </summary>
    public sealed class PktBlock
    {
        public enum Code
        {
            MediaData = 0,
            Watermark,
            HBOSD,
            DataLoss,
            AudioPayload = 4,
            /// <summary>
            /// Block kinds the record server's playback reads but nothing writes yet: a whole
            /// frame, a redundant copy to skip, inline XML metadata.
            /// </summary>
            Frame = 5,
            Redundant = 6,
            InlineMetadata = 7,
        }

        /// <summary>
        /// The marker is the ASCII text "PKTH" read as a little-endian Int32, which equals
        /// MarkerInt.
        /// </summary>
        public const String MarkerString = "PKTH";
        public const int MarkerInt = 0x48544B50; //'PKTH'
        /// <summary>
        /// Header layout: marker at 0, code at 4, total length at 8, reserved at 12, then data from
        /// 16.
        /// </summary>
        public const int HeadLength = 16;
        public const int DataOffset = 16;
        public const int ReservedOffset = 12;
        public const int LengthOffset = 8;
        public const int CodeOffset = 4;

        /// <summary>
        /// write a block of data, including the block header
        /// </summary>
        /// <param name="code">code</param>
        /// <param name="src">src buffer</param>
        /// <param name="srcOff">src offset</param>
        /// <param name="dest">dest buffer</param>
        /// <param name="destOff">dest offset</param>
        /// <param name="count">data count</param>
        /// <returns>length of block</returns>
        public static int WriteBlock(Code code, byte[] src, int srcOff, byte[] dest, int destOff, int count)
        {
            // The stored length includes the header; for example, 100 data bytes give a block
            // length of 116.
            int length = count + HeadLength;

            // BitConverter uses the machine byte order, so blocks are only portable between hosts
            // that have the same endianness.
            byte[] raw = BitConverter.GetBytes(MarkerInt);
            Buffer.BlockCopy(raw, 0, dest, destOff, 4);

            raw = BitConverter.GetBytes((int)code);
            Buffer.BlockCopy(raw, 0, dest, destOff + CodeOffset, 4);

            raw = BitConverter.GetBytes(length);
            Buffer.BlockCopy(raw, 0, dest, destOff + LengthOffset, 4);

            // leave reserved at 0
            for (int i = 0; i < 4; i++)
            {
                dest[destOff + ReservedOffset + i] = 0;
            }

            // dest must have room for count + HeadLength bytes from destOff; no bounds check is
            // made before the copy.
            Buffer.BlockCopy(src, srcOff, dest, destOff + DataOffset, count);

            return (length);
        }

        public static bool IsValidBlock(byte[] input, int offset, out Code code, out int length)
        {
            code = (Code)(-1);
            length = 0;

            // ensure we have enough space for a header
            if ((input.Length - offset) < HeadLength)
            {
                return (false);
            }

            // check header bits
            int marker = BitConverter.ToInt32(input, offset);
            if (marker != MarkerInt)
            {
                return (false);
            }

            // extract length
            length = BitConverter.ToInt32(input, offset + LengthOffset);

            // make sure there's enough data for the entire block
            if (length < HeadLength || (input.Length - offset) < length)
            {
                return (false);
            }

            // The code is cast without checking, so values outside the enum are returned as they
            // are.
            code = (Code)BitConverter.ToInt32(input, offset + CodeOffset);

            return (true);
        }

        /// <summary>
        /// get a block from a buffer with the specified offset
        /// </summary>
        /// <param name="input"></param>
        /// <param name="offset"></param>
        public static PktBlock GetBlock(byte[] input, int offset)
        {
            Code code;
            int length;

            // make sure we have a valid block
            if (false == IsValidBlock(input, offset, out code, out length))
            {
                return (null);
            }

            // extract data
            byte[] data = new byte[length - HeadLength];
            Buffer.BlockCopy(input, offset + HeadLength, data, 0, length - HeadLength);
            return (new PktBlock(code, length, data));
        }

        private PktBlock(Code code, int length, byte[] data)
        {
            m_code = code;
            m_length = length;
            m_data = data;
        }

        public Code BlockCode {get{return(m_code);}}
        public int BlockLength {get{return(m_length);}}
        public int DataLength {get{return(m_data.Length);}}
        public byte[] Data {get{return(m_data);}}

        private Code m_code;
        private int m_length;
        private byte[] m_data;
    }
    /// <summary>
    /// This class contains 3 different types of times : daytime, absolute QT time and RTP timestamps
    /// Since this is for real-time and is by definition, linear, in order to avoid
    /// the use of big integers, the scale of the timestamps has been chosen to be long integers
    /// in the case of QT and RTP.
    /// </summary>
    public class MediaTime
    {
        #region Const vars

        /// <summary>
        /// 2^32 ticks at 90 kHz is about 47,721,858,844 microseconds, the span at which a 32-bit
        /// RTP clock wraps.
        /// </summary>
        public const long MAX_RTP_CLOCK_USECS_90Khz = (((long) 1) << 32) * 1000000 / 90000;	//32 bits wrap around = 47 721.858844 secs

        public const uint RTP_CLOCK_FREQ_90Khz = 90000;

        public const uint CLOCK_FREQ_8Khz = 8000;
        public const uint DATETIME_TICKS = 10000000;
        public const uint MILLISECONDS = 1000; 
        public const uint MICROSECONDS = 1000000;
        public const uint NANOSECONDS = 1000000000;

        /// <summary>
        /// Caller spellings of the time scales above.
        /// </summary>
        public const uint RESOLUTION_90kHz = RTP_CLOCK_FREQ_90Khz;
        public const uint RESOLUTION_100NANOS = DATETIME_TICKS;
        public const uint TIME_SCALE_MS = MILLISECONDS;
        public const uint TIME_SCALE_RTP_90KHZ = RTP_CLOCK_FREQ_90Khz;

        /// <summary>
        /// Time scales as an enum, cast to uint for ConvertTime.
        /// </summary>
        public enum NumericRate : uint
        {
            MS = MILLISECONDS,
            STANDARD_CLOCK = RTP_CLOCK_FREQ_90Khz
        }

        #endregion

        #region Public Static Methods

        public static ulong GetAbsTimestamp()
        {
            return ((ulong)DateTime.UtcNow.Ticks);
        }

        public static ulong GetQTAbsTimestamp()
        {
            DateTime DotNetZero = new DateTime(1, 1, 1, 0, 0, 0, 0);
            DateTime QTZero = new DateTime(1904, 1, 1, 0, 0, 0, 0);
            TimeSpan ts = QTZero - DotNetZero;
            // The timestamp is in whole seconds since 1904-01-01, which is the QuickTime epoch.
            ulong t = (ulong) DateTime.UtcNow.Ticks / DATETIME_TICKS;
            t -= (ulong) ts.TotalSeconds;
            return t;
        }

        public static ulong GetTimestamp()
        {
            // DateTime ticks are 100 ns, so dividing by 10 gives microseconds and by 10000 gives
            // milliseconds.
            return ((ulong)DateTime.UtcNow.Ticks/10);
        }
        public static ulong GetTimestampMS()
        {
            return ((ulong)DateTime.UtcNow.Ticks/10000);
        }

        /// <summary>
        /// Calculate ceil(log2(value))
        /// </summary>
        /// <param name="val">value</param>
        private static ushort ilog2(ulong val)
        {
            // The result is the smallest shift with val <= 2^shift; for example ilog2(0) =
            // ilog2(1) = 0 and ilog2(90000) = 17.
            ulong nextbit = 1;

            for (int shift = 0; shift < 64; shift++)
            {
                if (val <= nextbit)
                {
                    return ((ushort)shift);
                }

                nextbit <<= 1;
            }

            return (64);
        }

        /// <summary>
        /// Convert between media timestamps
        /// </summary>
        /// <param name="t">time to convert</param>
        /// <param name="oldTimeScale">existing timescale</param>
        /// <param name="newTimeScale">new timescale</param>
        public static ulong ConvertTime(ulong t, uint oldTimeScale, uint newTimeScale)
        {
            if (oldTimeScale == 0)
            {
                throw new Exception("MediaTime.ConvertTime :Divide by 0");
            }

            // If the bit counts add up to 64 or less, the product fits in a ulong. For example, at
            // 90 kHz (17 bits) integer math is used for t up to 2^47.
            if ((ilog2(t) + ilog2(newTimeScale)) <= 64)
            {
                return ((t * newTimeScale) / oldTimeScale);
            }
            else
            {
                // use floating point since the product could overflow
                double dfactor = (newTimeScale / (double)oldTimeScale);
                // The floating-point path keeps about 53 bits of precision, so very large results
                // may be off by a few units.
                dfactor *= t;
                ulong result = (ulong)dfactor;

                return (result);
            }
        }

        #endregion
    }
}
