/*
 * Splits a reply payload into consecutive 32-byte mini headers. KTMiniHeader parses each one at
 * its offset, and the results are kept in order in VolumeMiniHeaders.
 */
using System.Collections.Generic;

namespace Galvoza.Core.Messaging
{
    /// <summary>
    /// MiniHeaderBlockReply message
    /// </summary>
    public class KTMiniHeaderBlockDataReply
    {
        private const int MINIHEADER_SIZE = 32;
        private List<KTMiniHeader> m_aMiniHeaders = new List<KTMiniHeader>();

        //**********************************************************************

        public List<KTMiniHeader> VolumeMiniHeaders
        {
            get { return m_aMiniHeaders; }
        }

        //**********************************************************************

        public KTMiniHeaderBlockDataReply(byte[] abData, int nOffset, int nDataLen)
        {
            // Reads whole records only. For example, nDataLen 100 gives three headers and leaves 4
            // bytes unread, and anything under 32 gives an empty list.
            while (nDataLen >= MINIHEADER_SIZE)
            {
                KTMiniHeader mhdr = new KTMiniHeader(abData, nOffset);

                nOffset += MINIHEADER_SIZE;
                nDataLen -= MINIHEADER_SIZE;
                m_aMiniHeaders.Add(mhdr);
            }
        }
    }
}
