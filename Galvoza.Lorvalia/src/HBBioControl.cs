using System;
using System.Net;
using Galvoza.Core.Logging;
using Galvoza.Core.Media;
using Galvoza.Core.Access;
using Galvoza.Core.Utilities;
using Galvoza.Core.Messaging;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Lorvalia
{
	// BIO control class
	internal sealed class HBBioControl : IDisposable, IMessageHandler
	{
		private static readonly Galvoza.Core.Media.MediaDescription sm_desc = new MediaDescription(MediaMajorType.MMT_DATA, MediaMinorType.MMT_DATA_BIO, MediaFamilyType.MFT_LORVALIA, ProfileType.PFL_NONE);
		private static readonly RCP_MESS_TAG[] CONTROL_EVENTS = new RCP_MESS_TAG[] { RCP_MESS_TAG.TIMEOUT_WARNING, RCP_MESS_TAG.ST_INPUT_PIN, RCP_MESS_TAG.ST_OUTPUT_RELAY };
		private static readonly int CONTROL_RECONNECT_TIME_MS = 2000;

		private BioSink m_sink;
		private BioSource m_source;
		private int m_refCount;
		private bool m_disposed;

		private NetNode m_dest;
		private string m_username;
		private string m_password;	
		private LorvaliaMessageInfo m_msgInfo;
		private LorvaliaTcpConnection m_ctrlConn;			// Control connection used to send commands
		private CSScheduler m_sched;						// Used to reconnect
		private CSScheduleArgs m_schedArgs;					// If NULL then we are not attempting to reconnect
		private SafeLock m_lock = new SafeLock();
		private SafeLock SyncRoot { get { return m_lock; } }

		public HBBioControl(CSScheduler sched, string sourceName, string sinkName, NetNode dest, string username, string password)
		{
			m_sched = sched;
			m_username = username;
			m_password = password;

			if(dest == null)
				throw new ArgumentNullException();

			if(dest.Port == 0)
                dest.Port = LorvaliaAccess.RCP_WKP;
	
			m_dest = dest;

			try
			{
				m_sink = new BioSink(sinkName, this);
				m_source = new BioSource(sourceName, sm_desc, this);
				m_msgInfo = new LorvaliaMessageInfo("Lorvalia BIO control for "+dest.ToString());

				CreateNewConnection();
			}
			catch(Exception e)
			{
				Dispose();
				throw e;
			}

		}

		// Create a new control connection
		private void CreateNewConnection()
		{
			LOG.INFO_SDK("Creating new BIO connection for {0}", m_dest.ToString());

			if(m_ctrlConn != null)
			{
				try{ m_ctrlConn.Dispose();}
				finally{m_ctrlConn = null;}
			}

			m_ctrlConn = new LorvaliaTcpConnection(m_dest, this, m_msgInfo, CONTROL_EVENTS, m_username, m_password);
			m_ctrlConn.ConnectionLost += new EventHandler(OnControlConnectionLost);
		}
	
		private void OnControlConnectionLost(Object sender, EventArgs e)
		{
			LOG.INFO_SDK("BIO connection for {0} has been lost!", m_dest.ToString());

			using(SyncRoot.Enter())
			{
				if(m_disposed)
					return;

				LOG.INFO_SDK("BIO connection for {0} has been lost! Retry in {1} ms", m_dest.ToString(), CONTROL_RECONNECT_TIME_MS);

				try
				{
					AccRouter router = AccRouter.GetInstance();
					router.SendEvent("devcommslost", m_source.SourceName, this);
				}
				catch(Exception ex)
				{
					LOG.ERROR("Unable to send comms lost event", ex);
				}

				m_schedArgs = m_sched.Schedule(DateTime.UtcNow.AddMilliseconds(CONTROL_RECONNECT_TIME_MS), new CSScheduleCallback(OnControlReconnect), this);

			}

			LOG.INFO_SDK("OnControlConnectionLost complete for BIO connection {0}", m_dest.ToString());

		}

		private void OnControlReconnect(CSScheduleArgs schedArgs)
		{
			using(SyncRoot.Enter())
			{
				if(m_disposed)
					return;

				try
				{
					CreateNewConnection();
					m_schedArgs = null;
				}
				catch
				{
					// Reschedule the timer
					if(m_sched != null)
						m_schedArgs = m_sched.Schedule(DateTime.UtcNow.AddMilliseconds(CONTROL_RECONNECT_TIME_MS), new CSScheduleCallback(OnControlReconnect), this);
					return;
				}

				try
				{
					AccRouter router = AccRouter.GetInstance();
					router.SendEvent("devcommsrestored", m_source.SourceName, this);
				}
				catch(Exception ex)
				{
					LOG.ERROR("Unable to send comms restored event", ex);
				}
			}
		}

		// Send BIO data to the device
		private void SendBioData(byte[] data)
		{
			LorvaliaMessOutputRelayStateReq msg = new LorvaliaMessOutputRelayStateReq();
			msg.DestinationEndPoint = m_dest;
			msg.NumericDescriptor = data[0];
			msg.Write = true;
            msg.State = data[1] == 1;
			// Between a drop and the next reconnect, m_ctrlConn may be gone; the data is then dropped.
			LorvaliaTcpConnection conn = m_ctrlConn;
			if(conn == null)
			{
				LOG.WARN_SDK("No BIO connection for {0}, data dropped", m_dest.ToString());
				return;
			}
			conn.SendMessage(msg, false);
		}

		// This is called whenever we create a stream and a reference is getting created
		private void AddRef()
		{
			using(SyncRoot.Enter())
				m_refCount++;
		}

		// This is called whenever stream references go away
		private void ReleaseRef()
		{
			using(SyncRoot.Enter())
			{
				m_refCount--;

				if(m_refCount == 0)
					Dispose();
			}
		}

		// Source used for sending BIO events from the device.  Sends events like input state and output
		// relay state (so that a change in the device will make the watcher framework update the properties)
		public IMediaSource Source			{get{return m_source;}}
		public IMediaSink Sink				{get{return m_sink;}}

		~HBBioControl()
		{
			InternalDispose(false);
		}

		public void Dispose()
		{
			GC.SuppressFinalize(this);
			InternalDispose(true);
		}

		private void InternalDispose(bool disposing)
		{
			using(SyncRoot.Enter())
			{
				if(!m_disposed)
				{
					if(disposing)
					{
						if(m_schedArgs != null)
						{
							m_sched.Cancel(m_schedArgs);
							m_sched = null;
							m_schedArgs = null;
						}

						if(m_sink != null)
						{
							try{m_sink.Dispose();}
							finally{m_sink = null;}
						}

						if(m_source != null)
						{
							try{m_source.Dispose();}
							finally{m_source = null;}
						}

						if(m_ctrlConn != null)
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

					m_disposed = true;
				}
			}
		}

		/**
		*	IMessageHandler interface
		*/
		public void OnError(IPEndPoint endPoint)
		{
		}

		public void OnMessage(BinaryMessage bin)
		{
			try
			{
				string nullStr = "0.0.0.0";
				NetNode node = new NetNode(nullStr);

				if(bin.MessageEndPoint is IPEndPoint)
				{
					// Just send the event up.  No need to send a reply
					IPEndPoint ep = (IPEndPoint)bin.MessageEndPoint;
					node = new NetNode(ep);
				}

				LorvaliaMessage msg = (LorvaliaMessage)bin;

				switch(msg.Tag)
				{
					case RCP_MESS_TAG.TIMEOUT_WARNING:

						LOG.INFO_SDK("BIO received timeout warning - " + node.ToString());

						// Refresh all controldata from the device.  It doesn't usually send us anything
						// but if we got this, it means that it is changed
						LorvaliaRefresh refresh = new LorvaliaRefresh(m_ctrlConn, m_sched, node);

						try{refresh.Refresh();}
						finally{refresh.Dispose();}
						break;

					case RCP_MESS_TAG.ST_INPUT_PIN:
					{
						// Convert the message to BIO
						LorvaliaMessInputPinStateMess mess = (LorvaliaMessInputPinStateMess)bin;

						LOG.INFO_SDK("BIO Input_Pin_State: {0} for device {1} Pin={2} Value={3}", msg.Action.ToString(), node.ToString(), mess.Pin, mess.Value);

						m_source.SendBioData(mess.Pin, mess.Value, false);
						break;
					}

					case RCP_MESS_TAG.ST_OUTPUT_RELAY:
					{
						// Convert the message to BIO
						LorvaliaMessOutputRelayStateMess mess = (LorvaliaMessOutputRelayStateMess)bin;

						LOG.INFO_SDK("BIO Output_Relay_State: {0} for device {1} Relay={2} Value={3}", msg.Action.ToString(), node.ToString(), mess.Relay, mess.Value);

						m_source.SendBioData(mess.Relay, mess.Value, true);
						break;
					}
				}

			}
			catch(Exception e)
			{
				LOG.ERROR("Error parsing message", e);
			}
		}

		/**
		*	Source class - used for sending BIO events
		*/
		private sealed class BioSource : BaseMedSrc
		{
			private HBBioControl m_control;

			public BioSource(string name, MediaDescription desc, HBBioControl control) : base(name, desc)
			{
				if(control == null)
					throw new ArgumentNullException();

				m_control = control;
				this.RxTimeout = -1;			// Disable rx timeout since is a constantly on stream
				this.CleanUp = false;					// BIO stream is always on so we don't need to clean it up
				this.InitTimeout = -1;
			}

			override protected void OnSinkAttach()
			{
				m_control.AddRef();
				base.OnSinkAttach();
			}

			override protected void OnSinkDetach()
			{
				m_control.ReleaseRef();
				base.OnSinkDetach();
			}

			public void SendBioData(ushort pin, bool state, bool output)
			{
				// Create and send a Media packet containing the data
				byte[] data = new byte[3];
				data[0] = (byte)pin;
				data[1] = (byte)(state ? 1 : 0);
				data[2] = (byte)(output ? 1 : 0);

				ulong ts = this.Get90KHzTimestamp();
				MediaDescription mDesc = new MediaDescription(MediaMajorType.MMT_DATA, MediaMinorType.MMT_DATA_BIO, MediaFamilyType.MFT_LORVALIA, ProfileType.PFL_NONE);
				SrcProfInfo info = new SrcProfInfo(mDesc, ts);

				MediaPacket mPacket = new MediaPacket(info, data);
				base.SendMediaToSinks(mPacket);
			}
		}

		/**
		*	Sink class - used for sending BIO events
		*/
		private sealed class BioSink : BaseMedSink
		{
			private HBBioControl m_control;

			public BioSink(string name, HBBioControl control) : base(name)
			{
				if(control == null)
					throw new ArgumentNullException();

				m_control = control;
			}

			override protected bool ImplCanHandle(MediaDescription desc)
			{
				// Indicate that we can handle any BIO stream
				if(desc.MajorType == MediaMajorType.MMT_DATA)
					return true;

				return false;
			}

			// Control the sink
			override protected void ImplControlSink(MediaSnkCtrl ctrl, Object data)
			{

			}

			// Handle a packet
			override protected void ImplSendMedia(MediaPacket mPacket)
			{
				m_control.SendBioData(mPacket.PayLoadDataCopy);
			}

			override protected void OnSourceRegister()
			{
				m_control.AddRef();
				base.OnSourceRegister();
			}

			override protected void OnSourceUnregister()
			{
				base.OnSourceUnregister();
				m_control.ReleaseRef();
			}
		}

	}

}
