/*
 * Builds a general PTZ command message whose payload is three bytes: the command, one data byte,
 * and an XOR checksum of the two. Serialise writes that payload into m_abContent only while
 * m_abContent is null, then hands over to the KTMessage base serialiser.
 */
using Galvoza.Core.Messaging;
using System.IO;

namespace Galvoza.Core.Messaging
{
    /// <summary>
    /// PTZMessage
    /// </summary>
    public class KTPTZMessage : KTMessage
    {
        private KTPTZG m_nPTZCmd;
        /// <summary>
        /// Shared by Speed and CameraNumber. Setting one overwrites the other, so a message carries
        /// only one of them.
        /// </summary>
        private byte m_nDataByte;
        private byte m_nCheckSum;

        //**********************************************************************

        public KTPTZMessage()
        {
            m_nMsgType = KTMsgType.PTZ_GENERAL;
        }

        public KTPTZG PTZCommand
        {
            get { return m_nPTZCmd; }
            set { m_nPTZCmd = value; }
        }

        public byte Speed
        {
            get { return m_nDataByte; }
            set { m_nDataByte = value; }
        }

        public byte CameraNumber
        {
            get { return m_nDataByte; }
            set { m_nDataByte = value; }
        }

        //**********************************************************************

        public override byte[] Serialise(bool fContent)
        {
            byte[] abData = null;

            try
            {
                // When m_abContent is already set, the payload is not rebuilt, and the existing
                // content goes to base.Serialise unchanged.
                if (m_abContent == null)
                {
                    MemoryStream mstream = new MemoryStream();
                    BinaryWriter bw = new BinaryWriter(mstream);

                    bw.Write((byte)m_nPTZCmd);
                    bw.Write(m_nDataByte);
                    // The checksum is command XOR data: command 0x12 with data 0x05 gives 0x17.
                    m_nCheckSum = (byte)((byte)m_nPTZCmd ^ m_nDataByte);
                    bw.Write(m_nCheckSum);

                    // Wraps the stream's buffer up to Length, which drops unused capacity. The new
                    // stream uses that array rather than a copy, so closing the writer and the old
                    // stream afterwards leaves the content readable.
                    m_abContent = new MemoryStream(mstream.GetBuffer(), 0, (int)mstream.Length, true, true);
                    bw.Close();
                    mstream.Close();
                }
            }
            finally
            {
                // Runs in finally, so the base serialiser is called even if building the payload
                // throws; the exception still propagates afterwards.
                abData = base.Serialise(fContent);
            }
            return abData;
        }
    }
}
