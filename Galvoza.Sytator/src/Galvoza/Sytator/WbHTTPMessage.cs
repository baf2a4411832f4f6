/*
 * Decodes the binary header that precedes each media frame on the camera stream. FindMessageHeader
 * checks a candidate position using the length word and two magic words, and sets fRealign on a
 * mismatch. ReadHeader then unpacks the header into private fields exposed through read-only
 * properties, and reports the header size and the content length back to the caller. Serialise
 * throws, so the type only reads messages. The content MemoryStream is closed by Dispose.
 */
using System;
using System.IO;

using Galvoza.Core.Messaging;

namespace Galvoza.Sytator
{
    public class WbHTTPMessage : IMessage, System.IDisposable
    {
        /// <summary>
        /// These two words must appear at byte offsets 4 and 8 of every header for
        /// FindMessageHeader to accept it.
        /// </summary>
        private static uint MSG_MAGIC1 = 0x11C40669;
        private static uint MSG_MAGIC2 = 0xEE067A05;
        /// <summary>
        /// This is both the required value of the first header word and the least number of bytes
        /// needed before a header check is attempted.
        /// </summary>
        private static int MSG_HEADER_LENGTH = 64;

        public WbHTTPMessage()
        {
        }

        public StreamType StreamType
        {
            get { return m_nStreamType; }
        }

        public StreamSubType StreamSubType
        {
            get { return m_nStreamSubType; }
        }

        public FrameType MediaFrameType
        {
            get { return m_nFrameType; }
        }

        public uint MsgLength
        {
            get { return m_nLength; }
        }

        public UInt16 SequenceNumber
        {
            get { return m_nSequenceNbr; }
        }

        public int Height
        {
            get { return m_nHeight; }
        }

        public int Width
        {
            get { return m_nWidth; }
        }

        public uint TimeStamp1
        {
            get { return m_nTimestamp1; }
        }

        public uint TimeStamp2
        {
            get { return m_nTimestamp2; }
        }

        public uint ChannelNo
        {
            get { return m_nChannelNo; }
        }

        public uint StreamNo
        {
            get { return m_nStreamNo; }
        }

        public virtual byte[] Serialise(bool fContent)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Layout from nOffset: 0 header size; 4–11 the magic words (skipped); 12 content length;
        /// 16 width; 20 height; 24 stream type; 25 subtype; 26 frame type; 27–28 sequence number;
        /// 29–31 reserved; 32 and 36 the two timestamps; 40 channel; 44 stream; 48 reserved. Bytes
        /// 52–63 are not read. Multi-byte fields use BitConverter's machine byte order, except the
        /// sequence number, which is built high byte first: 0x01, 0x02 gives 258. There is no
        /// bounds check beyond the exceptions BitConverter and array indexing throw.
        /// </summary>
        public void ReadHeader(byte[] arrBytes, uint nOffset, uint nSize, ref uint nHeaderSize, ref uint nContentSize, ref byte[] abBoundary)
        {            
            nHeaderSize = BitConverter.ToUInt32(arrBytes, (int)nOffset);            
            nOffset+=4;
            nOffset+=8;
            m_nLength = BitConverter.ToUInt32(arrBytes, (int)nOffset); 
            nContentSize = m_nLength;
            nOffset+=4;
            m_nWidth = BitConverter.ToInt32(arrBytes, (int)nOffset); 
            nOffset+=4;
            m_nHeight = BitConverter.ToInt32(arrBytes, (int)nOffset);
            nOffset+=4;
             
            // These byte-to-enum casts are unchecked, so an unknown byte yields an undefined enum
            // value rather than an error.
            m_nStreamType = (StreamType)arrBytes[nOffset++];
            m_nStreamSubType = (StreamSubType)arrBytes[nOffset++];
            m_nFrameType = (FrameType)arrBytes[nOffset++];
             
            byte uHi, uLo;
            uHi = arrBytes[nOffset++];
            uLo = arrBytes[nOffset++];
            m_nSequenceNbr = uHi;
            m_nSequenceNbr <<= 8;
            m_nSequenceNbr = (ushort)(m_nSequenceNbr | uLo);
             
            //reserved
            nOffset += 3;
            
            //timestamp
            m_nTimestamp1 = BitConverter.ToUInt32(arrBytes, (int)nOffset);
            nOffset+=4;
            m_nTimestamp2 = BitConverter.ToUInt32(arrBytes, (int)nOffset);
            nOffset+=4;
            
            //channel #, stream #
            m_nChannelNo = BitConverter.ToUInt32(arrBytes, (int)nOffset); 
            nOffset+=4;
            m_nStreamNo = BitConverter.ToUInt32(arrBytes, (int)nOffset); 
            nOffset+=4;
            
            //reserved
            uint nReserved = BitConverter.ToUInt32(arrBytes, (int)nOffset); 
            nOffset+=4;
        }
        
        public System.IO.MemoryStream Content 
        {
            get 
            {
                return m_abContent; 
            }
            set
            {
                m_abContent = value; 
            }
        }
        
        public object SyncRoot
        {
            get { return this; }
        }
        
        /// <summary>
        /// Shares m_nLength with MsgLength, so setting ContentSize also changes MsgLength.
        /// </summary>
        public uint ContentSize
        {
            get { return m_nLength; }
            set { m_nLength = value; }
        }

        /// <summary>
        /// Returns false without realigning when the buffer is null or nSize is under 64 bytes.
        /// Otherwise it reads the first three words at nOffset. A wrong length or either wrong
        /// magic word sets fRealign and returns false; for example, a first word of 64 followed by
        /// other magic values still realigns. nSize is compared with the header length, not with
        /// the remaining array length after nOffset.
        /// </summary>
        public bool FindMessageHeader(byte[] arrBytes, int nOffset, uint nSize, byte[] abBoundary, out bool fRealign)
        {
            fRealign = false;

            if (arrBytes == null || nSize < MSG_HEADER_LENGTH)
                return false;

            uint nMessageHeaderLen = BitConverter.ToUInt32(arrBytes, nOffset);
            uint nMagic1 = BitConverter.ToUInt32(arrBytes, nOffset + 4);
            uint nMagic2 = BitConverter.ToUInt32(arrBytes, nOffset + 8);

            if (nMessageHeaderLen != MSG_HEADER_LENGTH || nMagic1 != MSG_MAGIC1 || nMagic2 != MSG_MAGIC2)
            {
                fRealign = true;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs under a lock on this instance, and m_fDisposed makes repeated calls do nothing. The
        /// content stream is closed only on the explicit Dispose path; the finalizer path only
        /// marks the object disposed.
        /// </summary>
        protected void InternalDispose(bool fDisposing)
        {
            lock (SyncRoot)
            {
                if (!m_fDisposed)
                {
                    {
                        if (fDisposing)
                        {
                            if (m_abContent != null)
                            {
                                m_abContent.Close();
                                m_abContent = null;
                            }
                        }
                        m_fDisposed = true;
                    }
                    
                }
            }
        }

        /// <summary>
        /// The finalizer is suppressed before cleanup, so InternalDispose does not run a second
        /// time from the finalizer.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            InternalDispose(true);
        }

        ~WbHTTPMessage()
        {
            InternalDispose(false);
        }

        protected System.IO.MemoryStream m_abContent;

        protected bool m_fDisposed = false;
        private uint m_nLength;
        private int m_nHeight;
        private int m_nWidth;
        private StreamType m_nStreamType;
        private StreamSubType m_nStreamSubType;
        private FrameType m_nFrameType;             
        private UInt16 m_nSequenceNbr;
        private uint m_nTimestamp1;
        private uint m_nTimestamp2;
        private uint m_nChannelNo;
        private uint m_nStreamNo;
    }   
} 
