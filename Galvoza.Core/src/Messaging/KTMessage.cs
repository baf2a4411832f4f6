/*
 * Supplies the shared framing for outgoing messages and the header handling for incoming ones.
 * Each instance takes a process-wide command ID when built. Subclasses set the message type in
 * their constructors and fill the content stream; Serialise then prepends an eight-byte header of
 * two 0xFF lead bytes, the type and the content length. ReadHeader decodes that header from
 * received bytes, FindMessageHeader checks for the lead bytes, and Dispose releases the content
 * stream.
 */
using System;
using System.IO;
using System.Threading;

using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Messaging {
    public class KTMessage : IMessage, IDisposable {

        #region Declarations

        protected KTMsgType m_nMsgType;
        protected uint m_nDataLen;
        protected int m_nCmdID;
        protected MemoryStream m_abContent;
        protected bool m_fDisposed = false;

        #endregion

        #region Constructors

        public KTMessage() {
            // Interlocked.Increment keeps IDs distinct across threads; because the counter starts
            // at 1, the first message gets 2.
            m_nCmdID = Interlocked.Increment(ref m_nGlobalCmdID);
        }

        #endregion

        #region IMessage Implementation

        public KTMsgType MessageType {
            get {
                return m_nMsgType;
            }
        }

        public int CommandID {
            get {
                return m_nCmdID;
            }
        }

        public virtual byte[] Serialise(bool fContent) {
            // When content exists, its length overrides ContentSize. ContentSize therefore only
            // governs messages without a body, where it still sets the length field and leaves
            // that many zero bytes after the header.
            if (m_abContent != null)
                m_nDataLen = (uint) m_abContent.Length;
            byte[] abData = new byte[m_nDataLen + MSG_HEADER_LENGTH];
            MemoryStream stream = new MemoryStream(abData);
            BinaryWriter writer = new BinaryWriter(stream);
            abData[0] = MSG_LEADBYTE;
            abData[1] = MSG_LEADBYTE;
            // Skips the two lead bytes already stored, so the writer continues at offset 2 with
            // the type and then the length.
            stream.Position += 2;
            writer.Write(Sys.HostToNetBytes((ushort) m_nMsgType));
            writer.Write(Sys.HostToNetBytes(m_nDataLen));
            if (fContent && m_abContent != null) {
                byte[] abContent = m_abContent.GetBuffer();
                writer.Write(abContent, 0, (int) m_nDataLen);
            }
            writer.Close();
            stream.Close();  
            return (abData);
        }

        public uint ContentSize {
            get {
                return (m_nDataLen);
            }
            set {
                m_nDataLen = value;
            }
        }

        public void ReadHeader(byte[] arrBytes, uint nOffset, uint nSize, ref uint nHeaderSize, ref uint nContentSize, ref byte[] abBoundary) {
            // On a little-endian host, reversing all eight header bytes in place puts the
            // big-endian fields into BitConverter's order and also moves them. For example, FF FF
            // 00 12 00 00 00 2A becomes 2A 00 00 00 12 00 FF FF, giving a content length of 42 at
            // offset 0 and type 0x12 at offset 4. The caller's buffer stays reversed afterwards.
            Array.Reverse(arrBytes, (int) nOffset, 8);
            uint nDataLen = BitConverter.ToUInt32(arrBytes, (int) nOffset);
            nHeaderSize = (uint) MSG_HEADER_LENGTH;
            nContentSize = nDataLen; 
            ushort nMesgType = BitConverter.ToUInt16(arrBytes, (int) nOffset + 4);
            try {
                m_nMsgType = (KTMsgType) nMesgType;
            } catch {
                throw (new InvalidDataException("Unknown welbevel message type!"));
            }
        }

        public MemoryStream Content {
            get {
                return (m_abContent);
            }
            set {
                m_abContent = value;
            }
        }

        public object SyncRoot {
            get {
                return (this);
            }
        }

        #endregion 

        #region Realign
        
        private static byte MSG_LEADBYTE = 0xFF;
        private static int MSG_HEADER_LENGTH = 8;
        private static int m_nGlobalCmdID = 1;

        public bool FindMessageHeader(byte[] arrBytes, int nOffset, uint nSize, byte[] abBoundary, out bool fRealign) {
            fRealign = false;
            // Fewer than eight bytes cannot hold a header, so this returns false without setting
            // fRealign. A slice that does not start with the two lead bytes returns false with
            // fRealign set.
            if (arrBytes == null || nSize < 8)
                return (false);
            if (arrBytes[nOffset] != MSG_LEADBYTE || arrBytes[nOffset + 1] != MSG_LEADBYTE) {
                fRealign = true;
                return (false);
            }
            if (nSize < 8)
                return (false);
            return (true);
        }

        #endregion

        #region IDisposable

        protected void InternalDispose(bool fDisposing) {
            // Locks on the instance and checks m_fDisposed, so repeated or concurrent calls close
            // the content stream at most once. The finalizer passes false and skips the stream,
            // which may already have been finalized.
            lock (SyncRoot) {
                if (!m_fDisposed) {
                    if (fDisposing) {
                        if (m_abContent != null) {
                            m_abContent.Close();
                            m_abContent = null;
                        }
                    }
                    m_fDisposed = true;
                }
            }
        }

        public void Dispose() {
            GC.SuppressFinalize(this);
            InternalDispose(true);
        }

        ~KTMessage() {
            InternalDispose(false);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Returns true only for the listed reply and 2MB data types; a null msg throws
        /// NullReferenceException.
        /// </summary>
        public static bool IsResponse(KTMessage msg) {
            KTMsgType type = msg.MessageType;
            switch (type) {
            case KTMsgType.CONNECTION_REQUEST_REPLY:
            case KTMsgType.MULTI_VOLUME_INFO_REPLY:
            case KTMsgType.STREAM_SOURCE_SELECT_REPLY:
            case KTMsgType.SET_ASYNC_MESSAGE_MASK_REPLY:           
            case KTMsgType.CAMERA_TITLE_REPLY:
            case KTMsgType.MULTI_VOLUME_MINIHEADER_REPLY:
            case KTMsgType.BLOCK_REPLY:
            case KTMsgType.OPEN_A_VIDEO_STREAM_REPLY:
            case KTMsgType.VIDEO_STREAM_CONTROL_REPLY:
            case KTMsgType.BANDWIDTH_SETTING_REPLY:
            case KTMsgType.KEEPALIVE_REPLY:
            case KTMsgType.MULTI_VOLUME_DATA_2MB:
            case KTMsgType.MULTI_VOLUME_DATA_2MB_EX:
                return true;
            }
            return false;
        }

        #endregion

    }

}
