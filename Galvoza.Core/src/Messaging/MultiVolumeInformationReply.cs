/*
 * Parses a multi-volume reply into a list of 12-byte volume records followed by one unit-type
 * byte. Each record is reversed in place in the caller's buffer and then read by
 * RecordVolumeInformation, which takes the end time, start time and block count from fixed offsets
 * in the reversed bytes. The reversal changes the caller's array, so parsing the same bytes a
 * second time reads them back in their first order.
 */
using System;
using System.Collections.Generic;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Messaging
{
    /// <summary>
    /// Multi-Volume Information Reply
    /// </summary>
    public class KTMultiVolumeInformationReply
    {
        private const int VOLUME_INFO_SIZE = 12;

        private KTUnitID m_nUnitType;
        private List<RecordVolumeInformation> m_aVolumeInfo = new List<RecordVolumeInformation>();

        //**********************************************************************

        public List<RecordVolumeInformation> DiskVolumes
        {
            get { return m_aVolumeInfo; }
        }

        public KTUnitID RecordedDataType
        {
            get { return m_nUnitType; }
        }

        //**********************************************************************

        public KTMultiVolumeInformationReply(Byte[] abData, int nOffset, int nDataLen)
        {
            // Only whole records are read. With nDataLen 30, two records are taken and the unit
            // type is read from the first of the 6 bytes left over.
            while (nDataLen >= VOLUME_INFO_SIZE)
            {
                // Reverses all 12 bytes as one run, so the record's last 4 bytes land at +0 to +3
                // and its first 4 bytes at +8 to +11, each with its byte order flipped. Example: a
                // first field 00 00 01 00 sits at +8 as 00 01 00 00, and BitConverter reads that
                // as 256 on a little-endian host.
                Array.Reverse(abData, nOffset, VOLUME_INFO_SIZE);

                RecordVolumeInformation rvi = new RecordVolumeInformation(abData, nOffset);

                nOffset += VOLUME_INFO_SIZE;
                nDataLen -= VOLUME_INFO_SIZE;
                m_aVolumeInfo.Add(rvi);
            }

            // Reads the byte right after the last whole record, even when nDataLen is 0, so the
            // buffer must have a byte at that offset.
            m_nUnitType = (KTUnitID)abData[nOffset];
        }
    }

    //**************************************************************************

    /// <summary>
    /// single volume information.
    /// </summary>
    public class RecordVolumeInformation
    {
        private uint m_nRecordedBlocks;
        private WelbevelDateTime m_startTime;
        private WelbevelDateTime m_endTime;

        //**********************************************************************

        /// <summary>
        /// How many blocks for this diskset have been recorded.
        /// </summary>
        public uint RecordedBlockNumber
        {
            get { return m_nRecordedBlocks; }
            set { m_nRecordedBlocks = value; }
        }

        /// <summary>
        /// Starting time of this volume record.
        /// </summary>
        public WelbevelDateTime StartTime
        {
            get { return m_startTime; }
            set { m_startTime = value; }
        }

        /// <summary>
        /// End time of the volume
        /// </summary>
        public WelbevelDateTime EndTime
        {
            get { return m_endTime; }
            set { m_endTime = value; }
        }

        //**********************************************************************

        public RecordVolumeInformation()
        {
        }

        /// <summary>
        /// Expects bytes already reversed by KTMultiVolumeInformationReply: the end time from +0,
        /// the start time from +4, and the block count from +8 in the host's byte order via
        /// BitConverter.
        /// </summary>
        public RecordVolumeInformation(Byte[] abData, int nOffset)
        {
            m_endTime = new WelbevelDateTime(abData, nOffset);
            m_startTime = new WelbevelDateTime(abData, nOffset + 4);
            m_nRecordedBlocks = BitConverter.ToUInt32(abData, nOffset + 8);
        }

        /// <summary>
        /// Has the same value, 12, as VOLUME_INFO_SIZE in KTMultiVolumeInformationReply.
        /// </summary>
        public static readonly int PARTITION_INFO_SIZE = 12;
    }
}
