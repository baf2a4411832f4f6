using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Security;
using DraviVexSuite.Tests.Server;
using JALRINEX.DraviVexSuite.Server;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Server;
using Xunit;

namespace DraviVexSuite.Tests.DraviVexSuiteServer
{
    /// <summary>
    /// A client's call to the server over .NET Remoting (TCP on 127.0.0.1, the server in an
    /// application domain of its own, published under DraviVexServer's URI as StartRemoting
    /// does): the call reaches the service, whose permission is read from the stack on the server.
    /// </summary>
    public class RemotingTests
    {
        /// <summary>The server side, in its own domain.</summary>
        public sealed class ServerDomain : MarshalByRefObject, IDisposable
        {
            private HostedServer m_server;
            private TcpChannel m_channel;

            public int Publish()
            {
                m_server = new HostedServer(new string[] { "PelviVel.Alarms.Permission.CanPollAlarms" }, HostedServer.Service<RCAlarmManager>());
                Assert.Null(m_server.Host());

                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Hashtable props = new Hashtable();
                props["name"] = "DraviVexServer";
                props["port"] = port;
                props["bindTo"] = "127.0.0.1";
                props["machineName"] = "127.0.0.1";
                BinaryServerFormatterSinkProvider formatter = new BinaryServerFormatterSinkProvider();
                formatter.TypeFilterLevel = TypeFilterLevel.Full;
                m_channel = new TcpChannel(props, new BinaryClientFormatterSinkProvider(), formatter);
                ChannelServices.RegisterChannel(m_channel, false);
                RemotingServices.Marshal(m_server.Server, DraviVexServer.RemotingUri, typeof(IRCServer));
                return port;
            }

            public void Dispose()
            {
                RemotingServices.Disconnect(m_server.Server);
                ChannelServices.UnregisterChannel(m_channel);
                m_server.Dispose();
            }
        }

        [Fact]
        public void RemoteCall_ReachesServiceThroughItsPermissionCheck()
        {
            AppDomain domain = AppDomain.CreateDomain("dravivex-server", null, AppDomain.CurrentDomain.SetupInformation);
            TcpClientChannel channel = new TcpClientChannel("dravivex-test-client-" + Guid.NewGuid().ToString("N"), null);
            ChannelServices.RegisterChannel(channel, false);
            ServerDomain host = null;
            try
            {
                host = (ServerDomain)domain.CreateInstanceAndUnwrap(typeof(ServerDomain).Assembly.FullName, typeof(ServerDomain).FullName);
                int port = host.Publish();
                IRCServer server = (IRCServer)Activator.GetObject(typeof(IRCServer), "tcp://127.0.0.1:" + port + "/" + DraviVexServer.RemotingUri);

                string op = HostedServer.Login(server, "op", HostedServer.OpPassword).Token;
                string boss = HostedServer.Login(server, "boss", HostedServer.BossPassword).Token;
                IRCAlarmManager alarms = (IRCAlarmManager)server.GetService(op, typeof(IRCAlarmManager).FullName);
                Assert.True(RemotingServices.IsTransparentProxy(alarms));

                // The operator's group may poll alarms, not acknowledge them; Administration may do both.
                string cookie = string.Empty;
                Assert.Empty(alarms.PollAlarms(op, ref cookie));
                Assert.Throws<SecurityException>(() => alarms.AckAlarm(op, "no-such-alarm", null));
                alarms.AckAlarm(boss, "no-such-alarm", null);
                Assert.Throws<SecurityException>(() => alarms.PollAlarms("not-a-token", ref cookie));
            }
            finally
            {
                if (host != null)
                    host.Dispose();
                ChannelServices.UnregisterChannel(channel);
                AppDomain.Unload(domain);
            }
        }
    }
}
