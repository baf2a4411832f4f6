using System;
using Galvoza.Core.DataConn;
using Galvoza.Core.Media;
using Galvoza.Core.Media.Http;
using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;

namespace Galvoza.Addiewell
{
    /// <summary>
    /// Live HTTP media source for cameras streaming MJPEG or MxPEG.
    /// </summary>
    class AddiewellMedSrc : HttpClientLiveMediaSource
    {
        /// <summary>
        /// the maximum quality level that the driver can support
        /// </summary>
        const int MAX_QUALITY_LEVEL = 21;
        /// <summary>
        /// the minimum quality level that the driver can support
        /// </summary>
        const int MIN_QUALITY_LEVEL = 1;
        /// <summary>
        /// the content type of JPEG Frame
        /// </summary>
        const string JPEG_CONTENT = "image/jpeg";
        /// <summary>
        /// the content type of MxPEG Frame
        /// </summary>
        const string MXPEG_CONTENT = "video/x-mxpeg";

        #region Enum

        /// <summary>
        /// all codec mode that the driver supported
        /// </summary>
        public enum CodecModes
        {
            /// <summary>
            /// MxPEG codec mode
            /// </summary>
            MODE_MXPEG,

            /// <summary>
            /// MJPEG codec mode
            /// </summary>
            MODE_MJPEG
        }

        /// <summary>
        /// all keyframe state that the driver supported
        /// </summary>
        private enum KeyFrameState
        {
            /// <summary>
            /// not doing keyframe
            /// </summary>
            IDLE,
            /// <summary>
            /// requesting new keyframe
            /// </summary>
            REQUESTING,
            /// <summary>
            /// complete a new keyframe
            /// </summary>
            COMPLETING
        }

        #endregion

        #region Constructor & Destructor

        public AddiewellMedSrc(string strName, HTTP_TRANSFER_MODE nSourceType, bool fChannelReuse, NetNode remAddr, int nCamera, double nFPS, int nQuality, string strUserName, string strPassword, CodecModes mode)
            :base(strName, new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_MJPEG, MediaFamilyType.MFT_ADDIEWELL, ProfileType.PFL_NONE), nSourceType, fChannelReuse, remAddr, nCamera, nFPS, strUserName, strPassword)
        {
            SetControlInterface(new BaseLiveSrcCtrl(new KeyframeRequestHandler(RequestKeyFrame)));

            //set object value
            m_nQuality = nQuality;
            m_codecMode = mode;

            if (m_nQuality > MAX_QUALITY_LEVEL)
                m_nQuality = MAX_QUALITY_LEVEL;
            else if (m_nQuality < MIN_QUALITY_LEVEL)
                m_nQuality = MIN_QUALITY_LEVEL;
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Starts the device generating and sending video and audio.
        /// </summary>
        protected override void StartStreaming()
        {
            try
            {
                m_startTime = DateTime.UtcNow;
            }
            finally
            {
                base.StartStreaming();

                //initial codec after HttpClientLiveMediaSource start streaming
                InitCodec();
            }
        }

        /// <summary>
        /// Video Stream (/control/faststream.jpg?stream=MxPEG&needlength&fps=0&jpheaderupdate=1&jpheaderrefresh=1)
        /// </summary>
        protected override void RequestImage()
        {
            string strURI = string.Empty;

                switch (TransferMode)
                {
                    case HTTP_TRANSFER_MODE.SERVER_PUSH:  //if server push is default FPS unlimited 
                        strURI = "/control/faststream.jpg?stream=";

                        switch (m_codecMode)
                        {
                            case CodecModes.MODE_MXPEG:
                                strURI += "MxPEG&needlength";
                                break;
                            case CodecModes.MODE_MJPEG:
                                strURI += "full&needlength";
                                break;
                        }

                        //fixed framerate
                        if (Framerate < 0)
                            strURI += "&fps=0";
                        else
                            strURI += "&fps=" + Convert.ToInt32(Framerate).ToString();

                        //add check jpeg and mxpeg header param
                        strURI += "&jpheaderupdate=1&jpheaderrefresh=1";
                        break;
                }

            SendURIRequest(strURI);
        }

        /// <summary>
        /// Process MJPEG/MxPEG decode
        /// </summary>
        /// <param name="msgTrans"></param>
        /// <param name="transEv"></param>
        /// <param name="httpMsg"></param>
        protected override void ProcessImageData(MessageTransport msgTrans, TransportEvent transEv, WebMessage httpMsg)
        {
            //content type may be null
            if (httpMsg.ContentType == null)
                return; 

            //Process JPEG Image
            if (!(httpMsg.ContentType.ToLower().Equals(JPEG_CONTENT)) &&
                !(httpMsg.ContentType.ToLower().Equals(MXPEG_CONTENT)))
                return;

            int nOffset = msgTrans.ContentOffset;
            byte[] abJpegData = httpMsg.Content.GetBuffer();

            //Verify this is really a JPEG header
            if (abJpegData[nOffset] != 0xFF || abJpegData[nOffset+1] != 0xD8)
                return;

            //Create SrcProfInfo object for outgoing packets
            ulong ul90KTimestamp = Get90KHzTimestamp();
            SrcProfInfo soInfo = new SrcProfInfo(Description, ul90KTimestamp, 0);

            //Create MediaPacket for outgoing packets
            MediaPacket mp = new MediaPacket(soInfo, abJpegData, (uint)msgTrans.ContentOffset, (uint)msgTrans.ContentSize, null);
            mp.Type = PacketType.PKT_STARTOFFRAME | PacketType.PKT_ENDOFFRAME | PacketType.MEDIA_datATTR;

            switch (m_codecMode)
            {
                case CodecModes.MODE_MJPEG:
                    mp.Type |= PacketType.PKT_KEYFRAME;

                    //send media packet to sink
                    SendMediaToSinks(mp);
                    break;

                case CodecModes.MODE_MXPEG:
                    if (ProcessMxPEGPacket(mp))
                    {
                        //send media packet to sink
                        SendMediaToSinks(mp);
                    }
                    break;
            }
        }

        /// <summary>
        /// Initial Codec
        /// </summary>
        private void InitCodec()
        {
            string strURI;

            switch (m_codecMode)
            {
                case CodecModes.MODE_MXPEG:

                    strURI = string.Empty;

                    //set mxpeg
                    strURI = "/control/control?set&section=mxpegparam&";
                    strURI += "motionjpeg=enable&";
                    strURI += "mxpeg_cyclic=8&";
                    strURI += "mxpeg_delta=0&";
                    strURI += "mxpeg_minchange=2&";
                    strURI += "mxpeg_sw2full=50";

                    SendURIRequest(strURI);

                    break;
            }
        }

        /// <summary>
        /// Handles complete mxpeg frames and strips proprietary mxpeg headers.
        /// </summary>
        /// <param name="mp">Mediapacket to process.</param>
        /// <returns>True if packet should be sent. False if packet should be discarded.</returns>
        bool ProcessMxPEGPacket(MediaPacket mp)
        {
            int index = (int)mp.PayloadOffset + 2;              //start at beginning of JFIF header
            string subtype;

            // verify this is really a JPEG
            subtype = System.Text.Encoding.ASCII.GetString(mp.MediaData, index + 4, 4);
            if (subtype != "JFIF") return false;

            while (true)
            {
                //move to next tag
                if (index + 4 > mp.MediaData.Length) return false;
                index += 2 + GetLength(mp.MediaData, index + 2);

                //check subtype
                if (index + 11 > mp.MediaData.Length) return false;
                subtype = System.Text.Encoding.ASCII.GetString(mp.MediaData, index + 4, 7);
                if (subtype.StartsWith("#:M1IMG"))
                {
                    // this is the image block!
                    mp.Type |= PacketType.PKT_KEYFRAME;

                    if (m_keyFrameState == KeyFrameState.REQUESTING)
                    {
                        System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(RequestKeyFrameComplete));
                    }
                } 
                else if (subtype.StartsWith("MXF"))
                {
                    // ignore placeholder block
                } 
                else if (subtype.StartsWith("MXM"))
                {
                    // motion detect information:
                    // this block tells us whether full frames or delta background
                    // frames were embedded.

                    if (index + 12 > mp.MediaData.Length) return false;

                    int mcuWidth = GetLength(mp.MediaData, index + 8, false);        // macroblocks aka mcus
                    int mcuHeight = GetLength(mp.MediaData, index + 10, false);

                    // make sure we've got the whole critter
                    int maskLength = (mcuWidth * mcuHeight) >> 3;
                    if (index + 16 + maskLength >= mp.MediaData.Length) return false;

                    // if mask is all ones, it's a full i-frame
                    if (IsFullMCUs(mp, index + 16, maskLength))
                    {
                        mp.Type |= PacketType.PKT_KEYFRAME;

                        if (m_keyFrameState == KeyFrameState.REQUESTING)
                        {
                            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(RequestKeyFrameComplete));
                        }
                    }
                }
                else
                {
                    // assume this is the beginning of data; exit loop
                    break;
                }
            }

            // decided to send packet after all.
            return true;
        }

        private void RequestKeyFrame()
        {
            lock(m_keyFrameLock)
            {
                if(m_keyFrameState == KeyFrameState.IDLE && IsStarted)
                {
                    m_keyFrameState = KeyFrameState.REQUESTING;

                    string strURI = string.Empty;

                    //set mxpeg
                    strURI = "/control/control?set&section=mxpegparam&";
                    strURI += "mxpeg_cyclic=100";                    

                    SendURIRequest(strURI);
                }
            }
        }

        private void RequestKeyFrameComplete(object state)
        {
            lock (m_keyFrameLock)
            {
                if(m_keyFrameState == KeyFrameState.REQUESTING && IsStarted)
                {
                    m_keyFrameState = KeyFrameState.COMPLETING;

                    string strURI = string.Empty;

                    //set mxpeg
                    strURI = "/control/control?set&section=mxpegparam&";
                    strURI += "mxpeg_cyclic=8";

                    SendURIRequest(strURI);

                    m_keyFrameState = KeyFrameState.IDLE;
                }
            }
        }

        /// <summary>
        /// used to get integer values from proprietary binary tags.   Looks like
        /// UNIX 16-bit little endian, but need to know whether to swap bytes or not
        /// to return the correct values.
        /// </summary>
        /// <param name="abData">array of bytes containing data.</param>
        /// <param name="nStartIndex">offset of length in bytes.</param>
        /// <returns>return length of binary tag.</returns>
        int GetLength(byte[] abData, int nStartIndex)
        {
            return GetLength(abData, nStartIndex, true);
        }

        /// <summary>
        /// used to get integer values from proprietary binary tags.   Looks like
        /// UNIX 16-bit little endian, but need to know whether to swap bytes or not
        /// to return the correct values.
        /// </summary>
        /// <param name="abData">array of bytes containing data.</param>
        /// <param name="nStartIndex">offset of length in bytes.</param>
        /// <param name="fSwapEndian">whether to swap bytes or not.</param>
        /// <returns>return length of binary tag.</returns>
        UInt16 GetLength(byte[] abData, int nStartIndex, bool fSwapEndian)
        {
            UInt16 ushtReturn = 0;

            if (fSwapEndian)
            {
                byte[] abTemp = new byte[2];

                // copy data
                Array.Copy(abData, nStartIndex, abTemp, 0, 2);

                // swap bytes
                Array.Reverse(abTemp);

                // convert to short
                ushtReturn = BitConverter.ToUInt16(abTemp, 0);
            }
            else
            {
                //Do not reverse bytes
                ushtReturn = BitConverter.ToUInt16(abData, nStartIndex);
            }

            return ushtReturn;
        }
        
        /// <summary>
        /// check bitmask to see whether it's all ones.
        /// </summary>
        /// <param name="mp">mediapacket</param>
        /// <param name="nBitMaskOffset">bit mask offset</param>
        /// <param name="nBitMaskLength">bit mask length</param>
        /// <returns>return whether it is full of MCUs</returns>
        unsafe bool IsFullMCUs(MediaPacket mp, int nBitMaskOffset, int nBitMaskLength)
        {
            if (nBitMaskOffset < 0 || nBitMaskLength < 0 ||
                nBitMaskOffset >= mp.MediaData.Length ||
                nBitMaskLength > mp.MediaData.Length - nBitMaskOffset)
                return false;

            fixed (byte* pData = &mp.MediaData[nBitMaskOffset])
            {
                byte* pBitMask = pData;
                byte* pEnd = pData + (nBitMaskLength - 1);

                // run through in beats of 8
                int len;
                while (pBitMask < pEnd)		// must leave at least one byte for tail
                {
                    len = (int)(pEnd - pBitMask);
                    if (len >= 8)
                    {
                        if (*((long*)pBitMask) != -1)
                            break;
                        pBitMask += 8;
                    }
                    else if (len >= 4)
                    {
                        if (*((int*)pBitMask) != -1)
                            break;
                        pBitMask += 4;
                    }
                    else if (len >= 2)
                    {
                        if (*((short*)pBitMask) != -1)
                            break;
                        pBitMask += 2;
                    }
                    else
                    {
                        if (*pBitMask != 0xFF)
                            break;
                        pBitMask++;
                    }
                }
                return (pBitMask >= pEnd);
            }
        }

        #endregion

        #region Member

        /// <summary>
        /// the quality of jpeg/mpeg
        /// </summary>
        int m_nQuality;

        /// <summary>
        /// codec mode
        /// </summary>
        CodecModes m_codecMode = CodecModes.MODE_MJPEG;

        /// <summary>
        /// start abstract time for test
        /// </summary>
        private DateTime m_startTime;

        object m_keyFrameLock = new object();
        private KeyFrameState m_keyFrameState = KeyFrameState.IDLE;

        #endregion
    }
}
