/*
 * Parses an MPEG program stream map from the stream as part of construction. The first 32-bit word
 * holds the map version, the current/next flag and the length of the descriptor bytes, which are
 * kept raw. Each elementary stream entry that follows becomes an ESStreamInfo that callers read by
 * index.
 */
using Galvoza.Core.Media.Mpeg2TS;
using System.Collections.Generic;
using System.IO;

namespace Galvoza.Core.Media.MpegPS
{
    public class ProgStreamMap : Mp2tsBase
    {
        public const byte MED_MPEG1_VID = 1;
        public const byte MED_MPEG2_VID = 2;
        public const byte MED_MPEG1_AUD = 3;
        public const byte MED_MPEG2_AUD = 4;
        public const byte MED_MPEG4_VID = 16;

        private uint m_sc_id;
        private uint m_len;
        private uint m_nData;
        private byte[] m_abMapDesc;
        private List<ESStreamInfo> m_streams = new List<ESStreamInfo>();

        public ProgStreamMap(Stream stream, uint nSCID, uint nLength)
            : base(stream)
        {
            m_sc_id = nSCID;
            m_len = nLength;
            m_nData = ReadUInt32();

            // If the descriptor length covers everything after the first 4 bytes, the rest is
            // skipped, no streams are listed and m_abMapDesc stays null.
            if (StreamInfoLength >= m_len - 4)
            {
                SkipBytes((int)m_len - 4);
                return;
            }

            m_abMapDesc = ReadBytes((int)StreamInfoLength);
            ReadUInt16();

            // By now 4 + StreamInfoLength + 2 bytes have been read, so this is the constructor's
            // starting position plus nLength. For example, nLength 30 with no descriptors gives
            // start + 30, and entries are read while the position is below start + 26.
            long l_nEnd = stream.Position + nLength - StreamInfoLength - 6;
            while (stream.Position < l_nEnd - 4)
            {
                // Arguments are evaluated left to right, so each entry is read as a type byte, an
                // id byte, then a 16-bit length and that many info bytes.
                ESStreamInfo l_oInfo = new ESStreamInfo(ReadByte(), ReadByte(), ReadBytes(ReadUInt16()));
                m_streams.Add(l_oInfo);
            }

            // Steps over the final 4 bytes that the loop bound leaves unread.
            SkipBytes(4);
        }

        public uint MapStreamID
        {
            get { return GetValue(0, 8, m_sc_id); }
        }

        public uint MapStreamLength
        {
            get { return m_len; }
        }

        public bool CurrentNextIndicator
        {
            get { return GetBoolValue(31, m_nData); }
        }

        public uint MapVersion
        {
            get { return GetValue(24, 5, m_nData); }
        }

        private uint StreamInfoLength
        {
            get { return GetValue(0, 16, m_nData); }
        }

        public ESStreamInfo GetStream(int index)
        {
            return m_streams[index];
        }

        public int StreamCount
        {
            get { return m_streams.Count; }
        }

        public sealed class ESStreamInfo
        {
            public readonly byte StreamType;
            public readonly ushort ESStreamID;
            public readonly byte[] ESInfo;

            public ESStreamInfo(byte stype, ushort esid, byte[] esInfo)
            {
                StreamType = stype;
                ESStreamID = esid;
                ESInfo = esInfo;
            }
        }
    }
}
