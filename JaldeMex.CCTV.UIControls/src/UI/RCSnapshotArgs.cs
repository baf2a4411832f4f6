/*
 * Event data for a captured snapshot: the image, the capture time exactly as passed in, and the
 * target it came from, with image and target required to be non-null. The device and playback
 * properties are computed on each read by testing the target's runtime type.
 */
using System;
using System.Drawing;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.UI
{
  /// <summary>
  /// Carries snapshot data from the control.
  /// </summary>
  public sealed class RCSnapshotArgs : EventArgs
  {
    private IRCTarget m_target;
    private DateTime m_timestamp;
    private Image m_image;

    public RCSnapshotArgs( Image image, DateTime timestampUtc, IRCTarget target )
    {
      ParamCheck.NotNull( image );
      ParamCheck.NotNull( target );
      m_target = target;
      m_timestamp = timestampUtc;
      m_image = image;
    }
    public IRCTarget Target
    {
      get
      {
        return m_target;
      }
    }
    public bool HasDevice
    {
      get
      {
        return ( m_target as RCDevice ) != null;
      }
    }
    public RCDevice Device
    {
      get
      {
        // Returns null when the target is not an RCDevice, so check HasDevice first.
        return ( m_target as RCDevice );
      }
    }
    public bool HasPlayback
    {
      get
      {
        return ( m_target as IRCPlayback ) != null;
      }
    }
    public IRCPlayback Playback
    {
      get
      {
        return ( m_target as IRCPlayback );
      }
    }
    public Image Snapshot
    {
      get
      {
        return m_image;
      }
    }

    public DateTime TimestampUtc
    {
      get
      {
        return m_timestamp;
      }
    }
  }
}
