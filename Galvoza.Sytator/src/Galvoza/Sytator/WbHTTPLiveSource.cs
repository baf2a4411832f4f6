/*
 * Streams live media from a camera over HTTP. It opens a TCP connection, sends a request for
 * /nvc-cgi/viewer/avstream.cgi whose body selects the stream number and media kinds, then turns
 * each framed message the transport parses into a MediaPacket for the attached sinks. The
 * transport builds those messages through CreateMessage, which returns WbHTTPMessage objects, and
 * hands each one to OnTransportMessage. Lifetime is reference counted: each sink attach adds a
 * reference, each detach releases one, and reaching zero disposes the transport and queues removal
 * from the source table.
 */
using System;
using System.Net;
using System.Text;

using Galvoza.Shared;
using Galvoza.Core;
using Galvoza.Core.Media;
using Galvoza.Core.DataConn;
using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;

namespace Galvoza.Sytator
{
    public class WbHTTPLiveSource : BaseMedSrc, ITransportUser, IRefCounter
    {
        /// <summary>
        /// Changed only through Interlocked in Addref and Release, so sinks on different threads
        /// can attach and detach concurrently.
        /// </summary>
        int m_refCount = 0;
        
        protected MessageTransport m_msgTransport = null;
        protected NetNode m_remoteEndPoint;
        protected byte m_nCameraNumber;
        protected string m_strUserName;
        protected string m_strPassword;
        protected ISourceTable m_srcTable;

        /// <summary>
        /// The camera number is truncated to a byte, so 256 becomes 0 and selects the first stream.
        /// The media description is derived from mediaType with the MFT_SYTATOR family.
        /// </summary>
        public WbHTTPLiveSource(string strSourceID, int nCameraNumber, NetNode remoteAddress, MediaMinorType mediaType, ISourceTable SrcTable, string strUserName, string strPassword) :
            base(strSourceID, new MediaDescription(MediaDescription.GetMajorType(mediaType), mediaType, MediaFamilyType.MFT_SYTATOR, ProfileType.PFL_NONE))
        {
            InitTimeout = -1;
            CleanUp = false;
            m_remoteEndPoint = remoteAddress;
            m_nCameraNumber = (byte)nCameraNumber;
            m_srcTable = SrcTable;
            m_strUserName = strUserName;
            m_strPassword = strPassword;
            // A zero port means none was given, so the default HTTP port 80 is used.
            if (m_remoteEndPoint.Port == 0)
                m_remoteEndPoint.Port = 80;
        }

        /// <summary>
        /// Read under SyncRoot, the same lock Dispose holds while it disposes and clears
        /// m_msgTransport, so the check never sees a half-torn-down transport.
        /// </summary>
        protected override bool IsStarted
        {
            get
            {
                lock (SyncRoot)
                {
                    return m_msgTransport != null && m_msgTransport.IsEnabled;
                }
            }
        }

        /// <summary>
        /// Does nothing when already started. Otherwise it connects and sends the stream request,
        /// and it throws InvalidOperationException if StartStream, or an override of it, returns
        /// false. Exceptions from connecting propagate.
        /// </summary>
        protected override void StartStreaming()
        {
            if (IsStarted)
                return;

            CreateMediaChannel();

            if (!StartStream()) 
                throw new InvalidOperationException(string.Format("WbHttpLvSource - cannot be started {0}", SourceName));
        }

        /// <summary>
        /// The transport is created around the connection before Connect, but it is enabled only
        /// after Connect succeeds. If Connect fails, m_msgTransport stays assigned but disabled, so
        /// IsStarted remains false.
        /// </summary>
        protected void CreateMediaChannel()
        {
            try
            {
                TcpConn httpConn = new TcpConn(SourceName);
                m_msgTransport = new MessageTransport(httpConn, this);
                httpConn.Connect(m_remoteEndPoint);
                m_msgTransport.IsEnabled = true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Builds a body of "streamno=&lt;first|second&gt;&amp;streamreq=&lt;kinds&gt;". Camera 0
        /// maps to "first" and any other number to "second". For example, camera 1 with multiplexed
        /// media gives "streamno=second&amp;streamreq=video,audio". Major types other than video,
        /// audio or multiplexed leave the kinds empty ("streamreq=") because string.Format renders
        /// null as empty. The request runs under SyncRoot and requires CreateMediaChannel to have
        /// set m_msgTransport.
        /// </summary>
        protected virtual bool StartStream()
        {
            lock (SyncRoot)
            {   
                string values = "streamno={0}&streamreq={1}";
                string sstreamreq = null;
                switch (Description.MajorType)
                {
                    case MediaMajorType.MMT_VIDEO:
                        sstreamreq = "video";
                        break;
                    case MediaMajorType.MMT_AUDIO:
                        sstreamreq = "audio";
                        break;
                    case MediaMajorType.MMT_MULTIPLEXED:
                        sstreamreq = "video,audio";
                        break;
                    default:
                        break;
                }

                values = string.Format(values
                    , m_nCameraNumber == 0 ? "first" : "second" 
                    , sstreamreq);

                // The KeepAlive and Post flags are combined on a message created with method
                // MT_GET.
                uint nFlags = ((uint)WebMessage.Flags.KeepAlive);
                nFlags |= ((uint)WebMessage.Flags.Post);
                WebMessage outMessage = new WebMessage((uint)MethodType.MT_GET, 
                                        0,
                                        m_msgTransport.ProtocolConnection.RemoteAddr.ToString(), 
                                        "/nvc-cgi/viewer/avstream.cgi",
                                        WebMsgUrlType.HTTP.ToString(),
                                        nFlags);
                outMessage.AddHeaderField((uint)FieldType.FT_FROM, m_msgTransport.ProtocolConnection.RemoteAddr.ToString());
                // The User-Agent carries this assembly's version taken from AssemblyVersion.
                outMessage.AddHeaderField((uint)FieldType.FT_USER_AGENT, "CS HTTP Client (" + AssemblyVersion.Version.ToString() + ")");
                outMessage.AddHeaderField((uint)FieldType.FT_CACHE_CONTROL, "no-cache");
              
                byte[] bytes = Encoding.ASCII.GetBytes(values);
                outMessage.Content.Write(bytes, 0, bytes.Length);
                outMessage.IsContentText = false;
                
                // The finally block disposes the outgoing message even when SendMessage throws.
                try
                {
                    m_msgTransport.SendMessage(outMessage, true);
                }
                finally
                {                    
                    outMessage.Dispose();
                }
            }
            return true;
        }

        protected override bool LiveSource
        {
            get { return true; }
        }

        /// <summary>
        /// Runs under SyncRoot. The transport is disposed and cleared only on the first call with
        /// fDisposing true, and the finally block clears the field even if the transport's Dispose
        /// throws. base.Dispose runs in every case through the outer finally.
        /// </summary>
        protected override void Dispose(bool fDisposing)
        {
            lock (SyncRoot)
            {
                try
                {
                    if (!IsDisposed)
                    {
                        if (fDisposing)
                        {
                            if (m_msgTransport != null)
                            {
                                try
                                {
                                    m_msgTransport.Dispose();
                                }
                                finally
                                {
                                    m_msgTransport = null;
                                }
                            }
                            // Removal from the source table is queued to the thread pool instead
                            // of being called here, so RemoveSource runs off this thread and
                            // outside the SyncRoot lock.
                            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(RemoveAccessLayerSrc), this);
                        }
                    }
                }
                finally
                {
                    base.Dispose(fDisposing);
                }
            }
        }

        private void RemoveAccessLayerSrc(object objState)
        {
            m_srcTable.RemoveSource(SourceName);
        }

        public void Addref()
        {
            int newVal = System.Threading.Interlocked.Increment(ref m_refCount);
        }

        /// <summary>
        /// Disposes when the count falls to zero or below, which means the last sink detaching ends
        /// the source.
        /// </summary>
        public void Release()
        {
            int newVal = System.Threading.Interlocked.Decrement(ref m_refCount);
            if (newVal <= 0)
                Dispose();
        }

        /// <summary>
        /// The reference is taken before the base attach logic runs, so the source cannot be
        /// disposed while a sink is attaching.
        /// </summary>
        protected override void OnSinkAttach()
        {
            Addref();
            base.OnSinkAttach();
        }

        protected override void OnSinkDetach()
        {
            Release();
            base.OnSinkDetach();
        }
        
        /// <summary>
        /// Transport events are ignored here; derived classes can override this method.
        /// </summary>
        public virtual void OnTransportEvent(MessageTransport msgTransport, TransportEvent evTransport)
        {

        }

        /// <summary>
        /// The message must be a WbHTTPMessage; any other type gives null and a
        /// NullReferenceException. TimeStamp1 is seconds since the Unix epoch and TimeStamp2 is
        /// microseconds, since 10 ticks equal one microsecond. For example, 1 and 500000 give 1.5 s
        /// after the epoch. That time is converted from DateTime ticks to the 90 kHz RTP clock. The
        /// payload is taken from the transport's content buffer, starting at its content offset,
        /// for the message's content size.
        /// </summary>
        public void OnTransportMessage(MessageTransport msgTransport, IMessage msg)
        {       
            WbHTTPMessage whMsg = msg as WbHTTPMessage;

            //timestamp
            DateTime utcTime = (new DateTime(1970, 1, 1)).AddSeconds(whMsg.TimeStamp1).AddTicks(whMsg.TimeStamp2 * 10);
            ulong ullRTPMediaTimestamp = Galvoza.Core.Media.MediaTime.ConvertTime((ulong)utcTime.Ticks,
                MediaTime.DATETIME_TICKS, MediaTime.RTP_CLOCK_FREQ_90Khz);

            MediaPacket newMedPacket = new MediaPacket(new SrcProfInfo(Description, ullRTPMediaTimestamp, 0, 0), msgTransport.ContentData, (uint)msgTransport.ContentOffset, msg.ContentSize, null);
            newMedPacket.Type = PacketType.PKT_DEFAULT;
            if (whMsg.MediaFrameType == FrameType.JPEG || whMsg.MediaFrameType == FrameType.I || whMsg.MediaFrameType == FrameType.IPCAM_VIDEO_SYNC_FRAME)
                newMedPacket.Type |= PacketType.PKT_KEYFRAME;

            // Attaches the wall-clock time so sinks get an absolute time alongside the RTP
            // timestamp.
            newMedPacket.MediaParameters["absDateTime"] = utcTime;
            
            SendMediaToSinks(newMedPacket);
        }

        #region IMessageFactory Members

        /// <summary>
        /// Called by the transport for each incoming message and returns a fresh instance every
        /// time, so header state is never shared between frames.
        /// </summary>
        public IMessage CreateMessage()
        {
            return new WbHTTPMessage();
        }

        #endregion
    }
}
