/*
 * A fixed four-byte header for RTP carried over TCP: byte 0 is the version, byte 1 the type, and
 * bytes 2–3 a 16-bit length stored little-endian on any host. Both Serialise and Deserialise
 * reverse the length bytes only on big-endian machines, and both lock on SyncRoot, which is the
 * instance itself.
 */
using System;
using System.IO;

using Galvoza.Core.Logging;
using Galvoza.Core.Utilities;

namespace Galvoza.Core.Media.RTP
{
    public class TCPRTP_HEADER : RTPMsg
    {
        public static readonly int TCPRTP_HEADER_LENGTH = 4;
        public static readonly int TCPRTP_HEADER_VERSION = 1;

        private byte m_nVersion = 0x00;
        private byte m_nType = 0x00;
        private UInt16 m_nLen = 0;

        public override int MessageLength
        {
            get { return TCPRTP_HEADER_LENGTH; }
        }

        public byte Version
        {
            get { return m_nVersion; }
            set { m_nVersion = value; }
        }

        public byte Type
        {
            get { return m_nType; }
            set { m_nType = value; }
        }

        public UInt16 Length
        {
            get { return m_nLen; }
            set { m_nLen = value; }
        }

        public override byte[] Serialise(byte[] arrData)
        {
            byte[] buffPacket;

            lock (SyncRoot)
            {
                // arrData must be non-null and hold at least four bytes, since it is written
                // directly and never replaced.
                arrData[0] = m_nVersion;
                arrData[1] = m_nType;

                buffPacket = BitConverter.GetBytes(m_nLen);

                // For example, Length 0x0105 is stored as 0x05 in byte 2 and 0x01 in byte 3.
                if(!BitConverter.IsLittleEndian)
                {
                    Array.Reverse(buffPacket);
                }
                ArrayHelper.Copy(buffPacket, 0, arrData, 2, 2);
            }

            return arrData;
        }

        public override void Deserialise(MemoryStream arrBytes)
        {
            byte[] buffPacket;

            lock (SyncRoot)
            {
                buffPacket = new byte[TCPRTP_HEADER_LENGTH];

                // If fewer than four bytes remain, the unread bytes stay zero, so a two-byte
                // stream yields Length 0.
                arrBytes.Read(buffPacket, 0, TCPRTP_HEADER_LENGTH);

                m_nVersion = buffPacket[0];
                m_nType = buffPacket[1];

                if(!BitConverter.IsLittleEndian)
                {
                    Array.Reverse(buffPacket, 2, 2);
                }
                m_nLen = BitConverter.ToUInt16(buffPacket, 2);
            }
        }

        public override bool Validate()
        {
            if (Version != TCPRTP_HEADER_VERSION)
            {
                return false;
            }

            try
            {
                // Type 0 is accepted without lookup. Enum.IsDefined throws when the value's type
                // does not match the enum's underlying type, which the catch logs and treats as
                // invalid.
                if (Type != 0 && !Enum.IsDefined(typeof(ControlType), Convert.ToByte(Type)))
                {
                    return false;
                }
            }

            catch (Exception ex)
            {
                LOG.WARN("Failed to check type", ex);
                return false;
            }
            return true;
        }
    }
}
