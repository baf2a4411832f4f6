/*
 * Builds a mouse-tracking PTZ message with a four-byte payload: the tracking command followed by
 * the X, Y and Z bytes. Serialise fills m_abContent only while it is null, then passes control to
 * the KTMessage base serialiser.
 */
using System.IO;

namespace Galvoza.Core.Messaging
{
    /// <summary>
    /// PTZMouseTrakMessage
    /// </summary>
    public class KTPTZMouseTrakMessage : KTMessage
    {
        private KTPTZTrak m_ptzCmd;
        private byte m_nX;
        private byte m_nY;
        private byte m_nZ;

        //**********************************************************************

        public KTPTZMouseTrakMessage()
        {
            m_nMsgType = KTMsgType.PTZ_MOUSETRAK;
        }

        public KTPTZTrak PTZTrakMessage
        {
            get { return m_ptzCmd; }
            set { m_ptzCmd = value; }
        }

        public byte X
        {
            get { return m_nX; }
            set { m_nX = value; }
        }

        public byte Y
        {
            get { return m_nY; }
            set { m_nY = value; }
        }

        public byte Z
        {
            get { return m_nZ; }
            set { m_nZ = value; }
        }

        //**********************************************************************

        public override byte[] Serialise(bool fContent)
        {
            byte[] abData = null;

            try
            {
                // Content already in m_abContent is kept, so property changes made after it is
                // built do not reach the payload.
                if (m_abContent == null)
                {
                    MemoryStream mstream = new MemoryStream();
                    BinaryWriter bw = new BinaryWriter(mstream);

                    // The command is cast to a single byte, so only its low 8 bits go out.
                    bw.Write((byte)m_ptzCmd);
                    bw.Write(m_nX);
                    bw.Write(m_nY);
                    bw.Write(m_nZ);

                    // Uses the written length rather than the buffer size, so exactly 4 bytes
                    // become the content even though GetBuffer's array may be larger.
                    m_abContent = new MemoryStream(mstream.GetBuffer(), 0, (int)mstream.Length, true, true);
                    bw.Close();
                    mstream.Close();
                }
            }
            finally
            {
                // Called in finally, so it runs even if writing the payload threw; that exception
                // still propagates afterwards.
                abData = base.Serialise(fContent);
            }
            return abData;
        }
    }
}
