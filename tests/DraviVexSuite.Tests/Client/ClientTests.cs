using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Security;
using System.Threading;
using Galvoza.Shared;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Client;
using JaldeMex.CCTV.Utility;
using Xunit;

namespace DraviVexSuite.Tests.Client
{
	/// <summary>
	/// The client library against a small server published over .NET Remoting from another
	/// application domain: login, service clients, event polling, leases, devices, alarms, users,
	/// mapset upload progress and the export path.
	/// </summary>
	public class ClientTests
	{
		/// <summary>A server domain and a client session to it.</summary>
		private sealed class Session : IDisposable
		{
			private readonly AppDomain m_domain;
			private readonly TcpClientChannel m_channel;
			private readonly IRCServer m_remote;
			public readonly TestCctvServer Server;
			public readonly RCServerClient Client = NewClient();

			public Session()
			{
				RCClientLib.Initialise();
				m_domain = AppDomain.CreateDomain("cctv-server", null, AppDomain.CurrentDomain.SetupInformation);
				Server = (TestCctvServer)m_domain.CreateInstanceAndUnwrap(
					typeof(TestCctvServer).Assembly.FullName, typeof(TestCctvServer).FullName);
				int port = Server.Publish();
				m_channel = new TcpClientChannel("cctv-test-client-" + Guid.NewGuid().ToString("N"), null);
				ChannelServices.RegisterChannel(m_channel, false);
				m_remote = (IRCServer)Activator.GetObject(typeof(IRCServer), "tcp://127.0.0.1:" + port + "/cctv");
				Client.SetServer(new RCServer(m_remote, "127.0.0.1"));
			}

			public void Login()
			{
				if (!Client.IsLoggedIn)
					Client.SetServer(new RCServer(m_remote, "127.0.0.1"));
				Client.Login(TestCctvServer.UserName, TestCctvServer.Password);
			}

			public T Service<T>(Type serviceType) where T : RCServiceClient
			{
				return Assert.IsType<T>(Client.GetServiceClient(serviceType));
			}

			public void Dispose()
			{
				try
				{
					Client.Logout();
					// Disposing reaches the router again, which refuses again.
					Assert.Throws<LicenseException>(() => Client.Shutdown());
				}
				finally
				{
					ChannelServices.UnregisterChannel(m_channel);
					AppDomain.Unload(m_domain);
				}
			}
		}

		/// <summary>
		/// A client session as the program makes one, up to the licence check of the media router
		/// at the end of its constructor, which refuses without a licence; the test goes on behind it.
		/// </summary>
		private static RCServerClient NewClient()
		{
			RCServerClient client = (RCServerClient)FormatterServices.GetUninitializedObject(typeof(RCServerClient));
			ConstructorInfo ctor = typeof(RCServerClient).GetConstructor(new Type[] { typeof(string) });
			TargetInvocationException refused = Assert.Throws<TargetInvocationException>(
				() => ctor.Invoke(client, new object[] { Guid.NewGuid().ToString("N") }));
			Assert.IsType<LicenseException>(refused.InnerException);
			return client;
		}

		private static bool WaitFor(Func<bool> condition)
		{
			for (int i = 0; i < 150 && !condition(); i++)
				Thread.Sleep(100);
			return condition();
		}

		[Fact]
		public void Login_HashesWithTheServerCookie_AndBuildsTheServiceClients()
		{
			using (Session s = new Session())
			{
				int loggedIn = 0, loggedOut = 0;
				s.Client.LoggedIn += delegate { loggedIn++; };
				s.Client.LoggedOut += delegate { Interlocked.Increment(ref loggedOut); };

				Assert.Throws<SecurityException>(() => s.Client.Login(TestCctvServer.UserName, "wrong"));
				Assert.False(s.Client.IsLoggedIn);

				s.Login();
				Assert.True(s.Client.IsLoggedIn);
				Assert.Equal(1, loggedIn);
				Assert.Equal(4, s.Client.ListServices().Length);
				s.Service<RCDeviceClient>(typeof(IRCDeviceManager));
				s.Service<RCAlarmClient>(typeof(IRCAlarmManager));
				s.Service<RCUserClient>(typeof(IRCUserManager));
				s.Service<RCMapClient>(typeof(IRCMapService));

				s.Client.SetUserParam(new RCParam("Test.Product.Param.Layout.String", "2x2"));
				Assert.Equal("2x2", s.Client.GetUserParam("Test.Product.Param.Layout.String").AsString);

				s.Client.Logout();
				Assert.False(s.Client.IsLoggedIn);
				Assert.Null(s.Client.GetServiceClient(typeof(IRCDeviceManager)));
				Assert.Equal(1, s.Server.Logouts);
				Assert.True(WaitFor(() => loggedOut == 1));
			}
		}

		[Fact]
		public void AppState_ReportsLiveAndPlaybackUnderTheSharedKeys()
		{
			RCAppState state = NewClient().AppState;
			state.AddState(RCConst.AppStates.Playback);
			Assert.True(state.HasPlayback());
			Assert.False(state.HasLive());
			state.AddState(RCConst.AppStates.LiveVideo);
			state.RemoveState(RCConst.AppStates.Playback);
			Assert.True(state.HasLive());
			Assert.False(state.HasPlayback());
		}

		[Fact]
		public void ComplexDevice_IsAddedUnderTheServerRoot_AndItsAddedEventReachesTheClient()
		{
			using (Session s = new Session())
			{
				s.Login();
				RCDeviceClient devices = s.Service<RCDeviceClient>(typeof(IRCDeviceManager));
				string added = null;
				devices.DeviceAdded += (sender, e) => added = e.DeviceID;

				// A caller's value for a fixed parameter is replaced.
				string id = devices.AddComplexDevice("nvr-type", "Test NVR", "NVR 1", "Site A", "10.0.0.5", "notes",
					new RCParam[] { new RCParam(RCDevConst.Params.NetworkAddress, "10.9.9.9") });

				RCDevice device = Assert.Single(s.Server.DeviceManager.Devices);
				Assert.Equal(id, device.DeviceID);
				Assert.Equal(RCDevConst.Types.ComplexDevice, device.DeviceType);
				Assert.Equal(RCDevice.GetFullName("NVR 1", "Site A"), device.FullName);
				Assert.Equal("nvr-type", device.GetParam(RCDevConst.Params.ComplexTypeID).AsString);
				Assert.Equal("Test NVR", device.GetParam(RCDevConst.Params.ComplexFriendlyName).AsString);
				Assert.Equal("10.0.0.5", device.GetParam(RCDevConst.Params.NetworkAddress).AsString);
				Assert.Equal(id, Assert.Single(devices.QueryDevices(new RCDeviceQuery())).DeviceID);

				Assert.True(WaitFor(() => added == id));
			}
		}

		[Fact]
		public void Alarm_RaisedOnTheServer_ArrivesWithItsDevice_AndAnAckReachesTheServer()
		{
			using (Session s = new Session())
			{
				RCDevice camera = new RCDevice("cam1", RCDevConst.Types.Camera, "target", "Camera 1", "", null, null);
				s.Server.DeviceManager.Put(camera);
				s.Login();
				RCAlarmClient alarms = s.Service<RCAlarmClient>(typeof(IRCAlarmManager));
				RCAlarmClientArgs unacked = null, acked = null;
				alarms.UnAckedAlarmRaised += (sender, e) => unacked = e;
				alarms.AlarmAcked += (sender, e) => acked = e;

				RCEvent evt = new RCEvent(RCDevConst.Events.MotionDetection, "Test.Server", "Test.Location", null, "cam1");
				s.Server.AlarmManager.Queue(new RCAlarm(evt, 1, new string[0], new string[0], DateTime.UtcNow));
				s.Server.Raise(new RCEvent("PelviVel.Alarms.Event.AlarmRaised", "Test.Server", "Test.Location", null, "cam1"));

				Assert.True(WaitFor(() => unacked != null));
				Assert.Equal(evt.EventID, unacked.Alarm.AlarmID);
				Assert.Equal("Camera 1", unacked.Device.FullName);

				alarms.AckAlarm(new string[] { unacked.Alarm.AlarmID }, "seen");
				Assert.Equal(evt.EventID + "|seen", s.Server.AlarmManager.LastAck);
				Assert.True(WaitFor(() => acked != null));
				Assert.Equal(evt.EventID, acked.Alarm.AlarmID);
			}
		}

		[Fact]
		public void Lease_IsRenewedBeforeExpiryOnTheServerClock_AndDroppedWhenTheHolderDeclines()
		{
			using (Session s = new Session())
			{
				// The server clock runs 27 s ahead, so the 30 s lease it stamps ends 3 s from now on
				// the client's clock and is due for renewal at once.
				s.Server.ClockSkew = TimeSpan.FromSeconds(-27);
				s.Login();
				int asked = 0;
				string lost = null;
				string leaseID = s.Client.GetResourceLease(new TestResource("cam1"),
					(id, res) => lost = id, (id, res) => ++asked == 1);

				// the holder hears of the loss before the client drops the lease on the server
				Assert.True(WaitFor(() => lost != null && s.Server.Drops > 0));
				Assert.Equal(leaseID, lost);
				Assert.Equal(2, asked);
				Assert.Equal(1, s.Server.Renewals);
				Assert.Equal(1, s.Server.Drops);
			}
		}

		[Fact]
		public void LostServer_KeepsTheSessionWhenAutoLogoutIsCancelled_AndLogsOutOtherwise()
		{
			using (Session s = new Session())
			{
				bool cancel = true;
				int lostEvents = 0, found = 0, loggedOut = 0;
				s.Client.AutoLogout += (sender, e) => e.Cancel = cancel;
				s.Client.ServerLost += delegate { Interlocked.Increment(ref lostEvents); };
				s.Client.ServerFound += delegate { Interlocked.Increment(ref found); };
				s.Client.LoggedOut += delegate { Interlocked.Increment(ref loggedOut); };
				s.Login();

				s.Server.FailPolls = true;
				Assert.True(WaitFor(() => lostEvents > 0));
				Assert.True(s.Client.IsLoggedIn);
				s.Server.FailPolls = false;
				Assert.True(WaitFor(() => found == 1));

				cancel = false;
				s.Server.FailPolls = true;
				Assert.True(WaitFor(() => loggedOut == 1));
				Assert.False(s.Client.IsLoggedIn);
			}
		}

		[Fact]
		public void UserClient_GatesMethodsByPermission_SetsPasswordsAsGiven_AndReportsGroupMembers()
		{
			using (Session s = new Session())
			{
				s.Server.UserManager.Require("SetPassword", RCUserConst.Perms.CanModifyPassword);
				s.Server.UserManager.Require("DeleteUser", RCUserConst.Perms.CanModifyUserData);
				s.Server.SetPermissions(RCUserConst.Perms.CanModifyPassword);
				s.Login();
				RCUserClient users = s.Service<RCUserClient>(typeof(IRCUserManager));
				Assert.True(users.CanSetUserPassword);
				Assert.True(users.CanQueryUsers);
				Assert.False(users.CanDeleteUser);

				users.SetUserPassword(TestCctvServer.UserID, "old", "new");
				Assert.Equal(TestCctvServer.UserID + "|old|new", s.Server.UserManager.LastPassword);

				RCGroupMembersEventArgs members = null;
				users.GroupMembersChanged += (sender, e) => members = e;
				s.Server.Raise(new RCEvent(RCUserConst.Events.GroupMembersChanged, "Test.Server", "Test.Location", null, "g1",
					new RCParam(RCUserConst.EventParams.GroupID, "g1"),
					new RCParam(RCUserConst.EventParams.GroupMembers, new string[] { "u1", "u2" })));
				Assert.True(WaitFor(() => members != null));
				Assert.Equal("g1", members.GroupID);
				Assert.Equal(new string[] { "u1", "u2" }, members.UserIDs);

				// The administration permission opens every method.
				s.Client.Logout();
				s.Server.SetPermissions("PelviVel.Permission.Administration");
				s.Login();
				Assert.True(s.Service<RCUserClient>(typeof(IRCUserManager)).CanDeleteUser);
			}
		}

		[Fact]
		public void MapsetUpload_SendsTheFileWithItsHash_AndPollsServerProgressWhileCompleting()
		{
			string file = Path.GetTempFileName();
			try
			{
				byte[] data = new byte[10000];
				new Random(1).NextBytes(data);
				File.WriteAllBytes(file, data);
				using (Session s = new Session())
				{
					s.Login();
					RCMapClient maps = s.Service<RCMapClient>(typeof(IRCMapService));
					Assert.Equal("http://127.0.0.1:" + TestMapService.HttpPort, maps.DocRoot);

					List<double> progress = new List<double>();
					RCProgressHandler handler = (sender, e) =>
					{
						Assert.Equal("user", e.UserParam);
						lock (progress) progress.Add(e.Progress.Value);
					};
					RCMapset mapset = maps.UploadMapset(file, "Site plan", null, handler, "user");

					Assert.Equal("mapset1", mapset.MapsetID);
					lock (progress)
					{
						Assert.Equal(1.0, progress[2]);
						Assert.Contains(TestMapService.ServerProgress, progress);
					}
				}
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void ExportRecording_CreatesTheServerChosenExporter_AndReportsTheRouterRefusalAsCrashed()
		{
			string dir = Path.Combine(Path.GetTempPath(), "cctv-export-" + Guid.NewGuid().ToString("N"));
			try
			{
				using (Session s = new Session())
				{
					s.Login();
					RCDeviceClient devices = s.Service<RCDeviceClient>(typeof(IRCDeviceManager));
					RCDevice camera = new RCDevice("cam1", RCDevConst.Types.Camera, "target", "Camera 1", "", null, null);
					RCDevRecExportRequest request = new RCDevRecExportRequest("rec1", RCDevRecExportRequest.ExportTypeRaw,
						null, camera, "Camera 1", "Site A", null);
					request.SetExportRange(DateTime.MinValue, DateTime.MaxValue);

					ExportStatus status = devices.ExportRecording(request, dir, "clip", (sender, e) => { }, null, "mark");

					Assert.Equal(ExportStatus.Crashed, status);
					// The request for all of the recording was narrowed to the server's range.
					Assert.Equal(TestDeviceManager.RecStartUtc, request.StartUtc);
					Assert.Equal(TestDeviceManager.RecEndUtc, request.EndUtc);
					// The refused export is no longer active, so there is nothing left to cancel.
					Assert.Throws<Exception>(() => devices.CancelExportRecording(request));
				}
			}
			finally
			{
				if (Directory.Exists(dir))
					Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void ExportRecordingPackage_ReturnsCrashedForARequestWithNoBeforeExportHandler()
		{
			string dir = Path.Combine(Path.GetTempPath(), "cctv-package-" + Guid.NewGuid().ToString("N"));
			try
			{
				using (Session s = new Session())
				{
					s.Login();
					RCDeviceClient devices = s.Service<RCDeviceClient>(typeof(IRCDeviceManager));
					RCDevice camera = new RCDevice("cam1", RCDevConst.Types.Camera, "target", "Camera 1", "", null, null);
					RCDevRecExportRequest request = new RCDevRecExportRequest("rec1", RCDevRecExportRequest.ExportTypeRaw,
						null, camera, "Camera 1", "Site A", null);
					RCExportPackageRequest package = new RCExportPackageRequest("package", "", dir, new[] { request });

					ExportStatus? status = null;
					Thread t = new Thread(() => status = devices.ExportRecordingPackage(package, null, null, null, null, null));
					t.IsBackground = true;
					t.Start();

					Assert.True(t.Join(10000), "package export did not return");
					Assert.Equal(ExportStatus.Crashed, status);
				}
			}
			finally
			{
				if (Directory.Exists(dir))
					Directory.Delete(dir, true);
			}
		}
	}
}
