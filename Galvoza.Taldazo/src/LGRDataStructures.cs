/*
 * Builds and parses the binary messages exchanged with a remote server. Request classes derive
 * from LGRControlMessage and set a command code and signature number in their constructors. Their
 * Serialise overrides write the fields in a fixed order into a cached m_abContent stream, then
 * hand off to the base Serialise. Response classes take a byte array, a start offset and a size,
 * and read fixed fields in order with BitConverter, which uses the machine's byte order. The
 * timeline reply is parsed as nested items, and each item reports how many bytes it consumed so
 * its parent can move its offset forward. LGRMsgResponse pairs a request with its response and
 * lets one thread block until another thread calls Complete.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Galvoza.Core;

namespace Galvoza.Taldazo
{
    internal class LGRLoginRespMessage
    {
        private NDGUID m_passport=null;
        
        private byte m_permission;
        
        /// <summary>
        /// Preallocated with 8 bytes so the constructor can copy into it. The getter returns this
        /// same array rather than a copy, so a caller who writes into it changes the message. The
        /// setter replaces the array outright.
        /// </summary>
        private byte[] m_permissionMask = new byte[8];

        /// <summary>
        /// Reads a fixed layout starting at nOffset: the passport in the first 16 bytes, one
        /// permission byte at +16, and the 8-byte mask at +17 to +24. At least 25 bytes must follow
        /// nOffset, or the index read or Array.Copy throws.
        /// </summary>
        public LGRLoginRespMessage(byte[] abData, int nOffset, int nDataSize)
        {
            m_passport = new NDGUID(abData, nOffset, nDataSize);
            m_permission = abData[nOffset+16];
            Array.Copy(abData, nOffset + 17, m_permissionMask, 0, 8);
        }

        public NDGUID Passport
        {
            get { return m_passport; }
            set{m_passport = value;}
        }

        public byte Permission
        {
            get { return m_permission; }
            set{ m_permission = value;}
        }
        public byte[] PermissionMask
        {
            get { return m_permissionMask; }
            set { m_permissionMask = value; }
        }
    }
    /// <summary>
    /// Connect request. Its content is the socket type followed by the 16 passport bytes.
    /// </summary>
    internal class LGRConnectMessage:LGRControlMessage
    {
        private CMS_STYPE m_stype;

        private NDGUID m_passport=null;

        public LGRConnectMessage()
        {
            // 207 is the signature number used here and by the start, stop, goto and step
            // messages. The command and system messages further down use 191.
            m_nSigNumber = 207;
            m_nCCode = Convert.ToUInt32(CMS_MEDIACODE.CONNECT);
        }

        public CMS_STYPE SocketType
        {
            get { return m_stype; }
            set { m_stype = value; }
        }

        public NDGUID Passport
        {
            get { return m_passport; }
            set { m_passport = value; }
        }

        /// <summary>
        /// Builds the content once and caches it in m_abContent, then always calls the base
        /// Serialise with true, whatever fContent was.
        /// </summary>
        public override byte[] Serialise(bool fContent)
        {
            byte[] abData = null;
            try
            {
                // The content is only built while m_abContent is null. Once it is set, later
                // changes to SocketType or Passport are not written out unless m_abContent is
                // cleared again.
                if(m_abContent == null)
                {
                    MemoryStream msContent = new MemoryStream();
                    BinaryWriter bwContent = new BinaryWriter(msContent);
                    // Casting the enum to uint makes GetBytes produce 4 bytes, whatever the enum's
                    // underlying type is.
                    byte[] abBuf = BitConverter.GetBytes((uint)m_stype);
                    WriteData(abBuf, bwContent);
                    // Passport must be set before Serialise. With m_passport still null this line
                    // throws NullReferenceException, the finally block still runs base.Serialise,
                    // and the exception then propagates, so no bytes are returned.
                    bwContent.Write(m_passport.GUIDBytes, 0, 16);
                    // GetBuffer returns the whole backing array, which is usually longer than what
                    // was written, so the new stream is limited to msContent.Length. It wraps the
                    // same array without copying it. The last argument makes the array visible, so
                    // GetBuffer works on the new stream too.
                    m_abContent = new MemoryStream(msContent.GetBuffer(), 0, (int)(msContent.Length), true, true);

                    //Try to detach the streams
                    msContent.Close();
                    // Closing the original stream and writer leaves m_abContent usable, because
                    // m_abContent holds its own stream over the array.
                    bwContent.Close();
                }
            }
            finally
            {
                // This runs even when building the content throws. In that case the exception
                // leaves after this call and nothing is returned.
                abData = base.Serialise(true);
            }
            return abData;
        }
    }

    internal class LGRConnectRespMessage
    {
        public LGRConnectRespMessage()
        {}
    }

    /// <summary>
    /// Stream start request. Its content is the channel bits, start time and end time (8 bytes
    /// each), then the direction and camera id (4 bytes each), in that order.
    /// </summary>
    internal class LGRStartMessage:LGRControlMessage
    {
        private ulong m_cbit;
        private ulong m_starttime;
        private ulong m_endtime;
        private CMS_STRMDIR m_streamdir;
        private uint m_camid;

        public LGRStartMessage()
        {
            m_nSigNumber = 207;
            // START_STREAM and GROUP1 are combined with a bitwise OR before conversion. The stop,
            // goto and step messages do the same with their own codes.
            m_nCCode = Convert.ToUInt32(CMS_MEDIACODE.START_STREAM | CMS_MEDIACODE.GROUP1);
        }

        public ulong ChannelBits
        {
            get { return m_cbit; }
            set { m_cbit = value; }
        }

        public ulong StartTime
        {
            get { return m_starttime; }
            set { m_starttime = value; }
        }

        public ulong EndTime
        {
            get {return m_endtime; }
            set { m_endtime = value; }
        }

        public CMS_STRMDIR StreamDirection
        {
            get { return m_streamdir; }
            set { m_streamdir = value; }
        }

        public uint CameraID
        {
            get { return m_camid; }
            set { m_camid = value; }
        }

        /// <summary>
        /// Follows the same build-once-then-base pattern as the connect message. The order of the
        /// WriteData calls is the wire order, so reordering them changes the layout.
        /// </summary>
        public override byte[] Serialise(bool fContent)
        {
            byte[] abData = null;
            try
            {
                if(m_abContent == null)
                {
                    MemoryStream msContent = new MemoryStream();
                    BinaryWriter bwContent = new BinaryWriter(msContent);
                    byte[] abBuf;
                    abBuf = BitConverter.GetBytes(m_cbit);
                    WriteData(abBuf, bwContent);
                    abBuf = BitConverter.GetBytes(m_starttime);
                    WriteData(abBuf, bwContent);
                    abBuf = BitConverter.GetBytes(m_endtime);
                    WriteData(abBuf, bwContent);
                    // The direction enum is cast to uint so it takes 4 bytes.
                    abBuf = BitConverter.GetBytes((uint)m_streamdir);
                    WriteData(abBuf, bwContent);
                    abBuf = BitConverter.GetBytes(m_camid);
                    WriteData(abBuf, bwContent);
                    m_abContent = new MemoryStream(msContent.GetBuffer(), 0, (int)(msContent.Length), true, true);

                    //Try to detach the streams
                    msContent.Close();
                    bwContent.Close();
                }
            }
            finally
            {
                abData = base.Serialise(true);
            }
            return abData;
        }
    }

    /// <summary>
    /// Stream stop request. Its only content is the 8-byte channel bits.
    /// </summary>
    internal class LGRStopMessage : LGRControlMessage
    {
        private ulong m_cbit= 0;

        public LGRStopMessage()
        {
            m_nSigNumber = 207;
            m_nCCode = Convert.ToUInt32(CMS_MEDIACODE.STOP_STREAM | CMS_MEDIACODE.GROUP1);
        }

        public ulong ChannelBits
        {
            get { return m_cbit; }
            set { m_cbit = value; }
        }

        /// <summary>
        /// Writes just the channel bits. The result is cached like the other requests, so a change
        /// to ChannelBits after the first call is not picked up while m_abContent is set.
        /// </summary>
        public override byte[] Serialise(bool fContent)
        {
            byte[] abData = null;
            try
            {
                if (m_abContent == null)
                {
                    MemoryStream msContent = new MemoryStream();
                    BinaryWriter bwContent = new BinaryWriter(msContent);
                    byte[] abBuf = BitConverter.GetBytes(m_cbit);
                    WriteData(abBuf, bwContent);
                    m_abContent = new MemoryStream(msContent.GetBuffer(), 0, (int)(msContent.Length), true, true);

                    //Try to detach the streams
                    msContent.Close();
                    bwContent.Close();
                }
            }
            finally
            {
                abData = base.Serialise(true);
            }
            return abData;
        }
    }

    /// <summary>
    /// Goto request. Its content is three 8-byte values (channel bits, start, end) followed by two
    /// 4-byte values (from-I-frame flag, exact flag).
    /// </summary>
    internal class LGRGOTOMessage : LGRControlMessage
    {
        private ulong m_cbit;
        private ulong m_starttime;
        private ulong m_endtime;
        private int m_fromIFrame;
        private int m_exact;

        public LGRGOTOMessage()
        {
            m_nSigNumber = 207;
            m_nCCode = Convert.ToUInt32(CMS_MEDIACODE.GOTO_STREAM | CMS_MEDIACODE.GROUP1);
        }

        public ulong ChannelBits
        {
            get { return m_cbit; }
            set { m_cbit = value; }
        }

        public ulong StartTime
        {
            get { return m_starttime; }
            set { m_starttime = value; }
        }

        public ulong EndTime
        {
            get { return m_endtime; }
            set { m_endtime = value; }
        }

        public int FromIFrame
        {
            get { return m_fromIFrame; }
            set { m_fromIFrame = value; }
        }

        public int Exact
        {
            get {return m_exact;}
            set {m_exact = value; }
        }

        public override byte[] Serialise(bool fContent)
        {
            byte[] abData = null;
            try
            {
                if (m_abContent == null)
                {
                    MemoryStream msContent = new MemoryStream();
                    BinaryWriter bwContent = new BinaryWriter(msContent);
                    byte[] abBuf;
                    abBuf = BitConverter.GetBytes(m_cbit);
                    WriteData(abBuf, bwContent);
                    abBuf = BitConverter.GetBytes(m_starttime);
                    WriteData(abBuf, bwContent);
                    abBuf = BitConverter.GetBytes(m_endtime);
                    WriteData(abBuf, bwContent);
                    // In the default unchecked context the int-to-uint cast keeps the bit pattern,
                    // so -1 is written as FF FF FF FF. m_exact is written as an int without a
                    // cast, which is also 4 bytes.
                    abBuf = BitConverter.GetBytes((uint)m_fromIFrame);
                    WriteData(abBuf, bwContent);
                    abBuf = BitConverter.GetBytes(m_exact);
                    WriteData(abBuf, bwContent);
                    m_abContent = new MemoryStream(msContent.GetBuffer(), 0, (int)(msContent.Length), true, true);

                    //Try to detach the streams
                    msContent.Close();
                    bwContent.Close();
                }
            }
            finally
            {
                abData = base.Serialise(true);
            }
            return abData;
        }
    }
    /// <summary>
    /// Step request. It has the same three 8-byte values as start, but the direction comes before
    /// the from-I-frame value and the start camera id comes last.
    /// </summary>
    internal class LGRStepMessage : LGRControlMessage
    {
        private ulong m_cbit;
        private ulong m_starttime;
        private ulong m_endtime;
        private CMS_STRMDIR m_streamdir;
        private int m_fromIFrame;
        private uint m_startcamid;

        public LGRStepMessage()
        {
            m_nSigNumber = 207;
            m_nCCode = Convert.ToUInt32(CMS_MEDIACODE.STEP_STREAM | CMS_MEDIACODE.GROUP1);
        }

        public ulong ChannelBits
        {
            get { return m_cbit; }
            set { m_cbit = value; }
        }

        public ulong StartTime
        {
            get { return m_starttime; }
            set { m_starttime = value; }
        }

        public ulong EndTime
        {
            get { return m_endtime; }
            set { m_endtime = value; }
        }

        public int FromIFrame
        {
            get { return m_fromIFrame; }
            set { m_fromIFrame = value; }
        }

        public CMS_STRMDIR StreamDirection
        {
            get { return m_streamdir; }
            set { m_streamdir = value; }
        }

        public uint StartCameraID
        {
            get { return m_startcamid; }
            set { m_startcamid = value; }
        }

        /// <summary>
        /// Layout: channel bits, start time and end time at 8 bytes each, then direction,
        /// from-I-frame and start camera id at 4 bytes each, 36 bytes in the values passed to
        /// WriteData. Changing the call order changes the wire order.
        /// </summary>
        public override byte[] Serialise(bool fContent)
        {
            byte[] abData = null;
            try
            {
                if (m_abContent == null)
                {
                    MemoryStream msContent = new MemoryStream();
                    BinaryWriter bwContent = new BinaryWriter(msContent);
                    byte[] abBuf;
                    abBuf = BitConverter.GetBytes(m_cbit);
                    WriteData(abBuf, bwContent);
                    abBuf = BitConverter.GetBytes(m_starttime);
                    WriteData(abBuf, bwContent);
                    abBuf = BitConverter.GetBytes(m_endtime);
                    WriteData(abBuf, bwContent);
                    abBuf = BitConverter.GetBytes((uint)m_streamdir);
                    WriteData(abBuf, bwContent);
                    abBuf = BitConverter.GetBytes((uint)m_fromIFrame);
                    WriteData(abBuf, bwContent);
                    abBuf = BitConverter.GetBytes(m_startcamid);
                    WriteData(abBuf, bwContent);
                    m_abContent = new MemoryStream(msContent.GetBuffer(), 0, (int)(msContent.Length), true, true);

                    //Try to detach the streams
                    msContent.Close();
                    bwContent.Close();
                }
            }
            finally
            {
                abData = base.Serialise(true);
            }
            return abData;
        }
    }

    /// <summary>
    /// Server-information request. It has no content fields and does not override Serialise, so it
    /// sends only its command code and signature number.
    /// </summary>
    internal class LGRGetServerInfoMessage : LGRControlMessage
    {
        public LGRGetServerInfoMessage()
        {
            m_nCCode = Convert.ToUInt32(CMS_COMMANDCODE.REQ_RSP_SYSTEM);
            m_nSigNumber = 191;
        }
    }

    /// <summary>
    /// Parsed server-information reply. It holds a version header, model numbers, the system name,
    /// per-camera, alarm-input and alarm-output names and states, the video format and the audio
    /// channel links.
    /// </summary>
    internal class LGRServerInfoRespMessage
    {
        private NDVER m_dvrVersion;

        private NDPKVER m_pktVersion;

        private ushort m_nSrvModel;

        private ushort m_nOEMModel;

        private string m_strSysName;

        private uint m_nCamCount;

        private uint m_nAlarmInCount;

        private uint m_nAlarmOutCount;

        private string[] m_arrCamNames = null;

        private string[] m_arrAINames = null;

        private string[] m_arrAONames= null;

        private uint[] m_arrCamTypes = null;

        private uint[] m_arrCamStates = null;

        private uint[] m_arrRecTypes= null;

        private uint[] m_arrAlarmInStates= null;

        private uint[] m_arrAlarmOutStates= null;

        private ushort m_nVideoFormat;

        private uint m_nAudioCount;

        private ushort[] m_arrAudioLinkedChannels= null;


        /// <summary>
        /// Reads one NUL-terminated UTF-16LE string starting at nOffset and returns how many bytes
        /// to skip past it.
        /// </summary>
        private unsafe int GetString( byte [] abData, int nOffset,int nDataLen, out string strDataStr)
        {
            // The scan is capped both by nDataLen and by the bytes left in abData, halved to count
            // 2-byte characters. For example, nDataLen 7 with plenty of array left gives 7/2 = 3
            // characters at most.
            int nMaxChars = Math.Min(nDataLen, abData.Length - nOffset) / 2;
            int nChars = 0;
            // Stops at the first 16-bit zero. For the bytes 41 00 42 00 00 00, nChars ends at 2
            // and the string is "AB".
            while (nChars < nMaxChars && BitConverter.ToUInt16(abData, nOffset + nChars * 2) != 0)
            {
                nChars++;
            }
            strDataStr = Encoding.Unicode.GetString(abData, nOffset, nChars * 2);
            // Adds one character for the terminator. In the "AB" example this returns 6. If the
            // cap is reached before a zero, 2 bytes are still added on top of the characters read.
            return (nChars + 1) * 2;
       }

        /// <summary>
        /// Walks the reply with a running offset nTmpOffset. The fixed header comes first, then the
        /// variable-length system name, three counts, all the names, the per-item states, the video
        /// format and the audio links. Each read moves the offset by the size it consumed.
        /// </summary>
        public LGRServerInfoRespMessage(byte[] abData, int nOffset, int nDataSize)
        {
            int nTmpOffset = 0;

            //version
            m_dvrVersion = new NDVER(abData, nOffset, nDataSize);
            // The version block is taken as 20 bytes and the packet version as 4, so the model
            // fields start 24 bytes in, whatever the NDVER and NDPKVER constructors actually read.
            nTmpOffset += 20;
            m_pktVersion = new NDPKVER(abData, nOffset + nTmpOffset, nDataSize - nTmpOffset);
            nTmpOffset += 4;

            m_nSrvModel = BitConverter.ToUInt16(abData, nOffset + nTmpOffset);
            nTmpOffset += 2;
            m_nOEMModel =BitConverter.ToUInt16(abData, nOffset + nTmpOffset);
            nTmpOffset += 2;
            int size =0;
            
            // The system name has a variable length, so every field after it is located through
            // the byte count GetString returns.
            size = GetString(abData, nOffset+nTmpOffset, nDataSize-nTmpOffset, out m_strSysName );
            nTmpOffset += size ;

            m_nCamCount =BitConverter.ToUInt32(abData, nOffset + nTmpOffset);
            nTmpOffset += 4;
            m_nAlarmInCount = BitConverter.ToUInt32(abData, nOffset + nTmpOffset);
            nTmpOffset += 4;
            m_nAlarmOutCount = BitConverter.ToUInt32(abData, nOffset + nTmpOffset);
            nTmpOffset += 4;

            // Each name takes at least 2 bytes, so a count above the bytes left in abData cannot
            // be valid. Rejecting it here stops a huge array from being allocated out of a corrupt
            // count. For example, with 100 bytes left, a camera count of 5000 throws
            // InvalidDataException.
            long nRemain = (long)abData.Length - nOffset - nTmpOffset;
            if (m_nCamCount > nRemain || m_nAlarmInCount > nRemain || m_nAlarmOutCount > nRemain)
            {
                throw new InvalidDataException();
            }

            //Camera Names
            m_arrCamNames = new string[m_nCamCount];
            for (int nIndex = 0; nIndex < m_nCamCount; nIndex++)
            {
                size = GetString(abData, nOffset + nTmpOffset, nDataSize - nTmpOffset, out  m_arrCamNames[nIndex]);
                nTmpOffset += size;
            }
            //ALARM_INPUT NAMES
            m_arrAINames = new string[m_nAlarmInCount];
            for (int nIndex1 = 0; nIndex1 < m_nAlarmInCount; nIndex1++)
            {
                size = GetString(abData, nOffset + nTmpOffset, nDataSize - nTmpOffset, out  m_arrAINames[nIndex1]);
                nTmpOffset += size;
            }
            //ALARM_OUTPUT NAMES
            m_arrAONames = new string[m_nAlarmOutCount];
            for (int nIndex2 = 0; nIndex2 < m_nAlarmOutCount; nIndex2++)
            {
                size = GetString(abData, nOffset + nTmpOffset, nDataSize - nTmpOffset, out  m_arrAONames[nIndex2]);
                nTmpOffset += size;
            }
            //Camera types
            m_arrCamTypes = new uint[m_nCamCount];
             for (int nIndex3 = 0; nIndex3 < m_nCamCount; nIndex3++)
            {
                m_arrCamTypes[nIndex3] =  BitConverter.ToUInt32(abData, nOffset + nTmpOffset);
                nTmpOffset += 4;
            }
            //Camera states 
            m_arrCamStates = new uint[m_nCamCount];
            for (int nIndex = 0; nIndex < m_nCamCount; nIndex++)
            {
                m_arrCamStates[nIndex] = BitConverter.ToUInt32(abData, nOffset + nTmpOffset);
                nTmpOffset += 4;
            }
            //Recording cam types.
            m_arrRecTypes = new uint[m_nCamCount];
            for (int nIndex5 = 0; nIndex5 < m_nCamCount; nIndex5++)
            {
                m_arrRecTypes[nIndex5]= BitConverter.ToUInt32(abData, nOffset + nTmpOffset);
                nTmpOffset += 4;
            }
            //Alarm input states.
            m_arrAlarmInStates = new uint[m_nAlarmInCount];
            for (int nIndex5 = 0; nIndex5 < m_nAlarmInCount; nIndex5++)
            {
                m_arrAlarmInStates[nIndex5] = BitConverter.ToUInt32(abData, nOffset + nTmpOffset);
                nTmpOffset += 4;
            }
            //alarm output states.
            m_arrAlarmOutStates = new uint[m_nAlarmOutCount];
            for (int nIndex5 = 0; nIndex5 < m_nAlarmOutCount; nIndex5++)
            {
                m_arrAlarmOutStates[nIndex5] = BitConverter.ToUInt32(abData, nOffset + nTmpOffset);
                nTmpOffset += 4;
            }
            // The video format is a 2-byte field and the audio count a 4-byte field.
            m_nVideoFormat = BitConverter.ToUInt16(abData, nOffset + nTmpOffset);
            nTmpOffset += 2;
            m_nAudioCount = BitConverter.ToUInt32(abData, nOffset + nTmpOffset);
            nTmpOffset += 4;
            // Each linked channel is 2 bytes, so the count may be at most half the remaining
            // bytes. For example, 10 bytes left allows up to 5.
            if (m_nAudioCount > ((long)abData.Length - nOffset - nTmpOffset) / 2)
            {
                throw new InvalidDataException();
            }
            m_arrAudioLinkedChannels = new ushort[m_nAudioCount];
            for (int nIndex5 = 0; nIndex5 < m_nAudioCount; nIndex5++)
            {
                m_arrAudioLinkedChannels[nIndex5] = BitConverter.ToUInt16(abData, nOffset + nTmpOffset);
                nTmpOffset += 2;
            }
        }

        public NDVER DVRVersion
        {
            get { return m_dvrVersion; }
            set { m_dvrVersion = value; }
        }

        public NDPKVER PKTVersion
        {
            get { return m_pktVersion; }
            set { m_pktVersion = value; }
        }

        public ushort ServerModel
        {
            get { return m_nSrvModel; }
            set { m_nSrvModel = value; }
        }
        public ushort OEMModel
        {
            get {return m_nOEMModel;}
            set { m_nOEMModel = value; }
        }

        public string SystemName
        {
            get {return m_strSysName; }
            set { m_strSysName = value;}
        }
        
        public uint CameraCount
        {
            get { return m_nCamCount; }
            set { m_nCamCount = value; }
        }

        public uint AlarmInCount
        {
            get { return m_nAlarmInCount; }
            set { m_nAlarmInCount = value; }
        }

        public uint AlarmOutCount
        {
            get { return m_nAlarmOutCount;}
            set { m_nAlarmOutCount = value; }
        }

        public string [] CameraNames
        {
            get { return m_arrCamNames; }
            set { m_arrCamNames = value; }
        }

        public string[] AlarmInNames
        {
            get { return m_arrAINames; }
            set { m_arrAINames = value;}
        }
        public string[] AlarmOutNames
        {
            get { return m_arrAONames; }
            set { m_arrAONames = value;}
        }

        public uint[] CameraTypes
        {
            get { return m_arrCamTypes; }
            set { m_arrCamTypes = value; }
        }

        public uint[] CameraStates
        {
            get { return m_arrCamStates; }
            set { m_arrCamStates = value; }
        }

        public uint[] RecTypes
        {
            get { return m_arrRecTypes; }
            set { m_arrRecTypes = value; }
        }

        public uint[] AlarmInStates
        {
            get { return m_arrAlarmInStates; }
            set { m_arrAlarmInStates = value;  }
        }

        public uint[] AlarmOutStates
        {
            get { return m_arrAlarmOutStates; }
            set { m_arrAlarmOutStates = value;}
        }

        public ushort VideoFormat
        {
            get { return m_nVideoFormat; }
            set { m_nVideoFormat = value; }
        }

        public uint AudioCount
        {
            get { return m_nAudioCount;}
            set { m_nAudioCount = value; }
        }

        public ushort[] LinkedAudioChannels
        {
            get { return m_arrAudioLinkedChannels; }
            set { m_arrAudioLinkedChannels = value; }
        }
    }

    /// <summary>
    /// Camera-status request. Its command code is REQ_RSP_SYSTEM plus 5 and it carries no content.
    /// </summary>
    internal class LGRCameraStatusMessage:LGRControlMessage
    {
        public LGRCameraStatusMessage()
        {
            m_nCCode = Convert.ToUInt32(CMS_COMMANDCODE.REQ_RSP_SYSTEM)+0x05;
            m_nCCode = m_nCCode;
            m_nSigNumber = 191;
        }

        }

    /// <summary>
    /// One 12-byte camera status record: camera type, recording type and camera state, each a
    /// uint32 in that order.
    /// </summary>
    internal class CAM_STS
    {
        internal CAM_STS(byte[] abData, int nOffset, int nDataLen)
        {
            int nTmpOffset = 0 ;

            m_nCamType = BitConverter.ToUInt32(abData, nOffset); ;
            nTmpOffset += 4;
            m_nRecType = BitConverter.ToUInt32(abData, nOffset + nTmpOffset);
            nTmpOffset += 4;
            // nDataLen is not used for bounds. BitConverter throws ArgumentException if fewer than
            // 4 bytes remain at this point.
            m_nCamState = BitConverter.ToUInt32(abData, nOffset + nTmpOffset);
        }

        private uint m_nCamType;

        private uint m_nRecType;

        private uint m_nCamState;
    
        public uint CamType
        {
            get { return m_nCamType; }
            set { m_nCamType = value; }
        }

        public uint RecType
        {
            get { return m_nRecType; }
            set { m_nRecType = value; }
        }

        public uint CamState
        {
            get { return m_nCamState; }
            set { m_nCamState = value; }
        }

    }

    internal class LGRCameraStatusRespMessage
    {
        /// <summary>
        /// The reply is a uint32 count followed by that many 12-byte CAM_STS records.
        /// </summary>
        public LGRCameraStatusRespMessage(byte[] abData, int nOffset, int nDataSize)
        {
            int nTmpOffset = 0;
            
            
            m_nCamCount = BitConverter.ToUInt32(abData, nOffset);
            nTmpOffset += 4;
            // The count is bounded by the whole 12-byte records that fit in the rest of abData.
            // For example, 40 bytes after nOffset leaves 36 after the count, which allows at most
            // 3 records.
            if (m_nCamCount > ((long)abData.Length - nOffset - nTmpOffset) / 12)
            {
                throw new InvalidDataException();
            }
            m_nCamStats =new CAM_STS[m_nCamCount];
            for (int nIndex = 0; nIndex < m_nCamCount; nIndex++)
            {
                    m_nCamStats[nIndex] = new CAM_STS(abData, nOffset + nTmpOffset, nDataSize - nTmpOffset);
                    nTmpOffset += 12;
            }
        }

        private uint m_nCamCount;

        private CAM_STS[] m_nCamStats;
        
        public uint CamCount
        {
            get {return m_nCamCount;}
            set {m_nCamCount = value;}
        }

        public CAM_STS[] CameraStats
        {
            get { return m_nCamStats ; }
            set { m_nCamStats = value ; }
        }
    }
    /// <summary>
    /// Timeline request. Its content is the 8-byte channel bits, then the start and end times.
    /// </summary>
    internal class LGRGetTimeLine : LGRControlMessage
    {
        private ulong m_cbit;
        private ulong m_starttime=0;
        private ulong m_endtime=0;

        public LGRGetTimeLine()
        {
            m_nCCode = Convert.ToUInt32(CMS_COMMANDCODE.REQ_RSP_DB); ;
            m_nSigNumber = 191;
        }

        public ulong ChannelBits
        {
            get { return m_cbit; }
            set { m_cbit = value; }
        }

        public ulong StartTime
        {
            get { return m_starttime; }
            set { m_starttime = value; }
        }

        public ulong EndTime
        {
            get { return m_endtime; }
            set { m_endtime = value; }
        }

        /// <summary>
        /// Writes channel bits, start and end in that order and caches the result in m_abContent,
        /// like the stream requests.
        /// </summary>
        public override byte[] Serialise(bool fContent)
        {
            byte[] abData = null;
            try
            {
                if (m_abContent == null)
                {
                    MemoryStream msContent = new MemoryStream();
                    BinaryWriter bwContent = new BinaryWriter(msContent);
                    byte[] abBuf = BitConverter.GetBytes(m_cbit);
                    WriteData(abBuf, bwContent);
                    abBuf = BitConverter.GetBytes(m_starttime);
                    WriteData(abBuf, bwContent);
                    abBuf = BitConverter.GetBytes(m_endtime);
                    WriteData(abBuf, bwContent);
                    m_abContent = new MemoryStream(msContent.GetBuffer(), 0, (int)(msContent.Length), true, true);

                    //Try to detach the streams
                    msContent.Close();
                    bwContent.Close();
                }
            }
            finally
            {
                abData = base.Serialise(true);
            }
            return abData;
        }
    }
    /// <summary>
    /// Recorded-day request. Its command code is REQ_RSP_DB plus 1, and its content layout matches
    /// the timeline request.
    /// </summary>
    internal class LGRGetRecordedDay : LGRControlMessage
    {
        private ulong m_cbit;
        private ulong m_starttime = 0;
        private ulong m_endtime = 0;

        public LGRGetRecordedDay()
        {
            m_nCCode = Convert.ToUInt32(CMS_COMMANDCODE.REQ_RSP_DB) +0x01;
            m_nCCode = m_nCCode;
            m_nSigNumber = 191;
        }

        public ulong ChannelBits
        {
            get { return m_cbit; }
            set { m_cbit = value; }
        }

        public ulong StartTime
        {
            get { return m_starttime; }
            set { m_starttime = value; }
        }

        public ulong EndTime
        {
            get { return m_endtime; }
            set { m_endtime = value; }
        }

        /// <summary>
        /// Writes the same three 8-byte values as LGRGetTimeLine, in the same order.
        /// </summary>
        public override byte[] Serialise(bool fContent)
        {
            byte[] abData = null;
            try
            {
                if (m_abContent == null)
                {
                    MemoryStream msContent = new MemoryStream();
                    BinaryWriter bwContent = new BinaryWriter(msContent);
                    byte[] abBuf = BitConverter.GetBytes(m_cbit);
                    WriteData(abBuf, bwContent);
                    abBuf = BitConverter.GetBytes(m_starttime);
                    WriteData(abBuf, bwContent);
                    abBuf = BitConverter.GetBytes(m_endtime);
                    WriteData(abBuf, bwContent);
                    m_abContent = new MemoryStream(msContent.GetBuffer(), 0, (int)(msContent.Length), true, true);

                    //Try to detach the streams
                    msContent.Close();
                    bwContent.Close();
                }
            }
            finally
            {
                abData = base.Serialise(true);
            }
            return abData;
        }
    }

    internal class LGRGetRecordedDayRspMessage
    {
        private ulong m_nCamBit;
        private ulong m_nStartTime;
        private ulong m_nEndTime;

        /// <summary>
        /// The reply starts with a 24-byte header (camera bits, start time, end time), followed by
        /// 35 bytes of recorded-day data.
        /// </summary>
        internal LGRGetRecordedDayRspMessage(byte[] abData, int nOffset, int nDataLen)
        {
            int nTmpOffset = 0;

            m_nCamBit = BitConverter.ToUInt64(abData, nOffset);
            nTmpOffset += 8;
            m_nStartTime = BitConverter.ToUInt64(abData, nOffset + nTmpOffset);
            nTmpOffset += 8;
            m_nEndTime = BitConverter.ToUInt64(abData, nOffset + nTmpOffset);
            nTmpOffset += 8;
            // Array.Copy throws ArgumentException if fewer than 35 bytes remain in abData after
            // the header.
            Array.Copy(abData, nOffset + nTmpOffset, m_aRecDay, 0, 35);
        }


        /// <summary>
        /// Field initializers run before the constructor body, so this array already exists when
        /// the constructor copies into it, even though it is declared below.
        /// </summary>
        private byte[] m_aRecDay = new byte[35];

        public ulong CamBits
        {
            get { return m_nCamBit; }
            set { m_nCamBit = value; }
        }

        public ulong StartTime
        {
            get { return m_nStartTime; }
            set { m_nStartTime = value; }
        }
        public ulong EndTime
        {
            get { return m_nEndTime; }
            set { m_nEndTime = value; }
        }
        public byte[] RecordedDays
        {
            get { return m_aRecDay; }
            set { m_aRecDay = value; }
        }

    }

    

    /// <summary>
    /// PTZ command request. Its content is three uint32 values: channel bits (32-bit here, unlike
    /// the 64-bit channel bits of the stream requests), command type and command argument.
    /// </summary>
    internal class LGRControlPTZ : LGRControlMessage
    {
        private uint m_cbit;
        private uint m_nCommand;
        private uint m_nCommandArg;

        public LGRControlPTZ()
        {
            m_nCCode = Convert.ToUInt32(CMS_COMMANDCODE.REQ_RSP_PTZ);
            m_nSigNumber= 191;
        }

        public uint ChannelBits
        {
            get { return m_cbit; }
            set { m_cbit = value; }
        }
        public uint CommandType
        {
            get { return m_nCommand; }
            set { m_nCommand = value; }
        }
        public uint CommandArg
        {
            get { return m_nCommandArg; }
            set { m_nCommandArg = value; }
        }

        /// <summary>
        /// Writes 12 bytes of values in the order channel bits, command, argument. The result is
        /// cached in m_abContent.
        /// </summary>
        public override byte[] Serialise(bool fContent)
        {
            byte[] abData = null;
            try
            {
                if (m_abContent == null)
                {
                    MemoryStream msContent = new MemoryStream();
                    BinaryWriter bwContent = new BinaryWriter(msContent);
                    byte[] abBuf = BitConverter.GetBytes(m_cbit);
                    WriteData(abBuf, bwContent);
                    abBuf = BitConverter.GetBytes(m_nCommand);
                    WriteData(abBuf, bwContent);
                    abBuf = BitConverter.GetBytes(m_nCommandArg);
                    WriteData(abBuf, bwContent);
                    m_abContent = new MemoryStream(msContent.GetBuffer(), 0, (int)(msContent.Length), true, true);

                    //Try to detach the streams
                    msContent.Close();
                    bwContent.Close();
                }
            }
            finally
            {
                abData = base.Serialise(true);
            }
            return abData;
        }
    }

    /// <summary>
    /// One 12-byte timeline event: a uint32 event type followed by a uint64 event index.
    /// </summary>
    internal class TLEVITEM
    {
        private uint m_nEvType;
        private ulong m_nEvIndex ;

        public TLEVITEM(byte[] abData, int nOffset, int nDataLen)
        {
            m_nEvType = BitConverter.ToUInt32(abData, nOffset);
            // The index is read at offset +4 with no padding after the type, which is why each
            // event takes 12 bytes and not 16.
            m_nEvIndex = BitConverter.ToUInt64(abData, nOffset+4);
        }
        public uint EventType
        {
            get { return m_nEvType; }
            set { m_nEvType = value; }
        }

        public ulong EventIndex
        {
            get { return m_nEvIndex; }
            set { m_nEvIndex = value; }
        }
    }

    /// <summary>
    /// One time interval within a camera's timeline: a 20-byte header followed by its events.
    /// </summary>
    internal class TIITEM
    {
        private ulong m_nStartTime;
        private ulong m_nEndTime;
        private uint m_nEvCount;
        private TLEVITEM[] m_aTEItems;
        private uint m_nOffset;

        /// <summary>
        /// The header is start time (8 bytes), end time (8 bytes) and event count (4 bytes),
        /// followed by event-count 12-byte TLEVITEM records.
        /// </summary>
        internal TIITEM(byte[] abData, int nOffset, int nDataLen)
        {
            int nTmpOffset = 0;

            m_nStartTime = BitConverter.ToUInt64(abData, nOffset);
            nTmpOffset += 8;
            m_nEndTime = BitConverter.ToUInt64(abData, nOffset + nTmpOffset);
            nTmpOffset += 8;
            m_nEvCount = BitConverter.ToUInt32(abData, nOffset + nTmpOffset);
            nTmpOffset += 4;
            // Events are 12 bytes each, so the count may not exceed the remaining bytes divided by
            // 12. With 30 bytes left after the header, at most 2 events are accepted.
            if (m_nEvCount > ((long)abData.Length - nOffset - nTmpOffset) / 12)
            {
                throw new InvalidDataException();
            }


            m_aTEItems = new TLEVITEM[m_nEvCount];
            for (int  nIndex = 0; nIndex < m_nEvCount; nIndex++)
            {
                m_aTEItems[nIndex] = new TLEVITEM(abData, nOffset + nTmpOffset, nDataLen - nTmpOffset);
                nTmpOffset += 12;
            }
            // OffsetLen is the total size of this item, 20 + 12 × event-count. With 3 events that
            // is 56 bytes. CAMITEM uses this value to find the next interval.
            m_nOffset = (uint)nTmpOffset;
        }

        public ulong StartTime
        {
            get { return m_nStartTime; }
            set { m_nStartTime = value; }
        }

        public ulong EndTime
        {
            get { return m_nEndTime; }
            set { m_nEndTime = value; }
        }

        public uint EventCount
        {
            get { return m_nEvCount; }
            set { m_nEvCount = value; }
        }

        public TLEVITEM[] EventItems
        {
            get { return m_aTEItems; }
            set { m_aTEItems = value; }
        }

        public uint OffsetLen
        {
            get { return m_nOffset; }
            set { m_nOffset = value; }
        }

    }

    /// <summary>
    /// One camera's timeline: an 8-byte header (camera id, interval count) followed by
    /// variable-length TIITEM intervals.
    /// </summary>
    internal class CAMITEM
    {
        private uint m_nCamID;
        private uint m_nTICount;
        private TIITEM[] m_arrTItems = null;
        private uint m_nOffset;

        internal CAMITEM(byte[] abData, int nOffset, int nDataLen)
        {
            int nTmpOffset = 0;

            m_nCamID =BitConverter.ToUInt32(abData, nOffset) ;
            nTmpOffset += 4;
            m_nTICount = BitConverter.ToUInt32(abData, nOffset + nTmpOffset);
            nTmpOffset += 4;
            // An interval is at least 20 bytes (a header with no events), so this bound is the
            // most intervals that could fit in the rest of abData.
            if (m_nTICount > ((long)abData.Length - nOffset - nTmpOffset) / 20)
            {
                throw new InvalidDataException();
            }

            m_arrTItems = new TIITEM[m_nTICount];
            for (int nIndex = 0; nIndex < m_nTICount; nIndex++)
            {
                m_arrTItems[nIndex] = new TIITEM(abData, nOffset + nTmpOffset, nDataLen - nTmpOffset);
                // Intervals differ in size, so the offset moves by each interval's own OffsetLen
                // rather than a fixed stride.
                nTmpOffset += (int)m_arrTItems[nIndex].OffsetLen;
            }
            // DataOffset is the bytes this camera consumed: 8 + the sum of its interval sizes. For
            // two intervals with 1 and 0 events that is 8 + 32 + 20 = 60.
            m_nOffset = (uint)nTmpOffset;
        }

        public uint CameraID
        {
            get { return m_nCamID; }
            set { m_nCamID = value; }
        }

        public uint TICount
        {
            get { return m_nTICount; }
            set { m_nTICount = value; }
        }

        public TIITEM[] TIItems
        {
            get { return m_arrTItems; }
            set { m_arrTItems = value; }
        }

        public uint DataOffset
        {
            get { return m_nOffset; }
            set { m_nOffset = value; }
        }

    }
    internal class LGRGetTimeLineRspMessage
    {
        /// <summary>
        /// The timeline reply is a uint32 camera count followed by that many CAMITEM blocks, packed
        /// back to back.
        /// </summary>
        public LGRGetTimeLineRspMessage(byte[] abData, int nOffset, int nDataSize)
        {
            int nTmpOffset = 0;

            m_nCamCount = BitConverter.ToUInt32(abData, nOffset);
            nTmpOffset += 4;
            // Each camera block is at least 8 bytes, so the count is capped at the remaining bytes
            // divided by 8 before the array is allocated.
            if (m_nCamCount > ((long)abData.Length - nOffset - nTmpOffset) / 8)
            {
                throw new InvalidDataException();
            }

            m_arrCamTimeItems = new CAMITEM [m_nCamCount];

            for (int nIndex = 0; nIndex < m_nCamCount; nIndex++)
            {
                m_arrCamTimeItems[nIndex] = new CAMITEM(abData, nOffset + nTmpOffset, nDataSize - nTmpOffset);
                // The next camera starts where this one's DataOffset says it ended. Reading the
                // blocks at a fixed stride would misread every block after the first.
                nTmpOffset += (int)m_arrCamTimeItems[nIndex].DataOffset;
            }
        }

        private uint m_nCamCount;

        private CAMITEM[] m_arrCamTimeItems = null;

        public uint CameraCount
        {
            get {return m_nCamCount; }
            set {m_nCamCount = value; }
        }

        public CAMITEM[] CameraTimeItems
        {
            get { return m_arrCamTimeItems ; }
            set { m_arrCamTimeItems = value ; }
        }
    }

    internal class LGRStartRespMessage
    {
        public LGRStartRespMessage()
        {}
    }
    internal class LGRStopRespMessage
    {
        public LGRStopRespMessage()
        {}
    }

    /// <summary>
    /// Pairs a request with its response and lets a sending thread wait until another thread calls
    /// Complete. Disposing it also disposes both messages.
    /// </summary>
    internal class LGRMsgResponse : IDisposable
    {
        private LGRControlMessage m_msgRequest = null;

        private LGRControlMessage m_msgResponse = null;

        /// <summary>
        /// A single lock object guards m_fComplete and the wait/pulse handshake. The lock is
        /// reentrant, so InternalDispose can call Complete while already holding it.
        /// </summary>
        private object m_objSyncRoot = new object();

        private bool          m_fComplete  = false;
        
        private bool          m_fDisposed  = false;

        public LGRMsgResponse()
        { }

        public LGRControlMessage MessageRequest
        {
            get { return m_msgRequest;  }
            set { m_msgRequest = value; }
        }

        public LGRControlMessage MessageResponse
        {
            get { return m_msgResponse;  }
            set { m_msgResponse = value; }
        }

        public object SyncRoot
        {
            get { return m_objSyncRoot; }
        }

        public bool IsComplete
        {
            get { return m_fComplete; }
        }

        /// <summary>
        /// The flag is checked under the same lock that Complete uses, so a Complete that happens
        /// before the wait is seen through the flag instead of being missed.
        /// </summary>
        public bool WaitForResponse(int nTimeOutMS)
        {
            lock (SyncRoot)
            {
                if (!m_fComplete)
                {
                    // Returns true if the pulse arrived before nTimeOutMS ran out, and false on
                    // timeout. This branch does not look at MessageResponse.
                    return Monitor.Wait(SyncRoot, nTimeOutMS);
                }
                // Reached only when Complete already ran. In that case the result depends only on
                // whether a response message has been stored.
                return (m_msgResponse != null);
            }
        }

        /// <summary>
        /// Pulse releases at most one waiting thread. That thread resumes only after this lock is
        /// released, by which time m_fComplete is already true.
        /// </summary>
        public void Complete()
        {
            lock (SyncRoot)
            {
                Monitor.Pulse(SyncRoot);
                m_fComplete = true;
            }
        }

        /// <summary>
        /// The finalizer passes false, so it only marks the object disposed and never touches the
        /// message objects.
        /// </summary>
        ~LGRMsgResponse()
        {
        	InternalDispose(false);
        }

        /// <summary>
        /// m_fDisposed makes repeated calls do nothing. Only the fDisposing path wakes a waiter and
        /// disposes the request and response.
        /// </summary>
        protected void InternalDispose(bool fDisposing)
        {
            lock (SyncRoot)
            {
                if (!m_fDisposed)
                {
                    if (fDisposing)
                    {
                        if (m_msgRequest != null)
                        {
                            // Completing before disposing the request wakes any thread still in
                            // WaitForResponse instead of leaving it to run out its timeout.
                            Complete(); 
                            m_msgRequest.Dispose();
                            m_msgRequest = null;
                        }
                        if (m_msgResponse != null)
                        {
                            m_msgResponse.Dispose();
                            m_msgResponse = null;
                        }
                    }
                    m_fDisposed = true;
                }
            }
        }

        public void Dispose()
        {
            // Finalization is suppressed before disposing, so the finalizer does not run
            // afterwards for an object that has already been disposed.
            GC.SuppressFinalize(this);
            InternalDispose(true);
        }
    }
    
}
