/*
 * Receives a camera's HTTP stream and turns each message into a MediaPacket for the attached
 * sinks, labelled as MJPEG video, MPEG-4 video or G.711 µ-law audio. InitCodec opens the stream by
 * requesting the CGI for the current media type; it is called from StartStreaming and when
 * RestartStreaming is asked for MPEG-4. ProcessImageData checks JPEG start bytes or walks MPEG-4
 * start codes to set packet flags such as init data and keyframe. It falls back to audio when
 * video parsing fails and the source also carries audio. Alarm bits from an x-alarm header or a
 * JPEG byte feed CheckAlarms, which raises router events only on state changes.
 */
using System;
using System.Collections.Generic;

using Galvoza.Core;
using Galvoza.Core.Access;
using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;
using Galvoza.Core.Ptz;
using Galvoza.Core.Media;
using Galvoza.Core.Media.Http;

namespace Galvoza.Lanririx
{ 
  internal partial class LanririxMediaSrc
    : HttpClientLiveMediaSource
  {
    public enum MediaType
    {
      MJPEG = 0,
      MPEG4,
      ULAW,
    };

    /// <summary>
    /// Every value except Invalid equals the byte that follows the 00 00 01 prefix in
    /// GetNextMP4Header.
    /// </summary>
    private enum MP4HeaderType
    {
      VideoObjectStart = 1,
      VideoObjectLayerStart = 0x20,
      VOPStart = 0xB6,
      Invalid = 0x30,
    };

    /// <summary>
    /// Values 0 to 3 come from the top two bits of the byte after a VOP start code. Invalid is
    /// returned only when that byte lies outside the buffer.
    /// </summary>
    private enum MP4CodingType
    {
      IFrame = 0,
      PFrame = 1,
      BFrame = 2,
      Sprite = 3,
      Invalid = 4,
    };


    private MediaType m_mediaType;
    private DateTime m_startTime;
    private bool m_isVideoSrc = false;
    private bool m_isAudioSrc = false;
    private bool m_fGioAlarmSet = false;
    private bool m_fMotionAlarmSet = false;
    private string m_strEventSrc;
    /// <summary>
    /// The access layer attaches this sink on subscribe and detaches it on unsubscribe.
    /// </summary>
    private NullMediaSink m_nullSink;

    public NullMediaSink NullSink { get { return m_nullSink; } }

    /// <summary>
    /// A change to MPEG-4 sets the video flag and the type. Ulaw only sets the audio flag and
    /// leaves the type as it is. MJPEG never changes anything here. Only an MPEG-4 request rebuilds
    /// the HTTP client and resends the stream request, even if the type was already MPEG-4.
    /// </summary>
    public void RestartStreaming(MediaType type)
    {
        if ((type != m_mediaType) && (type != MediaType.MJPEG))
        {
            if (type == MediaType.MPEG4)
            {
                m_isVideoSrc = true;
                m_mediaType = type;
            }
            if (type == MediaType.ULAW)
                m_isAudioSrc = true;

        }

        if (type == MediaType.MPEG4)
        {
            CreateHTTPClient();
            InitCodec();
        }
    }

    #region DataSource Members

    protected override void StartStreaming()
    {
      // The finally block starts the base stream and sends the codec request even if recording the
      // start time throws.
      try
      {
        m_startTime = DateTime.UtcNow;
      }
      finally
      {
        base.StartStreaming();
        InitCodec();
      }
    }

    /// <summary>
    /// Left empty; data arrives on the request that InitCodec sends.
    /// </summary>
    protected override void RequestImage()
    {
    }

    protected override void ProcessImageData(MessageTransport msgTrans, TransportEvent transEv, WebMessage httpMsg)
    {
        if (httpMsg.ContentType == null || httpMsg.Content == null)
            return;

        byte[] data;
        // ContentOffset is where this message's payload starts in the buffer; the packet later
        // uses it together with ContentSize.
        int offset = msgTrans.ContentOffset;

        try
        {
            data = httpMsg.Content.GetBuffer();
        }
        catch
        {
            return;
        }

        PacketType type = PacketType.None;

        MediaDescription mediaDesc = null;
        foreach (HeaderField hf in httpMsg.HeaderList)
        {
            // Each x-alarm header is parsed as an integer, so a non-numeric value throws out of
            // this method.
            if (hf.Name.ToLower() == "x-alarm")
            {
                CheckAlarms(Convert.ToInt32(hf.Value));
            }
        }

        if (m_isVideoSrc)
        {
            switch (m_mediaType)
            {
                case MediaType.MJPEG:
                    // A JPEG starts with 0xFF 0xD8 at the payload offset. Other data is dropped
                    // unless audio is enabled; in that case it falls through and is sent as audio.
                    if (offset < 0 || offset + 1 >= data.Length || data[offset] != 0xFF || data[offset + 1] != 0xD8) // Not JPEG header
                    {
                        if (!m_isAudioSrc)
                            return;
                    }
                    else
                    {
                        // When present, the byte 35 past the JPEG start is read as alarm bits.
                        if (data.Length > offset + 35)
                            CheckAlarms(data[offset + 35]);
                        type = PacketType.MediaPacket | PacketType.MediaTime | PacketType.PKT_KEYFRAME;      // MJPEG packet type
                        mediaDesc = new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_JPEG, MediaFamilyType.MFT_LANRIRIX, ProfileType.PFL_NONE);
                    }

                    break;
                case MediaType.MPEG4:
                    type = PacketType.MediaHeader;

                    MP4HeaderType headerType;

                    // Walks consecutive start codes from the payload offset, and a VOL start marks
                    // the packet as carrying init data. The loop stops at the first VOP or at any
                    // unrecognized data. After a VOL start code at position p, the next start code
                    // must begin at p + 16.
                    do
                    {
                        headerType = GetNextMP4Header(data, offset, out offset);

                        if (headerType == MP4HeaderType.VideoObjectLayerStart)
                            type = type | PacketType.MediaInit;
                    }
                    while ((headerType != MP4HeaderType.VOPStart) && (headerType != MP4HeaderType.Invalid));

                    // Do not send packet if it does not contain initialization data or a valid VOP data start.
                    if (headerType == MP4HeaderType.Invalid)
                    {
                        if (!m_isAudioSrc)
                            return;

                        break;
                    }

                    mediaDesc = new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_MPEG4, MediaFamilyType.MFT_LANRIRIX, ProfileType.PFL_NONE);
                    type = type | PacketType.MediaType | PacketType.MediaTime | PacketType.MediaPacket;

                    // offset now points just past 0xB6. A byte 0x40 gives (0x40 & 0xC0) >> 6 = 1,
                    // a P-frame, while bytes 0x00 to 0x3F give an I-frame and add the keyframe
                    // flag.
                    switch (GetMP4CodingType(data, offset))
                    {
                        case MP4CodingType.IFrame:
                            type = type | PacketType.PKT_KEYFRAME;
                            break;
                        case MP4CodingType.Invalid:
                            return;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        // Reached when video parsing did not describe the payload, or when the source carries only
        // audio.
        if (m_isAudioSrc && mediaDesc == null)
        {
            mediaDesc = new MediaDescription(MediaMajorType.MMT_AUDIO, MediaMinorType.MMT_AUDIO_G711_ULAW, MediaFamilyType.MFT_LANRIRIX, ProfileType.PFL_NONE);
        }

        // Every packet gets the current 90 kHz clock and spans ContentSize bytes from
        // ContentOffset in the buffer.
        ulong timestamp = Get90KHzTimestamp();
        SrcProfInfo srcProf = new SrcProfInfo(mediaDesc, timestamp, 0);
        MediaPacket pkt = new MediaPacket(srcProf, data, (uint)msgTrans.ContentOffset, (uint)msgTrans.ContentSize, null);
        pkt.Type = type;
        SendMediaToSinks(pkt);
    }

    #endregion

    #region Misc private methods

    /// <summary>
    /// Chooses the CGI for the current type. Ulaw uses the MPEG-4 stream path, and every path also
    /// asks for the audio stream.
    /// </summary>
    private void InitCodec()
    {
        string target = string.Empty;

        switch (m_mediaType)
        {
            case MediaType.MJPEG:
                target = "/ipcam/mjpeg.cgi?audiostream=1";
                break;
            case MediaType.MPEG4:
                target = "/ipcam/mpeg4.cgi?audiostream=1";
                break;
            case MediaType.ULAW:
                target = "/ipcam/mpeg4.cgi?audiostream=1";
                break;
        }

        List<WebHeaderField> hList = new List<WebHeaderField>();

        hList.Add(new WebHeaderField(FieldType.FT_CACHE_CONTROL, "no-cache"));
        hList.Add(new WebHeaderField(FieldType.FT_CONNECTION, "Keep-Alive"));

        SendURIRequest(target, hList);
    }

    //L489-492 (ISO/IEC 14496-2:2001(E)), p292/p294
    private MP4HeaderType GetNextMP4Header(byte[] imageData, int startOffset, out int offset)
    {
        offset = startOffset;

        // At least four bytes must remain for the 00 00 01 prefix and the code byte.
        if (offset < 0 || offset + 3 >= imageData.Length)
            return MP4HeaderType.Invalid;

        // Only a start code at exactly this offset is recognized; there is no search forward. The
        // out offset moves past the code: 4 bytes for VO and VOP, and 16 for VOL, which also skips
        // 12 bytes of its header. For example, 00 00 01 B6 at offset 10 returns VOPStart with
        // offset 14.
        if (imageData[offset] == 0 && imageData[offset + 1] == 0 && imageData[offset + 2] == 1)
        {
            offset+=3;
            // VideoObjectStart
            if (imageData[offset] == 0x01)
            {
                offset++;

                return MP4HeaderType.VideoObjectStart;
            }
            // VideoObjectLayerStart
            else if (imageData[offset] == 0x20)
            {
                offset += 13;

                return MP4HeaderType.VideoObjectLayerStart;
            }
            // VOPStart
            else if (imageData[offset] == 0xB6)
            {
                offset++;

                return MP4HeaderType.VOPStart;

            }
            return MP4HeaderType.Invalid;
        }
        return MP4HeaderType.Invalid;
    }

    private MP4CodingType GetMP4CodingType(byte[] imageData, int offset)
    {
        if (offset < 0 || offset >= imageData.Length)
            return MP4CodingType.Invalid;

        return (MP4CodingType)((imageData[offset] & 0xC0) >> 6);
    }

    /// <summary>
    /// Bit 0x04 clear means the GIO input is alarming, and bit 0x08 set means motion. At most one
    /// event is sent per call. A motion change takes priority; a GIO change is considered only when
    /// motion is unchanged and the value is nonzero. For example, 0x08 after no motion sends
    /// devmotiondetect and leaves the GIO state as it was, and 0x03 after no alarm sends
    /// devalarmtrue.
    /// </summary>
    private void CheckAlarms(int alarmValue)
    {
        string EvtName = "";
        // Gio
        bool fIsAlarming = (alarmValue & 0x04) == 0;

        // Motion
        bool fIsMotion = (alarmValue & 0x08) != 0;

        // Check, set and send change in motionEvent
        if (fIsMotion != m_fMotionAlarmSet)
        {
            m_fMotionAlarmSet = fIsMotion;
            if (m_fMotionAlarmSet)
                EvtName = "devmotiondetect";
            else
                EvtName = "devmotionstopped";

            AccRouter.GetInstance().SendEvent(EvtName, m_strEventSrc, this);

        }
        // Check, set and send change in alarmingEvent
        else if (fIsAlarming != m_fGioAlarmSet && alarmValue != 0)
        {
            m_fGioAlarmSet = fIsAlarming;
            if (m_fGioAlarmSet)
                EvtName = "devalarmtrue";
            else
                EvtName = "devalarmfalse";

            AccRouter.GetInstance().SendEvent(EvtName, m_strEventSrc, this);

        }

    }
    #endregion
}
}
