using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using Galvoza.Core.Access;
using Galvoza.Core.DataConn;
using Galvoza.Core.Logging;
using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Lorvalia
{
	// This PC as an RCP+ monitor (video wall): clients connect, read its identity and layouts, and
	// the layout changes, connects and disconnects they write go to the router as events on
	// EVENT_ROOT + "/<monitor>/<tile>/...".
	internal class RCPPlusServer : IDisposable
	{
		// Parameter names, as the access layer's commands spell them
		private const string DEVICE_NAME = "devicename";
		private const string DEVICE_TYPE = "devicetype";
		private const string DEVICE_IP = "deviceaddress";
		private const string DEVICE_SUBNET = "devicemask";
		private const string DEVICE_GATEWAY = "devicegateway";
		private const string DEVICE_MAC = "devicemac";
		private const string DEVICE_SWVER = "deviceswver";
		private const string DEVICE_HWVER = "devicehwver";
		private const string LAYOUTS = "vidoslayouts";
		private const string LAYOUT = "vidoslayout";
		private const string USERNAME = "username";
		private const string PASSWORD = "password";

		private const string EVENT_ROOT = "/lorvalia/vidosevents";
		// The server is one monitor; its tiles are the numeric descriptors 1, 2, ...
		private const int MONITOR = 1;

		private Hashtable m_params = Hashtable.Synchronized(new Hashtable());
		private TcpConnListener m_listener;
		private LorvaliaMessageInfo m_msgInfo;
		private List<RCPClient> m_clients = new List<RCPClient>();
		private ushort m_nLastClientID;
		private bool m_disposed;
		private SafeLock m_lock = new SafeLock();
		private SafeLock SyncRoot { get { return m_lock; } }

		internal RCPPlusServer(string deviceName, string deviceType, NetNode localAddr, string username, string password,
			string deviceMac, string deviceAddress, string deviceMask, string deviceGateWay, string deviceHwVersion,
			string deviceSwVersion, ushort[] layouts, ushort layout)
		{
			m_params[DEVICE_NAME] = deviceName;
			m_params[DEVICE_TYPE] = deviceType;
			m_params[USERNAME] = username;
			m_params[PASSWORD] = password;
			m_params[DEVICE_MAC] = deviceMac;
			m_params[DEVICE_IP] = deviceAddress;
			m_params[DEVICE_SUBNET] = deviceMask;
			m_params[DEVICE_GATEWAY] = deviceGateWay;
			m_params[DEVICE_HWVER] = deviceHwVersion;
			m_params[DEVICE_SWVER] = deviceSwVersion;
			m_params[LAYOUTS] = layouts;
			m_params[LAYOUT] = layout;

			if(localAddr.Port == 0)
				localAddr.Port = LorvaliaAccess.RCP_WKP;

			m_msgInfo = new LorvaliaMessageInfo("RCP+ server on " + localAddr.ToString());
			m_listener = new TcpConnListener(localAddr, "RCP+ server on " + localAddr.ToString());
			m_listener.StartListening(new TcpConnHandler(OnConnection), 5);
		}

		// A new value for one of the parameters above; a new layout is told to the clients that
		// registered for layout changes
		internal void SetParam(string name, object value)
		{
			if(name == LAYOUT)
				value = Convert.ToUInt16(value);

			m_params[name] = value;

			if(name == LAYOUT)
			{
				foreach(RCPClient client in Clients)
					client.SendLayoutChange((ushort)value);
			}
		}

		private RCPClient[] Clients
		{
			get
			{
				using(SyncRoot.Enter())
					return m_clients.ToArray();
			}
		}

		private void OnConnection(TcpConn conn)
		{
			using(SyncRoot.Enter())
			{
				if(m_disposed)
				{
					conn.Close();
					return;
				}

				try
				{
					m_clients.Add(new RCPClient(this, conn));
				}
				catch(Exception e)
				{
					LOG.ERROR("Unable to serve RCP+ client", e);
				}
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

		public void Dispose()
		{
			using(SyncRoot.Enter())
			{
				if(m_disposed)
					return;

				m_disposed = true;
				m_listener.Dispose();
			}
			foreach(RCPClient client in Clients)
				client.Dispose();
		}

		/**
		*	One client connection
		*/
		private sealed class RCPClient : IMessageHandler, IDisposable
		{
			private RCPPlusServer m_server;
			private LorvaliaTcpConnection m_conn;
			private bool m_registered;
			private RCP_MESS_TAG[] m_events = new RCP_MESS_TAG[0];

			public RCPClient(RCPPlusServer server, TcpConn conn)
			{
				m_server = server;
				m_conn = new LorvaliaTcpConnection(conn, this, server.m_msgInfo, null, null, null);
				m_conn.ConnectionLost += new EventHandler(OnConnectionLost);
				m_conn.StartReceiving();
			}

			private object this[string name]
			{
				get { return m_server.m_params[name]; }
			}

			// Closed later: the connection still holds its own lock while it reports the loss
			private void OnConnectionLost(object sender, EventArgs e)
			{
				System.Threading.ThreadPool.QueueUserWorkItem(delegate { Dispose(); });
			}

			public void Dispose()
			{
				using(m_server.SyncRoot.Enter())
					m_server.m_clients.Remove(this);

				m_conn.Dispose();
			}

			// Tell a client that registered for it about a new layout
			public void SendLayoutChange(ushort layout)
			{
				if(!m_registered || Array.IndexOf(m_events, RCP_MESS_TAG.LAYOUT_CHANGE) < 0)
					return;

				LorvaliaMessLayoutChangeReply mess = new LorvaliaMessLayoutChangeReply();
				mess.Action = RCP_ACTION.MESSAGE;
				mess.Write = false;
				mess.Config = layout;
				m_conn.SendMessage(mess, false);
			}

			/**
			*	IMessageHandler interface
			*/
			public void OnError(IPEndPoint endPoint)
			{
			}

			// Identity and layouts are told to any client; writes need a registration with this
			// server's user name and password
			public void OnMessage(BinaryMessage bin)
			{
				try
				{
					LorvaliaMessage req = (LorvaliaMessage)bin;
					LorvaliaMessage reply = null;

					if(req is LorvaliaMessRegisterReq)
					{
						LorvaliaMessRegisterReq reg = (LorvaliaMessRegisterReq)req;
						LorvaliaMessRegisterReply regReply = new LorvaliaMessRegisterReply();
						m_registered = reg.Password == "+" + this[USERNAME] + ":" + this[PASSWORD] + "+";
						regReply.Result = m_registered ? RCP_RESULT.SUCCESS : RCP_RESULT.FAILURE;
						if(m_registered)
						{
							m_events = reg.EventTags;
							using(m_server.SyncRoot.Enter())
								regReply.NewClientID = ++m_server.m_nLastClientID;
						}
						reply = regReply;
					}
					else if(req is LorvaliaMessSoftwareVerReq)
					{
						LorvaliaMessSoftwareVerReply ver = new LorvaliaMessSoftwareVerReply();
						ver.SwVersion = (string)this[DEVICE_SWVER];
						reply = ver;
					}
					else if(req is LorvaliaMessHardwareVerReq)
					{
						LorvaliaMessHardwareVerReply ver = new LorvaliaMessHardwareVerReply();
						ver.HwVersion = (string)this[DEVICE_HWVER];
						reply = ver;
					}
					else if(req is LorvaliaMessUnitNameReq)
					{
						LorvaliaMessUnitNameReply name = new LorvaliaMessUnitNameReply();
						name.UnitName = (string)this[DEVICE_NAME];
						reply = name;
					}
					else if(req is LorvaliaMessMonitorNameReq)
					{
						LorvaliaMessMonitorNameReply name = new LorvaliaMessMonitorNameReply();
						name.MonitorName = (string)this[DEVICE_NAME];
						reply = name;
					}
					else if(req is LorvaliaMessCapsListReq)
					{
						reply = new LorvaliaMessCapsListReply();
					}
					else if(req is LorvaliaMessLayoutConfigReq)
					{
						LorvaliaMessLayoutConfigReply configs = new LorvaliaMessLayoutConfigReply();
						configs.Configs = (ushort[])this[LAYOUTS];
						reply = configs;
					}
					else if(req is LorvaliaMessLayoutChangeReadReq)
					{
						LorvaliaMessLayoutChangeReply layout = new LorvaliaMessLayoutChangeReply();
						layout.Config = (ushort)this[LAYOUT];
						reply = layout;
					}
					else if(req is LorvaliaMessKeepaliveReq)
					{
						reply = new LorvaliaMessKeepaliveReply();
					}
					else if(m_registered)
					{
						reply = OnWrite(req);
					}

					if(reply == null)
						return;

					// The reply answers the request's sequence number, with the action and write
					// flag that its class is keyed on
					RCP_MESS_TYPE key = (RCP_MESS_TYPE)((MessageKey)reply.GetType().GetCustomAttributes(typeof(MessageKey), false)[0]).Key;
					reply.Action = RCP_ACTION.REPLY;
					reply.Write = (key & RCP_MESS_TYPE.WRITE) == RCP_MESS_TYPE.WRITE;
					reply.SessionID = req.SessionID;
					reply.NumericDescriptor = req.NumericDescriptor;
					reply.CommitMessage();
					reply.Sequence = req.Sequence;
					m_conn.Send(reply);
				}
				catch(Exception e)
				{
					LOG.ERROR("Error parsing message", e);
				}
			}

			// Writes of a registered client: a layout for the wall, or a stream to show on, or
			// take off, the tile of the numeric descriptor
			private LorvaliaMessage OnWrite(LorvaliaMessage req)
			{
				string tile = EVENT_ROOT + "/" + MONITOR + "/" + (req.NumericDescriptor - 1);

				if(req is LorvaliaMessLayoutChangeWriteReq)
				{
					LorvaliaMessLayoutChangeWriteReq change = (LorvaliaMessLayoutChangeWriteReq)req;
					m_server.m_params[LAYOUT] = change.Config;
					m_server.SendEvent("layout", EVENT_ROOT + "/" + MONITOR + "/0/" + change.Config);

					LorvaliaMessLayoutChangeReply layout = new LorvaliaMessLayoutChangeReply();
					layout.Config = change.Config;
					return layout;
				}
				if(req is LorvaliaMessConnectToReq)
				{
					// The stream is the first encoder of the device's line RLine
					LorvaliaMessConnectToReq conn = (LorvaliaMessConnectToReq)req;
					uint addr = conn.DestAddress;
					IPAddress dest = new IPAddress(new byte[] { (byte)(addr >> 24), (byte)(addr >> 16), (byte)(addr >> 8), (byte)addr });
					m_server.SendEvent("connect", tile + string.Format("/lorvalia/udp/{0}/video/source/mpeg4/{1}0", dest, conn.RLine - 1));

					LorvaliaMessConnectToReply connReply = new LorvaliaMessConnectToReply();
					connReply.DestAddress = conn.DestAddress;
					connReply.RLine = conn.RLine;
					connReply.Flags = conn.Flags;
					connReply.OutMajorChannel = conn.OutMajorChannel;
					connReply.OutMinorChannel = conn.OutMinorChannel;
					connReply.PutChannels = conn.PutChannels;
					connReply.InMajorChannel = conn.InMajorChannel;
					connReply.InMinorChannel = conn.InMinorChannel;
					connReply.GetChannels = conn.GetChannels;
					return connReply;
				}
				if(req is LorvaliaMessDisconnectPrimReq)
				{
					m_server.SendEvent("disconnect", tile);
					return new LorvaliaMessDisconnectPrimReply();
				}
				return null;
			}
		}
	}
}
