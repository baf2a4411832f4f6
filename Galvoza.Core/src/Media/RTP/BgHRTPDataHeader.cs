/*
 * Lays out the payload-type byte of an RTP header variant as bit sections of the base class's
 * m_MPayLoadTypePI vector: a 2-bit frame type in the lowest bits, then a 5-bit payload type, then
 * the end-of-frame marker.
 */
using System;
using System.Collections.Specialized;
using System.IO;

namespace Galvoza.Core.Media.RTP
{
    public class BgHRtpDataHeader : BaseRTPDataHeader
    {
        private static readonly Int16 PayLoadTypeMask = 0x1F; //5bits
        private static readonly Int16 FrameTypeMask = 3; // 2 bits
        BitVector32.Section m_secFrameType;

        public bool IsEndOfFrame
        {
            // Any nonzero marker value reads as true; the setter writes only 0 or 1.
            get { return m_MPayLoadTypePI[m_secMarker] == 0 ? false : true; }
            set {
                if (value)
                    m_MPayLoadTypePI[m_secMarker] = 1;
                else
                    m_MPayLoadTypePI[m_secMarker] = 0;
            }
        }

        public BgHRtpDataHeader()
        {
        }

        public BgHRtpDataHeader(MemoryStream MediaData)
            : base(MediaData)
        {
        }

        public int FrameType
        {
            get { return m_MPayLoadTypePI[m_secFrameType]; }
            set { m_MPayLoadTypePI[m_secFrameType] = value; }
        }

        protected override void Initialise()
        {
            base.Initialise();
            // Each chained CreateSection starts just above the section passed in, so this order
            // fixes the layout: frame type bits 0–1, payload type bits 2–6, marker next.
            m_secFrameType = BitVector32.CreateSection(BgHRtpDataHeader.FrameTypeMask);
            m_secPayloadType = BitVector32.CreateSection(BgHRtpDataHeader.PayLoadTypeMask, m_secFrameType);

            m_secMarker = BitVector32.CreateSection(BaseRTPDataHeader.EndFrameMask,
                                                    m_secPayloadType);

        }//eof m

    }//eof BgHRtpDataHeader class
}//eof namespace
