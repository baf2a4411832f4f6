/*
 * Abstract base for video RTP sources. It checks that any supplied description is video and, when
 * a device address is given, builds a LorvaliaPtzSrcCtrl wired to OnKeyFrameReq and installs it as
 * the control interface. Dispose releases that control before the base class tears down the
 * connections and session.
 */
using System;
using System.Runtime.CompilerServices;

using Galvoza.Lorvalia.Messaging;

using Galvoza.Core.Utilities;
using Galvoza.Core.Media;
using Galvoza.Core.Access;
using Galvoza.Core.Logging;

namespace Galvoza.Lorvalia.SourceSink
{
  /// <summary>
  /// MediaSource class that reads streamed mpeg/stream of data from a device and delivers to a mediasink
  /// </summary>
  internal abstract class HBVideoSource : HBRtpSourceBase
  {
    #region Members
    private LorvaliaPtzSrcCtrl m_ptzSourceControl;
    #endregion

    #region Constructors
    protected HBVideoSource(string name, MediaDescription desc) : 
      this(name, desc, null, null, 0, PROT_UDP, null, null)
    {      
    }

    protected HBVideoSource(string name, MediaDescription desc, CSScheduler sched, NetNode devAddr, int endpoint,
      string protocol, string username, string password) : base(name, desc, sched, devAddr, endpoint, protocol, username, password)
    {    
      // No descriptions for encapsulating classes	
      if (desc != null && (desc.MajorType != MediaMajorType.MMT_VIDEO))
        throw new ArgumentException("Must supply a video description");

      // Create a key-frame request callback if we are using this class standalone
      KeyframeRequestHandler keyframeHandler = null;

      // Without a device address, no PTZ control or keyframe handler is created, and no control
      // interface is set here.
      if (DevAddr != null)
      {
        keyframeHandler = new KeyframeRequestHandler(this.OnKeyFrameReq);
        m_ptzSourceControl = new LorvaliaPtzSrcCtrl(keyframeHandler, sched, devAddr, username, password);
        SetControlInterface(m_ptzSourceControl);
      }
    }
    #endregion

    #region Overrides

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (m_ptzSourceControl != null)
        {
          try
          {
            // The finally clears the field even if Dispose throws, and base.Dispose still runs
            // afterwards.
            m_ptzSourceControl.Dispose();
          }
          finally
          {
            m_ptzSourceControl = null;
          }
        }
      }

      base.Dispose(disposing);
    }
    #endregion

    #region Callbacks
    /// <summary>
    /// Builds a fast-update request but sends it only while receiving, with a non-zero session and
    /// a device address; otherwise the keyframe request is dropped without notice. As in
    /// StopRCPSession, SendMessage gets false and no reply is read.
    /// </summary>
    private void OnKeyFrameReq()
    {
      LorvaliaMessFastUpdateReq updReq = new LorvaliaMessFastUpdateReq();

      if (IsStarted && SessionID != 0 && DevAddr != null)
      {
        updReq.DestinationEndPoint = DevAddr;
        updReq.SessionID = SessionID;
        updReq.Write = true;
        ControlConnection.SendMessage(updReq, false);
      }
    }
    #endregion
  }
}
