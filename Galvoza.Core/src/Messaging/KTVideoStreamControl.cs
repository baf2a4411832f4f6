/*
 * Builds a video stream control request. The payload is the stream ID converted by
 * Sys.HostToNetBytes, one command byte, one data byte, and then either the start timestamp bytes
 * or four zero bytes when no start time is set. It is built into m_abContent only while that is
 * null and then passed to the KTMessage base serialiser.
 */
using System.IO;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Messaging
{
    /// <summary>
    /// VideoStreamControlRequest
    /// </summary>
    public class KTVideoStreamControl : KTMessage
    {
        private ushort m_nStreamID;
        private KTVideoControlCommand m_nCommand;
        private int m_nData;
        private WelbevelDateTime m_startTime;

        //**********************************************************************

        public KTVideoStreamControl()
        {
            m_nMsgType = KTMsgType.VIDEO_STREAM_CONTROL;
        }

        public ushort StreamID
        {
            get { return m_nStreamID; }
            set { m_nStreamID = value; }
        }

        public KTVideoControlCommand VideoControlCommand
        {
            get { return m_nCommand; }
            set { m_nCommand = value; }
        }

        public int CommandData
        {
            get { return m_nData; }
            set { m_nData = value; }
        }

        public WelbevelDateTime StartTime
        {
            get { return m_startTime; }
            set { m_startTime = value; }
        }

        public override byte[] Serialise(bool fContent)
        {
            byte[] abData = null;

            try
            {
                // An existing m_abContent is reused as is, so later changes to StreamID, command,
                // data or start time are not written.
                if (m_abContent == null)
                {
                    MemoryStream mstream = new MemoryStream();
                    BinaryWriter bw = new BinaryWriter(mstream);

                    bw.Write(Sys.HostToNetBytes(m_nStreamID));
                    bw.Write((byte)m_nCommand);
                    // Only the low byte of CommandData is written: 300 goes out as 44, and -1 as
                    // 255.
                    bw.Write((byte)m_nData);
                    if (m_startTime != null)
                    {
                        bw.Write(m_startTime.TimeStampBytes);
                    }
                    else
                    {
                        // Without a start time, BinaryWriter writes the int 0 as four zero bytes
                        // in place of the timestamp.
                        int k = 0;
                        bw.Write(k);
                    }

                    // The content is limited to the written Length, so spare capacity in the
                    // buffer is not sent.
                    m_abContent = new MemoryStream(mstream.GetBuffer(), 0, (int)mstream.Length, true, true);

                    mstream.Close();
                    bw.Close();
                }
            }
            finally
            {
                // Always passes true, whatever fContent the caller gave.
                abData = base.Serialise(true);
            }

            return abData;
        }
    }
}
