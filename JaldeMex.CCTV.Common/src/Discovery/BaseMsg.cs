/*
 * Encodes and decodes the fixed header shared by discovery messages as big-endian bytes: a
 * protocol ID, version, total length, UTC timestamp in whole seconds since 1970, local UTC offset
 * in seconds and message type. Senders build a message from the current clock and call the public
 * Serialise. That method runs the virtual Serialise to fill a stream, then writes the real byte
 * count into the length slot at offset 8. Receivers pass a MemoryStream to the stream constructor,
 * which reads the same fields in the same order and rejects a mismatched protocol ID or version.
 * TryGetMessageType reuses that constructor to read a buffer's type.
 */
using System;
using System.Text;
using System.Net;
using System.IO;

using Galvoza.Core.DataConn;
using Galvoza.Core.Utilities;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.Discovery
{
    internal class BaseMsg
    {
        /// <summary>
        /// Unix epoch in UTC; GetSeconds and FromSeconds measure whole seconds from it.
        /// </summary>
        private static readonly DateTime sm_1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public const int ProtocolID = 0x50444352; // 'PDCR'
        public const int CurrentVersion = 0x00010002;

        private int m_version;
        private DateTime m_utcTimestamp;
        private TimeSpan m_utcOffset;

        private MsgType m_messageType;
        /// <summary>
        /// Total serialised byte count read from a received header; messages built locally leave it
        /// at zero.
        /// </summary>
        private long m_length;

        /// <summary>
        /// Sender endpoint for received messages; null for messages built locally and for headers
        /// parsed by TryGetMessageType.
        /// </summary>
        private IPEndPoint m_remAddr;

        protected static long GetSeconds(DateTime utcTime)
        {
            // Casting TotalSeconds truncates toward zero, so 1.9 s after the epoch gives 1, and
            // times before 1970 give negative values.
            return (long)(utcTime - sm_1970).TotalSeconds;
        }

        protected static DateTime FromSeconds(long seconds)
        {
            DateTime time = sm_1970.AddSeconds(seconds);
            // Rebuilding from the date parts yields a UTC value with no sub-second ticks.
            return new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second, DateTimeKind.Utc);
        }

        protected static byte[] ReadBytes(MemoryStream stream, int count)
        {
            ParamCheck.NotNegative(count);

            // Checks the remaining bytes first, so a short buffer throws instead of returning a
            // partly filled array.
            if (stream.Length - stream.Position < count)
            {
                throw new ArgumentException("Not enough bytes in the buffer");
            }

            byte[] buffer = new byte[count];
            int read = 0;

            while (read < count)
            {
                read += stream.Read(buffer, read, count - read);
            }

            return buffer;
        }

        protected static long ReadLong(MemoryStream stream)
        {
            byte[] buffer = ReadBytes(stream, 8);

            // The wire order is big-endian, so bytes are reversed on little-endian hosts around
            // each BitConverter call; WriteLong, WriteInt and ReadInt do the same.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(buffer);
            }

            return BitConverter.ToInt64(buffer, 0);
        }

        protected void WriteLong(MemoryStream stream, long value)
        {
            byte[] buffer = BitConverter.GetBytes(value);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(buffer);
            }

            stream.Write(buffer, 0, buffer.Length);
        }

        protected void WriteInt(MemoryStream stream, int value)
        {
            byte[] buffer = BitConverter.GetBytes(value);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(buffer);
            }

            stream.Write(buffer, 0, buffer.Length);
        }
        protected static int ReadInt(MemoryStream stream)
        {
            byte[] buffer = ReadBytes(stream, 4);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(buffer);
            }

            return BitConverter.ToInt32(buffer, 0);
        }

        public static bool TryGetMessageType(byte[] buffer, int count, out MsgType type)
        {
            type = MsgType.Unknown;

            try
            {
                // Parses only the header through the stream constructor. Any failure, such as
                // fewer than 32 bytes or a wrong protocol ID or version, is logged and reported as
                // false with the type left Unknown.
                MemoryStream stream = new MemoryStream(buffer, 0, count);
                BaseMsg msg = new BaseMsg(stream, null);
                type = msg.MessageType;
                return true;
            }
            catch (Exception e)
            {
                LOG.WARN(true, "Failed to get message type from stream: {0}", e);
                return false;
            }
        }

        /// <summary>
        /// Create a message for serialisation and transmission, setting the fields
        /// based on the current time.
        /// </summary>
        /// <param name="messageType">The type of the message</param>
        protected BaseMsg(MsgType messageType)
        {
            DateTime localTime = DateTime.Now;

            m_messageType = messageType;
            m_version = CurrentVersion;
            m_utcTimestamp = localTime.ToUniversalTime();
            // Offset of the local zone at the same instant, sent as whole seconds; for example
            // +05:30 becomes 19800.
            m_utcOffset = TimeZone.CurrentTimeZone.GetUtcOffset(localTime);
        }

        /// <summary>
        /// Deserialise a message from a buffer, basically messing with the lowest level
        /// of the fields that must be present in all messages.
        /// </summary>
        /// <param name="stream">The stream containing a serialised message</param>
        protected BaseMsg(MemoryStream stream, IPEndPoint remAddr)
        {
            // Reads must follow the exact order Serialise writes: ID, version, length, seconds,
            // offset, type, 32 bytes in all.
            int proto = ReadInt(stream);
            if (ProtocolID != proto)
            {
                throw new ArgumentException("Invalid protocol ID found");
            }

            m_version = ReadInt(stream);
            // Only an exact version match is accepted.
            if (CurrentVersion != m_version)
            {
                throw new ArgumentException("Invalid version number found");
            }

            m_length = ReadLong(stream);

            long seconds = ReadLong(stream);
            m_utcTimestamp = FromSeconds(seconds);
            m_utcOffset = TimeSpan.FromSeconds(ReadInt(stream));

            m_messageType = (MsgType)ReadInt(stream);
            m_remAddr = remAddr;
        }

        protected long Length { get { return m_length; } }

        /// <summary>
        /// Write the fields of the message into the stream, so it can be 
        /// sent over a network connection.
        /// </summary>
        /// <param name="stream">The stream to write the message to</param>
        protected virtual void Serialise(MemoryStream stream)
        {
            WriteInt(stream, ProtocolID);
            WriteInt(stream, m_version);
            // Placeholder for the total length, overwritten by the public Serialise once the whole
            // message is written.
            WriteLong(stream, 0);

            WriteLong(stream, GetSeconds(m_utcTimestamp));
            WriteInt(stream, (int)m_utcOffset.TotalSeconds);

            WriteInt(stream, (int)m_messageType);
        }

        public int Version { get { return m_version; } }
        public DateTime UtcTimestamp { get { return m_utcTimestamp; } }
        public TimeSpan UtcOffset { get { return m_utcOffset; } }
        public MsgType MessageType { get { return m_messageType; } }

        public byte[] Serialise()
        {
            MemoryStream stream = new MemoryStream();
            Serialise(stream);

            // Offset 8 follows the 4-byte protocol ID and 4-byte version, so the header must be
            // the first thing the virtual Serialise writes. The length counts header and body, and
            // ToArray returns the whole buffer regardless of the stream position.
            stream.Seek(8, SeekOrigin.Begin);
            long length = stream.Length;

            byte[] array = BitConverter.GetBytes(length);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(array);
            }
            stream.Write(array, 0, array.Length);

            return stream.ToArray();
        }

        public IPEndPoint RemoteAddress { get { return m_remAddr; } }
    }
}
