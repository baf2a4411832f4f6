using System;
using System.IO;

using Galvoza.Core.Logging;
using Galvoza.Core.Media;
using Galvoza.Core.Media.RTP;
using Galvoza.Core.Utilities;

namespace Galvoza.Lorvalia.SourceSink
{
  /// <summary>
  /// MPEG-4 video source: every RTP packet of the stream (dynamic payload type, the marker bit
  /// ends a picture) goes to the sinks as it is, the payload after the RTP header.
  /// </summary>
  internal class HBMpeg4Source : HBVideoSource
  {
    #region Member Data
    private const int HEADER_VER = 2;
    private const int FIRST_DYNAMIC_PAYLOAD_TYPE = 96;
    private const byte VOS_START_CODE = 0xB0;
    private const byte VOP_START_CODE = 0xB6;
    private const byte VOL_START_CODE_FIRST = 0x20;
    private const byte VOL_START_CODE_LAST = 0x2F;
    #endregion

    #region Constructors
    public HBMpeg4Source(string name) : this(name, null, null, 0, PROT_UDP, null, null)
    {
    }

    public HBMpeg4Source(string name, CSScheduler sched, NetNode devAddr, int endpoint, string protocol, string username, string password) :
      base (name, new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_MPEG4, MediaFamilyType.MFT_LORVALIA, ProfileType.PFL_NONE),
      sched, devAddr, endpoint, protocol, username, password)
    {
    }
    #endregion

    #region Abstract Class implementations

    protected override void ProcessData(byte[] buffer, int count, DateTime utcTimestamp)
    {
      MemoryStream s = new MemoryStream(buffer, 0, count);

      try
      {
        RTPDataHeader pktHdr = new RTPDataHeader(s);

        // We don't care about SSRC for Lorvalia streams, so unify
        pktHdr.SSRC = 0;

        if ((pktHdr.Version != HEADER_VER) || (pktHdr.PayLoadType < FIRST_DYNAMIC_PAYLOAD_TYPE))
          return;

        // This is the first packet
        if (m_fInitial)
        {
          m_prevSeqNum = pktHdr.SequenceNumber;
          m_fInitial = false;
        }

        long nDuration = 0;

        if (! CheckPacketAndState(pktHdr, out nDuration))
          return;

        SrcProfInfo profile = new SrcProfInfo(Description, (ulong)m_curTimestamp, pktHdr.SequenceNumber, 0);
        MediaPacket pkt = new MediaPacket(profile, buffer, (uint)pktHdr.MessageLength, (uint)count);

        pkt.Type = PacketType.PKT_DEFAULT;
        if (IsKeyFrame(buffer, pktHdr.MessageLength, count))
          pkt.Type |= PacketType.PKT_KEYFRAME;
        if (pktHdr.IsEndOfFrame)
          pkt.Type |= PacketType.PKT_ENDOFFRAME;

        if (! pkt.MediaParameters.Contains("mediastarttime"))
            pkt.MediaParameters.Add("mediastarttime", DateTime.UtcNow);

        SendMediaToSinks(pkt);
      }
      catch (Exception e)
      {
        LOG.ERROR("MPEG4 parse error", e);
      }
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// A packet starts a picture that decodes on its own when it holds a VOS or VOL header or an
    /// I-VOP (coding type 0, the top two bits after the VOP start code).
    /// </summary>
    private static bool IsKeyFrame(byte[] buffer, int offset, int count)
    {
      for (int i = offset; i + 4 < count; i++)
      {
        if (buffer[i] != 0 || buffer[i + 1] != 0 || buffer[i + 2] != 1)
          continue;

        byte code = buffer[i + 3];
        if (code == VOS_START_CODE || (code >= VOL_START_CODE_FIRST && code <= VOL_START_CODE_LAST))
          return true;
        if (code == VOP_START_CODE)
          return (buffer[i + 4] >> 6) == 0;
      }
      return false;
    }
    #endregion
  }
}
