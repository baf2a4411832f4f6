using System;

using Galvoza.Core.Codecs;
using Galvoza.Core.Data;
using Galvoza.Core.Media;
using Galvoza.Shared;

namespace Galvoza.Daldalia {
    /// <summary>
    /// Encodes the raw frames of a capture device into the source's media type through the
    /// CodecManager, and hands each encoded frame to the source.
    /// </summary>
    internal class DSEncoder : IDisposable {
        #region Member variables

        private int                 m_node = -1;
        private MediaDescription    m_desc;
        private OnMediaFrame        m_onFrame;

        #endregion

        #region API

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="desc">Media description of the encoded frames</param>
        /// <param name="iWidth">Width of the captured frames</param>
        /// <param name="iHeight">Height of the captured frames</param>
        /// <param name="nvHints">Settings of the start command (transFramerate, transQuality, transBitrate in kbps, transIFrame)</param>
        /// <param name="onFrame">Receives each encoded frame</param>
        public DSEncoder (MediaDescription desc, int iWidth, int iHeight, NamedValue[] nvHints, OnMediaFrame onFrame) {
            m_desc = desc;
            m_onFrame = onFrame;

            SessionParamBuilder encParms = new SessionParamBuilder();
            try {
                if (nvHints != null) {
                    foreach (NamedValue nv in nvHints) {
                        switch (nv.Name) {
                            case PARAMS.TRANS_FRAMERATE:
                                encParms.AddEncodeParam("FrameRate", BitConverter.GetBytes(Convert.ToInt32(nv.Value)), 4);
                                break;
                            case PARAMS.TRANS_QUALITY:
                                encParms.AddEncodeParam("QFactor", BitConverter.GetBytes(Convert.ToInt32(nv.Value)), 4);
                                break;
                            case PARAMS.TRANS_BITRATE:
                                encParms.AddEncodeParam("VideoBitRate", BitConverter.GetBytes(Convert.ToInt32(nv.Value) * 1024), 4);
                                break;
                            case PARAMS.TRANS_IFRAME:
                                encParms.AddEncodeParam("IFrameInterval", BitConverter.GetBytes(Convert.ToInt32(nv.Value)), 4);
                                break;
                        }
                    }
                }

                m_node = CodecManager.CreateEncoder((int)desc.MediaFamily, (int)desc.MinorType, (int)desc.MajorType,
                    iWidth, iHeight, encParms.EncoderParameters.ToArray(), (uint)encParms.EncoderParameters.Count);
                if (m_node < 0) {
                    throw new InvalidOperationException("DSEncoder - Failed to create encoder");
                }

                // The codec information that Start returns is not needed by the frames sent on.
                IntPtr pCodecInfo;
                int nInfoLen;
                if (!CodecManager.Start(m_node, 0, out pCodecInfo, out nInfoLen)) {
                    throw new InvalidOperationException("DSEncoder - Failed to start encoder");
                }
            }
            catch {
                Dispose();
                throw;
            }
            finally {
                encParms.Dispose();
            }
        }

        /// <summary>
        /// Encode one raw frame and pass the encoded frame, if the encoder gives one, on to the source
        /// </summary>
        /// <param name="pBuffer">Raw frame</param>
        /// <param name="nOffset">Offset of the frame in the buffer</param>
        /// <param name="nWidth">Frame width</param>
        /// <param name="nHeight">Frame height</param>
        /// <param name="nStride">Bytes per row</param>
        /// <param name="nLength">Length of the frame in bytes</param>
        /// <param name="nStreamID">Stream of the frame</param>
        public void EncodeSampleData (IntPtr pBuffer, int nOffset, int nWidth, int nHeight, int nStride, int nLength, int nStreamID) {
            IntPtr pEncoded, pInfo;
            int nEncLen, nInfoLen;
            uint wFlags;
            ulong nTimestamp;

            lock (this) {
                if (m_node < 0) {
                    return;
                }

                if (!CodecManager.EncodeSampleData(m_node, pBuffer, nOffset, nLength, nWidth, nHeight, nWidth, nHeight, nStride, nStreamID,
                        MediaTime.ConvertTime((ulong)DateTime.UtcNow.Ticks, MediaTime.DATETIME_TICKS, MediaTime.RTP_CLOCK_FREQ_90Khz), 0,
                        out pEncoded, out nEncLen, out wFlags, out nTimestamp, out pInfo, out nInfoLen)) {
                    Core.Logging.LOG.ERROR_SDK("DSEncoder - Failed to encode frame");
                    return;
                }
            }

            if (pEncoded == IntPtr.Zero || nEncLen <= 0) {
                return;
            }

            byte[] abData = new byte[nEncLen];
            System.Runtime.InteropServices.Marshal.Copy(pEncoded, abData, 0, nEncLen);

            MediaPacket mPacket = new MediaPacket(new SrcProfInfo(m_desc, nTimestamp), abData);
            mPacket.Type = (PacketType)wFlags;

            if (m_onFrame != null) m_onFrame(mPacket);
        }

        /// <summary>
        /// Release the encoder
        /// </summary>
        public void Dispose () {
            lock (this) {
                if (m_node >= 0) {
                    CodecManager.DisposeMediaNode(m_node);
                    m_node = -1;
                }
            }
        }

        #endregion
    }
}
