using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using JaldeMex.CCTV.MapControls;
using Xunit;

namespace DraviVexSuite.Tests.Mapping
{
    /// <summary>
    /// The mapping service's web server: map pages from mapsetData/ and the map controls DLL the
    /// pages embed, over HTTP/1.0 on 127.0.0.1.
    /// </summary>
    public class HttpServerTests : IDisposable
    {
        private readonly string m_dir = MapsetFiles.NewDir();
        private readonly string m_docRoot;
        private readonly int m_port;
        private readonly object m_server;

        public HttpServerTests()
        {
            m_docRoot = Path.Combine(m_dir, "mapsetData");
            Directory.CreateDirectory(Path.Combine(m_docRoot, "site"));
            File.WriteAllText(Path.Combine(m_docRoot, "site", "index.htm"), "<html>site map</html>");
            File.WriteAllText(Path.Combine(m_dir, "secret.txt"), "outside");

            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            m_port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // As RCMapService.OnHosted starts it, on this machine's loopback.
            m_server = MapsetFiles.New("JaldeMex.CCTV.Server.HttpServer",
                m_docRoot, "127.0.0.1", m_port, 16, 2, 128, 512, TimeSpan.FromSeconds(10));
        }

        public void Dispose()
        {
            MapsetFiles.Invoke(m_server, "Shutdown");
            Directory.Delete(m_dir, true);
        }

        private string Get(string requestLine, out byte[] body)
        {
            using (TcpClient client = new TcpClient())
            {
                client.ReceiveTimeout = 10000;
                client.Connect(IPAddress.Loopback, m_port);
                NetworkStream ns = client.GetStream();
                byte[] request = Encoding.ASCII.GetBytes(requestLine + "\r\nHost: 127.0.0.1\r\n\r\n");
                ns.Write(request, 0, request.Length);
                MemoryStream all = new MemoryStream();
                ns.CopyTo(all);
                byte[] response = all.ToArray();
                string text = Encoding.ASCII.GetString(response);
                int end = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                Assert.True(end > 0, "no header end in: " + text);
                body = new byte[response.Length - end - 4];
                Array.Copy(response, end + 4, body, 0, body.Length);
                return text.Substring(0, end);
            }
        }

        [Fact]
        public void ServesMapPageAndControlDll()
        {
            byte[] body;
            string head = Get("GET /site/index.htm HTTP/1.0", out body);
            Assert.StartsWith("HTTP/1.0 200 OK", head);
            Assert.Equal("<html>site map</html>", Encoding.ASCII.GetString(body));

            // The control DLL is found by file name in any folder, and goes out from where it is loaded.
            string dll = typeof(RCMapApplet).Assembly.Location;
            head = Get("GET /site/" + Path.GetFileName(dll) + " HTTP/1.0", out body);
            Assert.StartsWith("HTTP/1.0 200 OK", head);
            Assert.Contains("Content-Type: application/x-msdownload", head);
            Assert.Equal(File.ReadAllBytes(dll), body);
        }

        [Fact]
        public void ServesPageWhoseNameHasEscapes()
        {
            File.WriteAllText(Path.Combine(m_docRoot, "site", "floor 1 plan.htm"), "floor");
            byte[] body;
            Assert.StartsWith("HTTP/1.0 200 OK", Get("GET /site/floor%201%20plan.htm HTTP/1.0", out body));
            Assert.Equal("floor", Encoding.ASCII.GetString(body));
        }

        [Fact]
        public void RefusesWhatItDoesNotServe()
        {
            byte[] body;
            Assert.StartsWith("HTTP/1.0 404", Get("GET /site/none.htm HTTP/1.0", out body));
            Assert.StartsWith("HTTP/1.0 403", Get("GET /../secret.txt HTTP/1.0", out body));
            Assert.StartsWith("HTTP/1.0 403", Get("GET /site/%2e%2e/%2e%2e/secret.txt HTTP/1.0", out body));
            Assert.StartsWith("HTTP/1.0 501", Get("POST /site/index.htm HTTP/1.0", out body));
            Assert.StartsWith("HTTP/1.0 400", Get("GET site/index.htm HTTP/1.0", out body));
        }
    }
}
