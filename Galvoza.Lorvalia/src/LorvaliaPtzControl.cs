using System;
using System.Net;
using Galvoza.Core;
using Galvoza.Core.Utilities;
using Galvoza.Core.Logging;
using Galvoza.Core.Messaging;
using Galvoza.Core.Media;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Lorvalia
{
	internal class LorvaliaPtzControl : IDisposable, IMessageHandler
	{
		// Protected Static Members
		protected static readonly RCP_MESS_TAG[] CONTROL_EVENTS = { RCP_MESS_TAG.TIMEOUT_WARNING, RCP_MESS_TAG.BICOM_COMMAND };

		protected static readonly int CONTROL_RECONNECT_TIME_MS = 2000;

		// A BaseMedSrc implementation representing the PTZ output media
		// Provides limited lifetime control to our containing class
		// all that it really provides is access to the media stream
		private sealed class LorvaliaPtzSource : BaseMedSrc
		{
			public LorvaliaPtzSource(string strName, LorvaliaPtzControl ctrl) : base(strName,
						new MediaDescription(MediaMajorType.MMT_DATA, MediaMinorType.MMT_UNKNOWN,
											MediaFamilyType.MFT_LORVALIA, ProfileType.PFL_NONE))
			{
				m_control	= ctrl;

				// If PTZ packets dont arrive in a timely fashion then that is okay, i.e.
				// leave the session up indefinitely
				base.RxTimeout	= -1;

				// Leave the sink attached, cleaning up puts us in an active (e.g. not reusable)
				// state which we need to avoid.
				base.CleanUp	= false;

				// This doesnt count since we are sending as soon as connection is up
				base.InitTimeout = -1;
			}

			protected override void OnSinkAttach()
			{
				// Attaching a sink takes a reference on the control, and detaching releases it, so
				// the control lives as long as some consumer holds the PTZ stream.
				m_control.AddRef();
				base.OnSinkAttach();
			}

			protected override void OnSinkDetach()
			{
				m_control.ReleaseRef();
				base.OnSinkDetach();
			}

			// Helper function to get some consolidated administrative code out
			// of the impl send methods
			public void SendPtzData(byte[] data)
			{
				UInt64 time = MediaTime.ConvertTime(MediaTime.GetTimestampMS(), MediaTime.TIME_SCALE_MS, MediaTime.TIME_SCALE_RTP_90KHZ);
				SrcProfInfo info	= new SrcProfInfo(Description, time, 0);
				MediaPacket mPacket = new MediaPacket(info, data, 0);

				// BaseMedSrc helper method
				base.SendMediaToSinks(mPacket);
			}

			// LorvaliaPtzControl instance
			private LorvaliaPtzControl	m_control;

			// ACCESSOR:
			internal LorvaliaPtzControl PTZControl
			{
				get
				{
					return m_control;
				}
			}
		}


		// A BaseMedSink implementation representing the PTZ input media
		// Provides limited lifetime control to our containing class
		// all that it really provides is access to the media stream
		internal class LorvaliaPtzSink : BaseMedSink
		{
			internal LorvaliaPtzSink(string strName, LorvaliaPtzControl ctrl) : base(strName)
			{
				m_control	= ctrl;
			}

			protected override void OnSourceRegister()
			{
				m_control.AddRef();
				base.OnSourceRegister();
			}

			protected override void OnSourceUnregister()
			{
				// The base unregister runs before the reference is dropped, because dropping the
				// last reference disposes the control and this sink with it.
				base.OnSourceUnregister();
				m_control.ReleaseRef();
			}

			protected override bool ImplCanHandle(MediaDescription desc)
			{
				return desc.MajorType == MediaMajorType.MMT_DATA;
			}

			protected override void ImplControlSink(MediaSnkCtrl ctrl, object data)
			{
				// nothing to control
			}

			protected override void ImplSendMedia(MediaPacket mPacket)
			{
				m_control.SendPtzData(mPacket.PayLoadDataCopy);
			}

			// LorvaliaPtzControl instance
			private LorvaliaPtzControl	m_control;

			// ACCESSOR:
			internal LorvaliaPtzControl PTZControl
			{
				get
				{
					return m_control;
				}
			}
		}

		// Constructor(s)
		//
		internal LorvaliaPtzControl(CSScheduler sched, string sourceName, string sinkName,
								NetNode device, string username, string password)
		{
			m_dest		= device;
			m_username	= username;
			m_password	= password;
			m_sched		= sched;
			// A port of 0 means none was given, so the control link falls back to 1756. This
			// changes the endpoint held in m_dest, and every later connection uses it.
			if(m_dest.Port == 0)
                m_dest.Port = LorvaliaAccess.RCP_WKP;

			try
			{
				m_source	= new LorvaliaPtzSource(sourceName, this);
				m_sink		= new LorvaliaPtzSink(sinkName, this);
				m_msgInfo	= new LorvaliaMessageInfo("Lorvalia PTZ control for " + m_dest.ToString());
				CreateNewConnection();
			}
			catch(Exception e)
			{
				// Whatever the constructor already built (source, sink or a half-made connection)
				// is torn down before the error is passed on.
				Dispose();
				throw e;
			}
		}

		// private local lock helpers
		//
		// Returns a lock instance for the SyncRoot.
		internal SafeLock SyncRoot { get { return m_lock; } }

		private SafeLock	m_lock	= new NetMedEx.Utility.SafeLock();

		// Lifetime control wrt to the Source and Sink, the instance is disposed
		// when the last reference is released.
		private void AddRef()
		{
			using(this.SyncRoot.Enter())
			{
				m_refCount++;
			}
		}
		private void ReleaseRef()
		{
			using(this.SyncRoot.Enter())
			{
				m_refCount--;
				// The count is decremented and checked under the lock, so only the release that
				// takes it to zero or below runs Dispose, and it does so while still holding the
				// lock.
				if(m_refCount <= 0)
				{
					Dispose();
				}
			}
		}

		// Constructor helper function
		// This method is used to recreate a connection after a
		// failure.
		void CreateNewConnection()
		{
			LOG.INFO_SDK("Creating new PTZ connection for {0}", m_dest.ToString());

			// The assumption is that there is no connection
			// initially and we should establish one.
			if(m_ctrlConn != null)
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

			m_ctrlConn = new LorvaliaTcpConnection(m_dest, this, m_msgInfo, CONTROL_EVENTS, m_username, m_password);
			m_ctrlConn.ConnectionLost += new EventHandler(OnControlConnectionLost);
		}

		// Called by LorvaliaTcpConnection when the connection goes down
		void OnControlConnectionLost(Object sender, EventArgs e)
		{
			LOG.INFO_SDK("PTZ connection for {0} has been lost!", m_dest.ToString());

			using(this.SyncRoot.Enter())
			{
				// Check to see if we are in the Source process of being
				// destructed
				if(!m_disposed)
				{
					LOG.INFO_SDK("PTZ connection for {0} has been lost! Retry in {1} ms", m_dest.ToString(), CONTROL_RECONNECT_TIME_MS);

					try
					{
						Galvoza.Core.Access.AccRouter.GetInstance().SendEvent("devcommslost", m_source.SourceName, this);
					}
					catch(Exception ex)
					{
						LOG.ERROR("Unable to send comms lost event", ex);
					}

					// Schedule a reconnect
					m_schedArgs = m_sched.Schedule(DateTime.UtcNow.AddMilliseconds(CONTROL_RECONNECT_TIME_MS), new CSScheduleCallback(OnControlReconnect), this);
				}
			}

			LOG.INFO_SDK("OnControlConnectionLost complete for PTZ connection {0}", m_dest.ToString());
		}

		// Attempt to reconnect a source to the inciting device
		// Normally called by the Scheduler
		private void OnControlReconnect(CSScheduleArgs schedArgs)
		{
			using(this.SyncRoot.Enter())
			{
				// Check to see if we are in the Source process of being
				// destructed
				if(m_disposed)
				{
					return;
				}

				try
				{
					// Create a new connection
					CreateNewConnection();

					// Dont reschedule
					m_schedArgs = null;
				}
				catch
				{
					// The connection failed, schedule another attempt
					if(m_sched != null)
						m_schedArgs	= m_sched.Schedule(DateTime.UtcNow.AddMilliseconds(CONTROL_RECONNECT_TIME_MS), new CSScheduleCallback(OnControlReconnect), this);
					return;
				}

				try
				{
					// This event is sent only when the reconnect succeeded.
					Galvoza.Core.Access.AccRouter.GetInstance().SendEvent("devcommsrestored", m_source.SourceName, this);
				}
				catch(Exception e)
				{
					LOG.ERROR("Unable to send comms restored event", e);
				}
			}
		}

		// Smart Object Management
		//
		~LorvaliaPtzControl()
		{
			InternalDispose(false);
		}

		public void Dispose()
		{
			GC.SuppressFinalize(this);
			InternalDispose(true);
		}

		protected void InternalDispose(bool disposing)
		{
			using(this.SyncRoot.Enter())
			{
				if(!m_disposed)
				{
					if(disposing)
					{
						// cancel reconnect scheduling
						if(m_schedArgs != null)
						{
							// The scheduler is cleared only when a retry was pending, so a later
							// failed reconnect checks m_sched for null before scheduling again.
							m_sched.Cancel(m_schedArgs);
							m_sched = null;
							m_schedArgs = null;
						}

						// Then Sink
						if(m_sink != null)
						{
							try
							{
								m_sink.Dispose();
							}
							finally
							{
								m_sink = null;
							}
						}

						// Then Source
						if(m_source != null)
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

						// Then the connection
						if(m_ctrlConn != null)
						{
							try
							{
								LOG.INFO_SDK("Closing control connection to PTZ {0}", m_dest.ToString());
								m_ctrlConn.Dispose();
							}
							finally
							{
								m_ctrlConn = null;
							}
						}
					}

					// Only managed cleanup depends on disposing; the flag is set either way so a
					// second Dispose or the finalizer does nothing.
					m_disposed = true;
				}
			}
		}

		// ACCESSOR:
		// Read-only accessor properties to the m_source and m_sink members.
		// The m_source and m_sink objects may be null.
		internal IMediaSource Source
		{
			get
			{
				return m_source;
			}
		}

		internal IMediaSink Sink
		{
			get
			{
				return m_sink;
			}
		}

		// Helper method that takes care of a repetitive task i.e. forming a Lorvalia
		// element to send data on the PTZ control channel
		private void SendPtzData(byte[] abData)
		{
			// Form the Lorvalia Request Msg
			LorvaliaMessBicomReq reqPCMsg= new LorvaliaMessBicomReq();
			reqPCMsg.DestinationEndPoint= m_dest;
			reqPCMsg.NumericDescriptor	= 0;
			reqPCMsg.Action				= RCP_ACTION.REQUEST;
			reqPCMsg.DataType			= RCP_DATA_TYPE.P_OCTET;
			reqPCMsg.Write				= true;
			reqPCMsg.Data				= abData;
			// Between a drop and the next reconnect, m_ctrlConn may be gone; the data is then dropped.
			LorvaliaTcpConnection conn = m_ctrlConn;
			if(conn == null)
			{
				LOG.WARN_SDK("No PTZ connection for {0}, data dropped", m_dest.ToString());
				return;
			}
			conn.SendMessage(reqPCMsg, false);
		}

		// IMessageHanlder members
		public void OnError(IPEndPoint endPoint)
		{
		}

		public void OnMessage(BinaryMessage bin)
		{
			// Service BICOM commands
			try
			{
				string strDestName	= "0.0.0.0";
				NetNode remote		= new NetNode(strDestName);
				if(bin.MessageEndPoint is IPEndPoint)
				{
					IPEndPoint destEp = (IPEndPoint)bin.MessageEndPoint;
					remote = new NetNode(destEp);
				}

				LorvaliaMessage mess = (LorvaliaMessage)bin;
				switch(mess.Tag)
				{
					case RCP_MESS_TAG.BICOM_COMMAND:
						if(bin is LorvaliaMessError)
						{
							LOG.WARN_SDK("BICOM_COMMAND error message: {0} for device {1}", mess.Action.ToString(), remote.ToString());
						}
						else if(bin is LorvaliaMessBicomReply)
						{
							LorvaliaMessBicomReply blMess = (LorvaliaMessBicomReply)bin;
							// A BICOM reply's payload goes out on the PTZ source stream, stamped
							// with the current time in 90 kHz RTP units.
							m_source.SendPtzData(blMess.Data);
						}
						break;

					case RCP_MESS_TAG.TIMEOUT_WARNING:
						LOG.INFO_SDK("BIO received timeout warning - " + remote.ToString());

						// Create the refresh timeout
						LorvaliaRefresh refresh = new LorvaliaRefresh(m_ctrlConn, m_sched, remote);
						try
						{
							refresh.Refresh();
						}
						finally
						{
							refresh.Dispose();
						}
						break;
				}
			}
			catch(Exception e)
			{
				// Message errors are logged and swallowed, so one bad message does not stop the
				// connection's message handling.
				LOG.ERROR("Error parsing message", e);
			}
		}

		// Private Data Members
		// The scheduler is used for reconnect
		private CSScheduler m_sched;
		private CSScheduleArgs m_schedArgs;
		private NetNode m_dest;
		private LorvaliaMessageInfo m_msgInfo;

		private LorvaliaTcpConnection m_ctrlConn;
		private LorvaliaPtzSource m_source;
		private LorvaliaPtzSink m_sink;
		private bool m_disposed;
		private int m_refCount;

		private String m_username;
		private String m_password;
	}
}
