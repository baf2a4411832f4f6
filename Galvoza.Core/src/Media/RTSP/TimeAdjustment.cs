using System;
using System.Collections;

using Galvoza.Core.Utilities;

namespace Galvoza.Core.Media.RTSP
{
    /// <summary>
    /// Summary description for TimeAdjustment.
    /// </summary>
    public class TimeAdjustment : ISessionDescriptor
    {
        /// <summary>
        /// These two lists run in parallel: entry i of each makes up one time-and-offset pair.
        /// </summary>
        private ArrayList    m_arrAdjTime;
        private ArrayList    m_arrOffset;

        /// <summary>
        /// This is the constructor for the support time 
        /// adjustment class.  
        /// </summary>
        public TimeAdjustment()
        {
            m_arrAdjTime = new ArrayList();
            m_arrOffset  = new ArrayList();
        }


        /// <summary>
        /// This method returns the vector containing the adjustment times or sets the 
        /// vector containing the adjustment times.
        /// </summary>
        public ArrayList AdjustmentTimes
        {
            get { return m_arrAdjTime; }
            set { m_arrAdjTime = value; }
        }


        /// <summary>
        /// This method returns the vector containing the offsets for the session 
        /// or sets the vector containing the offsets for the session.
        /// </summary>
        public ArrayList AdjustmentOffset
        {
            get { return m_arrOffset; }
            set { m_arrOffset = value; }
        }


        /// <summary>
        /// This method adds an adjustment time and the adjusted offset times 
        /// for the SDP session information.
        /// </summary>
        /// <param name="nTime">First azdjustment time that needs to occur</param>
        /// <param name="nAdjustment">Time in seconds that needs to be adjusted</param>
        public void AddAdjustmentTime(uint nTime, uint nAdjustment)
        {
            // Adds to both lists at once so they stay the same length, which Encode relies on.
            m_arrAdjTime.Add(nTime);
            m_arrOffset.Add(nAdjustment);
        }


        /// <summary>
        /// This method encodes the time adjusment portion of the description to 
        /// the specified text buffer with all formatting already completed.
        /// </summary>
        /// <param name="Buf">TMB used to build the message</param>
        public void Encode(TextMsgBuffer Buf)
        {
            string  strLHS      = (string)SessionDescription.DescriptionTypes[SessionDescriptionType.SD_ADJUSTMENT_TIME];
            string  strValue    = null;

            // Pairs are joined by spaces, so times 100 and 200 with offsets 5 and 6 give "100 5
            // 200 6". With no pairs, a null value is formatted into the line.
            for(int i = 0; i < m_arrAdjTime.Count; i++)
            {
                if(i > 0)
                {
                    strValue += " ";
                }
                strValue += m_arrAdjTime[i];
                strValue += " ";
                // Offsets are held as uint; a negative offset such as -3600 is written back signed.
                strValue += unchecked((int)(uint)m_arrOffset[i]);
            }

            strLHS = String.Format(strLHS, strValue);
            Buf.WriteText(strLHS, TMBEOL.CRLF);
        }


        /// <summary>
        /// This method decodes a time adjustment within the SDP session information.  This 
        /// means that this class should pull out the times and the necesssary adjustment 
        /// times to encode properly into the SDP information.
        /// </summary>
        /// <param name="ReadBuf">TMB containing the adjustment information</param>
        public void Decode(TextMsgBuffer ReadBuf)
        {
            if(ReadBuf.AdvanceTo('=', 0) == false)
            {
                throw new ArgumentException("TimeAdjustment::Decode - Failed to parse format information");
            }

            string strValue = null;
            ReadBuf.ReadToken("\r\n", ref strValue, TMBFLAGS.IGNOREWS);

            string[] strItems = strValue.Split(' ');

            // Reads the values two at a time; an odd count makes the last read go past the end of
            // the array.
            for(int x = 0; x < strItems.Length; x+= 2)
            {
                m_arrAdjTime.Add(Convert.ToUInt32(strItems[x]));
                m_arrOffset.Add(unchecked((uint)Convert.ToInt64(strItems[x+1])));
            }
        }
    }
}
