/*
 * Base for RTP sources fed by a Lorvalia device, owning the media receiver, a TCP control
 * connection, a keepalive and a reconnect schedule. SetConnection must supply an unstarted
 * receiver before StartStreaming. StartStreaming calls StartStream, which opens a fresh control
 * connection, ends any old session, sends a connect request, stores the returned session ID and
 * starts keepalives; receiving then begins with ProcessData as the handler. Subclasses parse
 * packets in ProcessData and call CheckPacketAndState to track sequence numbers and a running
 * timestamp. A lost control connection retries StartStream every ten seconds until it succeeds.
 */
using System;
using System.Net;

using Galvoza.Core;
using Galvoza.Core.Utilities;
using Galvoza.Lorvalia.Messaging;
using Galvoza.Core.Media.RTP;
using Galvoza.Core.Media;
using Galvoza.Core.Logging;
using Galvoza.Core.DataConn;
using Galvoza.Core.Messaging;
using Galvoza.Core.Access;

namespace Galvoza.Lorvalia.SourceSink
{
  /// <summary>
  /// Base class for all lorvalia RTP-based source types
  /// </summary>
  internal abstract class HBRtpSourceBase : BaseMedSrc
  {
    #region Member Data
    /// <summary>
    /// Event tags handed to every control connection that CreateNewConnection builds.
    /// </summary>
    protected readonly RCP_MESS_TAG[] SOURCE_EVENTS = new RCP_MESS_TAG[] {RCP_MESS_TAG.TIMEOUT_WARNING};
    /// <summary>
    /// Delay before the first reconnect attempt after the control connection drops, and between
    /// failed attempts.
    /// </summary>
    protected readonly int CONTROL_RECONNECT_TIME_MS = 10000;
    /// <summary>
    /// Socket receive timeout applied to each new control TCP connection.
    /// </summary>
    protected readonly int DEFAULT_RX_TIMEOUT = 10000;
    /// <summary>
    /// Timeout for the TimedLock on SyncRoot taken by the connection-lost and reconnect callbacks.
    /// </summary>
    protected readonly int MEDIA_CONN_TIMEOUT = 10000;

    /// <summary>
    /// Media receiver; SetConnection sets it once, StartStreaming starts it, and Dispose closes it
    /// and sets it to null.
    /// </summary>
    private BaseConn m_conn;
    private LorvaliaMessageInfo m_msgInfo;
    private LorvaliaTcpConnection m_ctrlConn;
    private CSScheduler m_sched;
    private LorvaliaConnectionKeepalive m_hbKeepalive;
    private NetNode m_devAddr;
    private string m_protocol = PROT_UDP;
    /// <summary>
    /// Zero means no device session. It gates StopRCPSession, StartConnectionKeepalive and
    /// rescheduling in OnControlConnectionLost.
    /// </summary>
    private uint m_sessionID;
    private int m_endpoint;
    /// <summary>
    /// Non-null while a reconnect callback is pending, so Dispose can cancel it.
    /// </summary>
    private CSScheduleArgs m_schedArgs;

    /// <summary>
    /// Starts true and is set again on packet loss; while true, a sequence gap adds no duration to
    /// m_curTimestamp.
    /// </summary>
    protected bool m_startOfSequence = true;
    protected bool m_fInitial = true;

    protected long m_prevTimestamp;
    protected ushort m_prevSeqNum;
    protected long m_prevSyncSrc;
    protected long m_lastPacketTime;
    /// <summary>
    /// Accumulated stream time in RTP clock units, built from timestamp differences and used by
    /// subclasses as the packet time.
    /// </summary>
    protected long m_curTimestamp;

    protected string m_username;
    protected string m_password;
    #endregion

    #region Constructors
    protected HBRtpSourceBase(string name, MediaDescription desc, CSScheduler sched, NetNode devAddr, int endpoint,
      string protocol, string username, string password) : base(name, desc)
    {
      m_msgInfo = new LorvaliaMessageInfo(name);
      m_devAddr = devAddr;
      m_protocol = protocol;
      m_username = username;
      m_password = password;
      m_sched = sched;
      m_endpoint = endpoint + 1; // Add 1 to convert endpoint to range starting at 1
    }

    public HBRtpSourceBase(string name, MediaDescription desc) : 
      this(name, desc, null, null, 0, PROT_UDP, null, null)
    {
    }
    #endregion

    #region Public Interface

    // Constant for protocol parameter
    public const string PROT_TCP = "tcp";        
    public const string PROT_UDP = "udp";        
    public const string PROT_FILE = "file";      

    // Constants for video streams

    public const string CODEC_MPEG4 = "mpeg4";
    public const string CODEC_MPEG2 = "mpeg2";
    public const string CODEC_H263 = "h263";

    protected uint SessionID
    {
      get {return m_sessionID;}
    }

    protected NetNode DevAddr
    {
      get {return m_devAddr;}
    }

    protected bool RxStarted
    {
      // Same test as IsStarted: a receiver exists and is receiving.
      get {return m_conn != null && m_conn.IsReceiving;}
    }

    protected override bool IsStarted
    {
      get {return m_conn != null && m_conn.IsReceiving;}
    }

    protected LorvaliaTcpConnection ControlConnection {get {return m_ctrlConn;}}

    protected override void StartStreaming()
    {
      // Checking IsStarted before the null check means a second call fails with the "already
      // started" message.
      if (IsStarted)
        throw new InvalidOperationException("Receiver has already been started");

      if (m_conn == null)
        throw new InvalidOperationException("Cannot start without a receiver");

      // The device session must exist before receiving, because the TPKT setup below needs
      // SessionID.
      StartStream();

      // A TPKT receiver needs the session ID and the media kind; a major type other than video or
      // audio leaves Media unset.
      if (m_conn is HbTpktConn)
      {
        HbTpktConn conn = m_conn as HbTpktConn;

        conn.SessionID = SessionID;

        switch (this.Description.MajorType)
        {
          case MediaMajorType.MMT_VIDEO:
            conn.Media = LorvaliaMediaType.Video;
            break;

          case MediaMajorType.MMT_AUDIO:
            conn.Media = LorvaliaMediaType.Audio;
            break;
        }
      }

      // From here on, each received buffer goes to the subclass's ProcessData.
      m_conn.StartReceive(new RxDataHandler(ProcessData));
      base.StartStreaming();
    }

    /// <summary>
    /// Set the connection this source receives its media on
    /// </summary>
    public void SetConnection(BaseConn conn)
    {
      // The receiver can be set only once, and only while it is not yet receiving; the lock guards
      // against two threads setting it together.
      if (conn == null)
        throw new ArgumentNullException();

      lock (SyncRoot)
      {
        if (m_conn != null)
          throw new InvalidOperationException("Receiver has already been specified for this source");

        if (conn.IsReceiving)
          throw new ArgumentException("Receiver has already been started");

        m_conn = conn;
      }
    }
    #endregion

    #region Abstract Methods
    protected abstract void ProcessData(byte[] buffer, int count, DateTime utcTimestamp);
    #endregion

    #region Protected Methods

    /// <summary>
    /// Returns false when the packet should be dropped: a new SSRC or a backward sequence number,
    /// either of which resyncs sinks first. Otherwise it advances m_curTimestamp by the packet's
    /// duration and returns true, with nDuration holding that amount.
    /// </summary>
    protected bool CheckPacketAndState(RTPDataHeader hdr, out long nDuration)
    {
      nDuration = 0;

      // Check whether we have a new SSRC i.e. a new stream
      if (m_prevSyncSrc != hdr.SSRC)
      {
          // The first packet of a stream with a non-zero SSRC lands here and is dropped after the
          // resync.
          LOG.WARN_SDK("New synchronisation source detected on source {0} old {1} new {2}", SourceName, m_prevSyncSrc, hdr.SSRC);
        PerformResync(hdr.TimeStamp, hdr.SequenceNumber);
        m_prevSyncSrc  = hdr.SSRC;
        return false;
      }
        
      // Check sequence number
      int nDiff = hdr.SequenceNumber - m_prevSeqNum;
        
      // Both values are ushorts, so nDiff is between -65535 and 65535. For example, prev 65535 and
      // current 0 gives -65535, which becomes 1 (a normal wrap). A smaller negative value, such as
      // prev 10 and current 9, resyncs and drops the packet. A difference of 0 (a duplicate) is
      // accepted.
      if (nDiff < 0)
      {
        if (nDiff == -65535)
          nDiff += 65536;
        else
        {
          LOG.WARN_SDK("Out of sequence packet detected. on source {0} Prev = {1}, Curr = {2}", SourceName, m_prevSeqNum, hdr.SequenceNumber);
          PerformResync(hdr.TimeStamp, hdr.SequenceNumber);
          return false;
        }
      }
        
      // For example, prev 100 and current 104 gives 4, logged as 3 lost packets. If
      // m_startOfSequence is false, the timestamp jump is kept as the duration. If it is true, the
      // resync rebases m_prevTimestamp, so the duration computed below is 0.
      if (nDiff > 1)
      {
        if (! m_startOfSequence)
          nDuration = hdr.TimeStamp - m_prevTimestamp;

        --nDiff;
        LOG.WARN_SDK("Lost " + nDiff + " RTP packets on source {0} Seq {1} Prev Seq {2}!", SourceName, hdr.SequenceNumber, m_prevSeqNum);
        m_startOfSequence = true;
        PerformResync(hdr.TimeStamp, hdr.SequenceNumber);
      }
        
      // We've got a valid packet, so calculate next timestamp
      if (nDuration == 0)
        nDuration = hdr.TimeStamp - m_prevTimestamp;

      // Sequence and timestamp state is updated only for accepted packets.
      m_prevSeqNum = hdr.SequenceNumber;
      m_curTimestamp += nDuration;
        
      // A backward raw timestamp makes the duration just added a large negative number, so
      // 0xFFFFFFFF is added to lift the accumulated time back past it.
      if (hdr.TimeStamp < m_prevTimestamp)
      {
        LOG.WARN_SDK("RTP clock has wrapped or stream time has restarted on source {0}! Packet time {1} Previous Time {2}", SourceName, hdr.TimeStamp, m_prevTimestamp);
        m_curTimestamp += 0xFFFFFFFF;
      }

      m_prevTimestamp = hdr.TimeStamp;
      // Wall-clock time of the last accepted packet.
      m_lastPacketTime = (long)Galvoza.Core.Media.MediaTime.GetTimestamp(); 
      return true;
    }

    /// <summary>
    /// Tells sinks to resync, then rebases the previous timestamp and sequence number on this
    /// packet, so the next difference is measured from here.
    /// </summary>
    protected void PerformResync(long timestamp, ushort nSequenceNbr)
    {
      ControlSinks(MediaSnkCtrl.RESYNC, null);
      m_prevTimestamp = timestamp;
      m_prevSeqNum = nSequenceNbr;
    }
    #endregion

    #region Overrides
    /// <summary>
    /// Tear-down order: cancel any pending reconnect, close the receiver, stop keepalives, tell the
    /// device to end the session, then dispose the control connection. base.Dispose and the final
    /// log always run because of the outer finally.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      LOG.INFO_SDK("Closing down and disposing of source {0} session ID {1}", SourceName, m_sessionID);

      try
      {
        if (disposing)
        {
          if (m_schedArgs != null)
          {
            // Clearing m_sched also stops a reconnect callback that is already running from
            // rescheduling itself.
            m_sched.Cancel(m_schedArgs);
            m_sched = null;
            m_schedArgs = null;
          }

          // Close down receiver first
          try
          {
            LOG.INFO_SDK("Closing media connection for source {0}", SourceName);
            if (m_conn != null)
              m_conn.Close();
          }
          finally
          {
            // The finally clears the receiver even if Close throws, so the remaining steps still
            // run.
            m_conn = null;
          }

          // Close the keepalive
          if (m_hbKeepalive != null)
          {
            try
            {
              LOG.INFO_SDK("Stopping keepalives for source {0}", SourceName);
              m_hbKeepalive.Dispose();
            }
            finally
            {
              m_hbKeepalive = null;
            }
          }

          try
          {
            // This must run before the control connection is disposed and the session ID is
            // cleared, because StopRCPSession needs both. Its errors are ignored so the shutdown
            // can finish.
            StopRCPSession();
          }
          catch
          {
          }

          // Now close the control connection
          if (m_ctrlConn != null)
          {
            try
            {
              LOG.INFO_SDK("Closing control connection to source {0}", SourceName);
              m_ctrlConn.Dispose();
            }
            finally
            {
              m_ctrlConn = null;
            }
          }

          // Lastly, get rid of these directives after the source is fully closed.
          m_devAddr = null;
          // With the session ID at zero, a late OnControlConnectionLost no longer schedules a
          // reconnect.
          m_sessionID = 0;
        }
      }
      finally
      {
        base.Dispose (disposing);
        LOG.INFO_SDK("Finished disposing of source {0}", SourceName);
      }
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Sends a disconnect for the current session only when an address, a control connection and a
    /// non-zero session ID all exist. Send failures are logged, not thrown. No reply is read,
    /// unlike the connect request in StartStream, which passes true and then reads MessageResponse.
    /// </summary>
    private void StopRCPSession()
    {
      if (m_devAddr != null && m_ctrlConn != null && m_sessionID != 0)
      {
        LOG.INFO_SDK("Telling device {0} source {1} to terminate session {2}", m_devAddr, SourceName, m_sessionID);

        LorvaliaMessDisconnectPrimReq renewReq = new LorvaliaMessDisconnectPrimReq();

        // Send stop command
        renewReq.SessionID = SessionID;
        renewReq.DestinationEndPoint = m_devAddr;
        renewReq.Write = true;

        try
        {
          m_ctrlConn.SendMessage(renewReq, false);
        }
        catch (Exception e)
        {
          LOG.WARN_SDK("Failed to stop rcp+ session for {0} {1}", SourceName, e);
        }
      }
    }

    /// <summary>
    /// Throws when there is no control connection or the session ID is zero, after disposing any
    /// existing keepalive. StartStream passes the exception on to its caller.
    /// </summary>
    private void StartConnectionKeepalive()
    {
      if (m_ctrlConn != null && m_sessionID != 0)
      {
        LOG.INFO_SDK("Creating keepalive session for source {0} with session ID {1}", SourceName, m_sessionID);
        m_hbKeepalive = new LorvaliaConnectionKeepalive(m_ctrlConn, m_sched, m_devAddr, m_sessionID);
        m_hbKeepalive.Start();
      }
      else
      {
        if (m_hbKeepalive != null)
        {
          m_hbKeepalive.Dispose();
          m_hbKeepalive = null;
        }
      
        throw new ArgumentException("Cannot start connection keepalive without valid connection and session ID " + SourceName);
      }
    }

    /// <summary>
    /// The old control connection is disposed before the new one is built. Each new connection gets
    /// the stored credentials, the event tags, the receive timeout and its own ConnectionLost
    /// subscription.
    /// </summary>
    private void CreateNewConnection()
    {
      LOG.INFO_SDK("Creating new connection for source {0} with session ID {1}", SourceName, m_sessionID);

      if (m_ctrlConn != null)
      {
        try
        {
          m_ctrlConn.Dispose();
        }
        finally
        {
          m_ctrlConn = null;
        }
      }

      m_ctrlConn = new LorvaliaTcpConnection(m_devAddr, null, m_msgInfo, SOURCE_EVENTS, m_username, m_password);
      m_ctrlConn.TCPConnection.SocketReceiveTimeout = DEFAULT_RX_TIMEOUT;
      m_ctrlConn.ConnectionLost += new EventHandler(OnControlConnectionLost);
    }

    /// <summary>
    /// Ignored once the source is disposed or has no session. Otherwise it reports devcommslost to
    /// the router, stops keepalives and schedules OnControlReconnect. m_sessionID is kept so that
    /// the next StartStream can end the old session over the new connection.
    /// </summary>
    private void OnControlConnectionLost(object sender, EventArgs e)
    {
      LOG.INFO_SDK("Source {0} with session ID {1} has lost its control connection!", SourceName, m_sessionID);

      using (TimedLock.Lock(SyncRoot, MEDIA_CONN_TIMEOUT, true))
      {
        if (! IsDisposed && m_sessionID != 0)
        {
          LOG.INFO_SDK("Source {0} with session ID {1} has lost its control connection! Retry in {2} ms", SourceName, m_sessionID,
            CONTROL_RECONNECT_TIME_MS);

          // Send event to router
          try
          {
            // A router failure is logged so that it cannot stop the reconnect from being
            // scheduled.
            AccRouter.GetInstance().SendEvent("devcommslost", SourceName, this);
          }
          catch (Exception x)
          {
            LOG.ERROR("Unable to send comms lost event", x);
          }

          // Close keepalive now
          if (m_hbKeepalive != null)
          {
            try
            {
              m_hbKeepalive.Dispose();
            }
            finally
            {
              m_hbKeepalive = null;
            }
          }
        
          // Schedule calback to reconnect
          m_schedArgs = m_sched.Schedule(DateTime.UtcNow.AddMilliseconds(CONTROL_RECONNECT_TIME_MS), 
            new CSScheduleCallback(OnControlReconnect), this);
        }
      }

      LOG.INFO_SDK("OnControlConnectionLost complete for source {0} with session ID {1}", SourceName, m_sessionID);
    }

    /// <summary>
    /// Retries the device session under the same timed lock. Sinks are resynced first, with errors
    /// ignored, and then StartStream runs. Success clears m_schedArgs and reports devcommsrestored.
    /// Any failure schedules another attempt in CONTROL_RECONNECT_TIME_MS, unless the source is
    /// disposing or the scheduler has been cleared.
    /// </summary>
    private void OnControlReconnect(CSScheduleArgs schedArgs)
    {
      LOG.INFO_SDK("Attempting to re-connect control connection for source {0} with session ID {1}!", SourceName, m_sessionID);

      using (TimedLock.Lock(SyncRoot, MEDIA_CONN_TIMEOUT, true))
      {
        if (IsDisposed || IsDisposing)
          return;

        bool restored = false;
        // Try to re-start the control connection
        try
        {
          try
          {
            ControlSinks(MediaSnkCtrl.RESYNC, null);
          }
          catch
          {
          }

          // Only the control side and the session are rebuilt; the media receiver keeps running.
          StartStream();

          m_schedArgs = null;
          restored = true;
        }
        catch
        {
          // Reschedule the workload
          if (m_sched != null && ! IsDisposed && ! IsDisposing)
            m_schedArgs = m_sched.Schedule(DateTime.UtcNow.AddMilliseconds(CONTROL_RECONNECT_TIME_MS), 
              new CSScheduleCallback(OnControlReconnect), this);
        }

        if (restored)
        try
        {
          // The restored event is sent only when the reconnect attempt succeeded.
          AccRouter.GetInstance().SendEvent("devcommsrestored", SourceName, this);
        }
        catch (Exception x)
        {
          LOG.ERROR("Unable to send comms restored event", x);
        }
      }
      
      LOG.INFO_SDK("Leaving OnControlReconnect for source {0} with session ID {1}!", SourceName, m_sessionID);
    }

    /// <summary>
    /// Returns early when there is no device address, as for a file source. Otherwise the receiver
    /// must be an IpConn, because its local port is sent to the device as the media destination.
    /// </summary>
    protected void StartStream()
    {
      // This may be a file source - if so we don't need to start the control connection
      if (m_devAddr == null)
          return;

      IpConn targetConn = m_conn as IpConn;

      if (targetConn == null)
        throw new ArgumentException("Cannot start networking without a socket conn");

      // Create a new control connection and pass this to line connections
      CreateNewConnection();
      // On a first start the session ID is 0 and nothing is sent. After a lost connection, this
      // ends the old session on the new connection before requesting a new one.
      StopRCPSession();

      RcpMediaDesc descriptor = new RcpMediaDesc();

      // Set the delivery protocol for the media
      switch (m_protocol)
      {
        case PROT_TCP:
          descriptor.Protocol = RCP_MEP.RTP_TCP;
          break;

        case PROT_UDP:
          descriptor.Protocol = RCP_MEP.RTP_UDP;
          break;
      }

      // The device is told to send media to the port the local receiver is bound to, on any
      // address.
      NetNode socketIP = new NetNode(targetConn.LocalAddr);
      int nPort = socketIP.Port;
               
      descriptor.Method = RCP_METHOD.GET;
      descriptor.ReverseLogin = 0;
      descriptor.Flags = 3;
      // Set the address as IP addr and port the local port this connection object is bound to
      descriptor.MTAPort = (ushort)nPort;
      descriptor.MTAAddress = IPAddress.Any;
      // No TCP control connection PORT or IP (no such thing as RTCP over TCP)
      descriptor.MCTAPort = 0;
      descriptor.MCTAAddress = IPAddress.Any;

      // Set up line and coder parameters based on the endpoint: remember these numbers are 1 based in Lorvalia
      switch (m_endpoint)
      {
        case 1: // Local secondary monitor call video input 1
          {
            descriptor.Coder = 1;
            descriptor.Line = 1;
            break;
          }
        case 2: // Local secondary monitor call speech input 1
          {
            descriptor.Coder = 2;
            descriptor.Line = 1;
            break;
          }
        case 11: // Local secondary monitor call video input 2
          {
            descriptor.Coder = 1;
            descriptor.Line = 2;
            break;
          }
        case 12: // Local secondary monitor call speech input 2
          {
            descriptor.Coder = 2;
            descriptor.Line = 2;
            break;
          }
        case 21: // Remote local call video input 1
          {
            descriptor.Coder = 1;
            descriptor.Line = 3;
            break;
          }
        case 22: // Remote local call speech input 1
          {
            descriptor.Coder = 2;
            descriptor.Line = 3;
            break;
          }
        case 31: // Remote local call video input 2
          {
            descriptor.Coder = 1;
            descriptor.Line = 4;
            break;
          }
        case 32: // Remote local call speech input 2
          {
            descriptor.Coder = 2;
            descriptor.Line = 4;
            break;
          }
        default:
          {
            throw new ArgumentException("Not a valid Lorvalia endpoint");
          }
      }

      // Only video requests carry a resolution and a bandwidth.
      switch (this.Description.MajorType)
      {
        case MediaMajorType.MMT_VIDEO:
          descriptor.Resolution = RCP_MEDIA_RESOLUTION.RES_ANY;
          descriptor.Bandwidth = 1000;
          break;
      }

      // The minor type resets Coder to 0 for MPEG2 and G711, so the coder chosen from the endpoint
      // survives only for H263 and MPEG4. Any other minor type throws.
      switch (this.Description.MinorType)
      {
        case MediaMinorType.MMT_VIDEO_MPEG2:
          descriptor.Coder = 0;
          descriptor.MediaType = RCP_MEDIA.VIDEO; 
          descriptor.Encoding = RCP_MEDIA_ENCODING.MPEG2V; 
          break;

        case MediaMinorType.MMT_VIDEO_H263:
          descriptor.MediaType = RCP_MEDIA.VIDEO; 
          descriptor.Encoding = RCP_MEDIA_ENCODING.H263; 
          break;

        case MediaMinorType.MMT_VIDEO_MPEG4:
          descriptor.MediaType = RCP_MEDIA.VIDEO; 
          descriptor.Encoding = RCP_MEDIA_ENCODING.MPEG4; 
          break;

        case MediaMinorType.MMT_AUDIO_G711_ULAW:
          descriptor.MediaType = RCP_MEDIA.AUDIO; 
          descriptor.Encoding = RCP_MEDIA_ENCODING.G711; 
          descriptor.Coder = 0;
          break;

        default:
          throw new ApplicationException("Unknown media type specified");
      }

      LorvaliaMessConnectPrimReq startReq = new LorvaliaMessConnectPrimReq();

      startReq.MediaDescriptions = new RcpMediaDesc[] {descriptor};
      startReq.DestinationEndPoint = m_devAddr;
      // Passing true is followed by reading startReq.MessageResponse. A missing reply, or one
      // whose action is not REPLY, throws to StartStreaming's caller, or to OnControlReconnect,
      // which then reschedules.
      m_ctrlConn.SendMessage(startReq, true);

      LorvaliaMessConnectPrimReply startReply = startReq.MessageResponse as LorvaliaMessConnectPrimReply;

      if (startReply == null || startReply.Action != RCP_ACTION.REPLY)
        throw new ApplicationException("Failed to send start command");

      // The session ID is stored before the keepalive starts, because StartConnectionKeepalive
      // refuses a zero ID.
      m_sessionID = startReply.SessionID;

      // Start connection keepalive
      StartConnectionKeepalive();
    }
    #endregion
  }
}
