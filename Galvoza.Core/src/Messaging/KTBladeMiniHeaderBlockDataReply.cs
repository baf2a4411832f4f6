/*
 * Splits a reply payload into consecutive 32-byte blade mini headers. Each is parsed by
 * KTBladeMiniHeader from its own offset, and they are collected in order in VolumeMiniHeaders.
 */
using System.Collections.Generic;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Messaging
{
    /// <summary>
    /// Blade specific Mini headers
    /// </summary>
    public class KTBladeMiniHeaderBlockDataReply
    {
        private const int MINIHEADER_SIZE = 32;
        private List<KTBladeMiniHeader> m_aMiniHeaders = new List<KTBladeMiniHeader>();

        //**********************************************************************

        public List<KTBladeMiniHeader> VolumeMiniHeaders
        {
            get { return m_aMiniHeaders; }
        }

        //**********************************************************************

        public KTBladeMiniHeaderBlockDataReply(byte[] abData, int nOffset, int nDataLen)
        {
            // Only whole records are taken: nDataLen 70 yields two headers and the last 6 bytes
            // are ignored, and any length below 32 leaves the list empty.
            while (nDataLen >= MINIHEADER_SIZE)
            {
                KTBladeMiniHeader mhdr = new KTBladeMiniHeader(abData, nOffset);

                nOffset += MINIHEADER_SIZE;
                nDataLen -= MINIHEADER_SIZE;
                m_aMiniHeaders.Add(mhdr);
            }
        }
    }
}
