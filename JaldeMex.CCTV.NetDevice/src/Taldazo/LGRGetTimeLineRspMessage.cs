/*
 * Parses a timeline response into a tree: a camera count, then per camera an ID and a count of
 * time items, each time item holding start and end times and a count of 12-byte event entries.
 * Each constructor reads its fixed header, checks that its declared count could fit in the
 * remaining length, builds its children in order, and records how many bytes it consumed so the
 * parent can advance to the next sibling.
 */
using System;

namespace JaldeMex.CCTV.NetDevice.Taldazo
{
    /// <summary>
    /// One 12-byte event entry: a 4-byte type at nOffset and an 8-byte index at nOffset + 4.
    /// </summary>
    internal class TLEVITEM
    {
        private uint m_nEvType = 0;
        private ulong m_nEvIndex = 0;

        public uint EventType
        {
            set { m_nEvType = value; }
            get { return m_nEvType; }
        }
        public ulong EventIndex
        {
            set { m_nEvIndex = value; }
            get { return m_nEvIndex; }
        }
        public TLEVITEM(byte[] abData, int nOffset, int nDataLen)
        {
            m_nEvType = BitConverter.ToUInt32(abData, nOffset);
            // The index is read as Int64 and cast, which keeps the bit pattern unchanged.
            m_nEvIndex = (ulong)BitConverter.ToInt64(abData, nOffset + sizeof(uint));
        }
    }

    /// <summary>
    /// Time item with a 20-byte header (start 8, end 8, event count 4) followed by its event
    /// entries.
    /// </summary>
    internal class TIITEM
    {
        private ulong m_nStartTime = 0;
        private ulong m_nEndTime = 0;
        private uint m_nEvCount = 0;
        private TLEVITEM[] m_aTEItems = null;
        private uint m_nOffset = 0;

        public ulong StartTime
        {
            set { m_nStartTime = value; }
            get { return m_nStartTime; }
        }
        public ulong EndTime
        {
            set { m_nEndTime = value; }
            get { return m_nEndTime; }
        }
        public uint EventCount
        {
            set { m_nEvCount = value; }
            get { return m_nEvCount; }
        }
        public TLEVITEM[] EventItems
        {
            set { m_aTEItems = value; }
            get { return m_aTEItems; }
        }
        public uint OffsetLen
        {
            set { m_nOffset = value; }
            get { return m_nOffset; }
        }
        internal TIITEM(byte[] abData, int nOffset, int nDataLen)
        {
            int nPos = 0;
            m_nStartTime = (ulong)BitConverter.ToInt64(abData, nOffset);
            nPos = nPos + sizeof(ulong);
            m_nEndTime = (ulong)BitConverter.ToInt64(abData, nOffset + nPos);
            nPos = nPos + sizeof(ulong);
            m_nEvCount = BitConverter.ToUInt32(abData, nOffset + nPos);
            nPos = nPos + sizeof(uint);
            // Rejects counts that cannot fit: nDataLen 44 leaves 24 bytes after the header, room
            // for 2 events, so a count of 3 (36 bytes) throws. The long casts stop count * 12 from
            // overflowing.
            if ((long)m_nEvCount * 12 > (long)nDataLen - nPos)
            {
                throw new ArgumentOutOfRangeException("nDataLen");
            }
            m_aTEItems = new TLEVITEM[m_nEvCount];
            for (int i = 0; i < m_nEvCount; i++)
            {
                m_aTEItems[i] = new TLEVITEM(abData, nOffset + nPos, (nDataLen - nPos));
                nPos = nPos + 12;
            }
            // Consumed length is header plus events, for example 20 + 2 * 12 = 44, which CAMITEM
            // adds to its position.
            m_nOffset = (uint)(nPos);
        }
    }

    /// <summary>
    /// Camera entry with an 8-byte header (ID, time-item count) followed by variable-length time
    /// items.
    /// </summary>
    internal class CAMITEM
    {
        private uint m_nCamID = 0;
        private uint m_nTICount = 0;
        private TIITEM[] m_arrTItems = null;
        private uint m_nOffset = 0;
        public uint CameraID
        {
            set { m_nCamID = value; }
            get { return m_nCamID; }
        }
        public uint TICount
        {
            set { m_nTICount = value; }
            get { return m_nTICount; }
        }
        public TIITEM[] TIItems
        {
            set { m_arrTItems = value; }
            get { return m_arrTItems; }
        }
        public uint DataOffset
        {
            set { m_nOffset = value; }
            get { return m_nOffset; }
        }
        internal CAMITEM(byte[] abData, int nOffset, int nDataLen)
        {
            int nPos = 0;
            m_nCamID = BitConverter.ToUInt32(abData, nOffset);
            nPos = nPos + sizeof(uint);
            m_nTICount = BitConverter.ToUInt32(abData, nOffset + nPos);
            nPos = nPos + sizeof(uint);
            // Checks only the 20-byte minimum per time item; each TIITEM then checks its own
            // events against what remains.
            if ((long)m_nTICount * (sizeof(ulong) + sizeof(ulong) + sizeof(uint)) > (long)nDataLen - nPos)
            {
                throw new ArgumentOutOfRangeException("nDataLen");
            }
            m_arrTItems = new TIITEM[m_nTICount];
            for (int i = 0; i < m_nTICount; i++)
            {
                m_arrTItems[i] = new TIITEM(abData, nOffset + nPos, nDataLen - nPos);
                // Time items differ in size, so the position advances by each one's consumed
                // length rather than a fixed stride.
                nPos = nPos + (int)m_arrTItems[i].OffsetLen;
            }
            m_nOffset = (uint)(nPos);
        }
    }

    class LGRGetTimeLineRspMessage
    {
        private uint m_nCamCount = 0;
        private CAMITEM[] m_arrCamTimeItems = null;

        public uint CameraCount
        {
            set { m_nCamCount = value; }
            get { return m_nCamCount; }
        }
        public CAMITEM[] CameraTimeItems
        {
            set { m_arrCamTimeItems = value; }
            get { return m_arrCamTimeItems; }
        }

        public LGRGetTimeLineRspMessage(byte[] abData, int nOffset, int nDataSize)
        {
            int nPos = 0;
            m_nCamCount = BitConverter.ToUInt32(abData, nOffset);
            nPos = nPos + sizeof(uint);
            // Only the 8-byte minimum per camera header is checked here; deeper counts are checked
            // by CAMITEM and TIITEM.
            if ((long)m_nCamCount * (sizeof(uint) + sizeof(uint)) > (long)nDataSize - nPos)
            {
                throw new ArgumentOutOfRangeException("nDataSize");
            }
            m_arrCamTimeItems = new CAMITEM[m_nCamCount];
            for (int i = 0; i < m_nCamCount; i++)
            {
                // Each camera gets nDataSize - nPos, so nested length checks are against the bytes
                // still left.
                m_arrCamTimeItems[i] = new CAMITEM(abData, nOffset + nPos, nDataSize - nPos);
                nPos = nPos + (int)m_arrCamTimeItems[i].DataOffset;
            }
        }
    }
}
