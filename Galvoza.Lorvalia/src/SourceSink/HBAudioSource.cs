/*
 * Abstract base for audio RTP sources. The full constructor passes the device, scheduler and
 * credentials on to HBRtpSourceBase and rejects any non-null description whose major type isn't
 * audio.
 */
using System;

using Galvoza.Core.Utilities;
using Galvoza.Core.Media;
using Galvoza.Core.DataConn;

using Galvoza.Lorvalia.Messaging;

namespace Galvoza.Lorvalia.SourceSink
{
  /// <summary>
  /// Base class for Lorvalia audio sources (G711 for now).
  /// </summary>
  internal abstract class HBAudioSource : HBRtpSourceBase
  {
    #region Constructors
    protected HBAudioSource(string name, MediaDescription desc) : 
      this(name, desc, null, null, 0, PROT_UDP, null, null)
    {
    }

    protected HBAudioSource(string name, MediaDescription desc, CSScheduler sched, NetNode devAddr, int endpoint,
      string protocol, string username, string password) : base(name, desc, sched, devAddr, endpoint, protocol, username, password)
    {
      if (desc != null && (desc.MajorType != MediaMajorType.MMT_AUDIO))
        throw new ArgumentException("Must supply an audio description");

      // No control interface is installed for audio, unlike video sources, which set up PTZ and
      // keyframe control.
      SetControlInterface(null);
    }
    #endregion
  }
}
