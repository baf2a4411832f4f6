using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Galvoza.Core.Utilities;
using Galvoza.WebServer;
using VideoWall;
using VideoWall.Server;
using Xunit;

namespace DraviVexSuite.Tests.WallServer
{
	/// <summary>
	/// The wall's system as Program.Main builds it behind its licence check (MPDSystem and the VIDOS and motion-event
	/// modules; the wall form itself stays behind the client library's licence), published as MainForm.StartRemoting
	/// publishes it: in an AppDomain configured by the deployed VideoWall.Server.exe.config, so on the fixed port
	/// 30213 that VideoWall.Interface's ServerWrapper asks for (bound here to 127.0.0.1; this fixture is the only user of that port
	/// among these tests). VideoWall.Web.Quorum's site is served by Galvoza.WebServer from out/WebApp, as RCServerLib.CreateWebServer has Galvoza.MediaStream serve it.
	/// </summary>
	public sealed class WallFixture : IDisposable
	{
		private readonly AppDomain m_domain;
		public readonly string ConfigDir = Path.Combine(Path.GetTempPath(), "videowall-" + Guid.NewGuid().ToString("N"));
		public readonly WallHost Host;
		public readonly IMPDSystem System;
		public readonly CSWebServer Web;

		public WallFixture()
		{
			Directory.CreateDirectory(ConfigDir);
			string config = Path.Combine(ConfigDir, "VideoWall.Server.exe.config");
			File.WriteAllText(config, File.ReadAllText(Path.Combine(OutDir(), "VideoWall.Server.exe.config"))
				.Replace("<channel ref=\"tcp\" port=\"30213\"", "<channel ref=\"tcp\" port=\"30213\" bindTo=\"127.0.0.1\""));
			m_domain = AppDomain.CreateDomain("wall", null, new AppDomainSetup {
				ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
			Host = (WallHost)m_domain.CreateInstanceAndUnwrap(typeof(WallHost).Assembly.FullName, typeof(WallHost).FullName);
			System = Host.Publish(Path.Combine(ConfigDir, "wall"));
			Web = new CSWebServer(new NetNode("127.0.0.1", 0), "ASPNET", "/", Path.Combine(OutDir(), "WebApp"));
			Web.Start();
		}

		public static string OutDir([CallerFilePath] string source = "")
		{
			// tests/DraviVexSuite.Tests/bin -> ../../../out; a scratch build elsewhere goes by the source path.
			string dir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../out"));
			if (!Directory.Exists(Path.Combine(dir, "WebApp")))
				dir = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "../../../out"));
			return dir;
		}

		/// <summary>Waits (bounded) until the condition holds.</summary>
		public static void WaitFor(Func<bool> condition, string what)
		{
			for (int i = 0; i < 100 && !condition(); i++)
				Thread.Sleep(100);
			Assert.True(condition(), what);
		}

		public void Dispose()
		{
			try
			{
				Web.Dispose();
				Host.Stop();
				AppDomain.Unload(m_domain);
			}
			finally
			{
				try { Directory.Delete(ConfigDir, true); } catch { }
			}
		}
	}

	/// <summary>Builds and publishes the wall's system in the wall's domain.</summary>
	public sealed class WallHost : MarshalByRefObject
	{
		public IMPDSystem Publish(string configDir)
		{
			Assembly wall = typeof(MPDSystem).Assembly;
			MPDSystem mpd = new MPDSystem(configDir);
			// The two module classes and the settings are internal; built and read as Program and MainForm do.
			Activator.CreateInstance(wall.GetType("VideoWall.Server.Modules.VidosModule"), mpd);
			Activator.CreateInstance(wall.GetType("VideoWall.Server.Modules.EventDrivenModule"), mpd);
			// The wall form registers itself as the device and layout module; it stays behind the client library's
			// licence, so a stand-in on the wall's own device store takes its place.
			WallForm form = new WallForm(mpd.GetDeviceStore());
			mpd.RegisterModuleType(typeof(IMPDDevice), form);
			mpd.RegisterModuleType(typeof(IMPDLayout), form);
			Type settings = wall.GetType("VideoWall.Server.Properties.Settings");
			object appName = settings.GetProperty("AppName").GetValue(settings.GetProperty("Default").GetValue(null));
			RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
			RemotingServices.Marshal(mpd, (string)appName, typeof(IMPDSystem));
			return mpd;
		}

		/// <summary>Closes the channel, so the port is free again once the domain goes.</summary>
		public void Stop()
		{
			foreach (IChannel channel in ChannelServices.RegisteredChannels)
				ChannelServices.UnregisterChannel(channel);
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}
	}

	/// <summary>
	/// Stands in for the wall form's device and layout members: devices go to and from the wall's DeviceStore as the
	/// form's IMPDDevice members take them (its internal members bound as delegates, so its refusals reach the caller
	/// as they are); the current layout is the first of two.
	/// </summary>
	public sealed class WallForm : MarshalByRefObject, IMPDDevice, IMPDLayout
	{
		private readonly DeviceStore m_store;
		private readonly Action<MPDDevice> m_add;
		private readonly MPDLayout[] m_layouts = { new MPDLayout(1, 1), new MPDLayout(2, 2) };

		public WallForm(DeviceStore store)
		{
			m_store = store;
			m_add = (Action<MPDDevice>)Delegate.CreateDelegate(typeof(Action<MPDDevice>), store,
				typeof(DeviceStore).GetMethod("Add", BindingFlags.Instance | BindingFlags.NonPublic));
		}

		public string Name { get { return "Wall"; } }
		public string Description { get { return "wall form"; } }
		public void Start() { }
		public void Stop() { }
		public bool Started { get { return true; } }

		public void AddDevice(MPDDevice device) { m_add(device); }
		public void RemoveDevice(string id) { m_store.Remove(id); }
		public List<MPDDevice> ListDevices()
		{
			return ((MPDDevice[])typeof(DeviceStore).GetProperty("Devices", BindingFlags.Instance | BindingFlags.NonPublic)
				.GetValue(m_store)).ToList();
		}
		public MPDDevice GetDevice(string target) { throw new NotImplementedException(); }
		public MPDDevice GetDeviceFromID(string id) { throw new NotImplementedException(); }

		public MPDLayout[] GetLayouts() { return m_layouts; }
		public MPDLayout GetLayout() { return m_layouts[0]; }
		public MPDLayout GetLayout(string name) { throw new NotImplementedException(); }
		public System.Drawing.Rectangle[] GetScreens() { throw new NotImplementedException(); }
		public void SetLayouts(MPDLayout[] layouts) { throw new NotImplementedException(); }
		public void SetLayout(MPDLayout layout) { throw new NotImplementedException(); }
		public void SetLayout(string name) { throw new NotImplementedException(); }
		public MPDDevice GetCurrentDevice(int view) { throw new NotImplementedException(); }
		public int GetVacantView() { throw new NotImplementedException(); }
		public int GetTotalViews() { throw new NotImplementedException(); }
		public int GetActiveViews() { throw new NotImplementedException(); }
		public byte[] GetSnapshot(int view) { throw new NotImplementedException(); }
		public int FindViewContaining(MPDDevice device) { throw new NotImplementedException(); }

		public override object InitializeLifetimeService()
		{
			return null;
		}
	}

	/// <summary>A browser session on the site: keeps the session cookie and posts the pages' forms back.</summary>
	public sealed class SiteSession
	{
		private readonly CookieContainer m_cookies = new CookieContainer();
		private readonly int m_port;

		public SiteSession(int port)
		{
			m_port = port;
		}

		public string Send(string path, string body = null)
		{
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + m_port + path);
			req.Proxy = null;
			req.KeepAlive = false;
			req.Timeout = 60000;
			req.CookieContainer = m_cookies;
			if (body != null)
			{
				req.Method = "POST";
				req.ContentType = "application/x-www-form-urlencoded";
				byte[] data = Encoding.UTF8.GetBytes(body);
				using (Stream s = req.GetRequestStream())
					s.Write(data, 0, data.Length);
			}
			HttpWebResponse answer;
			try
			{
				answer = (HttpWebResponse)req.GetResponse();
			}
			catch (WebException ex) when (ex.Response != null)
			{
				// An error page is read too, so a failed assertion shows it.
				answer = (HttpWebResponse)ex.Response;
			}
			using (HttpWebResponse resp = answer)
			using (StreamReader reader = new StreamReader(resp.GetResponseStream()))
			{
				string text = reader.ReadToEnd();
				Assert.True(resp.StatusCode == HttpStatusCode.OK, text);
				return text;
			}
		}

		/// <summary>Posts the page's form back as a browser does: its hidden and checked fields, changed by the given ones.</summary>
		public string PostBack(string path, string page, params string[] nameValues)
		{
			Dictionary<string, string> fields = new Dictionary<string, string>();
			foreach (Match input in Regex.Matches(page, "<input[^>]*>"))
			{
				Dictionary<string, string> a = Attributes(input.Value);
				if (a.ContainsKey("name") && (a["type"] == "hidden" || a.ContainsKey("checked")))
					fields[a["name"]] = a["value"];
			}
			for (int i = 0; i < nameValues.Length; i += 2)
				fields[nameValues[i]] = nameValues[i + 1];
			return Send(path, string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));
		}

		/// <summary>The attributes of the first input whose tag holds the given text.</summary>
		public static Dictionary<string, string> Input(string page, string containing)
		{
			return Attributes(Regex.Matches(page, "<input[^>]*>").Cast<Match>().First(m => m.Value.Contains(containing)).Value);
		}

		private static Dictionary<string, string> Attributes(string tag)
		{
			Dictionary<string, string> a = new Dictionary<string, string>();
			foreach (Match m in Regex.Matches(tag, "([\\w-]+)=\"([^\"]*)\""))
				a[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
			return a;
		}
	}

	public class WallServerTests : IClassFixture<WallFixture>
	{
		private readonly WallFixture m_wall;

		public WallServerTests(WallFixture wall)
		{
			m_wall = wall;
		}

		[Fact]
		public void StatusPage_ListsTheWallsModulesByName_AndSaveStartsTheMotionEventModule()
		{
			SiteSession site = new SiteSession(m_wall.Web.Port);
			string page = site.Send("/Status.aspx");
			Assert.Contains("Ixdalin Video Motion Event Module", page);
			Assert.Contains("VIDOS Video Wall Emulation Module", page);
			IMPDModule motion = m_wall.System.GetModules().Single(m => m.Name == "EventDrivenModule");
			Assert.False(motion.Started);

			// The Enabled radio's id is the module's name; Save starts the module it names.
			Dictionary<string, string> enabled = SiteSession.Input(page, "_EventDrivenModule\"");
			try
			{
				site.PostBack("/Status.aspx", page, enabled["name"], enabled["value"], SiteSession.Input(page, "value=\"Save\"")["name"], "Save");
				Assert.True(motion.Started);
				Assert.Equal("true", m_wall.System.GetValue("AutomaticLayout", null));
				// Kept in the config folder for the next start, by the system's save timer.
				string file = Path.Combine(m_wall.ConfigDir, "wall", "Settings.xml");
				WallFixture.WaitFor(() => File.Exists(file) && File.ReadAllText(file).Contains(">run<"), "the module's state was not saved");
				Assert.Equal("run", new SettingsStore(file).GetValue("EventDrivenModule", null));
			}
			finally
			{
				motion.Stop();
			}
		}

		[Fact]
		public void DevicesPage_AddsTwoDevices_ShowsARefusal_AndDeletesOne_InOneSession()
		{
			SiteSession site = new SiteSession(m_wall.Web.Port);
			IMPDDevice wall = (IMPDDevice)m_wall.System.GetModule(typeof(IMPDDevice));
			string page = site.Send("/Devices.aspx");
			string platform = Regex.Match(page, "<select name=\"([^\"]*)\"").Groups[1].Value;
			// Choosing the platform posts back and shows its fields (Address, Stream, Name, Description, Username,
			// Password); Add posts them.
			Func<string[], string> add = values =>
			{
				page = site.PostBack("/Devices.aspx", page, "__EVENTTARGET", platform, platform, "RTSP Camera");
				List<string> fields = new List<string> { platform, "RTSP Camera", SiteSession.Input(page, "value=\"Add\"")["name"], "Add" };
				for (int i = 0; i < values.Length; i++)
					fields.AddRange(new[] { SiteSession.Input(page, "InputParam" + i + "\"")["name"], values[i] });
				return page = site.PostBack("/Devices.aspx", page, fields.ToArray());
			};

			add(new[] { "127.0.0.1", "1", "Gate", "gate camera", "viewer", "secret1" });
			add(new[] { "127.0.0.2", "1", "Door", "door camera", "", "" });
			Assert.Contains("<span class=\"device_name\">Gate</span>", page);
			Assert.Contains("<span class=\"device_name\">Door</span>", page);
			Assert.Contains("This device already exists", add(new[] { "127.0.0.1", "1", "Gate 2", "", "viewer", "secret1" }));

			// Each device's Delete link posts back to the page.
			string delete = Regex.Match(page, "Gate</span>.*?__doPostBack\\((?:'|&#39;)([^'&]*)", RegexOptions.Singleline).Groups[1].Value;
			page = site.PostBack("/Devices.aspx", page, "__EVENTTARGET", delete);
			Assert.DoesNotContain("<span class=\"device_name\">Gate</span>", page);
			MPDDevice door = wall.ListDevices().Single();
			Assert.Equal("/mediastream/RTSP/TCP/127.0.0.2/video/source/1", door.Target);
			Assert.Equal("door camera", door.Description);
		}

		[Fact]
		public void LayoutPage_SaveButtonsStoreThePostedValues()
		{
			SiteSession site = new SiteSession(m_wall.Web.Port);
			string page = site.Send("/Layout.aspx");
			Dictionary<string, string> aspect = SiteSession.Input(page, "_AspectRatioEnabled\"");
			Dictionary<string, string> auto = SiteSession.Input(page, "_AutoLayoutEnabled\"");
			string timeout = SiteSession.Input(page, "_AutoLayoutTimeout\"")["name"];
			string[] posted = { aspect["name"], aspect["value"], auto["name"], auto["value"], timeout, "30" };

			site.PostBack("/Layout.aspx", page, posted.Concat(new[] { SiteSession.Input(page, "_SaveAspect\"")["name"], "Save" }).ToArray());
			Assert.Equal("True", m_wall.System.GetValue("ControlLayoutAspectRatio:Matrix:1x1", null));
			site.PostBack("/Layout.aspx", page, posted.Concat(new[] { SiteSession.Input(page, "_SaveGlobal\"")["name"], "Save" }).ToArray());
			Assert.Equal("True", m_wall.System.GetValue("AutomaticLayout", null));
			Assert.Equal("30", m_wall.System.GetValue("LayoutChangeTimeout", null));
		}
	}

	public class WallStoreTests : IDisposable
	{
		private readonly string m_dir = Path.Combine(Path.GetTempPath(), "videowall-store-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			try { Directory.Delete(m_dir, true); } catch { }
		}

		private sealed class Module : MarshalByRefObject, IMPDModule
		{
			public string Name { get { return "m"; } }
			public string Description { get { return ""; } }
			public void Start() { }
			public void Stop() { }
			public bool Started { get { return false; } }
		}

		[Fact]
		public void MPDSystem_KeepsSettingsAndDevicesInConfigFolder_ReloadsThem_AndSwapsModules()
		{
			MPDDevice gate = new MPDDevice("Gate", "gate camera", "/mediastream/RTSP/TCP/127.0.0.1/video/source/1", "", new MPDParam[0]);
			MPDDevice door = new MPDDevice("Door", "door camera", "/mediastream/RTSP/TCP/127.0.0.2/video/source/1", "", new MPDParam[0]);
			// The wall's device module (the wall form) adds through this internal member.
			MethodInfo add = typeof(DeviceStore).GetMethod("Add", BindingFlags.Instance | BindingFlags.NonPublic);
			using (MPDSystem first = new MPDSystem(m_dir))
			{
				((IMPDSystem)first).SetValue("currentLayout", "0:0:1:1");
				((IMPDSystem)first).SetValue("gone", "x");
				((IMPDSystem)first).DeleteValue("gone");
				add.Invoke(first.GetDeviceStore(), new object[] { gate });
				add.Invoke(first.GetDeviceStore(), new object[] { door });
				first.GetDeviceStore().Remove(door.DeviceID);
				// The same camera again is refused.
				Exception again = Assert.Throws<TargetInvocationException>(() => add.Invoke(first.GetDeviceStore(),
					new object[] { new MPDDevice("Gate 2", "", gate.Target, "", new MPDParam[0]) }));
				Assert.IsType<InvalidOperationException>(again.InnerException);
				// Settings are saved by the system's own timer.
				WallFixture.WaitFor(() => File.Exists(Path.Combine(m_dir, "Settings.xml")), "Settings.xml was not written");
			}
			Thread.Sleep(600);

			using (MPDSystem second = new MPDSystem(m_dir))
			{
				IMPDSystem sys = second;
				Assert.Equal("0:0:1:1", sys.GetValue("currentLayout", null));
				Assert.Equal("default", sys.GetValue("gone", "default"));
				Assert.True(second.GetDeviceStore().HasDevice(gate.DeviceID));
				Assert.False(second.GetDeviceStore().HasDevice(door.DeviceID));

				// The VIDOS module takes over the layout module and hands it back.
				Module wall = new Module(), vidos = new Module();
				Assert.Throws<ArgumentException>(() => sys.GetModule(typeof(IMPDLayout)));
				second.RegisterModuleType(typeof(IMPDLayout), wall);
				Assert.Same(wall, second.SubstituteModuleType(typeof(IMPDLayout), vidos));
				Assert.Same(vidos, sys.GetModule(typeof(IMPDLayout)));
				Assert.Null(second.SubstituteModuleType(typeof(IMPDPing), wall));
			}
		}

		[Fact]
		public void SlidePanel_HeaderClickExpandsAndCollapses_FlowMenuKeepsOneOpen()
		{
			using (Form form = new Form())
			{
				FlowMenu menu = new FlowMenu();
				SlidePanel cameras = new SlidePanel(), help = new SlidePanel();
				cameras.Text = "Cameras";
				help.Text = "Help";
				menu.AddSlidePanel(cameras);
				menu.AddSlidePanel(help);
				form.Controls.Add(menu);
				form.Show();
				List<string> seen = new List<string>();
				cameras.OnClicked += delegate { seen.Add("clicked"); };
				cameras.OnExpanded += delegate { seen.Add("expanded"); };
				cameras.OnCollapsed += delegate { seen.Add("collapsed"); };
				// The header is the panel's own child; Controls are the body's.
				Button header = ((Control)cameras).Controls.OfType<Button>().Single();
				Assert.Equal("Cameras", header.Text);

				help.Expanded = true;
				Assert.Equal(1, menu.Selected);
				// A collapsed section's row holds its header alone (and its margins); the open one takes the rest.
				int[] rows = menu.Controls.OfType<TableLayoutPanel>().Single().GetRowHeights();
				Assert.Equal(new[] { header.Height + cameras.Margin.Vertical, menu.Height - header.Height - cameras.Margin.Vertical }, rows);
				header.PerformClick();
				Assert.True(cameras.Expanded);
				Assert.False(help.Expanded);
				Assert.Equal(0, menu.Selected);
				header.PerformClick();
				Assert.False(cameras.Expanded);
				Assert.Equal(new[] { "expanded", "clicked", "collapsed", "clicked" }, seen);

				cameras.AddControl(new Label());
				Assert.Single(cameras.Controls.Cast<Control>());
				cameras.ClearControls();
				Assert.Empty(cameras.Controls.Cast<Control>());
			}
		}
	}

	/// <summary>Runs the program's Main in its own domain and reports the first form it shows.</summary>
	public sealed class StartProbe : MarshalByRefObject
	{
		public string Run(string exe, string configDir)
		{
			string seen = null;
			Thread t = new Thread(() =>
			{
				// Main never returns from a refused check (it exits the process once the form closes): the thread
				// is ended while the form is up.
				Application.Idle += delegate
				{
					if (seen == null && Application.OpenForms.Count > 0)
					{
						Form form = Application.OpenForms[0];
						seen = form.GetType().Name + ": " + form.Text;
						Thread.CurrentThread.Abort();
					}
				};
				try
				{
					AppDomain.CurrentDomain.ExecuteAssembly(exe, new[] { configDir });
					seen = "Main returned";
				}
				catch (ThreadAbortException)
				{
					Thread.ResetAbort();
				}
			});
			t.SetApartmentState(ApartmentState.STA);
			t.Start();
			return t.Join(60000) ? seen : "the start did not stop";
		}
	}

	public class WallStartTests
	{
		[Fact]
		public void Start_RefusedLicence_StopsAtLicenceForm()
		{
			string configDir = Path.Combine(Path.GetTempPath(), "videowall-start-" + Guid.NewGuid().ToString("N"));
			AppDomain domain = AppDomain.CreateDomain("wall-start", null, new AppDomainSetup {
				ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
				ConfigurationFile = Path.Combine(WallFixture.OutDir(), "VideoWall.Server.exe.config") });
			try
			{
				StartProbe probe = (StartProbe)domain.CreateInstanceAndUnwrap(typeof(StartProbe).Assembly.FullName, typeof(StartProbe).FullName);
				string seen = probe.Run(typeof(MainForm).Assembly.Location, configDir);

				Assert.StartsWith("RCBrandableLicenseForm", seen);
				// Nothing behind the check ran: the wall's config folder was never made.
				Assert.False(Directory.Exists(configDir));
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		[Fact]
		public void Wall_WithoutTheClientLibraryLicence_HasNoTiles()
		{
			string dir = Path.Combine(Path.GetTempPath(), "videowall-form-" + Guid.NewGuid().ToString("N"));
			try
			{
				using (MPDSystem mpd = new MPDSystem(dir))
				{
					// The wall reads its layouts from the brand, then lays out its tiles: each tile's video client
					// registers with the client library, which the router's licence keeps shut here.
					InvalidOperationException refused = Assert.Throws<InvalidOperationException>(() => new MainForm(mpd));
					Assert.Contains("NMClientLib", refused.Message);
					Assert.Equal("Wall", mpd.GetSettingsStore().GetValue("ProductType", null));
				}
			}
			finally
			{
				Thread.Sleep(600);
				try { Directory.Delete(dir, true); } catch { }
			}
		}
	}
}
