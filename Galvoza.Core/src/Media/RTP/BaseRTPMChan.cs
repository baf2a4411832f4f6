/*
 * Bridges RTP over IP and the media graph. OnDataAvailable, wrapped in m_rxDataHandler, parses
 * each received buffer into a header and MediaPacket and fans it out to attached sinks through
 * MediaMux. SendMedia updates one reusable outgoing header from a packet's flags and timestamp
 * under SyncRoot. The constructor picks the header class from the CS header extension flag, and
 * that choice decides which cast SendMedia makes. One upstream source can be registered at a time;
 * unregistering it raises OnDisconnected on a pool thread, and Dispose closes the data connection
 * and the mux.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Threading;

using Galvoza.Core;
using Galvoza.Core.DataConn;
using Galvoza.Core.Logging;
using Galvoza.Core.Media.RTSP.RTCP;

namespace Galvoza.Core.Media.RTP
{
    /// <summary>
    /// This class implements Media/RTP/RTSP channel.
    /// </summary>
    public abstract class BaseRTPMChan : IMediaSink, IMediaSource, IDisposable
    {
        /// <summary>
        /// Used as the send buffer size for a receiver report and returned by GenerateRTCPHeader as
        /// its length; a smaller buffer makes generation fail.
        /// </summary>
        private const int    BASIC_RTCP_PACKET_SIZE  = 8;

        #region Fields.....................................................................
        protected IPEndPoint    m_localEndPoint            = null;
        protected IPEndPoint    m_remoteEndPoint           = null;
        protected RTPFlags      m_nRtpFlags;
        protected MediaMux      m_mux                      = null;
        /// <summary>
        /// Set only by Dispose(true) and checked by SendMedia, both under the lock on this, which
        /// is also SyncRoot.
        /// </summary>
        protected bool          m_isDisposed;

        /// <summary>
        /// Random nonzero SSRC chosen in the constructor; it is copied into the outgoing header
        /// once and used for every RTCP report.
        /// </summary>
        protected uint          m_nSyncSource              = 0;
        /// <summary>
        /// SendMedia increments this before stamping each packet, so the first value sent is one
        /// above the random start. At 0xFFFF it wraps to 1 because 0xFFFF - 0xFFFE = 1, so 0 is
        /// skipped after the first cycle.
        /// </summary>
        protected ushort        m_nSeqSend                 = 0;
        protected uint          m_nTimestampOffset         = 0;
        protected string        m_name;
        protected RxDataHandler m_rxDataHandler            = null;
        protected BaseRTPDataHeader m_rtpHeader            = null;
        /// <summary>
        /// True when RTP_MODE_CS_HDR_EXT is set; it decides which header class m_rtpHeader holds
        /// for the life of the channel.
        /// </summary>
        protected bool          m_fGalvozaRTP            = false;
        protected MediaPacket   m_mpPrev                   = null;
        protected IpConn        m_dataConn                 = null;
        protected IpConn        m_controlConn              = null;
        /// <summary>
        /// Cleared after the first received packet that lacks the CS header extension, so only that
        /// one packet gets the forced start-of-frame flag.
        /// </summary>
        protected bool          m_fInitial                 = true;        

        #endregion

        ///////////////////////////////////////////////////////////////////////////////////
        #region Constructors Destructors and Dispose pattern...............................

        internal BaseRTPMChan(string name, int nMaxSinks, RTPFlags rtpFlags)
        {
            m_name      = name;
            m_mux       = new MediaMux(nMaxSinks, this);
            m_fGalvozaRTP = ((byte) rtpFlags & (byte) RTPFlags.RTP_MODE_CS_HDR_EXT) != 0;
            m_nRtpFlags = rtpFlags;
            
            // The tick count is truncated to int for the seed. The loop redraws until the SSRC is
            // nonzero; Next() never returns a negative value, so the cast to uint keeps it within
            // int range.
            Random randInt = new Random((int) DateTime.UtcNow.Ticks);
            while((m_nSyncSource = (uint) randInt.Next()) == 0);
            // A second generator, seeded from the ticks plus a draw from the first, supplies the
            // starting sequence number (its low 16 bits) and the timestamp offset.
            randInt = new Random((int)DateTime.UtcNow.Ticks + randInt.Next());
            m_nSeqSend = (ushort) (randInt.Next() & 0xFFFF);
            m_nTimestampOffset = (uint) randInt.Next();

            if(m_fGalvozaRTP)
            {
                m_rtpHeader = new CDSFRtpDataHeader();
            }
            else
            {
                m_rtpHeader = new RTPDataHeader();
            }
           
            // Version and SSRC are set only here; SendMedia later changes only the per-packet
            // fields of this same header object.
            m_rtpHeader.Version = 2;
            m_rtpHeader.SSRC = m_nSyncSource;

            m_rxDataHandler = new RxDataHandler(OnDataAvailable);
        }

       ~BaseRTPMChan()
		{
			// Dispose(false) changes nothing, so the finalizer leaves the connection and mux
			// untouched.
			Dispose( false );
		}

		public void Dispose()
		{
			Dispose( true );
		}

    /// <summary>
    /// This method dispose off the object.  Fields are disposed off
    /// base upon the value of fDisposing field.
    /// </summary>
    /// <param name="fDisposing">
    /// fDisposing = true - Fields are disposed off
    /// fDisposing = false - No fields will be disposed off.  (This is
    /// call by the garbage collector when the user fails to call dispose
    /// method.)
    /// </param>
    protected virtual void Dispose( bool fDisposing )
    {
      // A repeated call finds m_isDisposed set and does nothing. Holding the lock stops disposal
      // from interleaving with SendMedia or source registration.
      lock( this )
      {
        if( m_isDisposed == false )
        {
          if( fDisposing == true )
          {
            // An exception from closing the data connection is swallowed, so the mux is still
            // disposed and the flag still set.
            try
            {
              if( m_dataConn != null )
              {
                m_dataConn.Close( );
                m_dataConn = null;
              }
            }
            catch
            {
            }
          
            if( m_mux != null )
            {
              m_mux.Dispose( );
              m_mux = null;
            }

            m_isDisposed = true;
          }
        }
      }
    }

    #endregion

    ///////////////////////////////////////////////////////////////////////////////////
    #region Properties.................................................................

    public IpConn DataConnection
    {
        get { return m_dataConn; }
    }

    public object SyncRoot
    {
        get { return this; }
    }

    #endregion

    ///////////////////////////////////////////////////////////////////////////////////
    #region Support functions..........................................................
    protected void OnConnectionLost(Object objState, EventArgs evArgs)
    {
        // Tells every attached sink, through the mux, that this source is shutting down.
        ControlSinks(MediaSnkCtrl.SOURCE_SHUTDOWN, this);
    }

    protected void OnDataAvailable(byte[] abNetworkData, int nCount, DateTime dateTime)
    {
        // The stream covers only the first nCount bytes, so unused space at the end of the buffer
        // is never parsed.
        MemoryStream ms = new MemoryStream(abNetworkData, 0, nCount);
        try
        {
            CDSFRtpDataHeader rtpHeader;
  
            // Every incoming packet is parsed with the CDSF header class whatever m_fGalvozaRTP
            // says. IsCSRTPHeader then decides whether its frame flags are used.
            rtpHeader = new CDSFRtpDataHeader(ms);
            // The profile is built from the parsed media types, timestamp and sequence number; the
            // whole network buffer, the header's MessageLength and nCount go to MediaPacket.
            SrcProfInfo spi = new SrcProfInfo(new MediaDescription(rtpHeader.MediaMajor, rtpHeader.MediaMinor, 
                                            rtpHeader.MediaFamily, ProfileType.PFL_RTP_CDSF),
                                            rtpHeader.TimeStamp,
                                            rtpHeader.SequenceNumber, 0);
            MediaPacket mpNew = new MediaPacket(spi, abNetworkData, (uint)rtpHeader.MessageLength, (uint)nCount);
            if (rtpHeader.IsCSRTPHeader)
            {
                if (rtpHeader.IsIFrame) mpNew.Type |= PacketType.PKT_KEYFRAME;
                if (rtpHeader.IsStartOfFrame) mpNew.Type |= PacketType.PKT_STARTOFFRAME;
                if (rtpHeader.IsOSDData) mpNew.Type |= PacketType.PKT_OSDTEXTANDWM;
            }
            // Work around for Axis; their stream start packets have the wrong marker flag set
            // so we force one of our make shift start of frame types to get things started
            else if(m_fInitial == true)
            {
                mpNew.Type |= PacketType.PKT_STARTOFFRAME;
                m_fInitial = false;
            }
            // The marker bit maps to end-of-frame for both kinds of header.
            if (rtpHeader.IsMarker) mpNew.Type |= PacketType.PKT_ENDOFFRAME;
            // Attaching the parsed header lets sinks read fields that were not copied into the
            // packet.
            mpNew.MediaParameters["rtpheader"] = rtpHeader;
            SendMediaPacket(mpNew);
        }
        finally
        {
            // Runs whether SendMediaPacket returns or throws; the exception itself still
            // propagates to the caller.
            ms.Close();
        }
    }

    protected void SendMediaPacket(MediaPacket mp)
    {
        m_mux.SendMediaToSinks(mp);
    }
    
    protected void ControlSinks(MediaSnkCtrl control, object data)
    {
        m_mux.ControlSinks(control, data);
    }
    #endregion

    ///////////////////////////////////////////////////////////////////////////////////
    #region Implementation of Media/RTP channel........................................

    protected int SendMediaData(byte[] abData, int nOffset, int nBytes, IPEndPoint remoteAddr)
    {
            // Returns the requested byte count, not a count reported by the connection.
            m_dataConn.SendTo(abData, nOffset, nBytes, remoteAddr);
        return nBytes;
    }

    /// <summary>
    /// This method writes an RTCP RR packet into the given buffer.
    /// </summary>
    private int GenerateRTCPHeader(byte[] dataBuffer, uint syncSource)
    {
      // Buffers under 8 bytes get -1. Otherwise the report is serialised from offset 0, and the
      // constant length is returned whatever Serialise wrote.
      if(dataBuffer.Length < BASIC_RTCP_PACKET_SIZE)
      {
        return -1;
      }

      MemoryStream ms = new MemoryStream(dataBuffer);
      RTCPRcvRep rr = new RTCPRcvRep(syncSource);

      rr.Serialise(ms);
      ms.Dispose();

      return BASIC_RTCP_PACKET_SIZE;
    }

    /// <summary>
    /// This method sends out RR packet.
    /// </summary>
    public void SendRTCPReport()
    {
      // The no-RR flag takes precedence, so with both flags set nothing is sent. Without the MED
      // flag nothing is sent either.
      if(((byte)m_nRtpFlags & (byte) RTPFlags.RTP_MODE_NO_RTCP_RR) != 0)
      {
        return;
      }

      if(((byte) m_nRtpFlags & (byte) RTPFlags.RTP_MODE_MED_RTCP_RR) != 0)
      {
        byte[] rr = new Byte[BASIC_RTCP_PACKET_SIZE];

        if (GenerateRTCPHeader(rr, m_nSyncSource) != BASIC_RTCP_PACKET_SIZE)
        {
          return;
        }

        // Sent on the control connection, not on the data connection used for media.
        m_controlConn.Send(rr);
      }
    }


    #endregion

    ///////////////////////////////////////////////////////////////////////////////////
    #region Implementation of IMediaSink...............................................
    public void ControlSink(MediaSnkCtrl ctrl, object data)
    {
    }
    #endregion

    ///////////////////////////////////////////////////////////////////////////////////
    #region Implementation of IMediaSource..............................................
    public IStatHandler[] StatHandlers
    {
        // Returns null, not an empty array.
        get { return null; }
    }

    public string SinkName
    {
        get  { return m_name; }
    }

    protected IMediaSource m_mediaSource = null;

    public IMediaSource Source
    {
        get { return m_mediaSource; }
    }

    public bool CanHandle(MediaDescription desc)
    {
        // Every media description is accepted.
        return true;
    }

    /// <summary>
    /// This method here to make RTPMChannel a media sink.
    /// </summary>
    /// <param name="src">
    /// RTPMChannel register its media source with this channel.
    /// This channel also have its rptm source registered.
    /// </param>
    public void RegisterSource(IMediaSource src)
    {
        lock(SyncRoot)
        {
            if(src == null)
            {
                throw new ArgumentNullException();
            }

            // Registering the source that is already registered again is allowed; a different
            // source needs UnregisterSource first.
            if(m_mediaSource != src
                && m_mediaSource != null)
            {
                throw new InvalidOperationException("Source must be unregistered first");
            }

            m_mediaSource = src;
        }
    }

    /// <summary>
    /// Backing delegate for OnDisconnected; add and remove both take SyncRoot.
    /// </summary>
    private event DisconnectHandler m_event;
    public event DisconnectHandler OnDisconnected
    {
        add
        {
            lock(SyncRoot)
            {
                m_event += value;
            }

        }
        remove
        {
            lock(SyncRoot)
            {
                m_event -= value;
            }
        }
    }
    public void UnregisterSource(IMediaSource src)
    {
        lock(SyncRoot)
        {
            // Passing null when no source is registered passes this check and still queues the
            // disconnect event.
            if(m_mediaSource != src)
            {
                throw new ArgumentException("Not the registered source");
            }
            m_mediaSource = null;
            // Raise the event on another thread to avoid deadlocks
            ThreadPool.QueueUserWorkItem(HandleDisconEvent);
        }
    }

    /// <summary>
    /// This method fires the disconnect event registered thru OnDisconnected property.
    /// </summary>
    private void HandleDisconEvent(object state)
    {
        // Runs on a pool thread after the lock has been released. An exception from a subscriber
        // is logged and not rethrown.
        if(this.m_event != null)
        {
            try
            {
                m_event(this);
            }
            catch (Exception e)
            {
                LOG.ERROR("Failed to fire disconnect event", e);
            }
        }
    }
    #endregion

    ///////////////////////////////////////////////////////////////////////////////////
    #region Implementation of IMediaSource..............................................
    public MediaDescription Description
    {
        // Neither a description nor a source control is offered; both return null.
        get { return null; }
    }

    public IMediaSourceControl SourceControl
    {
        get { return null; }
    }

    public void AttachMediaSink(IMediaSink mediaSink)
    {
        m_mux.AttachMediaSink(mediaSink);
    }
    public void DetachMediaSink(IMediaSink mediaSink)
    {
        // After Dispose, m_mux is null, so detaching does nothing.
        if(m_mux != null)
        {
            m_mux.DetachMediaSink(mediaSink);
        }
    }

    public int MaxSinks
    {
        get { return m_mux.MaxSinks; }
    }

    public int SinkCount
    {
        get { return m_mux.SinkCount; }
    }

    public ICollection Sinks
    {
        get { return m_mux.Sinks; }
    }

    public string SourceName
    {
        // A constant name, independent of m_name, which SinkName returns.
        get { return "RTPMChannel"; }
    }
#endregion

    ///////////////////////////////////////////////////////////////////////////////////
    #region Implementation of IMediaSink...............................................
    /// <summary>
    /// This method sends media data to rtsp server or any rtsp sink.
    /// </summary>
    /// <param name="mPacket">
    /// Media packet carring media data to be sent.
    /// </param>
    public virtual void SendMedia(MediaPacket mPacket)
    {
      lock (SyncRoot)
      {
        // The check and all header updates happen under SyncRoot, the same lock Dispose takes.
        if (m_isDisposed == true)
            throw new System.InvalidOperationException("BaseRTPMChan::SendMedia - Channel has been closed");

        // Only the low 32 bits are kept; for example, a timestamp of 0x1_0000_0005 becomes 5.
        m_rtpHeader.TimeStamp = (uint)(mPacket.ProfileInformation.Timestamp & 0xFFFFFFFF);
        if (m_fGalvozaRTP)
        {
            // The cast matches because the constructor built this class exactly when
            // m_fGalvozaRTP is set.
            CDSFRtpDataHeader rtpHeader = m_rtpHeader as CDSFRtpDataHeader;
            // Each flag is assigned from the current packet type on every call, so nothing carries
            // over from the previous packet.
            rtpHeader.IsIFrame = ((mPacket.Type & PacketType.PKT_KEYFRAME) != 0);
            rtpHeader.IsOSDData = ((mPacket.Type & PacketType.PKT_OSDTEXTANDWM) != 0);
            rtpHeader.MediaMajor = mPacket.ProfileInformation.Description.MajorType;
            rtpHeader.MediaMinor = mPacket.ProfileInformation.Description.MinorType;
            rtpHeader.MediaFamily = mPacket.ProfileInformation.Description.MediaFamily;
            rtpHeader.IsStartOfFrame = ((mPacket.Type & PacketType.PKT_STARTOFFRAME) != 0);
            // Both end-of-frame and whole-frame packets set the marker.
            rtpHeader.IsMarker = ((mPacket.Type & (PacketType.PKT_ENDOFFRAME | PacketType.PKT_WHOLEFRAME)) != 0);
            // The target rate of 10,000,000 matches TimeSpan ticks per second, so the result is
            // used directly as TimeSpan ticks.
            rtpHeader.AbsoluteTimestamp = new TimeSpan((long)MediaTime.ConvertTime(mPacket.ProfileInformation.Timestamp, 90000, 10000000));
        }
        else
        {
                // The plain RTP header takes only the end-of-frame bit from the packet type, using
                // the same end-of-frame or whole-frame test as the marker above.
                RTPDataHeader rtpHeader = m_rtpHeader as RTPDataHeader;
                rtpHeader.IsEndOfFrame = ((mPacket.Type & (PacketType.PKT_ENDOFFRAME | PacketType.PKT_WHOLEFRAME)) != 0);
        }
        //Increment Sequence
                m_rtpHeader.SequenceNumber = (m_nSeqSend + 1 <= 0xFFFF) ? (m_nSeqSend = (ushort)(m_nSeqSend + 1)) : (m_nSeqSend = (ushort)(m_nSeqSend - 0xFFFE));
      }
    }
  #endregion
    }
}
