using System;
using System.Net;

using Galvoza.Core;
using Galvoza.Core.Logging;
using Galvoza.Core.Media;
using Galvoza.Core.Utilities;
using Galvoza.Core.Access;
using Galvoza.Core.Messaging;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Lorvalia
{
	internal class LorvaliaSerialControl : IDisposable, IMessageHandler
	{
		protected static readonly RCP_MESS_TAG[] CONTROL_EVENTS = new RCP_MESS_TAG[] 
			{
                RCP_MESS_TAG.TIMEOUT_WARNING,
                RCP_MESS_TAG.TRANSDATA
			};
		protected static readonly int CONTROL_RECONNECT_TIME_MS = 2000;

		#region members

        private SafeLock m_lock = new SafeLock();

        private LorvaliaMessageInfo m_msgInfo;
        private LorvaliaTcpConnection m_ctrlConn;

		// scheduler that will be used to time reconnect and keep alives
		private CSScheduler m_sched;
		// args if we have new pending keep alive or reconnect
		private CSScheduleArgs m_schedArgs;

		private NetNode m_dest;
        private int m_serialPort;

        private LorvaliaSerialSource m_source;
        private LorvaliaSerialSink m_sink;

		private bool m_disposed;

		private int m_refCount;

        private string m_username;
        private string m_password;
		#endregion

		#region ctors

        internal LorvaliaSerialControl(CSScheduler sched, string sourceName, string sinkName, NetNode device, int serialPort, string username, string password)
		{
			// NB: at the time that this constructor is called, the calling maintains
			// an exclusive lock over the SINK side
			m_dest = device;
            m_serialPort = serialPort;
            m_username = username;
            m_password = password;
			m_sched = sched;

            // if no port specified, use default port 1756
			if (m_dest.Port == 0)
			{
				// Zero means no port was given, so the default 1756 is written back into the
				// shared NetNode passed in by the caller.
				m_dest.Port = LorvaliaAccess.RCP_WKP;
			}

			try 
			{
				// make source and sink
				m_source = new LorvaliaSerialSource(sourceName, this);
                m_sink = new LorvaliaSerialSink(sinkName, this);

                m_msgInfo = new LorvaliaMessageInfo("Lorvalia Serial control for " + m_dest.ToString());

				// create control/event connection
				CreateNewConnection();
			}
			catch (Exception e)
			{
				// Releases whatever the constructor already built (sink, source, connection)
				// before rethrowing, so a failed build leaves no open connection behind.
				Dispose();
				throw e;
			}
		}

		#region info helpers

		internal SafeLock SyncRoot
		{
            get { return m_lock;  }
		}

		internal IMediaSource Source
		{
			get { return m_source; }
		}

		internal IMediaSink Sink
		{
			get { return m_sink; }
		}

		// these are used by the children to keep reference counts on the main control
        // BE really careful that we don't cause a deadlock when grabbing the "lock" around the control itself
		// then trying to grab the "lock" on a child, since all calls in are reversed!
		// -> We'll be safe if we remember ALWAYS grab the "lock" within control before anything else
		private void AddRef()
		{
            using (SyncRoot.Enter())
            {
                m_refCount++;
            }
		}

		/// <summary>
		/// Must be called with no child lock held: the lock on the control is taken first here, and
		/// callers arrive from child callbacks.
		/// </summary>
		private void ReleaseRef()
		{
            using (SyncRoot.Enter())
            {
                m_refCount--;

                // if we're not in use anymore and just waiting for
                // the control to dispose of us, do it here
                if (m_refCount <= 0)
                {
                    // The last detach or unregister disposes the whole control, closing the
                    // source, the sink and the connection. The count starts at zero, so this only
                    // fires after at least one child has attached and then released.
                    Dispose();
                }
            }
		}
		#endregion

		#endregion

		#region connection management

		// call within lock
		private void CreateNewConnection()
		{
			// Caller must hold m_lock. Any old connection is disposed before the new one is made,
			// so only one connection at a time delivers to OnMessage.
			LOG.INFO_SDK("Creating new BIO connection for {0}", m_dest.ToString());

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

            // make control/event connection
            m_ctrlConn = new LorvaliaTcpConnection(m_dest, this, m_msgInfo,
                                                                    CONTROL_EVENTS, m_username, m_password);
            // Lost events from this connection lead to OnControlConnectionLost, which starts the
            // reconnect loop.
            m_ctrlConn.ConnectionLost += new EventHandler(OnControlConnectionLost);
		}

		private void OnControlConnectionLost(object sender, EventArgs e)
		{
            LOG.INFO_SDK("SERIAL connection for {0} has been lost!", m_dest.ToString());

            using (m_lock.Enter())
            {
                // After dispose no comms lost event goes out and no reconnect is scheduled.
                if (!m_disposed)
                {
                    LOG.INFO_SDK("SERIAL connection for {0} has been lost! Retry in {1} ms", m_dest.ToString(), CONTROL_RECONNECT_TIME_MS);

                    try
                    {
                        // The event is keyed by the source name. A routing failure is only logged,
                        // so the reconnect below is still scheduled.
                        AccRouter.GetInstance().SendEvent("devcommslost", m_source.SourceName,
                                                                    this);
                    }
                    catch (Exception ex)
                    {
                        LOG.ERROR("Unable to send comms lost event", ex);
                    }

                    // schedule a connection attempt
                    m_schedArgs = m_sched.Schedule(DateTime.UtcNow.AddMilliseconds(CONTROL_RECONNECT_TIME_MS),
                                                                                            OnControlReconnect, this);
                }
            }

            LOG.INFO_SDK("OnControlConnectionLost complete for SERIAL connection {0}", m_dest.ToString());
		}

        /// <summary>
        /// Runs on the scheduler. If the connection build fails it reschedules itself every
        /// CONTROL_RECONNECT_TIME_MS (2000 ms) until it succeeds or the control is disposed.
        /// </summary>
        private void OnControlReconnect(CSScheduleArgs schedArgs)
        {
            using (m_lock.Enter())
            {
                // make sure we're not cancelled
                if (m_disposed)
                {
                    // Dispose may run between scheduling and firing; with this check a disposed
                    // control never builds a new connection.
                    return;
                }

                try
                {
                    CreateNewConnection();

                    // clear sched reference after success
                    m_schedArgs = null;
                }
                catch (Exception)
                {
                    // if we didn't connect, schedule another connection attempt
                    if (m_sched != null)
                    {
                        m_schedArgs = m_sched.Schedule(DateTime.UtcNow.AddMilliseconds(CONTROL_RECONNECT_TIME_MS),  
                                                                                                   OnControlReconnect, this);
                    }
                    return;
                }

                try
                {
                    AccRouter.GetInstance().SendEvent("devcommsrestored", m_source.SourceName,
                                                            this);
                }
                catch (Exception e)
                {
                    LOG.ERROR("Unable to send comms restored event", e);
                }
            }
        }

		#endregion

		#region cleanup

		~LorvaliaSerialControl()
		{
			// The finalizer passes false, so only the disposed flag is set and no managed members
			// are touched.
			InternalDispose(false);
		}

		public void Dispose()
		{
			// Suppressed before InternalDispose, so the finalizer never runs a second teardown.
			GC.SuppressFinalize(this);
			InternalDispose(true);
		}
		
		protected void InternalDispose(bool disposing)
		{
            using (SyncRoot.Enter())
            {
                if (!m_disposed)
                {
                    if (disposing)
                    {
                        // if we have to reconnect, make sure to cancel that
                        if (m_schedArgs != null)
                        {
                            // Cancels a pending reconnect. m_sched is cleared only on this path;
                            // otherwise it is kept.
                            m_sched.Cancel(m_schedArgs);
                            m_sched = null;
                            m_schedArgs = null;
                        }

                        //1. Close sink&src
                        if (m_sink != null)
                        {
                            // Each member is nulled in finally, so an exception in one Dispose
                            // still leaves the control marked as torn down and later calls skip
                            // it.
                            try
                            {
                                m_sink.Dispose();
                            }
                            finally
                            {
                                m_sink = null;
                            }
                        }

                        if (m_source != null)
                        {
                            try
                            {
                                m_source.Dispose();
                            }
                            finally
                            {
                                m_source = null;
                            }
                        }

                        // 2. Close connection,
                        if (m_ctrlConn != null)
                        {
                            try
                            {
                                LOG.INFO_SDK("Closing control connection to BIO {0}", m_dest.ToString());

                                m_ctrlConn.Dispose();
                            }
                            finally
                            {
                                m_ctrlConn = null;
                            }
                        }
                    }
                    // Set even when disposing is false, so the reconnect and lost handlers stop
                    // acting from then on.
                    m_disposed = true;
                }
            }
		}
		#endregion

		#region helpers

		private void SendSerialData(byte[] data, MediaMinorType dataType)
		{
			LorvaliaMessage msg = null;

            // The minor type picks the message. Any other type is dropped without sending.
            switch (dataType)
            {
                // serial data
                case MediaMinorType.MMT_DATA_SERIAL:
                   LorvaliaMessTransparentDataReq serialAck = new LorvaliaMessTransparentDataReq();
                   serialAck.DestinationEndPoint = m_dest;
                   // The serial port number goes in as a ushort, so values above 65535 wrap
                   // around.
                   serialAck.NumericDescriptor = (ushort)m_serialPort;
                   serialAck.Write = true;
                   serialAck.Options = 0;
                   // 65535 is the largest value a ushort lease field can hold.
                   serialAck.LeaseTime = 65535;
                   serialAck.Data = data;

                   msg = serialAck;

                   break;

                // relay switch/output
                case MediaMinorType.MMT_DATA_BIO:

                   LorvaliaMessRelaySwitchReq relayAck = new LorvaliaMessRelaySwitchReq();
                   relayAck.DestinationEndPoint = m_dest;
                   // Relay payload layout: byte 0 is the relay number, and byte 1 equal to 0x01
                   // turns it on, while any other value turns it off. At least two bytes are
                   // expected.
                   relayAck.NumericDescriptor = data[0];
                   relayAck.Write = true;
                   relayAck.State = data[1] == 0x01;

                   msg = relayAck;

                   break;

                default:
                   return;
            }

			// Between a drop and the next reconnect, m_ctrlConn may be gone; the data is then dropped.
			LorvaliaTcpConnection conn = m_ctrlConn;
			if (conn == null)
			{
				LOG.WARN_SDK("No SERIAL connection for {0}, data dropped", m_dest.ToString());
				return;
			}
			// The second argument is false; the shown code never takes a reply for these requests
			// (see the TRANSDATA reply case).
			conn.SendMessage(msg, false);
		}
		#endregion

		#region IMessageHandler implementation
		public void OnError(IPEndPoint endPoint)
		{
		}

		/// <summary>
		/// Every failure is logged and swallowed, so one bad message does not stop delivery of
		/// later ones.
		/// </summary>
		public void OnMessage(BinaryMessage bin)
		{
			try
			{
                // extract source for informational purposes
                string strAddress = "0.0.0.0";
                NetNode sourceNode = new NetNode(strAddress);
                if (bin.MessageEndPoint is IPEndPoint)
                {
                    IPEndPoint sourceEndPoint = (IPEndPoint)bin.MessageEndPoint;
                    sourceNode = new NetNode(sourceEndPoint);
                }

                // all lorvalia messages have this base
                LorvaliaMessage msg = (LorvaliaMessage)bin;

                // work out what it is
                switch (msg.Tag)
                {
                    case RCP_MESS_TAG.TIMEOUT_WARNING:

                       // nothing do do but respond with some
                       // answer within time out and it goes on forever
                       LOG.INFO_SDK("BIO/SERIAL received timeout warning - " + sourceNode.ToString());

                       // A fresh refresher is made for each warning and is disposed even when
                       // Refresh throws.
                       LorvaliaRefresh refresher = new LorvaliaRefresh(m_ctrlConn, m_sched, sourceNode);
                       try
                       {
                          refresher.Refresh();
                       }
                       finally
                       {
                          refresher.Dispose();
                       }
                       break;

                    case RCP_MESS_TAG.TRANSDATA:

                       LOG.INFO_SDK("Transparent data message: {0} for device {1}", msg.Action.ToString(), 
                                           sourceNode.ToString());

                       // check if its reply of message
                       if (msg.Action == RCP_ACTION.REPLY)
                       {
                          LorvaliaMessTransparentDataReply reply = (LorvaliaMessTransparentDataReply)bin;

						   // no sync req / reply, so nothing needed here
                       }
                       else if (msg.Action == RCP_ACTION.MESSAGE)
                       {
                          LorvaliaMessTransparentDataMess mess = (LorvaliaMessTransparentDataMess)bin;

                          // got some serial data so send it 
						   m_source.SendSerialData(mess.Data);
                       }
                       break;
                }
			}
			catch (Exception ex)
			{
				LOG.ERROR("Error parsing message", ex);
			}
		}
		#endregion

        #region source / sink

        // source and sink for typical pipeline access
        // mainly used to create a sink for the pipeline, then send media to the source that it is connected to
        private sealed class LorvaliaSerialSource : BaseMedSrc
        {
            LorvaliaSerialControl m_control;

            internal LorvaliaSerialControl SerialControl
            {
                get { return m_control; }
            }

            public LorvaliaSerialSource(string strName, LorvaliaSerialControl ctrl)
                : base(strName, new MediaDescription(MediaMajorType.MMT_DATA,
                                                                    MediaMinorType.MMT_DATA_SERIAL,
                                                                    MediaFamilyType.MFT_LORVALIA,
                                                                    ProfileType.PFL_NONE))
            {
                m_control = ctrl;

                // Disable all timeouts
                base.RxTimeout = -1;

                // No cleanup support...we are a freefire source
                base.CleanUp = false;

                // Setup so that we dont get the init alert
                base.InitTimeout = -1;
            }

            #region overrides

            protected override void OnSinkAttach()
            {
                // bump the ref count of the parent
                m_control.AddRef();

                base.OnSinkAttach();
            }

            protected override void OnSinkDetach()
            {
                m_control.ReleaseRef();

                base.OnSinkDetach();
            }
            #endregion

            #region helpers

            public void SendSerialData(byte[] data)
            {
                // Wall clock milliseconds are converted to a 90 kHz media clock, e.g. 1000 ms
                // becomes 90000 ticks.
                ulong uTime = MediaTime.ConvertTime(MediaTime.GetTimestampMS(), 1000, 90000);
                SrcProfInfo profInfo = new SrcProfInfo(Description, uTime, 0);

                MediaPacket media = new MediaPacket(profInfo, data, 0);

                SendMediaToSinks(media);
            }

            #endregion
        }

        internal class LorvaliaSerialSink : BaseMedSink
        {
            LorvaliaSerialControl m_control;

            internal LorvaliaSerialControl SerialControl
            {
                get { return m_control; }
            }

            internal LorvaliaSerialSink(string strName, LorvaliaSerialControl ctrl)
                : base(strName)
            {
                m_control = ctrl;
            }

            #region overrides
            protected override void OnSourceRegister()
            {
                // A registered source keeps the control alive; the matching release is in
                // OnSourceUnregister.
                m_control.AddRef();

                base.OnSourceRegister();
            }


            protected override void OnSourceUnregister()
            {
                base.OnSourceUnregister();

                // Released after the base unregister, because the release may dispose the control
                // and this sink with it.
                m_control.ReleaseRef();
            }

            protected override bool ImplCanHandle(MediaDescription desc)
            {
                // Only the major type is checked here. Minor types other than MMT_DATA_SERIAL and
                // MMT_DATA_BIO are accepted but dropped in SendSerialData.
                return (desc.MajorType == MediaMajorType.MMT_DATA);
            }

            protected override void ImplControlSink(MediaSnkCtrl ctrl, object data)
            {
                // don't handle any control
            }

            protected override void ImplSendMedia(MediaPacket mPacket)
            {
                m_control.SendSerialData(mPacket.PayLoadDataCopy,
                                            mPacket.ProfileInformation.Description.MinorType);
            }
            #endregion
        }
        #endregion
	}
}
