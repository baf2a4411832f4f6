using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Text;
using System.Xml;
using Galvoza.Core.Utilities;
using Galvoza.WebServer;
using VideoWall;
using Xunit;

namespace DraviVexSuite.Tests.WallWeb
{
	/// <summary>
	/// The wall's system as the wall server publishes it; its settings are all at their defaults. Its modules are
	/// other objects, as the server's are: a client keeps one proxy per object URI, typed by what it first asked for.
	/// </summary>
	public sealed class FakeSystem : MarshalByRefObject, IMPDSystem
	{
		private readonly FakeWall m_wall = new FakeWall();
		public IMPDModule[] GetModules() { return new IMPDModule[] { m_wall }; }
		public IMPDModule GetModule(Type type) { return type == typeof(IMPDDevice) || type == typeof(IMPDLayout) ? m_wall : null; }
		public string GetValue(string name, string defValue) { return defValue; }
		public string SetValue(string name, string value) { return value; }
		public void DeleteValue(string name) { }
		public void SaveChanges() { }
	}

	/// <summary>A wall module with one device and two layouts.</summary>
	public sealed class FakeWall : MarshalByRefObject, IMPDDevice, IMPDLayout
	{
		public string Name { get { return "Wall"; } }
		public string Description { get { return "test wall"; } }
		public void Start() { }
		public void Stop() { }
		public bool Started { get { return true; } }

		public List<MPDDevice> ListDevices()
		{
			return new List<MPDDevice> { new MPDDevice("Hall", "hall camera", "dev-1", "rtsp://cam/1", "user", new MPDParam[0]) };
		}
		public void AddDevice(MPDDevice device) { throw new NotImplementedException(); }
		public void RemoveDevice(string id) { throw new NotImplementedException(); }
		public MPDDevice GetDevice(string target) { throw new NotImplementedException(); }
		public MPDDevice GetDeviceFromID(string id) { throw new NotImplementedException(); }

		public MPDLayout[] GetLayouts() { return new MPDLayout[] { new MPDLayout(1, 1), new MPDLayout(2, 2) }; }
		public MPDLayout GetLayout() { throw new NotImplementedException(); }
		public MPDLayout GetLayout(string name) { throw new NotImplementedException(); }
		public Rectangle[] GetScreens() { throw new NotImplementedException(); }
		public void SetLayouts(MPDLayout[] layouts) { throw new NotImplementedException(); }
		public void SetLayout(MPDLayout layout) { throw new NotImplementedException(); }
		public void SetLayout(string name) { throw new NotImplementedException(); }
		public MPDDevice GetCurrentDevice(int view) { throw new NotImplementedException(); }
		public int GetVacantView() { throw new NotImplementedException(); }
		public int GetTotalViews() { throw new NotImplementedException(); }
		public int GetActiveViews() { throw new NotImplementedException(); }
		public byte[] GetSnapshot(int view) { throw new NotImplementedException(); }
		public int FindViewContaining(MPDDevice device) { throw new NotImplementedException(); }
	}

	/// <summary>
	/// The deployed out/WebApp served as the wall server serves it (Galvoza.WebServer's ASPNET site on "/"), calling back
	/// over remoting to a FakeSystem published from a second AppDomain on the fixed wall service address.
	/// </summary>
	public sealed class WallSite : IDisposable
	{
		private sealed class Publisher : MarshalByRefObject
		{
			public void Publish()
			{
				Hashtable props = new Hashtable();
				props["port"] = 30213;
				props["bindTo"] = "127.0.0.1";
				ChannelServices.RegisterChannel(new TcpChannel(props, null, null), false);
				RemotingServices.Marshal(new FakeSystem(), "mpdservice", typeof(IMPDSystem));
			}
		}

		private readonly AppDomain m_wall;
		public readonly CSWebServer Server;

		public WallSite()
		{
			m_wall = AppDomain.CreateDomain("wall-server", null, AppDomain.CurrentDomain.SetupInformation);
			((Publisher)m_wall.CreateInstanceAndUnwrap(typeof(Publisher).Assembly.FullName, typeof(Publisher).FullName)).Publish();
			Server = new CSWebServer(new NetNode("127.0.0.1", 0), "ASPNET", "/", Path.Combine(OutDir(), "WebApp"));
			Server.Start();
		}

		public void Dispose()
		{
			Server.Dispose();
			AppDomain.Unload(m_wall);
		}

		private static string OutDir([CallerFilePath] string source = "")
		{
			// tests/DraviVexSuite.Tests/bin -> ../../../out; a scratch build elsewhere goes by the source path.
			string bin = Path.GetDirectoryName(typeof(WallSite).Assembly.Location);
			string dir = Path.GetFullPath(Path.Combine(bin, "../../../out"));
			if (!Directory.Exists(Path.Combine(dir, "WebApp")))
				dir = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "../../../out"));
			return dir;
		}

		public HttpWebResponse Send(string pathAndQuery, string soapAction, string body, out byte[] content)
		{
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + Server.Port + pathAndQuery);
			req.Proxy = null;
			req.KeepAlive = false;
			req.Timeout = 60000;
			if (body != null)
			{
				req.Method = "POST";
				req.ContentType = "text/xml; charset=utf-8";
				req.Headers["SOAPAction"] = soapAction;
				byte[] data = Encoding.UTF8.GetBytes(body);
				using (Stream s = req.GetRequestStream())
					s.Write(data, 0, data.Length);
			}
			HttpWebResponse resp;
			try
			{
				resp = (HttpWebResponse)req.GetResponse();
			}
			catch (WebException ex) when (ex.Response != null)
			{
				resp = (HttpWebResponse)ex.Response;
			}
			using (MemoryStream ms = new MemoryStream())
			{
				resp.GetResponseStream().CopyTo(ms);
				content = ms.ToArray();
			}
			resp.Close();
			return resp;
		}
	}

	public class WallWebTests : IClassFixture<WallSite>
	{
		private readonly WallSite m_site;

		public WallWebTests(WallSite site)
		{
			m_site = site;
		}

		[Fact]
		public void DevicesPage_ListsWallDevicesAndBrandPlatforms()
		{
			byte[] content;
			HttpWebResponse resp = m_site.Send("/Devices.aspx", null, null, out content);
			string html = Encoding.UTF8.GetString(content);

			Assert.True(HttpStatusCode.OK == resp.StatusCode, html);
			Assert.Contains("<span class=\"device_name\">Hall</span>", html);
			Assert.Contains("<span class=\"device_desc\">hall camera</span>", html);
			Assert.Contains(">RTSP Camera</option>", html);
			// The master marks the menu link of this page's title.
			Assert.Matches("class=\"selected\"[^>]*>Codec<", html);
		}

		[Fact]
		public void LayoutPage_AndItsSaveButton_ShowAFailedLayoutCall()
		{
			// The fake wall's GetLayout fails: the page shows why instead of failing, on load and on Save.
			WallServer.SiteSession site = new WallServer.SiteSession(m_site.Server.Port);
			string page = site.Send("/Layout.aspx");
			Assert.Contains("not implemented", page);
			Dictionary<string, string> aspect = WallServer.SiteSession.Input(page, "_AspectRatioEnabled\""), auto = WallServer.SiteSession.Input(page, "_AutoLayoutEnabled\"");
			page = site.PostBack("/Layout.aspx", page, aspect["name"], aspect["value"], auto["name"], auto["value"],
				WallServer.SiteSession.Input(page, "_SaveAspect\"")["name"], "Save");
			Assert.Contains("not implemented", page);
		}

		[Fact]
		public void ResHandler_ServesBrandImagesAndIcons()
		{
			byte[] content;
			HttpWebResponse resp = m_site.Send("/Res.ashx?Name=WebWallHeader&Width=40&Height=30", null, null, out content);
			Assert.Equal(HttpStatusCode.OK, resp.StatusCode);
			Assert.Equal("image/png", resp.ContentType);
			using (Bitmap bmp = new Bitmap(new MemoryStream(content)))
				Assert.Equal(new Size(40, 30), bmp.Size);

			resp = m_site.Send("/Res.ashx?Name=WallAppIcon&Type=Icon", null, null, out content);
			Assert.Equal(HttpStatusCode.OK, resp.StatusCode);
			Assert.Equal("image/icon", resp.ContentType);
			using (Icon icon = new Icon(new MemoryStream(content)))
				Assert.Equal(new Size(16, 16), icon.Size);
		}

		[Fact]
		public void MpdService_AnswersGetLayoutsOverSoap()
		{
			string envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
				"<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
				"<soap:Body><GetLayouts xmlns=\"http://tempuri.org/\" /></soap:Body></soap:Envelope>";
			byte[] content;
			HttpWebResponse resp = m_site.Send("/MPD.asmx", "\"http://tempuri.org/GetLayouts\"", envelope, out content);
			string xml = Encoding.UTF8.GetString(content);
			Assert.True(HttpStatusCode.OK == resp.StatusCode, xml);

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
			ns.AddNamespace("t", "http://tempuri.org/");
			XmlNodeList layouts = doc.SelectNodes("//t:GetLayoutsResult/t:MPDLayout", ns);
			Assert.Equal(2, layouts.Count);
			Assert.Equal("Matrix:2x2", layouts[1]["Name", "http://tempuri.org/"].InnerText);
			Assert.Equal(4, new MPDLayout(layouts[1]["Serialised", "http://tempuri.org/"].InnerText).Count);
		}
	}
}
