using System;

using Galvoza.Core.Media;
using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;

namespace Galvoza.Taldazo
{
    /// <summary>
    /// Live source for one camera on a unit. After the login it opens a live session, starts the
    /// camera's stream and passes each image packet on as a JPEG frame.
    /// </summary>
    class TaldazoLiveSrc : TaldazoBaseSource
    {
        internal TaldazoLiveSrc(
            string strSourceID,
            NetNode remoteAddress,
            int nCameraNumber,
            string strUsername,
            string strPassword) :

        base(
            strSourceID,
            remoteAddress,
            nCameraNumber,
            strUsername,
            strPassword,
            new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_JPEG, MediaFamilyType.MFT_TALDAZO_LIVE, ProfileType.PFL_NONE),
            10)
        {
        }

        /// <summary>
        /// Opens the live session and, on an OK result, starts the camera's stream.
        /// </summary>
        protected override bool ConnectToUnit()
        {
            lock (CommandLock)
            {
                LGRConnectMessage msg = new LGRConnectMessage();
                msg.SocketType = CMS_STYPE.LIVE;
                msg.Passport = m_sessionPassport;

                m_sessionState = TaldazoSessionState.CONNECTING;

                LGRMsgResponse lmr = new LGRMsgResponse();

                try
                {
                    lmr.MessageRequest = msg;

                    m_PendingRequests.Add((uint) CMS_CCOMMAND.CONNECT, lmr);

                    m_msgTransport.SendMessage(msg, true);
                    if (!WaitForServerResponse(lmr, false) || lmr.MessageResponse == null ||
                        lmr.MessageResponse.ResultCode != Convert.ToUInt32(CMS_RESULTS.OK))
                    {
                        return false;
                    }
                }
                finally
                {
                    lmr.Dispose();
                    m_PendingRequests.Remove((uint) CMS_CCOMMAND.CONNECT);
                }

                return StartStream();
            }
        }

        protected override bool StartStream()
        {
            lock (CommandLock)
            {
                LGRStartMessage msg = new LGRStartMessage();

                msg.ChannelBits = (ulong)(1 << m_nCameraNumber);
                msg.StreamDirection = CMS_STRMDIR.FORWARD;
                msg.CameraID = uint.MaxValue;
                LGRMsgResponse lmr = new LGRMsgResponse();

                try
                {
                    lmr.MessageRequest = msg;

                    m_PendingRequests.Add((uint) CMS_CCOMMAND.START, lmr);

                    m_msgTransport.SendMessage(msg, true);

                    if (WaitForServerResponse(lmr, false) && lmr.MessageResponse != null)
                    {
                        return (lmr.MessageResponse.ResultCode == Convert.ToUInt32(CMS_RESULTS.OK));
                    }
                }
                finally
                {
                    lmr.Dispose();
                    m_PendingRequests.Remove((uint) CMS_CCOMMAND.START);
                }
                return false;
            }
        }

        /// <summary>
        /// Sends the frame stamped with the time of arrival; as in TaldazoRecSrc the payload keeps
        /// the last 4 header bytes in front of the JPEG data, and a frame with no MCUs is a key
        /// frame.
        /// </summary>
        protected override void OnMedia(LGRImagePacket imgPkt)
        {
            SrcProfInfo spi = new SrcProfInfo(Description, Get90KHzTimestamp(), 0, 0);
            MediaPacket mp = new MediaPacket(
                spi,
                imgPkt.Content.GetBuffer(),
                (uint)(m_msgTransport.ContentOffset + imgPkt.HeaderLength - 4),
                imgPkt.ContentSize - imgPkt.HeaderLength + 4 - imgPkt.FooterLength, null);

            if (imgPkt.MCUCount == 0)
            {
                mp.Type |= PacketType.PKT_KEYFRAME;
            }

            SendMediaToSinks(mp);
        }
    }
}
