using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using JaldeMex.CCTV.MapControls;
using Xunit;

namespace DraviVexSuite.Tests.MapControls
{
	/// <summary>
	/// Drives the map applets as JaldeMex.CCTV.UIControls's RCMapViewer does: CreateHandler per map object, then
	/// SetMapAppletProxy when the page's applet control exists. The registry is static, so the tests
	/// of this class run one after another and each uses its own keys.
	/// </summary>
	public class MapAppletHandlerTests
	{
		const string CameraType = "PelviVel.Mapping.Type.Camera";
		const string AlarmType = "PelviVel.Mapping.Type.Alarm";

		/// <summary>Lets the test click and tick a camera as the page and its timer would.</summary>
		sealed class PageCamera : RCMapCamera
		{
			public void UserClick() { OnClick(EventArgs.Empty); }
			public void Tick() { HandleTick(); }
		}

		sealed class PageAlarm : RCMapAlarm
		{
			public void Tick() { HandleTick(); }
		}

		[Fact]
		public void CameraClick_IsRaisedOnTheHandler_WithTheHandlerAsSender()
		{
			IRCMapApplet applet = RCMapAppletHandler.CreateHandler("click-key", CameraType, "cam-7", "dev-7", "page.htm");
			object sender = null;
			ManualResetEvent clicked = new ManualResetEvent(false);
			applet.Click += delegate(object s, EventArgs e) { sender = s; clicked.Set(); };

			using (PageCamera camera = new PageCamera())
			{
				camera.ObjectID = "cam-7";
				RCMapAppletHandler.SetMapAppletProxy("click-key", camera);
				camera.UserClick();

				Assert.True(clicked.WaitOne(5000));
			}
			// JaldeMex.CCTV.UIControls casts the sender to IRCMapCamera and looks it up by its ObjectID.
			IRCMapCamera cam = Assert.IsAssignableFrom<IRCMapCamera>(sender);
			Assert.Same(applet, RCMapAppletHandler.FindMapHandler(cam.ObjectID));
		}

		[Fact]
		public void CameraHighlight_DrawsOnTick_AndClearRestoresTheImage()
		{
			IRCMapCamera handler = (IRCMapCamera)RCMapAppletHandler.CreateHandler("hl-key", CameraType, "cam-8", "dev-8", "page.htm");

			using (PageCamera camera = new PageCamera())
			using (Bitmap icon = new Bitmap(16, 16))
			{
				camera.BackgroundImage = icon;
				RCMapAppletHandler.SetMapAppletProxy("hl-key", camera);

				handler.Highlight(Color.Red, 2);
				Assert.Same(icon, camera.BackgroundImage);
				camera.Tick();
				Assert.NotSame(icon, camera.BackgroundImage);

				handler.ClearHighlight();
				camera.Tick();
				Assert.Same(icon, camera.BackgroundImage);
			}
		}

		[Fact]
		public void AlarmActive_SetBeforeTheControl_ReachesIt_AndTicksFlash()
		{
			IRCMapAlarm handler = (IRCMapAlarm)RCMapAppletHandler.CreateHandler("alarm-key", AlarmType, "alarm-1", "", "page.htm");
			handler.Active = true;

			// The map server (JaldeMex.CCTV.Server.Mapping) serves the alarm images; any PNG will do here.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			string root = "http://127.0.0.1:" + port + "/";
			using (HttpListener server = new HttpListener())
			{
				server.Prefixes.Add(root);
				server.Start();
				Thread serve = new Thread(() =>
				{
					try
					{
						for (int i = 0; i < 3; i++)
						{
							HttpListenerContext ctx = server.GetContext();
							using (Bitmap bmp = new Bitmap(4, 4))
							using (MemoryStream png = new MemoryStream())
							{
								bmp.Save(png, System.Drawing.Imaging.ImageFormat.Png);
								ctx.Response.OutputStream.Write(png.ToArray(), 0, (int)png.Length);
							}
							ctx.Response.Close();
						}
					}
					catch (Exception) { } // the listener closed early: the asserts below report it
				}) { IsBackground = true };
				serve.Start();

				using (PageAlarm alarm = new PageAlarm())
				{
					alarm.InactiveImageUrl = root + "inactive.png";
					alarm.ActiveImageUrl = root + "active.png";
					alarm.ActiveFlashImageUrl = root + "flash.png";
					RCMapAppletHandler.SetMapAppletProxy("alarm-key", alarm);
					Assert.True(alarm.Active);

					PictureBox box = (PictureBox)alarm.Controls[0];
					alarm.Tick();
					Image first = box.Image;
					alarm.Tick();
					Image second = box.Image;
					Assert.NotNull(first);
					Assert.NotNull(second);
					Assert.NotSame(first, second);

					handler.Active = false;
					Assert.False(alarm.Active);
					alarm.Tick();
					Assert.NotSame(first, box.Image);
					Assert.NotSame(second, box.Image);
					Assert.NotNull(box.Image);
				}
			}
		}

		[Fact]
		public void Registry_RejectsRepeatedKeyAndUnknownType_UntilCleared()
		{
			RCMapAppletHandler.CreateHandler("reg-key", CameraType, "cam-9", "", "page.htm");

			Assert.Throws<Exception>(() => RCMapAppletHandler.CreateHandler("reg-key", AlarmType, "alarm-9", "", "page.htm"));
			Assert.Throws<Exception>(() => RCMapAppletHandler.CreateHandler("other-key", "PelviVel.Mapping.Type.Door", "d", "", "page.htm"));

			RCMapAppletHandler.ClearMapApplets();
			Assert.Null(RCMapAppletHandler.GetMapApplet("reg-key"));
			IRCMapApplet again = RCMapAppletHandler.CreateHandler("reg-key", AlarmType, "alarm-9", "", "page.htm");
			Assert.Equal(RCMapControlType.Alarm, again.ControlType);
		}
	}
}
