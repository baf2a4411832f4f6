using System;
using System.Net;
using System.Net.Sockets;
using DraviVexSuite.Tests.Fakes;
using JaldeMex.CCTV;
using Xunit;

namespace DraviVexSuite.Tests.NetDevice
{
	/// <summary>
	/// HTTP cameras and recorders, created by their GUID against a fake camera: keep-alive polls
	/// (CommsRestored/CommsLost), event polls and the live sources they report.
	/// </summary>
	public class HttpDriverTests
	{
		/// <summary>An address where nothing listens.</summary>
		private static string DeadAddress()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			string strAddress = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return strAddress;
		}

		[Fact]
		public void Addiewell_AnsweringCamera_IsConnectedAndOffersItsMjpegSource()
		{
			using (FakeHttpCamera cam = new FakeHttpCamera())
			{
				cam.AddText("/", "<html></html>", "text/html");
				using (DriverBed bed = DriverBed.Create("98AC0E6422104ffdBB66315B89DB5E46", cam.Address))
				{
					Assert.NotNull(bed.WaitFor(RCDevConst.Events.CommsRestored, bed.Device.DeviceID));
					Assert.Equal("/addiewell/" + cam.Address + "/video/source/mjpeg/0", bed.Child(RCDevConst.Types.Camera).Target);
				}
			}
		}

		[Fact]
		public void Addiewell_SilentCamera_RaisesCommsLost()
		{
			using (DriverBed bed = DriverBed.Create("98AC0E6422104ffdBB66315B89DB5E46", DeadAddress()))
			{
				Assert.NotNull(bed.WaitFor(RCDevConst.Events.CommsLost, bed.Device.DeviceID));
				Assert.Equal(0, bed.Count(RCDevConst.Events.CommsRestored));
			}
		}

		/// <summary>
		/// The first answer to the brand listing sets the camera up from its parameter listing (PTZ
		/// on each reported source when it reports one) and announces the update.
		/// </summary>
		[Fact]
		public void Cydaria_FirstAnswer_AddsThePtzTheCameraReportsAndIsConnected()
		{
			using (FakeHttpCamera cam = new FakeHttpCamera())
			{
				cam.AddText("/axis-cgi/admin/param.cgi", "root.Brand.Brand=Test\nroot.Properties.Ptz.Ptz=yes\nroot.ImageSource.NbrOfSources=2\n");
				using (DriverBed bed = DriverBed.Create("F255C2135E614646A4B1FA28898C8054", cam.Address))
				{
					Assert.Empty(bed.Structure().FindAll(d => d.DeviceType == RCDevConst.Types.PTZDevice));

					Assert.NotNull(bed.WaitFor("PelviVel.Devices.Event.DeviceUpdated", bed.Device.DeviceID));
					Assert.NotNull(bed.WaitFor(RCDevConst.Events.CommsRestored, bed.Device.DeviceID));
					Assert.Equal(2, bed.Structure().FindAll(d => d.DeviceType == RCDevConst.Types.PTZDevice).Count);
					Assert.Equal("/cydaria/" + cam.Address + "/video/source/mjpeg/0", bed.Child(RCDevConst.Types.Camera).Target);
					Assert.NotNull(cam.WaitForRequest("/axis-cgi/admin/param.cgi?action=list&group=Properties.Ptz.Ptz"));
				}
			}
		}

		/// <summary>
		/// The recorder's event log is polled: motion goes to the camera, a zone alarm to the
		/// trigger, and an event already raised (same ID) is not raised again.
		/// </summary>
		[Fact]
		public void Evroza_PolledEvents_AreRaisedOnceOnTheirInputs()
		{
			using (FakeHttpCamera cam = new FakeHttpCamera())
			{
				// the recorder's CGI answers once a connection, which the driver reads to its close
				cam.CloseAfterReply = true;
				cam.AddText("/ad_variable.cgi", "2");
				using (DriverBed bed = DriverBed.Create("37C4FC6BFEB54280A003D94A1F588E3C", "127.0.0.1",
					"PelviVel.Devices.Param.NetworkPort.Integer", (long)cam.Port))
				{
					Assert.Equal(2, bed.Structure().FindAll(d => d.DeviceType == RCDevConst.Types.Camera).Count);
					RCDevice camera = bed.Child(RCDevConst.Types.Camera, 0);
					RCDevice trigger = bed.Child(RCDevConst.Types.Trigger, 1);
					bed.RaiseAll(camera.DeviceID);
					bed.RaiseAll(trigger.DeviceID);
					// The first poll asks for the events from the driver's start on, not for none (after the end of time).
					Assert.InRange(long.Parse(cam.WaitForRequest("/events.cgi").Query.Split('=')[3]), 0L, RCTimestamp.ToPosixTime(DateTime.UtcNow));

					cam.AddText("/events.cgi",
						"u1,1,VMD,1700000000,0,2023-11-14 22:13:20,x,7,10\n" +
						"u2,2,Zone 2,1700000001,0,2023-11-14 22:13:21,x,8,5\n");

					Assert.NotNull(bed.WaitFor(RCDevConst.Events.MotionDetection, camera.DeviceID));
					Assert.NotNull(bed.WaitFor(RCDevConst.Events.TriggerAlarm, trigger.DeviceID));

					// The next poll returns the same log.
					int nPolls = cam.Requests.Length;
					for (int i = 0; i < 100 && cam.Requests.Length < nPolls + 2; i++)
						System.Threading.Thread.Sleep(50);
					Assert.Equal(1, bed.Count(RCDevConst.Events.MotionDetection));
					Assert.Equal(1, bed.Count(RCDevConst.Events.TriggerAlarm));
				}
			}
		}

		[Fact]
		public void Dechmont_MotionResultPolled_RaisesMotionDetection()
		{
			using (FakeHttpCamera cam = new FakeHttpCamera())
			{
				cam.AddText("/get", "mdresult=motion");
				using (DriverBed bed = DriverBed.Create("607F228B58354146843F061D00197613", cam.Address))
				{
					Assert.NotNull(bed.WaitFor(RCDevConst.Events.MotionDetection, bed.Device.DeviceID));
					Assert.NotNull(cam.WaitForRequest("/get?mdresult"));
				}
			}
		}

		/// <summary>The live target follows the codec and transport chosen for the camera.</summary>
		[Theory]
		[InlineData("607F228B58354146843F061D00197613", null, null, "/dechmont/{0}/video/source/mjpeg/0")]
		[InlineData("2ABED1297E4547E8B52E048AC81C1619", "H264", "TCP", "/dechmont/{0}/TCP/video/source/h264/0")]
		[InlineData("739597D079A541b2A781E144BD80484E", "MPEG4", "UDP", "/drarenex/UDP/{0}/video/source/mpeg4/0")]
		[InlineData("739597D079A541b2A781E144BD80484E", "MJPEG", "HTTP", "/drarenex/{0}/video/source/mjpeg/0")]
		public void LiveTarget_FollowsCodecAndTransport(string strGuid, string strCodec, string strTransport, string strTarget)
		{
			string strAddress = DeadAddress();
			using (DriverBed bed = DriverBed.Create(strGuid, strAddress,
				"PelviVel.Devices.Param.Codec.String", strCodec ?? "", "PelviVel.Devices.Param.Transport.String", strTransport ?? ""))
			{
				Assert.Equal(string.Format(strTarget, strAddress), bed.Child(RCDevConst.Types.Camera).Target);
			}
		}

		[Fact]
		public void Drarenex_AnsweringCamera_IsConnected()
		{
			using (FakeHttpCamera cam = new FakeHttpCamera())
			{
				cam.AddText("/cgi-bin/getnwkmac.cgi", "00:11:22:33:44:55");
				using (DriverBed bed = DriverBed.Create("739597D079A541b2A781E144BD80484E", cam.Address))
				{
					Assert.NotNull(bed.WaitFor(RCDevConst.Events.CommsRestored, bed.Device.DeviceID));
				}
			}
		}
	}
}
