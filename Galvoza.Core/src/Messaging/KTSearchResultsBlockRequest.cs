/*
 * Builds the search request for a block of results. The body holds alarm and event bit masks,
 * start and end timestamps, a length-prefixed transaction text in a fixed 50-byte field and, for
 * TripleX units only, seven per-day search maps. The TripleX flag is fixed at construction and
 * controls both the mask widths and whether the maps are sent.
 */
using System;
using System.Text;
using System.IO;

using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Messaging {

    public class KTSearchResultsBlockRequest : KTMessage {

        private uint m_nAlarmBits;
        private uint m_nEventBits;
        private WelbevelDateTime m_startTime;
        private WelbevelDateTime m_endTime;
        private string m_strTransText;
        /// <summary>
        /// One map per KTDayMap value, indexed by the enum's integer; sent only for TripleX, with
        /// the top byte cleared.
        /// </summary>
        private uint[] m_aWeekSearchMap = new uint[7];
        private bool m_fTripleX;

        public KTSearchResultsBlockRequest(bool fTripleX) : base() {
            m_fTripleX = fTripleX;
            m_nMsgType = KTMsgType.SEARCH_BLOCK_REQUEST;
        }

        public uint AlarmBits {
            get {
                return (m_nAlarmBits);
            }
            set {
                m_nAlarmBits = value;
            }
        }

        public uint EventBits {
            get {
                return (m_nEventBits);
            }
            set {
                m_nEventBits = value;
            }
        }

        public WelbevelDateTime StartTime {
            get {
                return (m_startTime);
            }
            set {
                 m_startTime = value;
            }
        }

        public WelbevelDateTime EndTime {
            get {
                return (m_endTime);
            }
            set {
                m_endTime = value;
            }
        }

        public string TransactionString {
            get {
                return (m_strTransText);
            }
            set {
                m_strTransText = value;
            }
        }

        public void SetSearchMap(KTDayMap day, uint nMap) {
            // A day whose integer value is outside 0 to 6 throws IndexOutOfRangeException. Values
            // are stored whole and masked only when serialised.
            m_aWeekSearchMap[(int) day] = nMap;
        }

        public uint GetSearchMap(KTDayMap day) {
            return (m_aWeekSearchMap[(int) day]);
        } 

        public override byte[] Serialise(bool fContent) {
            byte[] abData = null;
            try {
                if (m_abContent == null) {
                    MemoryStream contentStream = new MemoryStream();
                    BinaryWriter writer = new BinaryWriter(contentStream);
                    if (m_fTripleX) {
                        // TripleX bodies keep only the low 16 bits of each mask, so 0x00012345 is
                        // sent as 0x2345; other units get all 32 bits.
                        writer.Write(Sys.HostToNetBytes((ushort) m_nAlarmBits));
                        writer.Write(Sys.HostToNetBytes((ushort) m_nEventBits));
                    } else {
                        writer.Write(Sys.HostToNetBytes(m_nAlarmBits));
                        writer.Write(Sys.HostToNetBytes(m_nEventBits));
                    }
                    // A missing timestamp is sent as four zero bytes.
                    if (m_startTime != null)
                        writer.Write(m_startTime.TimeStampBytes);
                    else
                        writer.Write(new byte[4]);
                    if (m_endTime != null)
                        writer.Write(m_endTime.TimeStampBytes);
                    else
                        writer.Write(new byte[4]);
                    byte[] abText = new byte[50];
                    if (m_strTransText != null) {
                        // ASCII encoding turns characters outside ASCII into '?'. The length
                        // prefix is the full encoded length, while only the first 50 bytes are
                        // copied into the zero-padded field. A null string gives a zero length and
                        // 50 zero bytes.
                        byte[] abTrans = Encoding.ASCII.GetBytes(m_strTransText);
                        writer.Write(Sys.HostToNetBytes((ushort) abTrans.Length));
                        Array.Copy(abTrans, abText, Math.Min(abTrans.Length, abText.Length));
                    } else {  
                        writer.Write(new byte[2]);
                    }
                    writer.Write(abText);
                    if (m_fTripleX) {
                        for (int day = 0; day < m_aWeekSearchMap.Length; day++) {
                            uint nMap = m_aWeekSearchMap[day];
                            // Keeps the low 24 bits, so 0x12345678 goes out as 0x00345678 in four
                            // bytes.
                            nMap &= 0x00FFFFFF;
                            writer.Write(Sys.HostToNetBytes(nMap));
                        }
                    }
                    m_abContent = new MemoryStream(contentStream.GetBuffer(), 0, (int) contentStream.Length, true, true);
                    contentStream.Close();
                    writer.Close();
                }
            } finally {
                abData = base.Serialise(true);
            } 
            return (abData);
        }

    }

}
