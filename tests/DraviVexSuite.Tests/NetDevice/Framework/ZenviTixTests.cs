using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Web.Services.Protocols;
using JaldeMex.CCTV;
using JaldeMex.CCTV.NetDevice;
using Xunit;
using Nvr = JaldeMex.CCTV.ZenviTix;

namespace DraviVexSuite.Tests.NetDevice
{
	/// <summary>
	/// The ZenviTix recorder driver against a recorder stand-in: the recorder's own service contract
	/// (JaldeMex.CCTV.ZenviTix) hosted by WCF on 127.0.0.1, so the driver's SOAP client meets the serializer the
	/// recorder service uses.
	/// </summary>
	public class ZenviTixTests : IDisposable
	{
		private const string NvrGuid = "778824AB3A304DE69F46A7F551C1F5B3";

		[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
		private sealed class FakeNvr : Nvr.IZenviTixServer
		{
			public Nvr.ZenviTixJobSpec StartedSpec;
			public Nvr.ZenviTixRecQuery RecQuery;
			public Nvr.ZenviTixExportRequest ExportRequest;
			public readonly List<string> Cookies = new List<string>();
			public double DiskSpace = 1e12;

			public static Nvr.ZenviTixRec Rec()
			{
				Nvr.ZenviTixRec rec = new Nvr.ZenviTixRec();
				rec.RecID = "rec1";
				rec.JobID = "job1";
				rec.JobUserData = "";
				rec.SourceUserData = "TestCamZ";
				rec.StartUtc = new DateTime(2020, 1, 1, 8, 0, 0, DateTimeKind.Utc);
				rec.EndUtc = rec.StartUtc.AddHours(1);
				return rec;
			}

			public Nvr.ZenviTixJob StartJob(Nvr.ZenviTixJobSpec job)
			{
				StartedSpec = job;
				Nvr.ZenviTixJob rc = new Nvr.ZenviTixJob();
				rc.JobID = "job1";
				rc.RecID = "rec1";
				rc.JobSpec = job;
				return rc;
			}
			public Nvr.ZenviTixRec[] QueryRecs(Nvr.ZenviTixRecQuery query) { RecQuery = query; return new[] { Rec() }; }
			public Nvr.ZenviTixRec GetRecInfo(string recID) { return recID == "rec1" ? Rec() : null; }
			public Nvr.ZenviTixProgress BeginExport(Nvr.ZenviTixExportRequest request)
			{
				ExportRequest = request;
				Nvr.ZenviTixProgress p = new Nvr.ZenviTixProgress();
				p.ProgressID = "p1";
				p.Value = 0.5;
				return p;
			}
			public Nvr.ZenviTixProgress GetProgress(string progressID)
			{
				Nvr.ZenviTixProgress p = new Nvr.ZenviTixProgress();
				p.ProgressID = progressID;
				p.Value = 1;
				p.IsComplete = true;
				return p;
			}
			public Nvr.ZenviTixExportInfo EndExport(string progressID)
			{
				Nvr.ZenviTixExportInfo info = new Nvr.ZenviTixExportInfo();
				info.Filename = "rec1.rex";
				info.HttpPort = 8080;
				info.HttpPath = "/zenvitix_exports/rec1.rex";
				info.Recording = Rec();
				info.Request = ExportRequest;
				info.ExportStartUtc = ExportRequest.Segment.StartUtc;
				info.ExportEndUtc = ExportRequest.Segment.EndUtc;
				return info;
			}
			public Nvr.ZenviTixEvent[] PollEvents(ref string cookie)
			{
				lock (Cookies)
					Cookies.Add(cookie);
				if (cookie != null)
					return new Nvr.ZenviTixEvent[0];
				cookie = "c1";
				Nvr.ZenviTixEvent evt = new Nvr.ZenviTixEvent("PelviVel.Recording.Event.DiskSpaceCritical", null, null);
				evt.Source = "part1";
				evt.Location = "/rec";
				return new[] { evt };
			}
			public Nvr.ZenviTixInfo GetNvrInfo()
			{
				Nvr.ZenviTixInfo info = new Nvr.ZenviTixInfo();
				info.ActiveDiskSpace = DiskSpace;
				return info;
			}

			public Nvr.ZenviTixJob UpdateJob(string jobID, Nvr.ZenviTixJobSpec job) { throw new NotImplementedException(); }
			public void StopJob(string jobID) { }
			public Nvr.ZenviTixJob GetJobByRecID(string recID) { throw new NotImplementedException(); }
			public Nvr.ZenviTixJob[] ListJobs() { return new Nvr.ZenviTixJob[0]; }
			public Nvr.ZenviTixPlayback CreatePlayback(string recID) { throw new NotImplementedException(); }
			public void ClosePlayback(string playID) { }
			public Nvr.ZenviTixTag TagByJobID(string jobID, string category, string data) { throw new NotImplementedException(); }
			public Nvr.ZenviTixTag TagByRecID(string recID, string category, string data, DateTime timestampUtc) { throw new NotImplementedException(); }
			public Nvr.ZenviTixTag[] QueryTags(Nvr.ZenviTixTagQuery query) { throw new NotImplementedException(); }
			public void SignalEvent(string strEventDeviceID, string strEventType, Nvr.ZenviTixParam[] eventParams) { }
			public Nvr.ZenviTixProgress BeginArchive(Nvr.ZenviTixArchiveRequest request) { throw new NotImplementedException(); }
			public Nvr.ZenviTixExportInfo EndArchive(string progressID) { throw new NotImplementedException(); }
			public Nvr.ZenviTixExportInfo CancelExport(string progressID) { throw new NotImplementedException(); }
			public void DeleteExport(Nvr.ZenviTixDeleteExportRequest request) { }
			public void Delete(string recID, bool force, bool archived) { }
			public void AddPartition(Nvr.ZenviTixPartition partition) { }
			public void RemovePartition(string partitionID) { }
			public Nvr.ZenviTixPartition[] ListPartitions() { return new Nvr.ZenviTixPartition[0]; }
			public Nvr.ZenviTixPartition GetPartition(string partitionID) { throw new NotImplementedException(); }
		}

		private sealed class CameraQuery : IRCDeviceQuery
		{
			public RCDevice GetDevice(string deviceID)
			{
				if (deviceID != "TestCamZ")
					return null;
				RCDevice cam = new RCDevice("TestCamZ", RCDevConst.Types.Camera, "/test/cam/video/source/0", "Site/Cam Z", "Cam Z", null, null);
				cam.Add(new RCParam(RCDevConst.Params.LoginName, "viewer"));
				return cam;
			}
		}

		private readonly FakeNvr m_nvr = new FakeNvr();
		private readonly ServiceHost m_host;
		private readonly string m_url;
		private readonly IRCDeviceQuery m_oldQuery;

		public ZenviTixTests()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int nPort = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();

			m_url = "http://127.0.0.1:" + nPort + "/zenvitix";
			m_host = new ServiceHost(m_nvr, new Uri(m_url));
			m_host.AddServiceEndpoint(typeof(Nvr.IZenviTixServer), new BasicHttpBinding(), "");
			m_host.Open();

			m_oldQuery = RCNetDevMgr.Instance.DeviceQuery;
			RCNetDevMgr.Instance.DeviceQuery = new CameraQuery();
		}

		public void Dispose()
		{
			RCNetDevMgr.Instance.DeviceQuery = m_oldQuery;
			m_host.Close();
		}

		/// <summary>The driver, its client pointed at the stand-in (the driver dials port 25775).</summary>
		private DriverBed Recorder(params object[] aParams)
		{
			DriverBed bed = DriverBed.Create(NvrGuid, "127.0.0.1", aParams);
			SoapHttpClientProtocol client = (SoapHttpClientProtocol)bed.Device.GetType()
				.GetProperty("NvrServer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(bed.Device, null);
			Assert.Equal("http://127.0.0.1:25775/zenvitix", client.Url);
			client.Url = m_url;
			return bed;
		}

		[Fact]
		public void ScheduleRecording_SendsTheJobToTheRecorder_AndReadsTheScheduleBack()
		{
			using (DriverBed bed = Recorder())
			{
				// The recorder checks that the weekly periods of this week lie within the schedule.
				DateTime dtStart = DateTime.UtcNow.Date.AddDays(-8);
				RCDevSchedule sched = new RCDevSchedule(new RCSchedule(dtStart, dtStart.AddDays(40),
					new RCSchedule.Period(TimeSpan.FromHours(8), TimeSpan.FromHours(2))), TimeSpan.FromHours(24), "TestCamZ");
				sched.PreAlarmLength = TimeSpan.FromSeconds(5);
				sched.EventDeviceID = "DoorB";
				sched.EventTypes = new[] { RCDevConst.Events.TriggerAlarm };
				sched.Group = new RCRecGroup("G1", RCRecMode.Protect);

				IRCRecordService svc = (IRCRecordService)bed.Device.GetService(typeof(IRCRecordService));
				RCDevScheduleInfo info = svc.ScheduleRecording(sched);

				Nvr.ZenviTixJobSpec spec = m_nvr.StartedSpec;
				Assert.Equal("/test/cam/video/source/0", spec.Source.Target);
				Assert.Equal("TestCamZ", spec.Source.SourceUserData);
				Assert.Contains(spec.Source.Params, p => p.Name == "ZenviTix.Params.Source.Username" && p.Value == "viewer");
				Assert.Equal(8, spec.Schedule.Periods[0].StartHourUtc);
				Assert.Equal(2, spec.Schedule.Periods[0].DurationHours);
				Assert.Equal(24, spec.Schedule.LoopDuration);
				Assert.True(spec.IsPersistent);
				Assert.Equal(5, spec.PreAlarmLength);
				Assert.Equal(new[] { RCDevConst.Events.TriggerAlarm }, spec.EventTypes);
				Assert.Equal("EventRecUserData", spec.JobUserData);
				Assert.Equal("G1", spec.Partition.Group);
				Assert.Equal(Nvr.ZenviTixPartition.Mode.Protect, spec.Partition.OperationMode);
				Assert.Contains("TestCamZ", spec.Context);

				Assert.Equal("job1", info.ScheduleID);
				Assert.Equal("TestCamZ", info.Schedule.DeviceID);
				Assert.Equal(TimeSpan.FromSeconds(5), info.Schedule.PreAlarmLength);
				Assert.Equal(RCRecMode.Protect, info.Schedule.Group.OperationMode);
				Assert.Equal(bed.Device.DeviceID + "rec1", info.Schedule.RecordingID);
			}
		}

		/// <summary>
		/// A device the query lacks comes back as a deleted placeholder (no ID at all: the unknown
		/// device), which no recorder takes: nothing reaches the recorder.
		/// </summary>
		[Fact]
		public void ScheduleRecording_OfADeviceTheQueryLacks_IsRefused()
		{
			Assert.Same(RCDevice.UnknownDevice, RCNetDevMgr.Instance.GetRCDevice(null));
			RCDevice deleted = RCNetDevMgr.Instance.GetRCDevice("GoneCam");
			Assert.Equal("GoneCam", deleted.DeviceID);
			Assert.Equal("Deleted/Deleted", deleted.FullName);

			using (DriverBed bed = Recorder())
			{
				DateTime dtStart = DateTime.UtcNow.Date;
				RCDevSchedule sched = new RCDevSchedule(new RCSchedule(dtStart, dtStart.AddDays(1),
					new RCSchedule.Period(TimeSpan.FromHours(8), TimeSpan.FromHours(2))), TimeSpan.FromHours(24), "GoneCam");
				IRCRecordService svc = (IRCRecordService)bed.Device.GetService(typeof(IRCRecordService));
				Assert.Throws<ArgumentException>(() => svc.ScheduleRecording(sched));
				Assert.Null(m_nvr.StartedSpec);
			}
		}

		[Fact]
		public void Library_QueriesRecordings_AndExportsOneThroughTheRecorder()
		{
			using (DriverBed bed = Recorder())
			{
				IRCRecordLibrary lib = (IRCRecordLibrary)bed.Device.GetService(typeof(IRCRecordLibrary));
				DateTime dtStart = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);

				RCDevRecQuery query = new RCDevRecQuery();
				query.SetRange(dtStart, dtStart.AddDays(1));
				RCDevRec[] recs = lib.QueryRecordings(query, new[] { "TestCamZ", "A.B" });
				Assert.Equal(@"TestCamZ|A\.B", m_nvr.RecQuery.UserDataQuery);
				Assert.Equal(dtStart, m_nvr.RecQuery.StartUtc);
				RCDevRec rec = Assert.Single(recs);
				Assert.Equal(bed.Device.DeviceID + "rec1", rec.RecID);
				Assert.Equal("TestCamZ", rec.Device.DeviceID);

				RCDevRecExport export = lib.ExportRecording(new RCDevRecExportRequest(rec.RecID, RCDevRecExportRequest.ExportTypeNative), "prog1");
				Assert.Equal(Nvr.ZenviTixExportType.Native, m_nvr.ExportRequest.ExportType);
				Assert.Equal("rec1", m_nvr.ExportRequest.Segment.RecID);
				Assert.Equal("rec1.rex", export.ExportID);
				Assert.Equal("http://127.0.0.1:8080/zenvitix_exports/rec1.rex", export.ExportUrl);
			}
		}

		[Fact]
		public void StatusPoll_RaisesTheRecordersEvents_KeepsTheCookie_AndWarnsOfLowDisk()
		{
			m_nvr.DiskSpace = 300.0 * 1048576;
			using (DriverBed bed = Recorder("PelviVel.Recording.Param.SchedulerResolution.TimeSpan", TimeSpan.FromSeconds(1)))
			{
				RCEvent critical = bed.WaitFor("PelviVel.Recording.Event.DiskSpaceCritical");
				Assert.NotNull(critical);
				Assert.Equal("part1", critical["PelviVel.Recording.Event.Param.PartitionInfo.String"].AsString);

				RCEvent low = bed.WaitFor("PelviVel.Recording.Event.DiskSpaceLow");
				Assert.NotNull(low);
				Assert.Equal(300, low["PelviVel.Recording.Event.Param.FreeDiskBytes.Integer"].AsInt64);

				for (int i = 0; i < 200 && !m_nvr.Cookies.Contains("c1"); i++)
					Thread.Sleep(100);
				Assert.Contains("c1", m_nvr.Cookies);
			}
		}
	}
}
