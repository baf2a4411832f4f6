using Galvoza.Core.Utilities;
using Galvoza.Core.Media;
using Galvoza.Core.Media.Http;

namespace Galvoza.Lanririx
{
  internal partial class LanririxMediaSrc
  {
    /// <summary>
    /// One server-push source per device, carrying MJPEG or MPEG-4 video and/or u-law audio.
    /// The HTTP port comes from addr; httpPort (hop 4 of the target) is not a connection port.
    /// </summary>
    public LanririxMediaSrc(string strName, NetNode addr, int httpPort, double fps,
                            string strUsername, string strPassword, MediaType type)
      : base(strName, CreateDescription(type), HTTP_TRANSFER_MODE.SERVER_PUSH,
             true, addr, 0, fps, strUsername, strPassword)
    {
      m_mediaType = type;

      if (m_mediaType == MediaType.ULAW)
        m_isAudioSrc = true;
      else
        m_isVideoSrc = true;

      m_nullSink = new NullMediaSink();

      // strName is "/lanririx/<ip>/..."; events are raised on the device's first video source.
      ResPath res = new ResPath(strName);
      m_strEventSrc = "/" + res[0] + "/" + res[1] + "/video/source/0";
    }

    private static MediaDescription CreateDescription(MediaType type)
    {
      switch (type)
      {
        case MediaType.MPEG4:
          return new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_MPEG4, MediaFamilyType.MFT_LANRIRIX, ProfileType.PFL_NONE);
        case MediaType.ULAW:
          return new MediaDescription(MediaMajorType.MMT_AUDIO, MediaMinorType.MMT_AUDIO_G711_ULAW, MediaFamilyType.MFT_LANRIRIX, ProfileType.PFL_NONE);
        default:
          return new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_JPEG, MediaFamilyType.MFT_LANRIRIX, ProfileType.PFL_NONE);
      }
    }
  }
}
