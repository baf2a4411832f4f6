/*
 * Receives a server-push HTTP stream from a camera and turns each received part into a MediaPacket
 * for the attached sinks. The constructor fixes the initial media type and description.
 * StartStreaming and RestartStreaming send the stream request through InitCodec. Each received
 * part then reaches ProcessImageData, which uses the video and audio flags and the stored MPEG-4
 * header to classify and describe it. One instance can have both flags set, because the access
 * layer reuses a single source for the audio and video of one camera.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Galvoza.Core;
using Galvoza.Core.Media;
using Galvoza.Core.Media.Http;
using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;
using Galvoza.Core.Access;

namespace Galvoza.Drarenex
{
    internal class DrarenexMediaSrc : HttpClientLiveMediaSource
    {
        /// <summary>
        /// The value picks the initial description in the constructor and the CGI path requested in
        /// InitCodec.
        /// </summary>
        public enum MediaType
        {
            MPEG4 = 0,
            ULAW
        }

        private MediaType m_mediaType;
        private DateTime m_startTime;
        /// <summary>
        /// These flags, not m_mediaType, decide how incoming parts are handled, and both may be
        /// true after RestartStreaming.
        /// </summary>
        private bool m_isVideoSrc = false;
        private bool m_isAudioSrc = false;
        private string m_strEventSrc;
        /// <summary>
        /// Holds the last MPEG-4 header part received; until one arrives, video frames are dropped.
        /// </summary>
        private byte[] m_header = null;
        public DrarenexMediaSrc(string strName, NetNode remAddr, int nCamera,
                                 double nFPS, string strUserName, string strPassword,
                                 MediaType type)
            : base(strName, type == MediaType.MPEG4 ? new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_UNKNOWN, MediaFamilyType.MFT_DRARENEX, ProfileType.PFL_NONE) : new MediaDescription(MediaMajorType.MMT_AUDIO, MediaMinorType.MMT_AUDIO_G711_ULAW, MediaFamilyType.MFT_DRARENEX, ProfileType.PFL_NONE),
                   HTTP_TRANSFER_MODE.SERVER_PUSH,
                   true, remAddr, nCamera, nFPS, strUserName, strPassword)
        {
            m_mediaType = type;
            
            if (m_mediaType == MediaType.ULAW)
            {
                m_isAudioSrc = true;
            }
            else
            {
                m_isVideoSrc = true;
            }

            ResPath res = new ResPath(strName);
            // Built from only the first two hops of the source name.
            m_strEventSrc = "/" + res[0] + "/" + res[1] + "/video/source/0";
            //set this for SrpManager so that when it gets a create on media it will
            //find a source media
            Description.AddFormatParameter("CreateOnMedia",true);
        }

        /// <summary>
        /// Restart video or audio.
        /// </summary>
        /// <param name="type">MPEG4 for video, ULAW for audio</param>
        public void RestartStreaming(MediaType type) 
        {
            // A switch to ULAW only sets the audio flag and leaves m_mediaType unchanged, so a
            // video source that gains audio keeps requesting the video CGI path.
            if (type != m_mediaType)
            {
                if (type == MediaType.MPEG4)
                {
                    m_isVideoSrc = true;
                    m_mediaType = type;
                }
                if (type == MediaType.ULAW)
                {
                    m_isAudioSrc = true;
                }
            }

            // Only a video restart rebuilds the HTTP client and resends the request; an audio
            // restart just enables audio handling.
            if (type == MediaType.MPEG4)
            {
                CreateHTTPClient();
                InitCodec();
            }
        }

        protected override void StartStreaming()
        {
            try
            {
                m_startTime = DateTime.UtcNow;
            }
            finally
            {
                // The stream request is sent only after the base class has started streaming.
                base.StartStreaming();
                InitCodec();
            }
        }

        protected override void RequestImage()
        {
            //blank for now
        }

        protected override void ProcessImageData(MessageTransport msgTrans, TransportEvent transEv, WebMessage httpMsg)
        {
            // Parts without a content type are skipped entirely.
            if (httpMsg.ContentType == null)
            {
                return;
            }

            byte[] data = httpMsg.Content.GetBuffer();
            PacketType packetType = PacketType.PKT_DEFAULT;
            MediaDescription format = null;

            // check for header vs data
            if (m_isVideoSrc)
            {
                packetType = PacketType.PKT_WHOLEFRAME;
                Description.MinorType = MediaMinorType.MMT_VIDEO_MPEG4;
                // format is the source's own Description, so the minor type and the config
                // parameter are set on the shared description.
                format = Description;

                packetType |= PacketType.PKT_STARTOFFRAME | PacketType.PKT_ENDOFFRAME | PacketType.MPEG4I;
                bool bIsBM4 = false;
                // A part counts as video only if some header name contains the marker;
                // Content-Description then marks it as I, P, user info or header.
                foreach (HeaderField hf in httpMsg.HeaderList)
                {
                    if (hf.Name.Contains("IP-CAM-MPEG4"))
                    {
                        bIsBM4 = true;
                    }
                    if (hf.Name.Contains("Content-Description"))
                    {
                        if (hf.Value.Contains("mpeg4 I frame"))
                        {
                            packetType |= PacketType.PKT_KEYFRAME;
                        }
                        else if (hf.Value.Contains("mpeg4 P frame"))
                        {
                            packetType |= PacketType.PKT_PFRAME;
                        }
                        else if (hf.Value.Contains("mpeg4 user information"))
                        {
                            //messages may be padded with trailing nulls, ignore them
                            return;
                        }
                        else if (hf.Value.Contains("mpeg4 header"))
                        {
                            // The header is stored for the config parameter and is not forwarded
                            // as a packet.
                            m_header = new byte[httpMsg.ContentSize];
                            httpMsg.Content.Read(m_header, 0, (int)httpMsg.ContentSize);
                            return;
                        }
                    }
                }

                // In video mode, any part without the marker header is dropped, whatever its
                // content.
                if (!bIsBM4)
                {
                    return;
                }
                
                if (m_header != null)
                {
                    // The stored header is attached as hex text, so each video packet's
                    // description carries the decoder configuration.
                    format.AddFormatParameter("config", HexEncoding.ToString(m_header));
                }
                else
                {
                    return;
                }

            }

            // format is still null here only when the video flag is off.
            if (m_isAudioSrc && format == null)
            {
                format = new MediaDescription(MediaMajorType.MMT_AUDIO, MediaMinorType.MMT_AUDIO_G711_ULAW, MediaFamilyType.MFT_DRARENEX, ProfileType.PFL_NONE);
            }

            ulong nCurTimestamp = base.Get90KHzTimestamp();
            SrcProfInfo sInfo = new SrcProfInfo(format, nCurTimestamp, 0);
            // The payload is the region of the content buffer given by the transport's content
            // offset and size.
            MediaPacket media = new MediaPacket(sInfo, data, (uint)msgTrans.ContentOffset, (uint)msgTrans.ContentSize, null);
            media.Type = packetType;
            SendMediaToSinks(media);
        }

        private void InitCodec()
        {
            // The URI stays empty only for a value outside the two enum members.
            string uri = string.Empty;
            switch (m_mediaType)
            {
                case MediaType.MPEG4:
                    uri = "/cgi-bin/getstreammpeg4.cgi";
                    break;
                case MediaType.ULAW:
                    uri = "/cgi-bin/getstreamaudio.cgi";
                    break;
            }
            List<WebHeaderField> hList = new List<WebHeaderField>();
            hList.Add(new WebHeaderField(FieldType.FT_PRAGMA, "no-cache"));
            hList.Add(new WebHeaderField(FieldType.FT_CONNECTION, "Keep-Alive"));
            SendURIRequest(uri, hList);
        }
    }
}
