using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.IO;
using System.Threading;
using System.Diagnostics;
using Galvoza.Core.Messaging;

namespace Galvoza.Taldazo
{
	public class ACC
	{
		public const int	ID_LEN = 256;
		public const int	PWD_LEN = 256;

		public const int	DESC_LEN = 256;

		public const int	NUM_RANGE = 7;
		public const int	NUM_TIME = 7;
		public const int	PHONE_LEN = 256;
		public const int	EMAIL_LEN = 256;

		public const int	HOUR24 = 24;

		public const uint	TYPE_GROUP = 0x00000001;
		public const uint	TYPE_USER = 0x00000002;
	}

	public class ARM
	{
		public const uint	IN_ON = 0x00000001;
		public const uint	IN_OFF = 0x00000000;

		public const uint	OUT_ON = 0x00000001;
		public const uint	OUT_OFF = 0x00000000;
	}

	public class NET_INFO
	{
		/// <summary>
		/// These are separate bits and can be combined, e.g. IP | PORT = 0x3.
		/// </summary>
		public const uint	IP = 0x00000001;
		public const uint	PORT = 0x00000002;
		public const uint	PWD = 0x00000004;
    }

    public class CMS
	{
		public const ushort BRD_OEM_PRIVAZA = 2; 
		public const ushort VRF_NTSC = 256;
		public const ushort VRF_PAL = 512;
    }

    public class NDPKVER
	{
        private ushort m_nMajor;
        private ushort m_nMinor;

        public ushort MajorVersion
        {
            get
            {
                return this.m_nMajor;
            }
            set
            {
                this.m_nMajor = value;
            }
        }

        public ushort MinorVersion
        {
            get
            {
                return this.m_nMinor;
            }
            set
            {
                this.m_nMinor = value;
            }
        }


        /// <summary>
        /// Reads two 16-bit values in host byte order, so 4 bytes must be available from nOffset.
        /// </summary>
        public NDPKVER(byte[] abData, int nOffset, int nDataLen)
        {
            m_nMajor = System.BitConverter.ToUInt16(abData, nOffset);
            m_nMinor = System.BitConverter.ToUInt16(abData, nOffset + 2);
        }
    }

    public class NDVER
	{
        private uint m_v1;
        private uint m_v2;
        private uint m_v3;
        private uint m_v4;
        private uint m_v5;

        public uint V1
        {
            get
            {
                return this.m_v1;
            }
            set
            {
                this.m_v1 = value;
            }
        }

        public uint V2
        {
            get
            {
                return this.m_v2;
            }
            set
            {
                this.m_v2 = value;
            }
        }

        public uint V3
        {
            get
            {
                return this.m_v3;
            }
            set
            {
                this.m_v3 = value;
            }
        }

        public uint V4
        {
            get
            {
                return this.m_v4;
            }
            set
            {
                this.m_v4 = value;
            }
        }

        public uint V5
        {
            get
            {
                return this.m_v5;
            }
            set
            {
                this.m_v5 = value;
            }
        }

        public NDVER()
		{
		}

        /// <summary>
        /// Reads five 32-bit values in host byte order, so 20 bytes must be available from nOffset.
        /// </summary>
        public NDVER(byte[] abData, int nOffset, int nDataLen)
        {
            m_v1 = BitConverter.ToUInt32(abData, nOffset);
            m_v2 = BitConverter.ToUInt32(abData, nOffset + 4);
            m_v3 = BitConverter.ToUInt32(abData, nOffset + 8);
            m_v4 = BitConverter.ToUInt32(abData, nOffset + 12);
            m_v5 = BitConverter.ToUInt32(abData, nOffset + 16);
        }
    }

    public class NDGUID
	{
        private uint m_d1;
        private ushort m_d2;
        private ushort m_d3;
        /// <summary>
        /// D4 must hold at least 8 bytes; GUIDBytes copies exactly 8 from it.
        /// </summary>
        private byte[] m_d4 = new byte[8];
        private byte[] m_abData = null;

        public uint D1
        {
            get
            {
                return this.m_d1;
            }
            set
            {
                this.m_d1 = value;
            }
        }

        public ushort D2
        {
            get
            {
                return this.m_d2;
            }
            set
            {
                this.m_d2 = value;
            }
        }

        public ushort D3
        {
            get
            {
                return this.m_d3;
            }
            set
            {
                this.m_d3 = value;
            }
        }

        public byte[] D4
        {
            get
            {
                return this.m_d4;
            }
            set
            {
                this.m_d4 = value;
            }
        }

        /// <summary>
        /// Needs m_abData to be allocated already; GUIDBytes allocates it before the first call.
        /// </summary>
        protected void WriteNetworkData(byte[] abData, int nIndex)
        {
            Array.Copy(abData, 0, m_abData, nIndex, abData.Length);
        }

        public byte[] GUIDBytes
        {
            get
            {
                // The 16 bytes are built on the first read only: D1 (4), D2 (2), D3 (2), then D4
                // (8), in host byte order. Setting D1 to D4 afterwards leaves the returned array
                // unchanged. Callers get the cached array itself, so writing into it changes later
                // reads.
                if (null == m_abData)
                {
                    m_abData = new byte[16];
                    int nIndex = 0;
                    byte[] abData = BitConverter.GetBytes(m_d1);
                    WriteNetworkData(abData, nIndex);
                    nIndex += 4;
                    abData = BitConverter.GetBytes(m_d2);
                    WriteNetworkData(abData, nIndex);
                    nIndex += 2;
                    abData = BitConverter.GetBytes(m_d3);
                    WriteNetworkData(abData, nIndex);
                    nIndex += 2;
                    Array.Copy(m_d4, 0, m_abData, nIndex, 8);
                }
                return m_abData;
            }
        }

        public NDGUID()
		{
		}

        /// <summary>
        /// Mirrors the GUIDBytes layout: 16 bytes from nOffset, split 4 + 2 + 2 + 8. The GUIDBytes
        /// cache is still built on its first read.
        /// </summary>
        public NDGUID(byte[] abData, int nOffset, int nDataLen)
        {
            m_d1 = BitConverter.ToUInt32(abData, nOffset);
            m_d2 = BitConverter.ToUInt16(abData, nOffset + 4);
            m_d3 = BitConverter.ToUInt16(abData, nOffset + 6);
            Array.Copy(abData, nOffset + 8, m_d4, 0, 8);
        }
    }

    /// <summary>
    /// Taldazo message class that implements and encapsulates all LGR messages
    /// </summary>
	public class LGRMessage : IMessage
	{
        /// <summary>
        /// Accessor: returns the internal LGR message object
        /// </summary>
        public IMessage LGRMsg
        {
            // Null until FindMessageHeader has recognised a signature byte, and null again after
            // Dispose. Serialise, ReadHeader, Content and ContentSize all delegate to it, so
            // FindMessageHeader must run first.
            get
            {
                return m_lgrMessage;
            }
        }

        /// <summary>
        /// Accessor: returns the internal LGR message type
        /// </summary>
        public LGRMsgType LGRMessageType
        {
            get
            {
                return m_msgType;
            }
        }

        #region "IMessage Members"

        /// <summary>
        /// Returns the syncronisation root object
        /// </summary>
        public object SyncRoot
        {
            get
            {
                return (this);
            }
        }

        /// <summary>
        /// Serialise method creates a byte array containing header and content of the message
        /// </summary>
        /// <param name="fContent">True if content is also to be serialised</param>
        /// <returns>Serialised object</returns>
        public byte[] Serialise(bool fContent)
        {
            return m_lgrMessage.Serialise(fContent);
        }

        /// <summary>
        /// Method to read the headers and content size
        /// </summary>
        /// <param name="arrBytes">Byte array containing the serialised message</param>
        /// <param name="nOffset"></param>
        /// <param name="nSize"></param>
        /// <param name="nHeaderSize">On success this value returns the size of the headers</param>
        /// <param name="nContentSize">On success this value returns the size of the content</param>
        /// <param name="boundary">Byte array containing the content/header boundary,</param>
        public void ReadHeader(byte[] arrBytes, uint nOffset, uint nSize, ref uint nHeaderSize, ref uint nContentSize, ref byte[] boundary)
        {
            m_lgrMessage.ReadHeader(arrBytes, nOffset, nSize, ref nHeaderSize, ref nContentSize, ref boundary);
        }

        /// <summary>
        /// Content accessor
        /// </summary>
        public MemoryStream Content
        {
            get
            {
                return ((m_lgrMessage.Content));
            }
            set
            {
                m_lgrMessage.Content = value;
            }
        }


        /// <summary>
        /// ContentSize accessor
        /// </summary>
        public uint ContentSize
        {
            get
            {
                return (m_lgrMessage.ContentSize);
            }
            set
            {
                m_lgrMessage.ContentSize = value;
            }
        }

        /// <summary>
        /// Returns status of boundary search performed by MessageTransport
        /// </summary>
        /// <param name="arrBytes">Array of bytes to be searched</param>
        /// <param name="nOffset">Where to start the search</param>
        /// <param name="nSize">Number of bytes to search</param>
        /// <param name="boundary">4 byte boundary code</param>
        /// <param name="fRealign">True if caller should re-align the search array before try again</param>
        /// <returns></returns>
        public bool FindMessageHeader(byte[] arrBytes, int nOffset, uint nSize, byte[] boundary, out bool fRealign)
        {
            fRealign = false;
            // Fewer than 20 bytes cannot hold the common header. Returning false without realign
            // tells the caller to wait for more data.
            if (null == arrBytes || (null != arrBytes && nSize < 20))
                return false;

            // The inner message type is chosen once, on the first call that sees a valid
            // signature. Later calls go straight to that object.
            if (LGRMsgType.LGR_UNKNOWN == m_msgType)
            {
                // Realign if !0xBF or !0xCF
                if (0xbf != arrBytes[nOffset] && 0xcf != arrBytes[nOffset])
                {
                    Debug.WriteLine("MSG No Boundary");

                    fRealign = true;
                    return false;
                }

                // Only 0xbf or 0xcf get this far, so this branch means 0xbf, which is always a
                // control message.
                if (0xcf != arrBytes[nOffset])
                {
                    m_msgType = LGRMsgType.LGR_CONTROL;
                    m_lgrMessage = new LGRControlMessage();
                }
                else
                {
                    // Bytes 8 and 9 are the low half of the command code, i.e. CCCommand on a
                    // little-endian host. A value of 5 under 0xcf marks a media packet, matching
                    // the 0x0A010005 check in LGRImagePacket.ReadHeader.
                    ushort nCmdCode = System.BitConverter.ToUInt16(arrBytes, nOffset + 8);

                    if (5 != nCmdCode)
                    {
                        m_msgType = LGRMsgType.LGR_CONTROL;
                        m_lgrMessage = new LGRControlMessage();
                   }
                    else
                {
                        m_msgType = LGRMsgType.LGR_MEDIADATA;
                        m_lgrMessage = new LGRImagePacket();
                    }
                }
            }

            // Reached after Dispose, when m_msgType is still set but the inner message is gone.
            if (null == m_lgrMessage)
                return false;

            return (m_lgrMessage.FindMessageHeader(arrBytes, nOffset, nSize, boundary, out fRealign));
        }
        #endregion

        /// <summary>
        /// IDisposable external method
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            InternalDispose(true);
        }

        /// <summary>
        /// IDisposable internal method
        /// </summary>
        /// <param name="fDisposing">True if object is actually being disposed</param>
        protected void InternalDispose(bool fDisposing)
        {
            // Repeat calls do nothing. The inner message is disposed only on an explicit Dispose.
            lock(SyncRoot) 
            {
                if (!m_fDisposed)
                {
                    if(fDisposing) 
                    {
                        if (null != m_lgrMessage)
                        {
                            m_lgrMessage.Dispose();
                            m_lgrMessage = null;
                        }                    }
                    m_fDisposed = true;
                }
            } // lock
        }

        /// <summary>
        /// Private data
        /// </summary>
		private IMessage				m_lgrMessage = null;
		private LGRMsgType				m_msgType = LGRMsgType.LGR_UNKNOWN;
        private bool                    m_fDisposed = false;
	}

    /// <summary>
    /// Taldazo messages base class
    /// </summary>
	public abstract class LGRBaseMsg : IMessage
	{
		/// <summary>
		/// The fixed 20-byte header, in host byte order: signature [0], reserved [1], header size
		/// [2-3], body size [4-7], command code [8-11], result code [12-15], reserved [16-19].
		/// </summary>
		protected byte				    m_nSigNumber = 0;
		protected byte				    m_nReserved0 = 0;
		protected ushort			    m_nHeaderSize = (ushort)LGRMSG_LENGTH;
		protected uint				    m_nBodySize = 0;
        protected uint                  m_nCCode = 0;
		protected uint					m_nRCode = 0;
		protected uint					m_nReserved1 = 0;

		protected MemoryStream			m_abContent = null;
        protected bool                  m_fDisposed = false;

        protected static int            LGRMSG_LENGTH = 20;

        public LGRBaseMsg()
		{
		}

        /// <summary>
        /// Utility to write data to memory outstream
        /// </summary>
        /// <param name="abData">Data to be written</param>
        /// <param name="writer">Destination Stream</param>
        protected void WriteData(byte[] abData, BinaryWriter writer)
        {
            writer.Write(abData, 0, abData.Length);
        }

        /// <summary>
        /// Byte array of header (and content if fContent == true)
        /// </summary>
        public virtual byte[] Serialise(bool fContent)
        {
            // When content is present, its length replaces any PayloadLength set earlier.
            if (null != m_abContent)
                m_nBodySize = (uint)(m_abContent.Length);
            // The array holds header plus body, e.g. 20 + 15 = 35 bytes for a 15-byte body.
            byte[] abData = new byte[(m_nBodySize + m_nHeaderSize)];
            MemoryStream ms = new MemoryStream(abData);
            BinaryWriter writer = new BinaryWriter(ms);

            abData[0] = m_nSigNumber;
            abData[1] = m_nReserved0;

            // Bytes 0 and 1 are written straight into the backing array. The stream skips past
            // them so the writer starts at the header-size field at offset 2.
            ms.Position += 2;

            byte[] abTmp;
            abTmp = BitConverter.GetBytes(m_nHeaderSize);
            WriteData(abTmp, writer);
            abTmp = BitConverter.GetBytes(m_nBodySize);
            WriteData(abTmp, writer);
            abTmp = BitConverter.GetBytes(m_nCCode);
            WriteData(abTmp, writer);
            abTmp = BitConverter.GetBytes(m_nRCode);
            WriteData(abTmp, writer);
            abTmp = BitConverter.GetBytes(m_nReserved1);
            WriteData(abTmp, writer);
            // fContent true needs m_abContent to be set. GetBuffer returns the whole backing array
            // and throws unless the stream was created publicly visible. Only the first
            // m_nBodySize bytes are copied, so the content must start at index 0 of that array.
            if (fContent)
            {
                abTmp = m_abContent.GetBuffer(); // use GetBuffer to avoid copying but see ms.Position += 2 above
                writer.Write(abTmp, 0, (int)m_nBodySize);
            }
            // Closing the writer also closes ms. abData stays usable because it is the array the
            // stream was built on.
            writer.Close();
            ms.Close();
            return abData;
        }

        /// <summary>
        /// Read header and content sizes
        /// </summary>
        /// <param name="arrBytes">Message data array</param>
        /// <param name="nOffset">Optional start offset</param>
        /// <param name="nSize">Optional array size</param>
        /// <param name="nHeaderSize"></param>
        /// <param name="nContentSize"></param>
        /// <param name="boundary"></param>
        public virtual void ReadHeader(byte[] arrBytes, uint nOffset, uint nSize, ref uint nHeaderSize, ref uint nContentSize, ref byte[] boundary)
        {
            // Fields are stored before the size check, so after a throw this object still holds
            // the rejected header.
            m_nSigNumber = arrBytes[nOffset];
            m_nReserved0 = arrBytes[nOffset + 1];
            m_nHeaderSize = System.BitConverter.ToUInt16(arrBytes, (int)nOffset + 2);
            m_nBodySize = System.BitConverter.ToUInt32(arrBytes, (int)nOffset + 4);
            m_nCCode = System.BitConverter.ToUInt32(arrBytes, (int)nOffset + 8);
            m_nRCode = System.BitConverter.ToUInt32(arrBytes, (int)nOffset + 12);
            m_nReserved1 = System.BitConverter.ToUInt32(arrBytes, (int)nOffset + 16);

            // A header size other than 20 means the read is misaligned; the exception tells the
            // receiver to restart.
            if (LGRMSG_LENGTH != m_nHeaderSize)
            {
                throw new System.ArgumentException("Invalid header - Restart receive!");
            }
            nHeaderSize = m_nHeaderSize;
            nContentSize = m_nBodySize;
        }

        /// <summary>
        /// IDisposable external method
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            InternalDispose(true);
        }

        /// <summary>
        /// IDisposable internal method
        /// </summary>
        /// <param name="fDisposing">True if object is actually being disposed</param>
        protected virtual void InternalDispose(bool fDisposing)
        {
            lock(SyncRoot) 
            {
                if (!m_fDisposed)
                {
                    if(fDisposing) 
                    {
                        if (null != m_abContent)
                        {
                            m_abContent.Close();
                            m_abContent = null;
                        }
                    }
                    m_fDisposed = true;
                }
            } // lock
        }

        /// <summary>
        /// Ensure we dispose when the garbage collector does the finalise
        /// </summary>
        ~LGRBaseMsg()
        {
            InternalDispose(false);
        }

        #region "IMessage Members"

        /// <summary>
        /// Accessor: Gets message signature
        /// </summary>
        public byte Signature
        {
            get
            {
                return m_nSigNumber;
            }
            set
            {
                m_nSigNumber = value;
            }
        }

        /// <summary>
        /// Accessor: Gets/set Reserved0
        /// </summary>
        public byte Reserved0
        {
            get
            {
                return m_nReserved0;
            }
            set
            {
                m_nReserved0 = value;
            }
        }

        /// <summary>
        /// Accessor: Gets message header length
        /// </summary>
        public ushort HeaderLength
        {
            get
            {
                return m_nHeaderSize;
            }
            set
            {
                m_nHeaderSize = value;
            }
        }

        /// <summary>
        /// Accessor: Gets/set message payload length
        /// </summary>
        public uint PayloadLength
        {
            get
            {
                return m_nBodySize;
            }
            set
            {
                m_nBodySize = value;
            }
        }

        /// <summary>
        /// Accessor: Gets/set command/response code
        /// </summary>
        public uint CommandCode
        {
            get
            {
                return m_nCCode;
            }
            set
            {
                m_nCCode = value;
            }
        }

        /// <summary>
        /// Accessor: Gets command/response type
        /// </summary>
        public uint CCType
        {
            get
            {
                // The command code splits into type (bits 24-31), group (16-23) and command
                // (0-15), each kept in place. For example, 0x0A010005 gives type 0x0A000000, group
                // 0x00010000 and command 5.
                return (m_nCCode & 0xff000000);
            }
        }

        /// <summary>
        /// Accessor: Gets command/response group
        /// </summary>
        public uint CCGroup
        {
            get
            {
                return (m_nCCode & 0x00ff0000);
            }
        }

        /// <summary>
        /// Accessor: Gets command/response command
        /// </summary>
        public uint CCCommand
        {
            get
            {
                return (m_nCCode & 0x0000ffff);
            }
        }

        /// <summary>
        /// Accessor: Gets/set result code
        /// </summary>
        public uint ResultCode
        {
            get
            {
                return m_nRCode;
            }
            set
            {
                m_nRCode = value;
            }
        }

        /// <summary>
        /// Accessor: Gets/set Reserved1 header value
        /// </summary>
        public uint Reserved1
        {
            get
            {
                return m_nReserved1;
            }
            set
            {
                m_nReserved1 = value;
            }
        }

        /// <summary>
        /// Provides thread syncronisation object
        /// </summary>
        public object SyncRoot
        {
            get
            {
                return (this);
            }
        }

        /// <summary>
        /// Accessor: Gets/sets the content stream
        /// </summary>
        public MemoryStream Content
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

        /// <summary>
        /// Accessor: gets/sets the content stream size
        /// </summary>
        public uint ContentSize
        {
            get { return m_nBodySize; }
            set { m_nBodySize = value; }
        }

        /// <summary>
        /// Checks to see whether an array is large enough to hold a valid header
        /// </summary>
        /// <param name="arrBytes">Buffer holding data</param>
        /// <param name="nOffset">Start point in buffer</param>
        /// <param name="nSize">Size of buffer</param>
        /// <param name="boundary">Boundary pattern</param>
        /// <returns>True if buffer can hold message header</returns>
        public virtual bool FindMessageHeader(byte[] arrBytes, int nOffset, uint nSize, byte[] boundary, out bool fRealign)
        {
            fRealign = false;
            if (null == arrBytes)
                return false;

            // Realign if !0xBF or !0xCF
            if (0xbf != arrBytes[nOffset] && 0xcf != arrBytes[nOffset])
            {
                Debug.WriteLine("MSG No Boundary");

                fRealign = true;
                return false;
            }

            // Under 20 bytes returns false without realign, so the caller waits for more data. A
            // full header whose size field is not 20 is treated as misalignment.
            if (nSize >= LGRMSG_LENGTH)
            {
                ushort nHSize = System.BitConverter.ToUInt16(arrBytes, nOffset + 2);

                if (LGRMSG_LENGTH != nHSize)
                {
                    fRealign = true;
                    return false;
                }
                return true;
            }

            return false;
        }
        #endregion
    }

    // Media Info

    /// <summary>
    /// Taldazo message class that implements and encapsulates LGR media messages
    /// </summary>
	internal class LGRImagePacket : LGRBaseMsg
	{
		protected uint				m_nEventInfo = 0;			// Media Event Info
		protected uint				m_nWatermark = 0;			// Watermark data offset from the end of message

		protected uint				m_nFLen = 0;				// Footer Length
		protected uint				m_nStreamDataLen = 0;		// Media Data Size
		protected uint				m_nSBufLen = 0;				// Stream buffer size
		protected ulong				m_nFTime = 0;				// Media Time
        protected uint				m_nSDebug = 0;				// Debugging data

        protected uint				m_nSDir = 0;				// Stream direction
        protected uint				m_nSState = 0;				// Stream state
		protected uint				m_nSType = 0;				// Stream Type
		protected uint				m_nStreamHeaderSize = 0;	// Stream header size

		protected byte[]			m_sFormat = new byte[36];	// Format String
        protected uint              m_nMCUHeader = 0;			// MCU Header	
		protected byte[]			m_abUnknown = new byte[12];
		protected uint				m_nMCUCount = 0;			// MCU Count

		public LGRImagePacket()
		{
		}

        #region "Public accessors/methods"

        /// <summary>
        /// Accessor: gets/sets EventInfo
        /// </summary>
        public uint EventInfo
        {
            get
            {
                return m_nEventInfo;
            }
            set
            {
                m_nEventInfo = value;
            }
        }

        /// <summary>
        /// Accessor: gets/sets water mark
        /// </summary>
        public uint WaterMark
        {
            get
            {
                return m_nWatermark;
            }
            set
            {
                m_nWatermark = value;
            }
        }


        /// <summary>
        /// Accessor: gets/sets footer length
        /// </summary>
        public uint FooterLength
        {
            get
            {
                return m_nFLen;
            }
            set
            {
                m_nFLen = value;
            }
        }

        /// <summary>
        /// Accessor: gets/sets stream data length
        /// </summary>
        public uint StreamDataLength
        {
            get
            {
                return m_nStreamDataLen;
            }
            set
            {
                m_nStreamDataLen = value;
            }
        }

        /// <summary>
        /// Accessor: gets/sets stream buffer size
        /// </summary>
        public uint StreamBufferLength
        {
            get
            {
                return m_nSBufLen;
            }
            set
            {
                m_nSBufLen = value;
            }
        }

        /// <summary>
        /// Accessor: gets/sets stream time
        /// </summary>
        public ulong StreamTime
        {
            get
            {
                return m_nFTime;
            }
            set
            {
                m_nFTime = value;
            }
        }

        /// <summary>
        /// Accessor: gets/sets stream debug status
        /// </summary>
        public uint StreamDebug
        {
            get
            {
                return m_nSDebug;
            }
            set
            {
                m_nSDebug = value;
            }
        }

        /// <summary>
        /// Accessor: gets/sets stream direction
        /// </summary>
        public uint StreamDirection
        {
            get
            {
                return m_nSDir;
            }
            set
            {
                m_nSDir = value;
            }
        }

        /// <summary>
        /// Accessor: gets/sets stream state
        /// </summary>
        public uint StreamState
        {
            get
            {
                return m_nSState;
            }
            set
            {
                m_nSState = value;
            }
        }

        /// <summary>
        /// Accessor: gets/sets stream type
        /// </summary>
        public uint StreamType
        {
            get
            {
                return m_nSType;
            }
            set
            {
                m_nSType = value;
            }
        }

        /// <summary>
        /// Accessor: gets/sets stream header size
        /// </summary>
        public uint StreamHeaderSize
        {
            get
            {
                return m_nStreamHeaderSize;
            }
            set
            {
                m_nStreamHeaderSize = value;
            }
        }

        /// <summary>
        /// Accessor: gets/sets stream format info (36 bytes)
        /// </summary>
        public byte[] StreamFormat
        {
            get
            {
                return m_sFormat;
            }
            set
            {
                m_sFormat = value;
            }
        }

        /// <summary>
        /// Accessor: gets/sets MCU count
        /// </summary>
        public uint MCUCount
        {
            get
            {
                return m_nMCUCount;
            }
            set
            {
                m_nMCUCount = value;
            }
        }

        /// <summary>
        /// Serialise is not defined here because it is only a receive message
        /// </summary>
        /// <param name="fContent"></param>
        /// <returns></returns>
        public override byte[] Serialise(bool fContent)
        {
            // This message is receive-only, so it produces no bytes.
            return null;
        }

        /// <summary>
        /// Read header and content sizes
        /// </summary>
        /// <param name="arrBytes">Message data array</param>
        /// <param name="nOffset">Optional start offset</param>
        /// <param name="nSize">Optional array size</param>
        /// <param name="nHeaderSize"></param>
        /// <param name="nContentSize"></param>
        /// <param name="boundary"></param>
        public override void ReadHeader(byte[] arrBytes, uint nOffset, uint nSize, ref uint nHeaderSize, ref uint nContentSize, ref byte[] boundary)
        {
            base.ReadHeader(arrBytes, nOffset, nSize, ref nHeaderSize, ref nContentSize, ref boundary);
            // Only command code 0x0A010005 (type 0x0A, group 0x01, command 5) is accepted as a
            // media packet.
            if (CCType != 0x0A000000 ||
                CCGroup != 0x00010000 ||
                CCCommand != 5)
            {
                throw new System.InvalidOperationException("Failed to read LGRImagePacket!");
            }
            // The media header follows the 20-byte common header. The offsets below are relative
            // to its start and run to byte 103, 104 bytes in all.
            nOffset += nHeaderSize;
            m_nEventInfo = System.BitConverter.ToUInt32(arrBytes, (int)nOffset + 0);
            m_nStreamHeaderSize = System.BitConverter.ToUInt32(arrBytes, (int)nOffset + 4);
            m_nSType = System.BitConverter.ToUInt32(arrBytes, (int)nOffset + 8);
            Array.Copy(arrBytes, nOffset + 12, m_sFormat, 0, 36);
            m_nSState = System.BitConverter.ToUInt32(arrBytes, (int)nOffset + 48);
            m_nSDir = System.BitConverter.ToUInt32(arrBytes, (int)nOffset + 52);
            m_nSDebug = System.BitConverter.ToUInt32(arrBytes, (int)nOffset + 56);
            m_nFTime = System.BitConverter.ToUInt64(arrBytes, (int)nOffset + 60);
            m_nSBufLen = System.BitConverter.ToUInt32(arrBytes, (int)nOffset + 68);
            m_nStreamDataLen = System.BitConverter.ToUInt32(arrBytes, (int)nOffset + 72);
            m_nFLen = System.BitConverter.ToUInt32(arrBytes, (int)nOffset + 76);
            m_nWatermark = System.BitConverter.ToUInt32(arrBytes, (int)nOffset + 80);
            m_nMCUHeader = System.BitConverter.ToUInt32(arrBytes, (int)nOffset + 84);
            Array.Copy(arrBytes, nOffset + 88, m_abUnknown, 0, 12);
            m_nMCUCount = System.BitConverter.ToUInt32(arrBytes, (int)nOffset + 100);
            // From here on HeaderLength reports 104 (84 + 20) instead of the 20 read from the
            // wire.
            m_nHeaderSize = (ushort)(LGRMEDIAMSG_LENGTH + nHeaderSize);
        }

        /// <summary>
        /// Checks to see whether an array is large enough to hold a valid header
        /// </summary>
        /// <param name="arrBytes">Buffer holding data</param>
        /// <param name="nOffset">Start point in buffer</param>
        /// <param name="nSize">Size of buffer</param>
        /// <param name="boundary">Boundary pattern</param>
        /// <returns>True if buffer can hold message header</returns>
        public override bool FindMessageHeader(byte[] arrBytes, int nOffset, uint nSize, byte[] boundary, out bool fRealign)
        {
            fRealign = false;
            if (null == arrBytes)
                return false;

            // 84 + 20 + 20 = 124 bytes, covering the common header plus the 104-byte media header
            // that ReadHeader reads.
            return (nSize >= (LGRMEDIAMSG_LENGTH + LGRMSG_LENGTH + 20));
        }
        #endregion

        /// <summary>
        /// Ensure we dispose when the garbage collector does the finalise
        /// </summary>
        ~LGRImagePacket()
        {
            InternalDispose(false);
        }

        public static int               LGRMEDIAMSG_LENGTH = 84;
	}

    /// <summary>
    /// Taldazo message class that implements and encapsulates LGR control (command/response) messages
    /// </summary>
    internal class LGRControlMessage : LGRBaseMsg
    {
        /// <summary>
        /// Default constructor - initialises commnad id and CID global
        /// </summary>
        internal LGRControlMessage() :
            base()
        {
            // Every instance takes the next process-wide ID, including subclasses and the incoming
            // control messages created by LGRMessage.FindMessageHeader. The counter starts at 1,
            // so the first ID is 2. Past int.MaxValue it wraps to int.MinValue.
            m_nCmdID = Interlocked.Increment(ref m_nGlobalCmdID);
        }

        /// <summary>
        /// Accessor: returns the command id of this object
        /// </summary>
        public int CommandID
        {
            get
            {
                return (m_nCmdID);
            }
        }

        /// <summary>
        /// Content message object
        /// </summary>
        public object ContentMessage
        {
            get
            {
                return (m_objContentMsg);
            }
            set
            {
                m_objContentMsg = value;
            }
        }

        #region "Private/protected data"
        // CID is incremented once on construct, using Interlocked
        private static int              m_nGlobalCmdID = 1;

        private int                     m_nCmdID = 0;

        private object                  m_objContentMsg;

        #endregion
        /// <summary>
        /// Ensure we dispose when the garbage collector does the finalise
        /// </summary>
        ~LGRControlMessage()
        {
            InternalDispose(false);
        }
    }

    /// <summary>
    /// Implemenents the login command/response sequence
    /// </summary>
    internal class LGRLoginMessage : LGRControlMessage
    {
        /// <summary>
        /// Constructor : initialise and set command code for login message
        /// </summary>
        public LGRLoginMessage()
            : base()
        {
            // 0xbf is the control-message signature that FindMessageHeader accepts. Permission is
            // fixed at 1 and has no setter.
            m_bPermission = 1;
            m_nCCode = Convert.ToUInt32(CMS_COMMANDCODE.REQ_RSP_LOGIN);
            m_nSigNumber = 0xbf;
        }

        #region "Public accessors/methods"
        /// <summary>
        /// Accessor : Get/set camera UserID
        /// </summary>
        public string UserID
        {
            get
            {
                return (m_strUserID);
            }
            set
            {
                m_strUserID = value;
                // The encoded bytes are recomputed on every set. Both UserID and Password must be
                // set before the first Serialise, which writes these arrays.
                m_abEncodedID = TwoFish.Encode(m_strUserID);
            }
        }

        /// <summary>
        /// Accessor : Get/set string login password
        /// </summary>
        public string Password
        {
            get
            {
                return (m_strPassword);
            }
            set
            {
                m_strPassword = value;
                m_abEncPwd = TwoFish.Encode(m_strPassword);
            }
        }

        /// <summary>
        /// Accessor : Get login permission type
        /// </summary>
        public byte Permission
        {
            get
            {
                return (m_bPermission);
            }
        }

        /// <summary>
        /// Accessor : Get/set Media info at major version
        /// </summary>
        public ushort VersionMajor
        {
            get
            {
                return (m_nVerMajor);
            }
            set
            {
                m_nVerMajor = value;
            }
        }

        /// <summary>
        /// Accessor : Get/set Media info at minor version
        /// </summary>
        public ushort VersionMinor
        {
            get
            {
                return (m_nVerMinor);
            }
            set
            {
                m_nVerMinor = value;
            }
        }

        /// <summary>
        /// Accessor : Get/set OEM Model
        /// </summary>
        public uint OemModel
        {
            get
            {
                return (m_nOemModel);
            }
            set
            {
                m_nOemModel = value;
            }
        }

        /// <summary>
        /// Accessor : Get/set project type
        /// </summary>
        public ushort ProjectType
        {
            get
            {
                return (m_nPrjType);
            }
            set
            {
                m_nPrjType = value;
            }
        }

        /// <summary>
        /// Accessor : Get/set edition type
        /// </summary>
        public ushort EditionType
        {
            get
            {
                return (m_nEdtType);
            }
            set
            {
                m_nEdtType = value;
            }
        }

        /// <summary>
        /// Accessor : Get/set application type
        /// </summary>
        public ushort ApplicationType
        {
            get
            {
                return (m_nAppType);
            }
            set
            {
                m_nAppType = value;
            }
        }

        /// <summary>
        /// Overridden to ensure encoded id/pwd, version and so on is serialised in message
        /// </summary>
        /// <param name="fContent"></param>
        /// <returns></returns>
        public override byte[] Serialise(bool fContent)
        {
            byte[] abBuf = null;
            try
            {
                // The body is built only once and then reused. Changing the ID, password or
                // version fields after the first Serialise does not change later output.
                if (null == m_abContent)
                {
                    MemoryStream ms = new MemoryStream();
                    BinaryWriter writer = new BinaryWriter(ms);

                    // Body layout: encoded ID, encoded password, permission byte, then major (2),
                    // minor (2), OEM model (4), project (2), edition (2) and application (2). That
                    // puts 15 bytes after the two encoded fields, e.g. a 79-byte body with 32-byte
                    // encodings. BinaryWriter passes byte arrays straight to ms, so the mixed
                    // writes keep their order.
                    ms.Write(m_abEncodedID, 0, m_abEncodedID.Length);
                    ms.Write(m_abEncPwd, 0, m_abEncPwd.Length);
                    ms.WriteByte(m_bPermission);

                    byte[] abTmp;
                    abTmp = BitConverter.GetBytes(m_nVerMajor);
                    WriteData(abTmp, writer);
                    abTmp = BitConverter.GetBytes(m_nVerMinor);
                    WriteData(abTmp, writer);
                    abTmp = BitConverter.GetBytes(m_nOemModel);
                    WriteData(abTmp, writer);
                    abTmp = BitConverter.GetBytes(m_nPrjType);
                    WriteData(abTmp, writer);
                    abTmp = BitConverter.GetBytes(m_nEdtType);
                    WriteData(abTmp, writer);
                    abTmp = BitConverter.GetBytes(m_nAppType);
                    WriteData(abTmp, writer);

                    // publiclyVisible is true so base.Serialise can call GetBuffer. Index 0 and
                    // ms.Length match how it copies from the start of the array. The new stream
                    // holds its own reference to the array, so closing ms afterwards leaves it
                    // readable.
                    m_abContent = new MemoryStream(ms.GetBuffer(), 0, (int)ms.Length, true, true);
                    ms.Close();
                    writer.Close();
                }
            }
            finally
            {
                // The body is always included here, whatever fContent says, and the body size is
                // taken from the content length.
                abBuf = base.Serialise(true);
            }
            return abBuf;
        }

        #endregion

        #region "Private data"

        private byte[]                  m_abEncodedID;
        private byte[]                  m_abEncPwd;
        private string                  m_strUserID;
        private string                  m_strPassword;
        private byte                    m_bPermission;
        private ushort                  m_nVerMajor;
        private ushort                  m_nVerMinor;
        private uint                    m_nOemModel;
        private ushort                  m_nPrjType;
        private ushort                  m_nEdtType;
        private ushort                  m_nAppType;

        #endregion
    }
}
