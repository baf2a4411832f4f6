using System;
using System.Collections.Generic;
using System.Net;
using Galvoza.Core.Access;
using Galvoza.Core.Logging;
using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Lorvalia
{
	// Alarm events of the subscribed devices: each device gets a control connection registered
	// for its state messages, which go to the router as device events on the device's paths.
	internal class LorvaliaEventSource : IDisposable
	{
		private static readonly RCP_MESS_TAG[] DEVICE_EVENTS = new RCP_MESS_TAG[] { RCP_MESS_TAG.TIMEOUT_WARNING,
			RCP_MESS_TAG.ST_INPUT_PIN, RCP_MESS_TAG.ST_OUTPUT_RELAY, RCP_MESS_TAG.ST_MOTION_ALARM, RCP_MESS_TAG.ST_VIDEO_ALARM };
		private static readonly int CONTROL_RECONNECT_TIME_MS = 2000;

		private CSScheduler m_sched;
		private Dictionary<string, DeviceEvents> m_devices = new Dictionary<string, DeviceEvents>();
		private bool m_disposed;
		private SafeLock m_lock = new SafeLock();
		private SafeLock SyncRoot { get { return m_lock; } }

		internal LorvaliaEventSource(CSScheduler sched)
		{
			m_sched = sched;
		}

		// Connect to the device for its events, unless it is connected already
		internal bool Establish(NetNode device, string username, string password)
		{
			using(SyncRoot.Enter())
			{
				if(m_disposed)
					return false;

				if(m_devices.ContainsKey(device.ToString()))
					return true;

				try
				{
					m_devices.Add(device.ToString(), new DeviceEvents(this, device, username, password));
				}
				catch(Exception e)
				{
					LOG.ERROR("Unable to connect for the events of " + device.ToString(), e);
					return false;
				}
			}
			return true;
		}

		internal bool Remove(NetNode device)
		{
			DeviceEvents dev;
			using(SyncRoot.Enter())
			{
				if(!m_devices.TryGetValue(device.ToString(), out dev))
					return false;

				m_devices.Remove(device.ToString());
			}
			dev.Dispose();
			return true;
		}

		public void Dispose()
		{
			List<DeviceEvents> devices;
			using(SyncRoot.Enter())
			{
				m_disposed = true;
				devices = new List<DeviceEvents>(m_devices.Values);
				m_devices.Clear();
			}
			foreach(DeviceEvents dev in devices)
			{
				try{dev.Dispose();}
				catch{}
			}
		}

		private void SendEvent(string name, string source)
		{
			try
			{
				AccRouter.GetInstance().SendEvent(name, source, this);
			}
			catch(Exception ex)
			{
				LOG.ERROR("Unable to send event " + name + " for " + source, ex);
			}
		}

		/**
		*	The event connection of one device
		*/
		private sealed class DeviceEvents : IMessageHandler, IDisposable
		{
			private LorvaliaEventSource m_owner;
			private NetNode m_dest;
			private string m_username;
			private string m_password;
			private string m_target;
			private LorvaliaMessageInfo m_msgInfo;
			private LorvaliaTcpConnection m_ctrlConn;
			private CSScheduleArgs m_schedArgs;
			private bool m_disposed;
			private SafeLock m_lock = new SafeLock();

			public DeviceEvents(LorvaliaEventSource owner, NetNode dest, string username, string password)
			{
				m_owner = owner;
				m_dest = dest;
				m_username = username;
				m_password = password;
				m_target = "/lorvalia/" + dest.ToString();
				m_msgInfo = new LorvaliaMessageInfo("Lorvalia events for " + dest.ToString());

				CreateNewConnection();
			}

			private void CreateNewConnection()
			{
				LOG.INFO_SDK("Creating new event connection for {0}", m_dest.ToString());

				if(m_ctrlConn != null)
				{
					try{ m_ctrlConn.Dispose();}
					finally{m_ctrlConn = null;}
				}

				m_ctrlConn = new LorvaliaTcpConnection(m_dest, this, m_msgInfo, DEVICE_EVENTS, m_username, m_password);
				m_ctrlConn.ConnectionLost += new EventHandler(OnControlConnectionLost);
			}

			private void OnControlConnectionLost(Object sender, EventArgs e)
			{
				using(m_lock.Enter())
				{
					if(m_disposed)
						return;

					LOG.INFO_SDK("Event connection for {0} has been lost! Retry in {1} ms", m_dest.ToString(), CONTROL_RECONNECT_TIME_MS);
					m_owner.SendEvent("devcommslost", m_target);
					m_schedArgs = m_owner.m_sched.Schedule(DateTime.UtcNow.AddMilliseconds(CONTROL_RECONNECT_TIME_MS), new CSScheduleCallback(OnControlReconnect), this);
				}
			}

			private void OnControlReconnect(CSScheduleArgs schedArgs)
			{
				using(m_lock.Enter())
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
						m_schedArgs = m_owner.m_sched.Schedule(DateTime.UtcNow.AddMilliseconds(CONTROL_RECONNECT_TIME_MS), new CSScheduleCallback(OnControlReconnect), this);
						return;
					}
					m_owner.SendEvent("devcommsrestored", m_target);
				}
			}

			public void Dispose()
			{
				using(m_lock.Enter())
				{
					if(m_disposed)
						return;

					m_disposed = true;
					if(m_schedArgs != null)
					{
						m_owner.m_sched.Cancel(m_schedArgs);
						m_schedArgs = null;
					}
					if(m_ctrlConn != null)
					{
						try{m_ctrlConn.Dispose();}
						finally{m_ctrlConn = null;}
					}
				}
			}

			/**
			*	IMessageHandler interface
			*/
			public void OnError(IPEndPoint endPoint)
			{
			}

			// Device numbers (pins, relays, video inputs) start at 1, the paths at 0
			public void OnMessage(BinaryMessage bin)
			{
				try
				{
					LorvaliaMessage msg = (LorvaliaMessage)bin;

					switch(msg.Tag)
					{
						case RCP_MESS_TAG.TIMEOUT_WARNING:
							LorvaliaRefresh refresh = new LorvaliaRefresh(m_ctrlConn, m_owner.m_sched, m_dest);
							try{refresh.Refresh();}
							finally{refresh.Dispose();}
							break;

						case RCP_MESS_TAG.ST_INPUT_PIN:
						{
							LorvaliaMessInputPinStateMess mess = (LorvaliaMessInputPinStateMess)bin;
							m_owner.SendEvent(mess.Value ? "devalarmtrue" : "devalarmfalse", m_target + "/bio/source/" + (mess.Pin - 1));
							break;
						}

						case RCP_MESS_TAG.ST_OUTPUT_RELAY:
						{
							LorvaliaMessOutputRelayStateMess mess = (LorvaliaMessOutputRelayStateMess)bin;
							m_owner.SendEvent(mess.Value ? "devoutputtrue" : "devoutputfalse", m_target + "/bio/sink/" + (mess.Relay - 1));
							break;
						}

						case RCP_MESS_TAG.ST_MOTION_ALARM:
						{
							LorvaliaMessMotionAlarmStateMess mess = (LorvaliaMessMotionAlarmStateMess)bin;
							m_owner.SendEvent(mess.State ? "devmotiondetect" : "devmotionstopped", m_target + "/video/source/" + (mess.VideoInput - 1) + "0");
							break;
						}

						case RCP_MESS_TAG.ST_VIDEO_ALARM:
						{
							LorvaliaMessVideoAlarmStateMess mess = (LorvaliaMessVideoAlarmStateMess)bin;
							m_owner.SendEvent(mess.State ? "devvideoloss" : "devvideodetect", m_target + "/video/source/" + (mess.VideoInput - 1) + "0");
							break;
						}
					}
				}
				catch(Exception e)
				{
					LOG.ERROR("Error parsing message", e);
				}
			}
		}
	}
}
