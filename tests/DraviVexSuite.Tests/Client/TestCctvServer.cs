using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Security;
using System.Security.Cryptography;
using System.Threading;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Export;

namespace DraviVexSuite.Tests.Client
{
	/// <summary>
	/// A small CCTV server for the client tests: the JaldeMex.CCTV server contracts the tested calls reach,
	/// published over .NET Remoting (TCP on 127.0.0.1) from an application domain of its own, so
	/// every value crosses the wire serialised. Members no test reaches throw.
	/// </summary>
	public class TestCctvServer : MarshalByRefObject, IRCServer
	{
		public const string UserName = "operator";
		public const string Password = "s3cret";
		public const string UserID = "user1";
		private const string Cookie = "c00kie";

		private readonly object m_sync = new object();
		private readonly List<RCEvent> m_events = new List<RCEvent>();
		private readonly Dictionary<string, RCParam> m_userParams = new Dictionary<string, RCParam>();
		private readonly Dictionary<string, RCLease> m_leases = new Dictionary<string, RCLease>();
		private string m_token;
		private string[] m_permissions = new string[0];

		public TestCctvServer()
		{
			DeviceManager = new TestDeviceManager(this);
			AlarmManager = new TestAlarmManager(this);
			UserManager = new TestUserManager(this);
			MapService = new TestMapService(this);
		}

		public override object InitializeLifetimeService() { return null; }

		/// <summary>Publishes this server on a free loopback port and returns the port.</summary>
		public int Publish()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Hashtable props = new Hashtable();
			props["name"] = "cctv-test-server";
			props["port"] = port;
			props["bindTo"] = "127.0.0.1";
			props["machineName"] = "127.0.0.1";
			BinaryServerFormatterSinkProvider formatter = new BinaryServerFormatterSinkProvider();
			formatter.TypeFilterLevel = TypeFilterLevel.Full;
			ChannelServices.RegisterChannel(new TcpChannel(props, new BinaryClientFormatterSinkProvider(), formatter), false);
			RemotingServices.Marshal(this, "cctv", typeof(IRCServer));
			return port;
		}

		public TestDeviceManager DeviceManager { get; private set; }
		public TestAlarmManager AlarmManager { get; private set; }
		public TestUserManager UserManager { get; private set; }
		public TestMapService MapService { get; private set; }
		/// <summary>The device services the server offers, when a test gives them.</summary>
		public IRCDeviceServiceManager DeviceServices { get; set; }

		/// <summary>How far the server clock runs behind the client's.</summary>
		public TimeSpan ClockSkew { get; set; }
		public bool FailPolls { get; set; }
		public int Renewals { get; private set; }
		public int Drops { get; private set; }
		public int Logouts { get; private set; }

		public void SetPermissions(params string[] permissions) { m_permissions = permissions; }

		/// <summary>Queues an event for the next poll.</summary>
		public void Raise(RCEvent evt) { lock (m_sync) m_events.Add(evt); }

		internal void Check(string token)
		{
			if (token == null || token != m_token)
				throw new SecurityException("Invalid session token");
		}

		#region IRCServer

		public RCServerInfo GetServerInfo() { return new RCServerInfo(); }

		public string[] ListServices(string token)
		{
			Check(token);
			List<string> services = new List<string> { typeof(IRCDeviceManager).FullName, typeof(IRCAlarmManager).FullName,
				typeof(IRCUserManager).FullName, typeof(IRCMapService).FullName };
			if (DeviceServices != null)
				services.Add(typeof(IRCDeviceServiceManager).FullName);
			return services.ToArray();
		}

		public IRCClientService GetService(string token, string type)
		{
			Check(token);
			if (type == typeof(IRCDeviceManager).FullName) return DeviceManager;
			if (type == typeof(IRCAlarmManager).FullName) return AlarmManager;
			if (type == typeof(IRCUserManager).FullName) return UserManager;
			if (type == typeof(IRCMapService).FullName) return MapService;
			if (type == typeof(IRCDeviceServiceManager).FullName) return DeviceServices;
			return null;
		}

		public RCAuthInfo GetAuthInfo(string username, string sessionID)
		{
			return new RCAuthInfo(RCPassHasher.SecureHash, Cookie);
		}

		public RCUserInfo Login(RCLogin login)
		{
			if (login.Username != UserName || login.PassHash != RCPassHasher.HashPassword(RCPassHasher.SecureHash, Password, Cookie))
				throw new SecurityException("Login refused");
			m_token = Guid.NewGuid().ToString("N");
			return new RCUserInfo(UserName, "Test User", m_token, UserID, login.SessionID, m_permissions);
		}

		public void Logout(string token)
		{
			Check(token);
			m_token = null;
			Logouts++;
		}

		public RCEvent[] PollEvents(string token, ref string cookie, out RCTimestamp serverTime)
		{
			if (FailPolls)
				throw new IOException("Server unavailable");
			Check(token);
			serverTime = new RCTimestamp(DateTime.UtcNow - ClockSkew, TimeSpan.Zero);
			lock (m_sync)
			{
				RCEvent[] events = m_events.ToArray();
				m_events.Clear();
				return events;
			}
		}

		public bool CanAccessResource(string token, string resourceID) { throw new NotImplementedException(); }

		public RCParam GetUserParam(string token, string paramName)
		{
			Check(token);
			RCParam p;
			return m_userParams.TryGetValue(paramName, out p) ? p : null;
		}

		public void SetUserParam(string token, RCParam param)
		{
			Check(token);
			m_userParams[param.FullName] = param;
		}

		public RCLease GetResourceLease(string token, string resourceID)
		{
			Check(token);
			RCLease lease = new RCLease(new TestResource(resourceID));
			m_leases[lease.LeaseID] = lease;
			return lease;
		}

		public RCLease RenewLease(string token, string leaseID)
		{
			Check(token);
			Renewals++;
			return m_leases[leaseID] = new RCLease(m_leases[leaseID]);
		}

		public void DropResourceLease(string token, string leaseID)
		{
			Check(token);
			m_leases.Remove(leaseID);
			Drops++;
		}

		#endregion
	}

	/// <summary>A resource that must be leased.</summary>
	public class TestResource : IRCResource
	{
		public TestResource(string resourceID) { ResourceID = resourceID; }
		public string ResourceID { get; private set; }
		public string Name { get { return ResourceID; } }
		public int MaxLeaseCount { get { return 1; } }
		public bool RequiresLease { get { return true; } }
	}

	/// <summary>The members every service shares; permissions are set per method name.</summary>
	public abstract class TestService : MarshalByRefObject, IRCClientService
	{
		protected readonly TestCctvServer m_server;
		private readonly Dictionary<string, string[]> m_required = new Dictionary<string, string[]>();

		protected TestService(TestCctvServer server) { m_server = server; }

		public override object InitializeLifetimeService() { return null; }

		public void Require(string method, params string[] permissions) { m_required[method] = permissions; }

		public RCServiceInfo GetServiceInfo() { throw new NotImplementedException(); }
		public RCParam[] ListParams(string token) { throw new NotImplementedException(); }
		public void SetParams(string token, RCParam[] values) { throw new NotImplementedException(); }
		public virtual RCParam[] GetParams(string token, string[] paramNames) { throw new NotImplementedException(); }

		public string[] GetMinReqPerms(string token, string serviceType, string methodName)
		{
			m_server.Check(token);
			string[] perms;
			return m_required.TryGetValue(methodName, out perms) ? perms : new string[0];
		}

		public virtual RCProgress GetProgress(string progressID) { throw new NotImplementedException(); }
	}

	public class TestDeviceManager : TestService, IRCDeviceManager
	{
		private readonly List<RCDevice> m_devices = new List<RCDevice>();

		public TestDeviceManager(TestCctvServer server) : base(server) { }

		public static readonly DateTime RecStartUtc = new DateTime(2020, 1, 2, 3, 4, 0, DateTimeKind.Utc);
		public static readonly DateTime RecEndUtc = RecStartUtc.AddMinutes(5);

		public RCDevice[] Devices { get { lock (m_devices) return m_devices.ToArray(); } }

		public void Put(RCDevice device) { lock (m_devices) m_devices.Add(device); }

		public string AddDevice(string token, RCDevice device)
		{
			m_server.Check(token);
			Put(device);
			m_server.Raise(new RCEvent(RCDevConst.Events.DeviceAdded, "Test.Server", "Test.Location", TestCctvServer.UserName,
				device.DeviceID, new RCParam(RCDevConst.EventParams.DeviceID, device.DeviceID)));
			return device.DeviceID;
		}

		/// <summary>The devices of the query's types (all when it names none).</summary>
		public RCDevice[] QueryDevices(string token, RCDeviceQuery query)
		{
			m_server.Check(token);
			return Array.FindAll(Devices, d => query.DeviceTypes == null || Array.IndexOf(query.DeviceTypes, d.DeviceType) >= 0);
		}

		public RCDevice GetDeviceInfo(string token, string deviceID)
		{
			m_server.Check(token);
			return Array.Find(Devices, d => d.DeviceID == deviceID);
		}

		/// <summary>The recording is exported by the DVR exporter from a recording on the router.</summary>
		public RCDevRecExportInfo GetExportInfo(string token, RCDevRecExportRequest request)
		{
			m_server.Check(token);
			RCDevRec rec = new RCDevRec(RecStartUtc, RecEndUtc, request.Device, request.RecID, null, null, true, false, RCSchedType.Block);
			return new RCDevRecExportInfo(rec, RecStartUtc, RecEndUtc, typeof(RCDvrExporter), "/test/dvr/127.0.0.1/recording/1", null);
		}

		public void DeviceActivity(string token, string deviceID, string activity, string message) { throw new NotImplementedException(); }
		public string UpdateDevice(string token, RCDevice device) { throw new NotImplementedException(); }
		public string UpdateSimpleDevice(string token, RCDevice device) { throw new NotImplementedException(); }
		public void RemoveDevices(string token, string[] deviceIDs) { throw new NotImplementedException(); }
		public RCDevRecQueryResult QueryRecordings(string token, RCDeviceQuery devices, RCDevRecQuery query) { throw new NotImplementedException(); }
		public RCRecTag[] QueryRecordingTags(string token, RCRecTagQuery tagQuery) { throw new NotImplementedException(); }
		public RCDevPlayback CreatePlayback(string token, string recID) { throw new NotImplementedException(); }
		public void ClosePlayback(string token, string playID) { throw new NotImplementedException(); }
		public RCDevRecExport ExportRecording(string token, RCDevRecExportRequest request, string progressID) { throw new NotImplementedException(); }
		public RCDevRecExport CancelExportRecording(string token, RCDevRecExportRequest request, string progressID) { throw new NotImplementedException(); }
		public RCDevExportType[] GetExportTypes(string token, string recID) { throw new NotImplementedException(); }
		public void DeleteExport(string token, RCDevRecExport export) { throw new NotImplementedException(); }
		public void DeleteRecording(string token, string recID) { throw new NotImplementedException(); }
		public bool CanSpotRecordDevice(string token, string deviceID) { throw new NotImplementedException(); }
		public RCDevRec StartSpotRecording(string token, string deviceID) { throw new NotImplementedException(); }
		public void StopSpotRecording(string token, string recID) { throw new NotImplementedException(); }
		public bool CanScheduleRecordDevice(string token, string deviceID) { throw new NotImplementedException(); }
		public RCDevScheduleInfo ScheduleRecording(string token, RCDevSchedule schedule) { throw new NotImplementedException(); }
		public RCDevScheduleInfo UpdateSchedule(string token, string scheduleID, RCDevSchedule schedule) { throw new NotImplementedException(); }
		public RCDevScheduleQueryResult QuerySchedules(string token, RCDeviceQuery devices, RCDevScheduleQuery query) { throw new NotImplementedException(); }
		public RCDevScheduleInfo[] ListSchedules(string token) { throw new NotImplementedException(); }
		public void DeleteSchedule(string token, string scheduleID) { throw new NotImplementedException(); }
		public RCRecGroup[] ListRecordingGroups(string token) { throw new NotImplementedException(); }
		public void UpdateLocation(string token, string oldLocation, string newLocation) { throw new NotImplementedException(); }
	}

	public class TestAlarmManager : TestService, IRCAlarmManager
	{
		private readonly List<RCAlarm> m_pending = new List<RCAlarm>();

		public TestAlarmManager(TestCctvServer server) : base(server) { }

		public string LastAck { get; private set; }

		/// <summary>Queues an alarm state for the next alarm poll.</summary>
		public void Queue(RCAlarm alarm) { lock (m_pending) m_pending.Add(alarm); }

		public RCAlarm[] PollAlarms(string token, ref string cookie)
		{
			m_server.Check(token);
			lock (m_pending)
			{
				RCAlarm[] alarms = m_pending.ToArray();
				m_pending.Clear();
				return alarms;
			}
		}

		/// <summary>The alarm turns acknowledged by this user; the next poll reports it.</summary>
		public void AckAlarm(string token, string alarmID, string userData)
		{
			m_server.Check(token);
			LastAck = alarmID + "|" + userData;
			RCEvent evt = new RCEvent(alarmID, new RCTimestamp(), RCDevConst.Events.MotionDetection, "Test.Server", "Test.Location",
				TestCctvServer.UserName, "cam1");
			Queue(new RCAlarm(evt, 1, new string[] { TestCctvServer.UserName }, new string[0], DateTime.UtcNow));
		}

		public void CloseAlarm(string token, string alarmID, string userData) { throw new NotImplementedException(); }
		public string[] GetAlarmableEvents(string token) { throw new NotImplementedException(); }
		public string[] GetAlarmsToRaise(string token) { throw new NotImplementedException(); }
		public void SetAlarmsToRaise(string token, string[] alarmsToRaise) { throw new NotImplementedException(); }
	}

	public class TestUserManager : TestService, IRCUserManager
	{
		public TestUserManager(TestCctvServer server) : base(server) { }

		public string LastPassword { get; private set; }

		public void SetPassword(string token, string userID, string oldPassCrypt, string newPassCrypt)
		{
			m_server.Check(token);
			LastPassword = userID + "|" + oldPassCrypt + "|" + newPassCrypt;
		}

		private readonly List<RCUser> m_users = new List<RCUser>();
		private readonly List<RCGroup> m_groups = new List<RCGroup>();

		public void Put(RCUser user) { lock (m_users) { m_users.RemoveAll(u => u.UserID == user.UserID); m_users.Add(user); } }
		public void Put(RCGroup group) { lock (m_groups) m_groups.Add(group); }
		public RCUser GetUser(string userID) { lock (m_users) return m_users.Find(u => u.UserID == userID); }

		/// <summary>The users the query names (all when it names none).</summary>
		public RCUser[] QueryUsers(string token, RCUserQuery query)
		{
			m_server.Check(token);
			lock (m_users) return m_users.FindAll(u => query.UserIDs == null || Array.IndexOf(query.UserIDs, u.UserID) >= 0).ToArray();
		}

		public RCGroup[] QueryGroups(string token, RCGroupQuery query) { m_server.Check(token); lock (m_groups) return m_groups.ToArray(); }
		public void DeleteUser(string token, string userID) { throw new NotImplementedException(); }
		public void DeleteGroup(string token, string groupID) { throw new NotImplementedException(); }
		public RCUser AddUser(string token, RCUser user, string groupID) { throw new NotImplementedException(); }
		public void AddUsersToGroup(string token, string[] userIDs, string groupID, bool makePrimary) { throw new NotImplementedException(); }
		public void RemoveUsersFromGroup(string token, string[] userIDs, string groupID) { throw new NotImplementedException(); }
		public void AddResourcesToGroup(string token, string[] resourceIDs, string groupID) { throw new NotImplementedException(); }
		public void RemoveResourcesFromGroup(string token, string[] resourceIDs, string groupID) { throw new NotImplementedException(); }
		public void SetGroupPermissions(string token, string[] permissions, string groupID) { throw new NotImplementedException(); }
		public RCGroup AddGroup(string token, RCGroup group) { throw new NotImplementedException(); }
		public RCUser UpdateUser(string token, RCUser updatedUser) { m_server.Check(token); Put(updatedUser); return updatedUser; }
		public RCGroup UpdateGroup(string token, RCGroup updatedGroup) { throw new NotImplementedException(); }
		public RCGroup GetGroup(string token, string groupID) { throw new NotImplementedException(); }
		public RCUserInfo AuthenticateUser(string username, string password) { throw new NotImplementedException(); }
	}

	public class TestMapService : TestService, IRCMapService
	{
		public const int HttpPort = 18080;
		public const double ServerProgress = 0.5;

		private readonly MemoryStream m_upload = new MemoryStream();
		private readonly ManualResetEvent m_polled = new ManualResetEvent(false);
		private string m_progressID;

		public TestMapService(TestCctvServer server) : base(server) { }

		public override RCParam[] GetParams(string token, string[] paramNames)
		{
			m_server.Check(token);
			return new RCParam[] { new RCParam("PelviVel.Mapping.Param.HttpPort.Integer", HttpPort) };
		}

		public string StartMapsetUpload(string token, string mapsetName, string existID) { m_server.Check(token); return "upload1"; }

		public void UploadChunk(string token, string cookie, int chunkID, byte[] chunkData)
		{
			m_server.Check(token);
			m_upload.Write(chunkData, 0, chunkData.Length);
		}

		/// <summary>
		/// Checks the hash of what arrived, and answers once the client has polled the progress
		/// of this call (or after ten seconds).
		/// </summary>
		public RCMapset CompleteMapsetUpload(string token, string cookie, string sha1Hash, string progressID)
		{
			m_server.Check(token);
			if (sha1Hash != Convert.ToBase64String(new SHA1Managed().ComputeHash(m_upload.ToArray())))
				throw new InvalidDataException("Upload damaged");
			m_progressID = progressID;
			m_polled.WaitOne(10000);
			return new RCMapset("mapset1", "Site plan", "maps/mapset1", null);
		}

		public override RCProgress GetProgress(string progressID)
		{
			if (progressID != m_progressID)
				throw new ArgumentException("No such progress ID");
			m_polled.Set();
			return new RCProgress(ServerProgress);
		}

		public void UpdateMapset(string token, string mapsetID, RCMapObject[] mappings) { throw new NotImplementedException(); }
		public byte[] DownloadMapset(string token, string mapsetID) { throw new NotImplementedException(); }
		public void CancelUpload(string token, string cookie) { throw new NotImplementedException(); }
		public void DeleteMapset(string token, string mapsetID) { throw new NotImplementedException(); }
		public RCMapset[] ListMapsets(string token) { m_server.Check(token); return new RCMapset[0]; }
		public RCMapset GetMapset(string token, string mapsetID) { throw new NotImplementedException(); }
	}
}
