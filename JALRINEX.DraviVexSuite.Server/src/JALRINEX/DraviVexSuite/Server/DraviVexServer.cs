using System;
using System.Collections;
using System.Net;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;

using JaldeMex.CCTV;
using JaldeMex.CCTV.Discovery;
using JaldeMex.CCTV.Server;
using JaldeMex.CCTV.Server.Store;

namespace JALRINEX.DraviVexSuite.Server
{
	/// <summary>
	/// The DraviVex server that the console (JALRINEX.DraviVexSuite.ServerConsole), the service (JALRINEX.DraviVexSuite.Service) and the licence checker (JALRINEX.DraviVexSuite.ServerLicenseChecker)
	/// start: the stores and services of the server core over files in the current directory, one
	/// <see cref="RCServerBase"/> hosting them, announced to discovery and published over .NET
	/// Remoting for the client applications.
	/// </summary>
	public sealed class DraviVexServer : IRCDiscoverable
	{
		#region Constants

		/// <summary>
		/// The customer ID the server licence is activated under (the one JALRINEX.DraviVexSuite.ServerLicenseChecker activates).
		/// </summary>
		private const string CUSTOMER_ID = "f00c6a05-9ea9-4ddf-954b-b10e549831f1";

		/// <summary>
		/// TCP port of the remoting channel.
		/// </summary>
		public const int RemotingPort = 30210;

		/// <summary>
		/// Object URI the server is published under.
		/// </summary>
		public const string RemotingUri = "DraviVexServer.rem";

		/// <summary>
		/// The URL clients connect to, {0} being the server's address; handed out with discovery.
		/// </summary>
		public static readonly string ConnUrlPattern = "tcp://{0}:" + RemotingPort + "/" + RemotingUri;

		#endregion

		#region Members

		private RCXmlConfigStore m_config;
		private IRCUserStore m_userStore;
		private IRCLoginStore m_loginStore;
		private IRCMapStore m_mapStore;
		private RCServerBase m_server;

		private TcpChannel m_channel = null;
		private Guid m_serviceID = Guid.NewGuid();

		#endregion

		#region Constructor

		/// <summary>
		/// Opens the stores in the current directory (config.xml, users.xml, devices.xml,
		/// maps.xml with mapsetData/ and mapsetArchive/, audit.xml) and hosts the services.
		/// <see cref="IsLicensed"/> must have returned true first.
		/// </summary>
		public DraviVexServer()
		{
			m_config = new RCXmlConfigStore();
			m_userStore = new RCXmlUserStore("users.xml");
			m_loginStore = new RCMemLoginStore();
			m_mapStore = new RCXmlMapStore("maps.xml");

			RCDeviceManager devices = new RCDeviceManager(new RCXmlDeviceStore("devices.xml"));
			RCUserManager users = new RCUserManager(m_userStore, m_loginStore);

			m_server = new RCServerBase(new RCServerInfo(), users, m_config, RCEventManager.EventManager, devices,
				devices,
				new RCDeviceServiceManager(),
				new RCAlarmManager(),
				new RCAuditTrailer(new RCXmlAuditStore("audit.xml")),
				new RCMapService(m_mapStore),
				users);

			// Discovery may have failed to start; the server then goes on without it.
			if (RCDiscovery.IsInitialised)
			{
				RCDiscovery.Instance.RegisterDiscoverable(this);
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Whether the server is licensed: initialises the server library under the server's
		/// customer ID, which the server core requires. Never throws.
		/// </summary>
		public static bool IsLicensed()
		{
			try
			{
				return RCServerLib.Initialise(CUSTOMER_ID);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Publishes the server over a TCP remoting channel on <see cref="RemotingPort"/>.
		/// </summary>
		public void StartRemoting()
		{
			if (m_channel != null)
			{
				return;
			}

			Hashtable props = new Hashtable();
			props["name"] = "DraviVexServer";
			props["port"] = RemotingPort;
			BinaryServerFormatterSinkProvider formatter = new BinaryServerFormatterSinkProvider();
			// Clients send their own objects (event sinks, parameters) that the server calls back.
			formatter.TypeFilterLevel = TypeFilterLevel.Full;

			TcpChannel channel = new TcpChannel(props, new BinaryClientFormatterSinkProvider(), formatter);
			ChannelServices.RegisterChannel(channel, false);
			m_channel = channel;
			RemotingServices.Marshal(m_server, RemotingUri, typeof(IRCServer));
			RCLog.INFO("DraviVexServer", "Listening on {0}", string.Format(ConnUrlPattern, Dns.GetHostName()));
		}

		/// <summary>
		/// Withdraws the server from remoting; does nothing when it isn't published.
		/// </summary>
		public void StopRemoting()
		{
			if (m_channel == null)
			{
				return;
			}

			RemotingServices.Disconnect(m_server);
			ChannelServices.UnregisterChannel(m_channel);
			m_channel = null;
		}

		/// <summary>
		/// Stops remoting and discovery of this server, shuts the server and its services down and
		/// closes the stores it opened that the services don't close.
		/// </summary>
		public void Shutdown()
		{
			StopRemoting();

			if (RCDiscovery.IsInitialised)
			{
				RCDiscovery.Instance.UnregisterDiscoverable(this);
			}

			m_server.Shutdown();

			foreach (IRCServerStore store in new IRCServerStore[] { m_userStore, m_loginStore, m_mapStore })
			{
				if (store.RequiresClose)
				{
					store.Close();
				}
			}
		}

		#endregion

		#region IRCDiscoverable Members

		Guid IRCDiscoverable.ServiceType
		{
			get { return Const.DraviVexServerDiscoveryServiceType; }
		}

		Guid IRCDiscoverable.ServiceID
		{
			get { return m_serviceID; }
		}

		string IRCDiscoverable.ServiceData
		{
			get
			{
				RCDiscData data = new RCDiscData();
				data.HostName = Dns.GetHostName();
				data.ConnUrlPattern = ConnUrlPattern;
				return data.Serialise();
			}
		}

		void IRCDiscoverable.HandleCommand(RCDiscoveryCmd cmd)
		{
		}

		#endregion
	}
}
