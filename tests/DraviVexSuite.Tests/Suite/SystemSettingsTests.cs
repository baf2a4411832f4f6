using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization;
using DraviVexSuite.Tests.Client;
using JALRINEX.DraviVexSuite;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Client;
using Xunit;

namespace DraviVexSuite.Tests.Suite
{
	/// <summary>The JaldeMex.CCTV.Client test server, with its device query filtered by device type as a server's device store does.</summary>
	public class TypedDeviceServer : TestCctvServer
	{
		public TypedDeviceServer()
		{
			typeof(TestCctvServer).GetProperty("DeviceManager").SetValue(this, new TypedDeviceManager(this), null);
		}
	}

	public class TypedDeviceManager : TestDeviceManager, IRCDeviceManager
	{
		public TypedDeviceManager(TestCctvServer server) : base(server) { }

		public new RCDevice[] QueryDevices(string token, RCDeviceQuery query)
		{
			return Array.FindAll(base.QueryDevices(token, query),
				d => query.DeviceTypes == null || Array.IndexOf(query.DeviceTypes, d.DeviceType) >= 0);
		}
	}

	/// <summary>
	/// The suite's system settings: defaults seeded on the server device, read back through the
	/// device client from this machine's client device or else the server; the event type table.
	/// </summary>
	public class SystemSettingsTests
	{
		private const string OtherParam = "Test.Product.Param.Other.String";

		/// <summary>A server domain and a logged-in device client, as JaldeMex.CCTV.Client's client tests make them.</summary>
		private sealed class Session : IDisposable
		{
			private readonly AppDomain m_domain;
			private readonly TcpClientChannel m_channel;
			private readonly RCServerClient m_client;
			public readonly TestCctvServer Server;
			public readonly RCDeviceClient Devices;

			public Session(params RCDevice[] devices)
			{
				RCClientLib.Initialise();
				m_domain = AppDomain.CreateDomain("suite-server", null, AppDomain.CurrentDomain.SetupInformation);
				Server = (TestCctvServer)m_domain.CreateInstanceAndUnwrap(
					typeof(TypedDeviceServer).Assembly.FullName, typeof(TypedDeviceServer).FullName);
				foreach (RCDevice device in devices)
					Server.DeviceManager.Put(device);
				int port = Server.Publish();
				m_channel = new TcpClientChannel("suite-test-client-" + Guid.NewGuid().ToString("N"), null);
				ChannelServices.RegisterChannel(m_channel, false);

				// The client is made up to the media router's licence check at the end of its
				// constructor, which refuses; the test goes on behind it.
				m_client = (RCServerClient)FormatterServices.GetUninitializedObject(typeof(RCServerClient));
				ConstructorInfo ctor = typeof(RCServerClient).GetConstructor(new Type[] { typeof(string) });
				Assert.Throws<TargetInvocationException>(() => ctor.Invoke(m_client, new object[] { Guid.NewGuid().ToString("N") }));
				m_client.SetServer(new RCServer((IRCServer)Activator.GetObject(typeof(IRCServer), "tcp://127.0.0.1:" + port + "/cctv"), "127.0.0.1"));
				m_client.Login(TestCctvServer.UserName, TestCctvServer.Password);
				Devices = Assert.IsType<RCDeviceClient>(m_client.GetServiceClient(typeof(IRCDeviceManager)));
			}

			public void Dispose()
			{
				try
				{
					m_client.Logout();
				}
				finally
				{
					ChannelServices.UnregisterChannel(m_channel);
					AppDomain.Unload(m_domain);
				}
			}
		}

		private static RCDevice NewDevice(string id, string type, string address)
		{
			RCDevice device = new RCDevice(id, type, "target", id, "", null, null);
			if (address != null)
				device.SetParam(RCDevConst.Params.NetworkAddress, address);
			return device;
		}

		[Fact]
		public void SeededServerSettings_AreReadByAMachineWithoutItsOwnClientDevice()
		{
			RCDevice server = NewDevice("srv1", RCDevConst.Types.Server, null);
			Assert.Same(server, SystemSettings.SetSystemSettings(server, true));
			RCDevice otherClient = NewDevice("cli1", RCDevConst.Types.Client, "198.51.100.7");
			otherClient.SetParam(Const.Params.InactivityTimeout, 30);

			// A client device without an address is passed over.
			using (Session s = new Session(NewDevice("cam1", RCDevConst.Types.Camera, null), NewDevice("cli2", RCDevConst.Types.Client, null), otherClient, server))
			{
				RCParam timeout = SystemSettings.GetSystemSetting(s.Devices, Const.Params.InactivityTimeout);
				Assert.Equal(600L, Assert.IsType<long>(timeout.AsObject));
				Assert.True(SystemSettings.GetSystemSetting(s.Devices, Const.Params.ShowWatermark).AsBoolean);
				Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PRIVAZA"),
					SystemSettings.GetSystemSetting(s.Devices, Const.Params.SnapshotLocation).AsString);
				Assert.Null(SystemSettings.GetSystemSetting(s.Devices, OtherParam));
			}
		}

		[Fact]
		public void ThisMachinesClientDevice_OverridesTheServer_ForTheParamsItHolds()
		{
			RCDevice server = SystemSettings.SetSystemSettings(NewDevice("srv1", RCDevConst.Types.Server, null), false);
			RCDevice client = NewDevice("cli1", RCDevConst.Types.Client, Dns.GetHostAddresses("")[0].ToString());
			client.SetParam(Const.Params.PTZTimeout, 25);

			using (Session s = new Session(server, client))
			{
				Assert.Equal(25, SystemSettings.GetSystemSetting(s.Devices, Const.Params.PTZTimeout).AsInt32);
				Assert.Equal(80, SystemSettings.GetSystemSetting(s.Devices, Const.Params.MaxCPUUsage).AsInt32);
			}
		}

		[Fact]
		public void SetSystemSettings_KeepsSetValuesAndOtherParams_UnlessReset()
		{
			RCDevice server = NewDevice("srv1", RCDevConst.Types.Server, null);
			server.SetParam(Const.Params.InactivityTimeout, 60);
			server.SetParam(OtherParam, "x");

			SystemSettings.SetSystemSettings(server, false);
			Assert.Equal(13, server.Count);
			Assert.Equal(60L, server[Const.Params.InactivityTimeout].AsObject);
			Assert.Equal("x", server[OtherParam].AsString);
			Assert.Equal(30L, Assert.IsType<long>(server[Const.Params.PasswordExpiry].AsObject));
			Assert.True(Assert.IsType<bool>(server[Const.Params.KeepAspectRatio].AsObject));
			Assert.IsType<string>(server[Const.Params.SnapshotLocation].AsObject);

			SystemSettings.SetSystemSettings(server, true);
			Assert.Equal(12, server.Count);
			Assert.Equal(600L, server[Const.Params.InactivityTimeout].AsObject);
			Assert.Null(server[OtherParam]);
		}

		[Fact]
		public void EventTypeTable_IsKeyedByTheEventTypesTheServerRaises()
		{
			HashSet<string> constants = new HashSet<string>();
			foreach (Type type in typeof(RCConst).Assembly.GetTypes())
				foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
					if (field.IsLiteral && field.FieldType == typeof(string))
						constants.Add((string)field.GetValue(null));
			foreach (string key in Const.DictEventTypes.Keys)
				Assert.Contains(key, constants);

			foreach (string raised in new string[] { RCDevConst.Events.DeviceAdded, RCDevConst.Events.CommsLost,
				RCConst.CoreEvents.ServerStarted, RCAlarmConst.Events.AlarmRaised, RCAuditConst.Events.QueryExecuted,
				RCUserConst.Events.UserLogin, RCMapConst.Events.MapsetAdded, RCRecConst.Events.RecordingStarted,
				RCRecConst.Events.JobStarted, RCRecConst.Events.PlayStarted })
				Assert.False(string.IsNullOrEmpty(Const.DictEventTypes[raised]));
		}
	}
}
