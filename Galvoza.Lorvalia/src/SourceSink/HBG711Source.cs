using System;
using System.IO;
using System.Runtime.CompilerServices;

using Galvoza.Core.DataConn;
using Galvoza.Core.Logging;
using Galvoza.Core.Media;
using Galvoza.Core.Media.RTP;
using Galvoza.Core.Utilities;

namespace Galvoza.Lorvalia.SourceSink
{
  /// <summary>
  /// G711 audio source: parses each received buffer as an RTP packet, drops anything that is not
  /// payload type 0 with header version 0 or 2, and forwards the rest to sinks.
  /// </summary>
  internal class HBG711Source : HBAudioSource
  {
    // Containing class for implementing a G711 mediasource driven by LORVALIA data connections

    #region Member Data
    private const int PAYLOAD_TYPE = 0;
    private const int HEADER_VER2 = 2;
    private const int HEADER_VER0 = 0;

    /// <summary>
    /// Zero means no timestamp has been seen yet, so a stream whose first timestamp is really zero
    /// will use its second packet as the reference instead.
    /// </summary>
    private uint m_nLastTime; 
    private bool m_fSwapTimestamp = false;
    private bool m_fInitialTime = true;
    #endregion

    #region Constructors
    public HBG711Source(string name) : this(name, null, null, 0, PROT_UDP, null, null)
    {
    }

    public HBG711Source(string name, CSScheduler sched, NetNode devAddr, int endpoint, string protocol, string username, string password) : 
      base (name, new MediaDescription(MediaMajorType.MMT_AUDIO, MediaMinorType.MMT_AUDIO_G711_ULAW, MediaFamilyType.MFT_LORVALIA, ProfileType.PFL_NONE),
      sched, devAddr, endpoint, protocol, username, password)
    {
    }
    #endregion

    #region Abstract Class implementations

    /// <summary>
    /// Runs on the receive path for every buffer; any parse failure is logged and the packet
    /// dropped, so one bad packet never stops the stream.
    /// </summary>
    protected override void ProcessData(byte[] buffer, int count, DateTime utcTimestamp)
    {
      // Wraps only the first count bytes, so trailing bytes left in a reused buffer are never
      // parsed.
      MemoryStream s = new MemoryStream(buffer, 0, count);

      try
      {
        RTPDataHeader pktHdr = new RTPDataHeader(s);

        // We don't care about SSRC for Lorvalia streams, so unify
        pktHdr.SSRC = 0;

        // We're only interested in G711 payloads here  
        if ((pktHdr.PayLoadType != PAYLOAD_TYPE) || ((pktHdr.Version != HEADER_VER0) && (pktHdr.Version != HEADER_VER2)))
          return;

        // It appears that there are some devices out there that put the timestamp in big-endian format.
        // We use some heuristics to check for it and correct if required.
        if (m_fInitialTime)
        {
          // Start of stream so can't tell this time round. Store the timestamp for checking on the next packet
          if (m_nLastTime == 0)
          {
            // The first packet is only recorded, never forwarded, because the byte-order check
            // needs two timestamps.
            m_nLastTime = pktHdr.TimeStamp;
            return;
          }

          // Both values are uint, so the subtraction wraps before widening; a timestamp lower than
          // the stored one gives a large positive delta and also sets the swap flag.
          long timeDelta = pktHdr.TimeStamp - m_nLastTime;

          // Seems to be the most significant 16 bits of the timestamp have changed. The G711 clock doesn't tick that fast so must be swapped
          if (timeDelta > 8000)
            m_fSwapTimestamp = true;

          // Only need to do this the first time around as we never go back to little-endian.
          m_fInitialTime = false;
        }

        // Once set, the swap applies to every later packet of this source; the flag is never
        // cleared.
        if (m_fSwapTimestamp)
        {
          byte[] buff = BitConverter.GetBytes(pktHdr.TimeStamp);
          Array.Reverse(buff, 0, 4);
          uint ptr = pktHdr.TimeStamp;

          // Fantastic C# voodoo. 32 and 16 bit numbers and the conversion between them don't seem to mix, so use a combination of unsigned 16 bit
          // numbers and a 32 bit shift
          ushort ms = BitConverter.ToUInt16(buff, 2);
          ushort ls = BitConverter.ToUInt16(buff, 0);
          // Rebuilds the value from the reversed bytes, e.g. 0x12345678 becomes 0x78563412.
          ptr = ms;
          ptr <<= 16;
          ptr |= ls;
          pktHdr.TimeStamp = ptr;
        }

        long nDuration = 0;

        // Packets rejected by the sequence and timing check have already triggered a resync, so
        // they are simply dropped here.
        if (! CheckPacketAndState(pktHdr, out nDuration))
          return;

        // The profile carries the running stream time built up by CheckPacketAndState, not the raw
        // RTP timestamp.
        SrcProfInfo profile = new SrcProfInfo(Description, (ulong)m_curTimestamp, pktHdr.SequenceNumber, 0);
        MediaPacket pkt = new MediaPacket(profile, buffer, (uint)pktHdr.MessageLength, (uint)count);

        pkt.Type = PacketType.Data;

        if (! pkt.MediaParameters.Contains("mediastarttime"))
            pkt.MediaParameters.Add("mediastarttime", DateTime.UtcNow);

        SendMediaToSinks(pkt);
      }
      catch (Exception e)
      {
        LOG.ERROR("G711 parse error", e);
      }
    }
    #endregion
  }
}
