using System;
using System.Collections;
using System.IO;

using Galvoza.Core.Utilities;

namespace Galvoza.Core.Media.RTSP
{
    /// <summary>
    /// This class defines the support structure that contains the 
    /// time repeat method for the media.
    /// </summary>
    public class TimeRepeat : ISessionDescriptor
    {
        private uint           m_nRepeatInterval;
        private ulong          m_nActiveDuration;
        /// <summary>
        /// Starts empty, so a repeat made in code with no offsets needs no setup.
        /// </summary>
        private ArrayList      m_arrOffsets = new ArrayList();
        private TimeAdjustment m_TimeAdjustment;


        /// <summary>
        /// This is the constructor that needs to be used 
        /// for this class at the current time.
        /// </summary>
        public TimeRepeat()
        {
        }


        /// <summary>
        /// This method returns the current repeat interval or sets the new
        /// repeat interval in seconds.
        /// </summary>
        public uint RepeatInterval
        {
            get { return m_nRepeatInterval; }
            set { m_nRepeatInterval = value; }
        }


        /// <summary>
        /// This method returns the current active duration or sets the
        /// active duration in seconds.
        /// </summary>
        public ulong ActiveDuration
        {
            get { return m_nActiveDuration; }
            set { m_nActiveDuration = value; }
        }


        /// <summary>
        /// This method returns the vector containing the time offsets 
        /// for the repeat interval or sets the time offsets for the 
        /// repeat interval in seconds.
        /// </summary>
        public ArrayList Offsets
        {
            get { return m_arrOffsets; }
            set { m_arrOffsets = value; }
        }


        /// <summary>
        /// This method returns the current time adjustment for the
        /// time repeat interval or sets the current time adjustment 
        /// information.
        /// </summary>
        public TimeAdjustment AdjustmentTime
        {
            get { return m_TimeAdjustment; }
            set { m_TimeAdjustment = value;}
        }



        /// <summary>
        /// This method encodes the time repeat structure into the 
        /// specified text message buffer.
        /// </summary>
        /// <param name="Buf">TMB containing the information to build session information</param>
        public void Encode(TextMsgBuffer Buf)
        {
            string strLHS = (string)SessionDescription.DescriptionTypes[SessionDescriptionType.SD_REPEAT_TIME];
            string strVal = String.Format(strLHS, m_nRepeatInterval, m_nActiveDuration);

            // The trailing space written here, together with the space put before each offset,
            // leaves two spaces between the duration and the first offset.
            strVal = strVal + " ";
            Buf.WriteText(strVal, (m_arrOffsets.Count == 0) ? TMBEOL.CRLF : TMBEOL.NONE);

            for(int x = 0; x < m_arrOffsets.Count; x++)
            {
                Buf.WriteChar(' ', TMBEOL.NONE);
                // Only the last offset ends the line; with no offsets the repeat line is ended
                // above.
                Buf.WriteText(((uint)m_arrOffsets[x]).ToString(), (x == m_arrOffsets.Count - 1) ? TMBEOL.CRLF : TMBEOL.NONE);
            }

            if(m_TimeAdjustment != null)
            {
                m_TimeAdjustment.Encode(Buf);
            }
        }



        /// <summary>
        /// This method decodes a time reeat structure from the 
        /// current point into the specific text message buffer.
        /// </summary>
        /// <param name="ReadBuf">TMB containing the information to build session information</param>
        public void Decode(TextMsgBuffer ReadBuf)
        {
            if(ReadBuf.AdvanceTo('=', 0) == false)
            {
                throw new ArgumentException("SessionTime::Decode - Failed to parse format information");
            }

            string strValue = null;

            // The interval and the duration are each read up to a space; a missing duration is
            // taken as 0.
            ReadBuf.ReadToken(" ", ref strValue, TMBFLAGS.NONE);
            m_nRepeatInterval = Convert.ToUInt32(strValue);

            strValue = null;
            ReadBuf.ReadToken(" ", ref strValue, TMBFLAGS.NONE);
            if(strValue != null)
            {
                m_nActiveDuration = Convert.ToUInt64(strValue);
            }
            else
            {
                m_nActiveDuration = 0;
            }

            ReadBuf.ReadToken("\r\n", ref strValue, TMBFLAGS.IGNOREWS);

            // Every space-separated value must be a number; empty items from doubled spaces make
            // the conversion throw.
            string[] strItems = strValue.Split(' ');

            for(int i = 0; i < strItems.Length; i++)
            {
                m_arrOffsets.Add(Convert.ToUInt32(strItems[i]));
            }

            // A 'z' line directly after the repeat line is read as this repeat's time adjustment.
            if(ReadBuf.TextReader.PeekChar() == 'z')
            {
                m_TimeAdjustment = new TimeAdjustment();
                m_TimeAdjustment.Decode(ReadBuf);
            }
        }
    }
}
