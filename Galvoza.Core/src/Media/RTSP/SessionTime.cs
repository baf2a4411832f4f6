using System;
using System.Collections;
using System.IO;

using Galvoza.Core.Utilities;

namespace Galvoza.Core.Media.RTSP
{
    /// <summary>
    /// This class contains the main structure of the session time 
    /// for the SDP structure.  This can occur in the real main 
    /// portion of the SDP description or within the media 
    /// line of the specific SDP presentation..
    /// </summary>
    public class SessionTime : ISessionDescriptor
    {
        /// <summary>
        /// Start and end times as read from the time line; Decode treats a missing end time as 0.
        /// </summary>
        private ulong         m_StartTime;
        private ulong         m_EndTime;
        private ArrayList     m_arrRepeatInfo;


        /// <summary>
        /// This is the constructor for the depcting media session time 
        /// within the current SDP class.
        /// </summary>
        public SessionTime()
        {
            m_arrRepeatInfo = new ArrayList();
        }


        /// <summary>
        /// This method returns the starting time of the session
        /// or sets the new start time of the session.  This is 
        /// the relative time and can be the fixed or randomly
        /// entered time and need to be transformed into the 
        /// proper NPT value when necessary
        /// </summary>
        public ulong StartTime
        {
            get { return m_StartTime; }
            set { m_StartTime = value; }
        }

        /// <summary>
        /// This method returns the end time for the session.
        /// This is the length of the session as specified in 
        /// the session information that is relative to the 
        /// start time.
        /// </summary>
        public ulong EndTime
        {
            get { return m_EndTime; }
            set { m_EndTime = value; }
        }


        /// <summary>
        /// This method returns a vector containing a list of the repeat times.
        /// This is used to determine where the client should fill in the holes 
        /// to blank out periods of time where not data is being transmitted.
        /// This value provides a specific number of repeat times that 
        /// are valid for the current session.
        /// </summary>
        public ArrayList RepeatTimes
        {
            get { return m_arrRepeatInfo; }
            set { m_arrRepeatInfo = value; }
        }


        /// <summary>
        /// This method adds a repeat time to the current struction.
        /// </summary>
        public void AddRepeatTime(TimeRepeat rt)
        {
            m_arrRepeatInfo.Add(rt);
        }



        /// <summary>
        /// This method encodes the time description structure 
        /// into the text message buffer.
        /// </summary>
        /// <param name="Buf">TMB that represents the current SDP messages</param>
        public void Encode(TextMsgBuffer Buf)
        {
            string strLHS = (string)SessionDescription.DescriptionTypes[SessionDescriptionType.SD_TIME];
            string strVal = String.Format(strLHS, m_StartTime, m_EndTime);
            // Writes the time line first, so each repeat line and its adjustment follow in order.
            Buf.WriteString(strVal, TMBEOL.CRLF);

            for(int x = 0; x < m_arrRepeatInfo.Count; x++)
            {
                ((TimeRepeat)m_arrRepeatInfo[x]).Encode(Buf);
            }
        }


        /// <summary>
        /// This method pulls the time description value into the 
        /// current structure.
        /// </summary>
        /// <param name="ReadBuf">TMB that contains the text string to read</param>
        public void Decode(TextMsgBuffer ReadBuf)
        {
            if(ReadBuf.AdvanceTo('=', 0) == false)
            {
                throw new ArgumentException("SessionTime::Decode - Failed to parse format information");
            }

            string strValue = null;

            // Get the start time information
            ReadBuf.ReadToken(" ", ref strValue, TMBFLAGS.NONE);
            m_StartTime = Convert.ToUInt64(strValue);

            // Get the end time information
            strValue = null;
            // The end time runs to the line end; if nothing is read it is set to 0.
            ReadBuf.ReadToken("\r\n", ref strValue, TMBFLAGS.NONE);
            if(strValue != null)
            {
                m_EndTime = Convert.ToUInt64(strValue);
            }
            else
            {
                m_EndTime = 0;
            }

            // Reads every 'r' line that follows in a row; the first line starting with anything
            // else ends this time section.
            while(ReadBuf.TextReader.PeekChar() == 'r')
            {
                TimeRepeat objTimeRepeat = new TimeRepeat();

                objTimeRepeat.Decode(ReadBuf);
                m_arrRepeatInfo.Add(objTimeRepeat);
            }
        }
    }
}
