/*
 * Builds and parses the messages of a binary request/response protocol. ILMessage writes and reads
 * a 4-byte header of direction, type or error, and a network-order 16-bit body length, and takes
 * each command ID from a shared counter. Request subclasses set direction and type in their
 * constructors and build their body stream on the first Serialise before handing off to the base.
 * Reply classes decode a received body from a byte array and offset, and the structs and timezone
 * table hold values decoded from those replies.
 */
using Galvoza.NetMedEx.Utility;
using log4net;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;

namespace Galvoza.Core.Messaging
{
    #region HTR16 related structs
    public class ILTimezoneOffsets
    {
        /// <summary>
        /// Indexed directly by the ILTimeZone value; an enum value outside the 35 entries makes
        /// Offset throw IndexOutOfRangeException.
        /// </summary>
        private static double[] sm_nOffsets = new double[]
                                                  {
                                                      -12,
                                                      -11,
                                                      -10,
                                                      -9,
                                                      -8,
                                                      -7,
                                                      -6,
                                                      -5,
                                                      -4,
                                                      -3.5,
                                                      -3,
                                                      -2,
                                                      -1,
                                                      0,
                                                      1,
                                                      2,
                                                      2,
                                                      3,
                                                      3.5,
                                                      4,
                                                      4.5,
                                                      5,
                                                      5.5,
                                                      5.75,
                                                      6,
                                                      6.5,
                                                      7,
                                                      8,
                                                      9,
                                                      9,
                                                      9.5,
                                                      9.5,
                                                      10,
                                                      11,
                                                      12
                                                  };

        /// <summary>
        /// Looks up the offset, in hours, for a timezone enum value. For example, value 9 gives
        /// -3.5 and value 13 gives 0.
        /// </summary>
        public static double Offset(ILTimeZone nTZ)
        {
            return sm_nOffsets[(int)nTZ];
        }
    }

    public struct ILTimelineElement
    {
        byte m_nRtRes;
        byte m_nFramerate;
        public char RecordType
        {
            // The low nibble of the packed byte is the record type and the high nibble is the
            // reason. For example, 0x25 gives type 5 and reason 2.
            get { return (char)(m_nRtRes & 15); }
        }

        public char RecordReason
        {
            get { return (char)(m_nRtRes >> 4); }
        }

        public byte RecTypeAndReason
        {
            set
            {
                m_nRtRes = value;
            }
        }

        public byte Framerate
        {
            set
            {
                m_nFramerate = value;
            }
            get
            {
                return m_nFramerate;
            }
        }
    }

    public struct ILEventLog
    {
        private uint m_nSec;
        private byte m_nSubsec;
        private byte m_nReserved;
        private IlEventLogType m_nType;
        private uint m_nChannelID;
        private ushort m_nParam1;
        private ushort m_nParam2;
        private uint m_nSequence;

        public uint Seconds
        {
            set { m_nSec = value; }
        }

        public byte Subseconds
        {
            set { m_nSubsec = value; }
        }

        public DateTime EventTime
        {
            // Treats the seconds as counted from 1970-01-01 and adds the subsecond byte divided by
            // 5 as milliseconds, using integer division. For example, subsecond 7 adds 1 ms and
            // subsecond 200 adds 40 ms. The result has DateTimeKind.Unspecified.
            get
            {
                return new DateTime(1970, 1, 1)
                       .AddSeconds(m_nSec)
                       .AddMilliseconds(m_nSubsec / 5);
            }
        }

        public IlEventLogType EventType
        {
            get { return m_nType; }
            set { m_nType = value; }
        }

        public int ChannelID
        {
            get { return (int)m_nChannelID; }
            set { m_nChannelID = (uint)value; }
        }

        public int Param1
        {
            get { return m_nParam1; }
            set { m_nParam1 = (ushort)value; }
        }

        public int Param2
        {
            get { return m_nParam2; }
            set { m_nParam2 = (ushort)value; }
        }

        public uint SequenceNumber
        {
            get { return m_nSequence; }
            set { m_nSequence = value; }
        }
    }

    public class ILHTR16EventLog
    {
        private uint m_nSec;
        private byte m_nSubsec;
        private ILHTR16EventLogType m_nType;
        private byte m_nParam1;
        private byte m_nParam2;
        private byte[] m_abText = new byte[256];

        public uint Seconds
        {
            set { m_nSec = value; }
        }

        public byte Subseconds
        {
            set { m_nSubsec = value; }
        }

        public DateTime EventTime
        {
            get
            {
                return new DateTime(1970, 1, 1, 0, 0, 0)
                       .AddSeconds(m_nSec)
                       .AddMilliseconds(m_nSubsec / 5);
            }
        }

        public ILHTR16EventLogType EventType
        {
            get { return m_nType; }
            set { m_nType = value; }
        }

        public byte Param1
        {
            get { return m_nParam1; }
            set { m_nParam1 = value; }
        }

        public byte Param2
        {
            get { return m_nParam2; }
            set { m_nParam2 = value; }
        }

        public byte[] Text
        {
            set
            {
                // Copies at most 256 bytes into the existing buffer. A shorter value leaves
                // earlier bytes past its length in place, and the getter returns the internal
                // array itself.
                for (int i = 0; i < Math.Min(value.Length, m_abText.Length); i++)
                    m_abText[i] = value[i];
            }
            get { return m_abText; }
        }
    }
    #endregion

    #region ILBaseMessage derivations
    public class ILMessage : IMessage, IDisposable
    {
        /// <summary>
        /// Starts at 1 and is incremented before use, so the first message gets command ID 2.
        /// </summary>
        private static Int32 m_nGlobalCmdID = 1;

        protected ILMsgDirection m_nMsgDir;
        protected ILMsgType m_nMsgType;
        protected ILMsgError m_nMsgError;
        protected ushort m_nDataLen = 0;

        protected Int32 m_nCmdID;

        protected MemoryStream m_abContent;

        protected bool m_fDisposed;
        private ILProductVersion m_nProductVersion;

        public static int MSG_HEADER_LENGTH = 4;

        public ILMsgDirection MessageDirection
        {
            get { return m_nMsgDir; }
        }

        public ILMsgType MessageType
        {
            get { return m_nMsgType; }
        }

        public ILMsgError MessageError
        {
            get { return m_nMsgError; }
        }

        public ILMessage()
        {
            // Interlocked makes concurrent constructions on different threads get distinct IDs.
            m_nCmdID = Interlocked.Increment(ref m_nGlobalCmdID);
        }

        /// <summary>
        /// Constructor for receive
        /// </summary>
        /// <param name="nProdVersion"></param>
        public ILMessage(ILProductVersion nProdVersion) : this()
        {
            m_nProductVersion = nProdVersion;
        }

        #region IMessage implementation
        public Int32 CommandID
        {
            get { return m_nCmdID; }
        }

        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        public virtual byte[] Serialise(bool fContent)
        {
            // When a body stream exists, its length replaces any value set through ContentSize and
            // is narrowed to the 16-bit header field.
            if (m_abContent != null)
                m_nDataLen = (ushort)m_abContent.Length;

            // The buffer is sized from the length even when fContent is false. In that case the
            // body bytes stay zero while the header still declares the full length.
            byte[] l_arrBytes = new byte[m_nDataLen + MSG_HEADER_LENGTH];

            MemoryStream ms = new MemoryStream(l_arrBytes);

            ms.WriteByte((byte)m_nMsgDir);
            ms.WriteByte((byte)m_nMsgType);
            // Header layout is direction byte, type byte, then the body length in network byte
            // order, 4 bytes in all.
            ms.Write(Sys.HostToNetBytes(m_nDataLen), 0, sizeof(ushort));

            if (fContent && m_abContent != null)
            {
                // GetBuffer can return more bytes than the stream holds, so only the first
                // m_nDataLen bytes are copied. This works whatever the stream position is, and the
                // call needs the stream's buffer to be exposable.
                byte[] l_abData = m_abContent.GetBuffer();
                ms.Write(l_abData, 0, m_nDataLen);
            }

            // Closing the wrapper stream leaves l_arrBytes usable because the stream only wrapped
            // that array.
            ms.Close();

            return l_arrBytes;
        }

        public void ReadHeader(
            byte[] arrBytes,
            uint nOffset,
            uint nSize,
            ref uint nHeaderSize,
            ref uint nContentSize,
            ref byte[] abBoundary)
        {
            nHeaderSize = (uint)MSG_HEADER_LENGTH;

            // Reverses the 4 header bytes in the caller's buffer in place. On a little-endian host
            // this turns the network-order length into what BitConverter reads at the start.
            // Direction moves from byte 0 to byte 3, and type or error moves from byte 1 to byte
            // 2.
            Array.Reverse(arrBytes, (int)nOffset, MSG_HEADER_LENGTH);
            m_nDataLen = BitConverter.ToUInt16(arrBytes, (int)nOffset);
            nContentSize = m_nDataLen;

            try
            {
                m_nMsgDir = (ILMsgDirection)arrBytes[nOffset + 3];

                if (m_nMsgDir == ILMsgDirection.REQUEST)
                {
                    m_nMsgType = (ILMsgType)arrBytes[nOffset + 2];
                    // For SENDEVENT requests from these product versions, the reported content
                    // size is 4 bytes more than the header says. For example, a header length of
                    // 20 makes nContentSize 24.
                    if (m_nMsgType == ILMsgType.SENDEVENT && (m_nProductVersion == ILProductVersion.HTL0412 ||
                                                              m_nProductVersion == ILProductVersion.HTL0812 ||
                                                              m_nProductVersion == ILProductVersion.HTL0824 ||
                                                              m_nProductVersion == ILProductVersion.HTL1612 ||
                                                              m_nProductVersion == ILProductVersion.HTL1624))
                    {
                        m_nDataLen += 4;
                        nContentSize = m_nDataLen;
                    }
                }
                else
                {
                    // Responses carry an error code in the byte that requests use for the message
                    // type.
                    m_nMsgError = (ILMsgError)arrBytes[nOffset + 2];
                }
            }
            catch
            {
                // Any exception while reading the direction and type bytes is rethrown as
                // InvalidDataException.
                throw new InvalidDataException("Unknown Digimaster message type!");
            }
        }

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
        /// Synchronisation lock object to use if content is accessed externally
        /// </summary>
        public object SyncRoot
        {
            // Returns the message itself, so external code locking on SyncRoot and InternalDispose
            // lock the same object.
            get { return this; }
        }

        /// <summary>
        /// Size of content as indicated by header
        /// </summary>
        public UInt32 ContentSize
        {
            get { return m_nDataLen; }
            set { m_nDataLen = (ushort)value; }
        }

        public bool FindMessageHeader(byte[] arrBytes, Int32 nOffset, UInt32 nSize, byte[] abBoundary, out bool fRealign)
        {
            fRealign = false;

            if (arrBytes == null || nSize < MSG_HEADER_LENGTH)
                return false;

            // A first byte that is neither the REQUEST nor the RESPONSE direction value asks the
            // caller to realign instead of reporting a header.
            if (arrBytes[nOffset] != (byte)ILMsgDirection.REQUEST && arrBytes[nOffset] != (byte)ILMsgDirection.RESPONSE)
            {
                fRealign = true;
                return false;
            }

            return nSize >= MSG_HEADER_LENGTH;
        }
        #endregion

        protected void InternalDispose(bool fDisposing)
        {
            lock (SyncRoot)
            {
                if (!m_fDisposed)
                {
                    // The content stream is closed only on the Dispose path, not from the
                    // finalizer. m_fDisposed makes repeated calls do nothing.
                    if (fDisposing && m_abContent != null)
                    {
                        m_abContent.Close();
                        m_abContent = null;
                    }

                    m_fDisposed = true;
                }
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            InternalDispose(true);
        }

        ~ILMessage()
        {
            InternalDispose(false);
        }

        #endregion

        #region Static methods
        public static bool IsResponse(ILMessage msg)
        {
            // Checks only the stored direction; a null msg throws NullReferenceException.
            return msg.m_nMsgDir == ILMsgDirection.RESPONSE;
        }
        #endregion
    }

    public class ILConnectionRequest : ILMessage
    {
        private uint m_nKey_Code;

        public ILConnectionRequest()
        {
            m_nMsgDir = ILMsgDirection.REQUEST;
            m_nMsgType = ILMsgType.CONNECT;
        }

        public ILConnectionRequest(uint nKey_Code)
            : this()
        {
            m_nKey_Code = nKey_Code;
        }

        public UInt32 ConnectionKey
        {
            get { return m_nKey_Code; }
        }

        public override byte[] Serialise(bool fContent)
        {
            byte[] l_arrBytes = null;

            try
            {
                // The body is the 4-byte key in network order. It is built only once and only for
                // a non-zero key, so a zero key sends a header-only message. The base is always
                // called with true, whatever fContent is.
                if (m_abContent == null && m_nKey_Code != 0)
                {
                    m_abContent = new MemoryStream();
                    m_abContent.Write(Sys.HostToNetBytes(m_nKey_Code), 0, sizeof(uint));
                }
            }
            finally
            {
                l_arrBytes = base.Serialise(true);
            }

            return l_arrBytes;
        }
    }

    public class ILResponse
    {
        protected ILMsgError m_nMsgError;

        public ILMsgError ErrorCode
        {
            get { return m_nMsgError; }
            set { m_nMsgError = value; }
        }
    }

    public class ILConnectionRequestReply : ILResponse
    {
        private uint m_nKey_Code;
        private ushort m_nProduct_Ver;
        private ushort m_nProtocol_Ver;
        public uint ConnectionKey
        {
            get { return m_nKey_Code; }
            set { m_nKey_Code = value; }
        }

        public ILProductVersion ProductVersion
        {
            get
            {
                return (ILProductVersion)m_nProduct_Ver;
            }
        }

        public UInt16 ProtocolVersion
        {
            get { return m_nProtocol_Ver; }
        }

        public ILConnectionRequestReply(byte[] abData, int nOffset, int nDataSize)
        {
            // Reply layout: key in bytes 0-3, read in network order, then product version at 4-5
            // and protocol version at 6-7, read in host order by BitConverter.
            m_nProtocol_Ver = BitConverter.ToUInt16(abData, nOffset + 6);
            m_nProduct_Ver = BitConverter.ToUInt16(abData, nOffset + 4);

            Sys.NetBytesToHost(abData, nOffset, out m_nKey_Code);
        }
    }

    public class ILLoginRequest : ILMessage
    {
        private string m_strUsername;
        private string m_strPassword;

        public ILLoginRequest(
            string strUsername,
            string strPassword)
        {
            m_nMsgDir = ILMsgDirection.REQUEST;
            m_nMsgType = ILMsgType.LOGIN;

            m_strUsername = strUsername;
            // A null password becomes empty so Serialise can take its characters. A null username
            // is not replaced.
            m_strPassword = strPassword == null ? string.Empty : strPassword;
        }

        public string Username
        {
            get { return m_strUsername; }
        }

        public string Password
        {
            get { return m_strPassword; }
        }

        public override byte[] Serialise(bool fContent)
        {
            byte[] l_arrBytes = null;

            try
            {
                if (m_abContent == null)
                {
                    MemoryStream l_oTempStream = new MemoryStream();

                    // The body is two 32-byte zero-filled fields, username then password, 64 bytes
                    // in all. Each character keeps only its low byte. A value of exactly 32
                    // characters has no trailing zero, and a longer one throws
                    // IndexOutOfRangeException.
                    byte[] l_arrData = new byte[32]; // Zero fill 32 byte arrays

                    char[] arrChars = m_strUsername.ToCharArray();
                    for (int c = 0; c < arrChars.Length; c++)
                        l_arrData[c] = (byte)arrChars[c];

                    l_oTempStream.Write(l_arrData, 0, l_arrData.Length);
                    
                    // Clear l_arrData
                    Array.Clear(l_arrData, 0, l_arrData.Length);

                    arrChars = m_strPassword.ToCharArray();
                    for (int c = 0; c < arrChars.Length; c++)
                        l_arrData[c] = (byte)arrChars[c];

                    l_oTempStream.Write(l_arrData, 0, l_arrData.Length);

                    // Created with publiclyVisible true so that base Serialise can call GetBuffer
                    // on it. The stream wraps the temporary stream's buffer, which stays valid
                    // after that stream is closed.
                    m_abContent = new MemoryStream(
                        l_oTempStream.GetBuffer(),
                        0,
                        (int)l_oTempStream.Length,
                        true,
                        true);

                    l_oTempStream.Close();
                }
            }
            finally
            {
                l_arrBytes = base.Serialise(true);
            }

            return l_arrBytes;
        }
    }

    public class ILLoginRequestReply : ILResponse
    {
        private uint m_nUserGroup;

        public uint UserGroup
        {
            get { return m_nUserGroup; }
        }

        public ILLoginRequestReply(byte[] abData, int nOffset, int nDataSize)
        {
            m_nUserGroup = BitConverter.ToUInt32(abData, nOffset);
        }
    }

    public class ILSimpleResponse : ILMessage
    {
        public ILSimpleResponse()
        {
            m_nMsgDir = ILMsgDirection.RESPONSE;
            m_nMsgType = ILMsgType.NOTYPE;
        }

        /// <summary>
        /// Passes false, so no body bytes are copied even if Content has been set.
        /// </summary>
        public override byte[] Serialise(bool fContent)
        {
            return base.Serialise(false);
        }
    }

    public class ILStartLiveRequest : ILMessage
    {
        private uint m_nChannelMask;
        private ushort m_nAudioChannelID;
        private byte m_nAudioMute;
        private byte m_nReserved;

        public uint ChannelMask
        {
            get { return m_nChannelMask; }
        }

        public ushort AudioChannelID
        {
            get { return m_nAudioChannelID; }
        }

        public bool AudioMute
        {
            get { return m_nAudioMute != 0; }
        }

        public ILStartLiveRequest(uint nChannelMask, ushort nAudioChannelID, bool fAudioMute)
        {
            m_nMsgDir = ILMsgDirection.REQUEST;
            m_nMsgType = ILMsgType.STARTLIVE;

            m_nChannelMask = nChannelMask;
            m_nAudioChannelID = nAudioChannelID;

            m_nAudioMute = (byte)(fAudioMute ? 1 : 0);
            m_nReserved = 0;
        }

        public override byte[] Serialise(bool fContent)
        {
            byte[] l_arrBytes = null;

            try
            {
                if (m_abContent == null)
                {
                    m_abContent = new MemoryStream();

                    // The 8-byte body mixes byte orders: the channel mask is written in host order
                    // and the audio channel ID in network order.
                    m_abContent.Write(BitConverter.GetBytes(m_nChannelMask), 0, sizeof(uint));
                    m_abContent.Write(Sys.HostToNetBytes(m_nAudioChannelID), 0, sizeof(ushort));
                    m_abContent.WriteByte(m_nAudioMute);
                    m_abContent.WriteByte(m_nReserved);
                }
            }
            finally
            {
                l_arrBytes = base.Serialise(true);
            }

            return l_arrBytes;
        }
    }

    public class ILDisconnectClientRequest : ILMessage
    {
        public ILDisconnectClientRequest()
        {
            m_nMsgDir = ILMsgDirection.REQUEST;
            m_nMsgType = ILMsgType.DISCONNECTCLIENT;
        }

        public override byte[] Serialise(bool fContent)
        {
            byte[] l_arrBytes = null;

            try
            {
                if (m_abContent == null)
                {
                    m_abContent = new MemoryStream();

                    // The body is 4 bytes of 0xFF, so byte order makes no difference here.
                    m_abContent.Write(Sys.HostToNetBytes(uint.MaxValue), 0, sizeof(uint));
                }
            }
            finally
            {
                l_arrBytes = base.Serialise(true);
            }

            return l_arrBytes;
        }
    }

    public class ILStopLiveRequest : ILMessage
    {
        public ILStopLiveRequest()
        {
            m_nMsgDir = ILMsgDirection.REQUEST;
            m_nMsgType = ILMsgType.STOPLIVE;
        }

        public override byte[] Serialise(bool fContent)
        {
            byte[] l_arrBytes = null;
            // Sends a header with no body bytes.
            l_arrBytes = base.Serialise(false);

            return l_arrBytes;
        }
    }

    public class ILStartPlayRequest : ILMessage
    {
        private uint m_nStartTime;
        private uint m_nEndTime;
        private byte m_nStartTimeSubsec;
        private byte m_nEndTimeSubsec;
        private byte m_nDirection;
        private byte m_nSpeed;
        private uint m_nChannelMask;
        private ushort m_nAudioChannelID;
        private byte m_nAudioMute;
        private byte m_nReserved;

        public uint StartTime
        {
            get { return m_nStartTime; }
        }

        public uint EndTime
        {
            get { return m_nEndTime; }
        }

        public byte StartTimeSubSeconds
        {
            get { return m_nStartTimeSubsec; }
        }

        public byte EndTimeSubSeconds
        {
            get { return m_nEndTimeSubsec; }
        }

        public ILDirection Direction
        {
            get { return (ILDirection)m_nDirection; }
        }

        public byte PlaySpeed
        {
            get { return m_nSpeed; }
        }

        public uint ChannelMask
        {
            get { return m_nChannelMask; }
        }

        public ushort AudioChannelID
        {
            get { return m_nAudioChannelID; }
        }

        public bool AudioMute
        {
            get { return m_nAudioMute != 0; }
        }

        public ILStartPlayRequest(
            DateTime dtStartTime,
            DateTime dtEndTime,
            ILDirection nDirection,
            byte nSpeed,
            uint nChannelMask,
            ushort nAudioChannelID,
            bool fAudioMute)
        {
            m_nMsgDir = ILMsgDirection.REQUEST;
            m_nMsgType = ILMsgType.STARTPLAY;

            // Start and end become whole seconds from 1970-01-01 with no conversion by
            // DateTimeKind, and the millisecond part is stored separately.
            m_nStartTime = (uint)(dtStartTime - new DateTime(1970, 1, 1)).TotalSeconds;
            m_nEndTime = (uint)(dtEndTime - new DateTime(1970, 1, 1)).TotalSeconds;
            m_nStartTimeSubsec = (byte)dtStartTime.Millisecond;
            m_nEndTimeSubsec = (byte)dtEndTime.Millisecond;
            m_nDirection = (byte)nDirection;
            m_nSpeed = nSpeed;
            m_nChannelMask = nChannelMask;
            m_nAudioChannelID = nAudioChannelID;
            m_nAudioMute = (byte)(fAudioMute ? 1 : 0);
        }

        public override byte[] Serialise(bool fContent)
        {
            byte[] l_arrBytes = null;

            try
            {
                if (m_abContent == null)
                {
                    m_abContent = new MemoryStream();

                    // The 20-byte body is: start and end seconds (4 bytes each, host order), start
                    // and end subseconds, direction, speed, channel mask (4 bytes, host order),
                    // audio channel ID (network order), mute and reserved.
                    m_abContent.Write(BitConverter.GetBytes(m_nStartTime), 0, sizeof(uint));
                    m_abContent.Write(BitConverter.GetBytes(m_nEndTime), 0, sizeof(uint));
                    m_abContent.WriteByte(m_nStartTimeSubsec);
                    m_abContent.WriteByte(m_nEndTimeSubsec);
                    m_abContent.WriteByte(m_nDirection);
                    m_abContent.WriteByte(m_nSpeed);
                    m_abContent.Write(BitConverter.GetBytes(m_nChannelMask), 0, sizeof(uint));
                    m_abContent.Write(Sys.HostToNetBytes(m_nAudioChannelID), 0, sizeof(ushort));
                    m_abContent.WriteByte(m_nAudioMute);
                    m_abContent.WriteByte(m_nReserved);
                }
            }
            finally
            {
                l_arrBytes = base.Serialise(true);
            }

            return l_arrBytes;
        }
    }

    public class ILStopPlayRequest : ILMessage
    {
        public ILStopPlayRequest()
        {
            m_nMsgDir = ILMsgDirection.REQUEST;
            m_nMsgType = ILMsgType.STOPPLAY;
        }

        public override byte[] Serialise(bool fContent)
        {
            byte[] l_arrBytes = null;
            l_arrBytes = base.Serialise(false);

            return l_arrBytes;
        }
    }

    public class ILGetCurrentTimeRequest : ILMessage
    {
        public ILGetCurrentTimeRequest()
        {
            m_nMsgDir = ILMsgDirection.REQUEST;
            m_nMsgType = ILMsgType.GETCURRENTTIME;
        }

        public override byte[] Serialise(bool fContent)
        {
            byte[] l_arrBytes = null;
            l_arrBytes = base.Serialise(false);

            return l_arrBytes;
        }
    }

    public class ILGetCurrentTimeRequestReply : ILResponse
    {
        private uint m_nCurrentTime;
        public DateTime CurrentTime
        {
            // Getting treats the stored seconds as counted from a Local-kind 1970 epoch, while
            // setting subtracts an Unspecified-kind epoch. The two differ only in the Kind of the
            // result.
            get { return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local).AddSeconds(m_nCurrentTime); }
            set { m_nCurrentTime = (uint) (value - new DateTime(1970, 1, 1)).TotalSeconds; }
        }

        public ILGetCurrentTimeRequestReply(byte[] abData, int nOffset, int nDataSize)
        {
            m_nCurrentTime = BitConverter.ToUInt32(abData, nOffset);
        }
    }

    public class ILGetTimezoneRequest : ILMessage
    {
        public ILGetTimezoneRequest()
        {
            m_nMsgDir = ILMsgDirection.REQUEST;
            m_nMsgType = ILMsgType.GETTIMEZONE;
        }

        public override byte[] Serialise(bool fContent)
        {
            byte[] l_arrBytes = null;
            l_arrBytes = base.Serialise(false);

            return l_arrBytes;
        }
    }

    public class ILGetTimezoneRequestReply : ILResponse
    {
        private bool m_fDST;
        private ILTimeZone m_nTimezone;

        public bool DST
        {
            get { return m_fDST; }
            set { m_fDST = value; }
        }

        public ILTimeZone Timezone
        {
            get { return m_nTimezone; }
            set { m_nTimezone = value; }
        }

        public ILGetTimezoneRequestReply(byte[] abData, int nOffset, int nDataSize)
        {
            // Any non-zero first 32-bit word means DST. The second word is the timezone enum
            // value, which ILTimezoneOffsets.Offset can turn into hours.
            m_fDST = BitConverter.ToUInt32(abData, nOffset) > 0;
            m_nTimezone = (ILTimeZone)(int)BitConverter.ToUInt32(abData, nOffset + 4);
        }
    }

    public class ILGetTimeLineHTR16Request : ILMessage
    {
        private uint m_nStartTime;
        private uint m_nResolution;
        private ushort m_nCount;
        private byte m_nMaxChannel;
        private byte m_nSplitChannel;
        private uint m_nChannelMask;

        public uint StartTime
        {
            get { return m_nStartTime; }
        }

        public uint Resolution
        {
            get { return m_nResolution; }
        }

        public ushort Count
        {
            get { return m_nCount; }
        }

        public byte MaxChannel
        {
            get { return m_nMaxChannel; }
        }

        public byte SplitChannel
        {
            get { return m_nSplitChannel; }
        }

        public uint ChannelMask
        {
            get { return m_nChannelMask; }
        }

        public ILGetTimeLineHTR16Request(
            DateTime dtStartTime,
            ILTimelineResolution nResolution,
            ushort nCount,
            byte nMaxChannel,
            bool fSplitChannel,
            uint nChannelMask)
        {
            m_nMsgDir = ILMsgDirection.REQUEST;
            m_nMsgType = ILMsgType.GETTIMELINE_HTR16;

            m_nStartTime = (uint)(dtStartTime - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
            m_nResolution = (uint)nResolution;
            m_nCount = nCount;
            m_nMaxChannel = nMaxChannel;
            m_nSplitChannel = (byte)(fSplitChannel ? 1 : 0);
            m_nChannelMask = nChannelMask;
        }

        public override byte[] Serialise(bool fContent)
        {
            byte[] l_arrBytes = null;

            try
            {
                if (m_abContent == null)
                {
                    m_abContent = new MemoryStream();

                    // The 16-byte body is: start seconds, resolution, count, max channel, split
                    // flag and channel mask, all in host order.
                    m_abContent.Write(BitConverter.GetBytes(m_nStartTime), 0, sizeof(uint));
                    m_abContent.Write(BitConverter.GetBytes(m_nResolution), 0, sizeof(uint));
                    m_abContent.Write(BitConverter.GetBytes(m_nCount), 0, sizeof(ushort));
                    m_abContent.WriteByte(m_nMaxChannel);
                    m_abContent.WriteByte(m_nSplitChannel);
                    m_abContent.Write(BitConverter.GetBytes(m_nChannelMask), 0, sizeof(uint));
                }
            }
            finally
            {
                l_arrBytes = base.Serialise(true);
            }

            return l_arrBytes;
        }
    }

    public class ILGetTimeLineRequestReply : ILResponse
    {
        private uint m_nElementCount;
        private ILTimelineElement[] m_aTimelineEls;

        public uint Count
        {
            get { return m_nElementCount; }
        }

        public ILTimelineElement[] TimelineElements
        {
            get { return m_aTimelineEls; }
        }

        public ILGetTimeLineRequestReply(byte[] abData, int nOffset, int nDataSize)
        {
            m_nElementCount = BitConverter.ToUInt32(abData, nOffset);
            // Checks the count against the bytes left in the whole array after the 4-byte count,
            // with 2 bytes per element. Long arithmetic keeps the check from overflowing. For
            // example, an array of 14 bytes at offset 0 allows 5 elements, and a count of 6
            // throws.
            if (m_nElementCount > ((long)abData.Length - nOffset - 4) / 2)
                throw new InvalidDataException("Timeline element count exceeds reply length!");

            m_aTimelineEls = new ILTimelineElement[m_nElementCount];

            nOffset += 4;
            for (uint i = 0; i < m_nElementCount; ++ i)
            {
                // Works on the array element in place; setting properties on a copied struct would
                // not change the stored element.
                m_aTimelineEls[i].RecTypeAndReason = abData[nOffset + (i * 2) + 0];
                m_aTimelineEls[i].Framerate = abData[nOffset + (i * 2) + 1];
            }
        }
    }

    public class ILGetEventLogRequest : ILMessage
    {
        private uint m_nStartTimeSec;
        private uint m_nEndTimeSec;
        private byte m_nStartTimeSubSec;
        private byte m_nEndTimeSubSec;
        private ushort m_nFilter;
        private ILDirection m_nDirection;
        private byte m_nReserved;
        private ushort m_nMaxCount;

        public ILGetEventLogRequest(
            DateTime dtStartTime,
            DateTime dtEndTime,
            ushort nFilter,
            ILDirection nDirection,
            ushort nMaxCount)
        {
            m_nMsgDir = ILMsgDirection.REQUEST;
            m_nMsgType = ILMsgType.GETEVENTLOG;

            m_nStartTimeSec = (uint)(dtStartTime - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
            m_nEndTimeSec = (uint)(dtEndTime - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
            m_nStartTimeSubSec = 0;
            m_nEndTimeSubSec = 0;
            m_nFilter = nFilter;
            m_nDirection = nDirection;
            m_nMaxCount = nMaxCount;
        }

        public override byte[] Serialise(bool fContent)
        {
            byte[] l_arrBytes = null;

            try
            {
                if (m_abContent == null)
                {
                    m_abContent = new MemoryStream();

                    // The 16-byte body is: start and end seconds, two subsecond bytes that are
                    // always zero, filter, direction, reserved and max count, all in host order.
                    m_abContent.Write(BitConverter.GetBytes(m_nStartTimeSec), 0, sizeof(uint));
                    m_abContent.Write(BitConverter.GetBytes(m_nEndTimeSec), 0, sizeof(uint));
                    m_abContent.WriteByte(m_nStartTimeSubSec);
                    m_abContent.WriteByte(m_nEndTimeSubSec);
                    m_abContent.Write(BitConverter.GetBytes(m_nFilter), 0, sizeof(ushort));
                    m_abContent.WriteByte((byte)m_nDirection);
                    m_abContent.WriteByte(m_nReserved);
                    m_abContent.Write(BitConverter.GetBytes(m_nMaxCount), 0, sizeof(ushort));
                }
            }
            finally
            {
                l_arrBytes = base.Serialise(true);
            }

            return l_arrBytes;
        }
    }

    public class ILGetEventLogRequestReply : ILResponse
    {
        private uint m_nEventCount;
        private ILEventLog[] m_aEvents;

        public uint Count
        {
            get { return m_nEventCount; }
        }

        public ILEventLog[] Events
        {
            get { return m_aEvents; }
        }

        public ILGetEventLogRequestReply(byte[] abData, int nOffset, int nDataSize)
        {
            m_nEventCount = BitConverter.ToUInt32(abData, nOffset);

            // 20 bytes per event: seconds 4, subseconds 1, reserved 1, type 2, channel 4, param1
            // 2, param2 2, sequence 4.
            int EVENT_STRUCT_SIZE = 4 + 1 + 1 + 2 + 4 + 2 + 2 + 4;
            // Same bounds rule as the timeline reply. For example, 44 bytes at offset 0 allow (44
            // - 4) / 20 = 2 events.
            if (m_nEventCount > ((long)abData.Length - nOffset - 4) / EVENT_STRUCT_SIZE)
                throw new InvalidDataException("Event count exceeds reply length!");

            m_aEvents = new ILEventLog[m_nEventCount];
            nOffset += 4;

            int i_off;
            for (int i = 0; i < m_nEventCount; ++i)
            {
                i_off = nOffset + i * EVENT_STRUCT_SIZE;
                m_aEvents[i].Seconds = BitConverter.ToUInt32(abData, i_off);
                i_off += 4;
                m_aEvents[i].Subseconds = abData[i_off];
                // Skips the subsecond byte and the reserved byte that follows it.
                i_off += 1 + 1;
                m_aEvents[i].EventType = (IlEventLogType)BitConverter.ToUInt16(abData, i_off);
                i_off += 2;
                m_aEvents[i].ChannelID = (int)BitConverter.ToUInt32(abData, i_off);
                i_off += 4;
                m_aEvents[i].Param1 = BitConverter.ToUInt16(abData, i_off);
                i_off += 2;
                m_aEvents[i].Param2 = BitConverter.ToUInt16(abData, i_off);
                i_off += 2;
                m_aEvents[i].SequenceNumber = BitConverter.ToUInt32(abData, i_off);
            }
        }
    }

    public class ILPTZRequest : ILMessage
    {
        private byte m_nChannel;
        ILPTZCommand m_nPTZCommand;
        private byte m_nParam1;
        private byte m_nParam2;

        public byte Channel { get { return m_nChannel; } }
        public ILPTZCommand PTZCommand { get { return m_nPTZCommand; } }
        public byte Param1 { get { return m_nParam1; } }
        public byte Param2 { get { return m_nParam2; } }

        public ILPTZRequest(byte nChannel, ILPTZCommand nPTZCommand, byte nParam1, byte nParam2)
        {
            m_nMsgDir = ILMsgDirection.REQUEST;
            m_nMsgType = ILMsgType.PTZ;

            m_nChannel = nChannel;
            m_nPTZCommand = nPTZCommand;
            m_nParam1 = nParam1;
            m_nParam2 = nParam2;
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope"),
        SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        public override byte[] Serialise(bool fContent)
        {
            byte[] l_arrBytes = null;

            try
            {
                if (m_abContent == null)
                {
                    m_abContent = new MemoryStream();

                    // The 4-byte body is channel, command, param1 and param2, one byte each.
                    m_abContent.WriteByte(m_nChannel);
                    m_abContent.WriteByte((byte)m_nPTZCommand);
                    m_abContent.WriteByte(m_nParam1);
                    m_abContent.WriteByte(m_nParam2);
                }
            }
            finally
            {
                l_arrBytes = base.Serialise(true);
            }

            return l_arrBytes;
        }
    }
    #endregion
}
