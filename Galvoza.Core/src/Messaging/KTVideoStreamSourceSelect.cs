/*
 * Builds a request that binds a camera number and stream type to a stream ID. The payload is the
 * stream ID converted by Sys.HostToNetBytes, then one camera byte and one stream type byte. It is
 * built into m_abContent only while that is null and then passed to the KTMessage base serialiser.
 */
using System.IO;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Messaging
{
    /// <summary>
    /// VideoStreamSelectRequest, command to bind a camera and stream type to a specified stream.
    /// </summary>
    public class KTVideoStreamSourceSelect : KTMessage
    {
        private ushort m_nStreamID;
        private byte m_nCameraNumber;
        private KTStreamType m_nStreamType;

        //**********************************************************************

        public KTVideoStreamSourceSelect()
        {
            m_nMsgType = KTMsgType.STREAM_SOURCE_SELECT;
        }

        public ushort StreamID
        {
            get { return m_nStreamID; }
            set { m_nStreamID = value; }
        }

        public KTStreamType StreamType
        {
            get { return m_nStreamType; }
            set { m_nStreamType = value; }
        }

        public byte CameraNumber
        {
            get { return m_nCameraNumber; }
            set { m_nCameraNumber = value; }
        }

        //**********************************************************************

        public override byte[] Serialise(bool fContent)
        {
            byte[] abData = null;

            try
            {
                // If m_abContent is already set, the camera and stream type set afterwards are not
                // written and the existing content is sent.
                if (m_abContent == null)
                {
                    MemoryStream mstream = new MemoryStream();
                    BinaryWriter bw = new BinaryWriter(mstream);

                    bw.Write(Sys.HostToNetBytes(m_nStreamID));
                    bw.Write(m_nCameraNumber);
                    // The stream type is cast to one byte, so only its low 8 bits are sent.
                    bw.Write((byte)m_nStreamType);

                    m_abContent = new MemoryStream(mstream.GetBuffer(), 0, (int)mstream.Length, true, true);

                    mstream.Close();
                    bw.Close();
                }
            }
            finally
            {
                // Always passes true, whatever fContent was given, and runs in finally, so it is
                // reached even when writing the payload throws.
                abData = base.Serialise(true);
            }

            return abData;
        }
    }
}
