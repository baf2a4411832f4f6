using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using JaldeMex.CCTV.Discovery;
using JaldeMex.CCTV.ServerPool;
using Xunit;

namespace DraviVexSuite.Tests.Common
{
	/// <summary>
	/// Discovery (JALRINEX.DraviVexSuite.Manager LoginDlg finds servers, JALRINEX.DraviVexSuite.ServerConsole, JALRINEX.DraviVexSuite.Service start it) and the server pool over it.
	/// </summary>
	public class DiscoveryTests
	{
		private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

		private static int FreeUdpPort()
		{
			using (UdpClient c = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
				return ((IPEndPoint)c.Client.LocalEndPoint).Port;
		}

		private sealed class Service : IRCDiscoverable
		{
			private readonly Guid m_type, m_id = Guid.NewGuid();
			private readonly string m_data;
			public RCDiscoveryCmd LastCommand;
			public readonly ManualResetEvent Commanded = new ManualResetEvent(false);
			public Service(Guid type, string data) { m_type = type; m_data = data; }
			public Guid ServiceType { get { return m_type; } }
			public Guid ServiceID { get { return m_id; } }
			public string ServiceData { get { return m_data; } }
			public void HandleCommand(RCDiscoveryCmd cmd) { LastCommand = cmd; Commanded.Set(); }
		}

		[Fact]
		public void Discoverable_AnswersUnicastDiscover_AndReceivesCommands()
		{
			Guid type = Guid.NewGuid();
			RCDiscData data = new RCDiscData();
			data.HostName = "server1";
			data.ConnUrlPattern = "tcp://{0}:8085/Server";
			Service server = new Service(type, data.Serialise());
			Service client = new Service(Guid.NewGuid(), null);

			RCDiscovery.Initialise(RCDiscovery.DefaultMulticastAddress, FreeUdpPort(), 1);
			try
			{
				RCDiscovery disc = RCDiscovery.Instance;
				disc.RegisterDiscoverable(server);
				disc.RegisterDiscoverable(client);

				RCDiscoveryInfo found = null;
				ManualResetEvent answered = new ManualResetEvent(false);
				disc.RegisterHandler(type, info => { found = info; answered.Set(); });
				Thread.Sleep(300);
				answered.Reset();
				disc.Discover(type, "127.0.0.1");
				Assert.True(answered.WaitOne(Wait), "no answer to the unicast discover");

				Assert.Equal(server.ServiceID, found.ServiceID);
				RCDiscData got = new RCDiscData(found);
				Assert.Equal("server1", got.HostName);
				Assert.Equal(string.Format("tcp://{0}:8085/Server", found.FromAddress.Address), got.ConnUrl);
				Assert.Equal(string.Format("server1 ({0})", found.FromAddress.Address), got.FriendlyName);

				disc.SendCommand(client, server.ServiceID, 42, "hello");
				Assert.True(server.Commanded.WaitOne(Wait), "command not delivered");
				Assert.Equal(client.ServiceID, server.LastCommand.FromServiceID);
				Assert.Equal(client.ServiceType, server.LastCommand.FromServiceType);
				Assert.Equal(42L, server.LastCommand.CommandID);
				Assert.Equal("hello", server.LastCommand.CommandData);
				Assert.False(client.Commanded.WaitOne(0));
			}
			finally
			{
				RCDiscovery.Shutdown();
			}
		}

		[Fact]
		public void PoolServers_ElectOneMaster_ThatClientsFind()
		{
			Guid pool = Guid.NewGuid();
			IPEndPoint group = new IPEndPoint(IPAddress.Parse(RCDiscovery.DefaultMulticastAddress), FreeUdpPort());
			ManualResetEvent elected = new ManualResetEvent(false), slave = new ManualResetEvent(false);
			ManualResetEvent clientFound = new ManualResetEvent(false);
			int reElections = 0;

			RCPoolServer a = new RCPoolServer(pool, group, null, 1, "a");
			RCPoolServer b = new RCPoolServer(pool, group, null, 1, "b");
			RCPoolClient client = null;
			try
			{
				// The higher weighting always wins the vote.
				a.Weighting = 10;
				a.ElectedMaster += (s, e) => elected.Set();
				b.ElectedSlave += (s, e) => slave.Set();
				Assert.True(elected.WaitOne(TimeSpan.FromSeconds(15)), "no master elected");
				Assert.True(slave.WaitOne(Wait), "the other member did not become slave");
				// A loaded test machine can stall the master's one-second pings past the two-second
				// minimum, and the slave's new election would clear what the client is to find.
				b.PingTimeout = TimeSpan.FromSeconds(10);

				// The master hears its own info back; that must not start a new election.
				a.Election += (s, e) => Interlocked.Increment(ref reElections);
				a.MasterInfo = "tcp://master:8085/Server";
				for (int i = 0; i < 100 && b.MasterAddress == null; i++)
					Thread.Sleep(50);
				Assert.NotNull(b.MasterAddress);

				client = new RCPoolClient(pool, group, null, 1, "c");
				client.MasterChanged += (s, e) => clientFound.Set();
				// A host added to the pool is sent the query itself, by unicast.
				using (UdpClient added = new UdpClient(AddressFamily.InterNetwork))
				{
					added.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
					added.Client.Bind(new IPEndPoint(IPAddress.Parse("127.0.0.2"), group.Port));
					added.Client.ReceiveTimeout = 5000;
					client.AddHost("127.0.0.2");
					client.FindMaster();
					IPEndPoint from = null;
					Assert.NotEmpty(added.Receive(ref from));
				}
				Assert.True(clientFound.WaitOne(Wait), "client did not find the master");
				Assert.True(client.HasMaster);
				Assert.Equal("tcp://master:8085/Server", client.MasterInfo);
				Assert.Equal(b.MasterAddress, client.MasterAddress);

				Thread.Sleep(2500);
				Assert.Equal(0, reElections);
			}
			finally
			{
				if (client != null) client.Shutdown();
				a.Shutdown();
				b.Shutdown();
			}
		}
	}
}
