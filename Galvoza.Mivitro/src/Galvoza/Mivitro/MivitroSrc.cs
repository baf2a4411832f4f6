/*
 * Wraps an HTTP client live source for JPEG video and attaches a PTZ control to it. RequestImage
 * sends the CGI path chosen by the caller, and the replies are handed to ProcessImageData. That
 * method forwards only JPEG bodies that begin with the start-of-image marker, each as one complete
 * keyframe packet with a 90 kHz timestamp. Dispose releases the base source first and then the PTZ
 * control.
 */
using System;
using Galvoza.Core;
using Galvoza.Core.Media;
using Galvoza.Core.Media.Http;
using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Mivitro
{
    sealed class MivitroSrc : HttpClientLiveMediaSource
    {
        /// <summary>
        /// This is compared with the lowercased Content-Type, so the match ignores case but must
        /// otherwise be exact.
        /// </summary>
        const string JPEG_CONTENT = "image/jpeg";

        /// <summary>
        /// Set on each StartStreaming and read only by GetElapsedMS.
        /// </summary>
        DateTime m_startTime;

        string m_cgiString;

        MivitroPtzSrcCtrl m_ptzSourceControl;

        internal MivitroSrc(string strName, HTTP_TRANSFER_MODE nSourceType,
                               bool fChannelReuse, NetNode remAddr, double nFPS,
                               string strUserName, string strPassword,
                               string cgiString, string camera)
            : base(strName,
                    new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_JPEG,
                                          MediaFamilyType.MFT_MIVITRO, ProfileType.PFL_NONE),
                    nSourceType, fChannelReuse, remAddr, 0, nFPS, strUserName, strPassword)
        {
            // Save vars
            m_cgiString = cgiString;

            // Create ptz source control; it gets a copy of the address because it moves its
            // address to port 80, and the stream keeps the target's port.
            m_ptzSourceControl = new MivitroPtzSrcCtrl(null, new NetNode(remAddr), strUserName,
                                                      strPassword, camera);

            // Register control
            SetControlInterface(m_ptzSourceControl);

            return;
        }

        /// <summary>
        /// The base is disposed before the PTZ control. The finally block clears the field even if
        /// that Dispose throws, so a repeated Dispose skips the control.
        /// </summary>
        protected override void Dispose(bool fDisposing)
        {
            base.Dispose(fDisposing);

            // Dispose unmanaged resources
            if (fDisposing && m_ptzSourceControl != null)
            {
                try
                {
                    m_ptzSourceControl.Dispose();
                }
                finally
                {
                    m_ptzSourceControl = null;
                }
            }
        }

        /// <summary>
        /// The start time is recorded in try and the base start runs in finally, so streaming
        /// begins even if recording the time fails.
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
            }
        }

        protected override void RequestImage()
        {
            SendURIRequest(m_cgiString);
        }

        protected override void ProcessImageData(MessageTransport msgTrans,
                                                  TransportEvent transEv,
                                                  WebMessage httpMsg)
        {
            // Replies with no content type, or with any type other than image/jpeg, are dropped
            // without sending a packet.
            if ((httpMsg.ContentType == null) ||
                 (httpMsg.ContentType.ToLower().Equals(JPEG_CONTENT) == false))
            {
                return;
            }

            int imgOffset = msgTrans.ContentOffset;
            byte[] imgData = httpMsg.Content.GetBuffer();
            // The post-increments read the bytes at ContentOffset and ContentOffset+1. They must
            // be 0xFF 0xD8, the JPEG start-of-image marker, or the body is dropped.
            if ((imgData[imgOffset++] != 0xFF) ||
                 (imgData[imgOffset++] != 0xD8))
            {
                return;
            }

            ulong robustTimestamp = Get90KHzTimestamp();
            SrcProfInfo desc = new SrcProfInfo(Description,
                                               robustTimestamp,
                                               0);

            // The packet covers ContentSize bytes of imgData starting at ContentOffset, so it
            // begins at the marker just checked.
            MediaPacket mp = new MediaPacket(desc,
                                             imgData,
                                             (uint)msgTrans.ContentOffset,
                                             (uint)msgTrans.ContentSize,
                                             null);
            // Each JPEG reply is a self-contained image, so it is flagged as start, end, whole
            // frame and keyframe at once.
            mp.Type = PacketType.PKT_STARTOFFRAME | PacketType.PKT_ENDOFFRAME | PacketType.PKT_WHOLEFRAME | PacketType.PKT_KEYFRAME;

            SendMediaToSinks(mp);
        }

        /// <summary>
        /// Returns the milliseconds since the last StartStreaming. Convert.ToInt32 rounds the
        /// double and throws OverflowException after about 24.8 days.
        /// </summary>
        private int GetElapsedMS()
        {
            TimeSpan span = DateTime.UtcNow.Subtract(m_startTime);
            return Convert.ToInt32(span.TotalMilliseconds);
        }
    }
}
