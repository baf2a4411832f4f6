using System.IO;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Messaging
{
    /// <summary>
    /// KTSetAsyncMessageMask : Set the asynchronous message type the statement object want to receive.
    /// </summary>
    public class KTSetAsyncMessageMask : KTMessage
    {
        private ushort m_nMask;

        public KTSetAsyncMessageMask()
        {
            m_nMsgType = KTMsgType.SET_ASYNC_MESSAGE_MASK;
        }

        /// <summary>
        /// get or set the asynchronous message mask
        /// </summary>
        public ushort MsgMask
        {
            get { return m_nMask; }
            set { m_nMask = value; }
        }

        /// <summary>
        /// set or get whether to receive video loss alert.
        /// </summary>
        public bool EnableVideoLoss
        {
            // Mask bit 0 turns on video loss, bit 1 alarms, bit 2 record status and bit 3 motion.
            // Each setter changes only its own bit.
            get { return Sys.GetBoolValue(0, m_nMask); }
            set
            {
                if (value) Sys.SetValue(0, 1, 1, ref m_nMask);
                else Sys.SetValue(0, 1, 0, ref m_nMask);
            }
        }

        /// <summary>
        /// Set or get whether to receive alarm asynchronous messages
        /// </summary>
        public bool EnableAlarm
        {
            get { return Sys.GetBoolValue(1, m_nMask); }
            set
            {
                if (value) Sys.SetValue(1, 1, 1, ref m_nMask);
                else Sys.SetValue(1, 1, 0, ref m_nMask);
            }
        }

        /// <summary>
        /// set or get whether to receive asynchronous messages on
        /// record(video capture) status change.
        /// </summary>
        public bool RecordStatus
        {
            get { return Sys.GetBoolValue(2, m_nMask); }
            set
            {
                if (value) Sys.SetValue(2, 1, 1, ref m_nMask);
                else Sys.SetValue(2, 1, 0, ref m_nMask);
            }
        }

        /// <summary>
        /// set or get whether to receive asychronous messages related with motion detection.
        /// </summary>
        public bool EnableMotion
        {
            get { return Sys.GetBoolValue(3, m_nMask); }
            set
            {
                if (value) Sys.SetValue(3, 1, 1, ref m_nMask);
                else Sys.SetValue(3, 1, 0, ref m_nMask);
            }
        }

        /// <summary>
        /// Packing the message to byte array so that it can be sent 
        /// by the communication channel.
        /// </summary>
        /// <param name="fContent">ingored.</param>
        /// <returns>WelbevelMsg message form of current message. </returns>
        public override byte[] Serialise(bool fContent)
        {
            byte[] abData = null;

            try
            {
                if (m_abContent == null)
                {
                    MemoryStream mstream = new MemoryStream();
                    BinaryWriter bw = new BinaryWriter(mstream);

                    bw.Write(Sys.HostToNetBytes(m_nMask));

                    m_abContent = new MemoryStream(mstream.GetBuffer(), 0, (int)mstream.Length, true, true);

                    mstream.Close();
                    bw.Close();
                }
            }
            finally
            {
                abData = base.Serialise(fContent);
            }

            return abData;
        }
    }
}
