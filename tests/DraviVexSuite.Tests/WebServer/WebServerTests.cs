using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using Galvoza.Core.Utilities;
using Galvoza.WebServer;
using Xunit;

namespace DraviVexSuite.Tests.WebServer
{
	/// <summary>
	/// CSWebServer on 127.0.0.1 (port 0: the system picks a free one, Port reports it).
	/// </summary>
	public class WebServerTests : IDisposable
	{
		private readonly string m_root = Path.Combine(Path.GetTempPath(), "dvx016-" + Guid.NewGuid().ToString("N"));

		public WebServerTests()
		{
			Directory.CreateDirectory(m_root);
		}

		public void Dispose()
		{
			try { Directory.Delete(m_root, true); } catch { }
		}

		private string Folder(string name, string file, string text)
		{
			string dir = Path.Combine(m_root, name);
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, file), text);
			return dir;
		}

		private static HttpWebResponse Get(CSWebServer server, string pathAndQuery, out string body)
		{
			HttpWebRequest req = (HttpWebRequest) WebRequest.Create("http://127.0.0.1:" + server.Port + pathAndQuery);
			req.Proxy = null;
			req.KeepAlive = false;
			req.Timeout = 20000;
			HttpWebResponse resp;
			try
			{
				resp = (HttpWebResponse) req.GetResponse();
			}
			catch (WebException ex) when (ex.Response != null)
			{
				resp = (HttpWebResponse) ex.Response;
			}
			using (StreamReader reader = new StreamReader(resp.GetResponseStream()))
				body = reader.ReadToEnd();
			resp.Close();
			return resp;
		}

		[Fact]
		public void HtmlSitesServeFilesByLongestVirtualPathPrefix()
		{
			string rootDir = Folder("root", "index.html", "root page");
			string docsDir = Folder("docs", "index.html", "docs page");
			using (CSWebServer server = new CSWebServer(new NetNode("127.0.0.1", 0), "HTML", "/", rootDir))
			{
				server.AddSite("HTML", "/Docs", docsDir);
				server.Start();
				Assert.NotEqual(0, server.Port);

				string body;
				HttpWebResponse resp = Get(server, "/index.html", out body);
				Assert.Equal(HttpStatusCode.OK, resp.StatusCode);
				Assert.Equal("text/html", resp.ContentType);
				Assert.Equal("root page", body);

				// "/docs/" is the longer prefix; the virtual path matches case-insensitively.
				resp = Get(server, "/DOCS/index.html", out body);
				Assert.Equal(HttpStatusCode.OK, resp.StatusCode);
				Assert.Equal("docs page", body);

				resp = Get(server, "/docs/missing.html", out body);
				Assert.Equal(HttpStatusCode.NotFound, resp.StatusCode);
			}
		}

		[Fact]
		public void MediaSiteIsRefusedByRouterLicence()
		{
			Assert.Throws<LicenseException>(() => new CSWebServer(new NetNode("127.0.0.1", 0), "MEDIA", "/", ""));
		}

		[Fact]
		public void RequestSplitsPathQueryAndHeaders()
		{
			HttpRequest req = new HttpRequest(null,
				"GET /Cam/jpeg/media.cgi?target=%2Fcam%2F1&transWidth=320&flag HTTP/1.1\r\nHost: here\r\n\r\n");
			Assert.Equal("GET", req.Method);
			Assert.Equal("/Cam/jpeg/media.cgi", req.UriPath);
			Assert.Equal("target=%2Fcam%2F1&transWidth=320&flag", req.QueryString);
			Assert.Equal("/cam/1", req.Query["target"]);
			Assert.Equal("320", req.Query["transWidth"]);
			Assert.True(req.HasQuery("flag"));
			Assert.False(req.HasQuery("sessionid"));
			Assert.Equal("here", req.Headers["host"]);
		}

		[Fact]
		public void AspNetSiteRunsHandlerFromPhysicalFolder()
		{
			string app = Folder("app", "hello.ashx",
				"<%@ WebHandler Language=\"C#\" Class=\"Hello\" %>\n" +
				"using System.Web;\n" +
				"public class Hello : IHttpHandler {\n" +
				"  public bool IsReusable { get { return false; } }\n" +
				"  public void ProcessRequest(HttpContext ctx) {\n" +
				"    ctx.Response.ContentType = \"text/plain\";\n" +
				"    ctx.Response.Write(\"hello \" + ctx.Request.QueryString[\"name\"]);\n" +
				"  }\n" +
				"}\n");
			// The host type's assembly and what it references must sit in <phys>/bin.
			string bin = Directory.CreateDirectory(Path.Combine(app, "bin")).FullName;
			// CodeBase: the test runner may shadow-copy the assembly alone.
			string outDir = Path.GetDirectoryName(new Uri(typeof(CSWebServer).Assembly.CodeBase).LocalPath);
			foreach (string dll in new string[] { "Galvoza.WebServer.dll", "Galvoza.Core.dll", "Galvoza.Shared.dll", "log4net.dll" })
				File.Copy(Path.Combine(outDir, dll), Path.Combine(bin, dll));

			using (CSWebServer server = new CSWebServer(new NetNode("127.0.0.1", 0), "ASPNET", "/app", app))
			{
				server.Start();
				string body;
				HttpWebResponse resp = Get(server, "/app/hello.ashx?name=wall", out body);
				Assert.Equal(HttpStatusCode.OK, resp.StatusCode);
				Assert.StartsWith("text/plain", resp.ContentType);
				Assert.Equal("hello wall", body);
			}
		}

		[Fact]
		public void SiteFailureAnswers500()
		{
			// The host cannot be created over a folder that does not exist.
			using (CSWebServer server = new CSWebServer(new NetNode("127.0.0.1", 0), "ASPNET", "/", Path.Combine(m_root, "none")))
			{
				server.Start();
				string body;
				Assert.Equal(HttpStatusCode.InternalServerError, Get(server, "/x.aspx", out body).StatusCode);
			}
		}
	}
}
