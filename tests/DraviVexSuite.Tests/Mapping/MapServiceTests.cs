using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using DraviVexSuite.Tests.Server;
using JaldeMex.CCTV;
using JaldeMex.CCTV.MapControls;
using JaldeMex.CCTV.Server;
using JaldeMex.CCTV.Server.Store;
using Xunit;

namespace DraviVexSuite.Tests.Mapping
{
    /// <summary>
    /// The mapping service as the server hosts it: a mapset uploaded in chunks is listed, fetched
    /// and downloaded by those allowed, and its pages are served to a viewer carrying its token.
    /// </summary>
    public class MapServiceTests : IDisposable
    {
        private readonly string m_dir = MapsetFiles.NewDir();

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        private static string Get(int port, string path, string token)
        {
            using (TcpClient client = new TcpClient())
            {
                client.ReceiveTimeout = 10000;
                client.Connect(IPAddress.Loopback, port);
                byte[] request = Encoding.ASCII.GetBytes("GET " + path + " HTTP/1.0\r\n" +
                    (token == null ? "" : "x-pelvivel-token: " + token + "\r\n") + "\r\n");
                client.GetStream().Write(request, 0, request.Length);
                return new StreamReader(client.GetStream(), Encoding.UTF8).ReadToEnd();
            }
        }

        [Fact]
        public void MapService_UploadThenListGetDownloadAndServe()
        {
            RCXmlMapStore store = new RCXmlMapStore(Path.Combine(m_dir, "maps.xml"));
            RCMapService service = HostedServer.Service<RCMapService>(store);
            // What the rest of its constructor keeps.
            HostedServer.Set(service, "m_mapStore", store);
            try
            {
                using (HostedServer s = new HostedServer(new string[] { "PelviVel.Mapping.Permission.CanUseMaps",
                    "PelviVel.Mapping.Permission.CanUploadMap", "PelviVel.Mapping.Permission.CanUpdateMapset" }, service))
                {
                    TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                    probe.Start();
                    int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                    probe.Stop();
                    IRCConfigStore config = s.Config;
                    config.SetParam(new RCParam("PelviVel.Mapping.Param.HttpAddr.String", "127.0.0.1"));
                    config.SetParam(new RCParam("PelviVel.Mapping.Param.HttpPort.Integer", port));
                    config.SetParam(new RCParam("PelviVel.Mapping.Param.HttpRxTimeout.TimeSpan", TimeSpan.FromSeconds(1)));
                    Assert.Null(s.Host());
                    IRCMapService maps = service;
                    string boss = HostedServer.Login(s.Server, "boss", HostedServer.BossPassword).Token;
                    string op = HostedServer.Login(s.Server, "op", HostedServer.OpPassword).Token;

                    byte[] zip = MapsetFiles.Zip("index.htm", MapsetFiles.Page("Site", MapsetFiles.MapObject("cam1", typeof(RCMapCamera), "dev-cam-1")));
                    string cookie = maps.StartMapsetUpload(boss, "Site Plan", null);
                    maps.UploadChunk(boss, cookie, 0, zip.Take(10).ToArray());
                    maps.UploadChunk(boss, cookie, 1, zip.Skip(10).ToArray());
                    RCMapset mapset = maps.CompleteMapsetUpload(boss, cookie, Convert.ToBase64String(new SHA1Managed().ComputeHash(zip)), null);
                    Assert.Equal("dev-cam-1", Assert.Single(mapset.MapObjects).ObjectID);

                    Assert.Equal(mapset.MapsetID, Assert.Single(maps.ListMapsets(boss)).MapsetID);
                    Assert.Equal("Site Plan", maps.GetMapset(boss, mapset.MapsetID).Name);
                    Assert.Equal(zip, maps.DownloadMapset(boss, mapset.MapsetID));
                    // The operator may use maps, but this one is not among his group's resources,
                    // and downloading takes a permission of its own.
                    Assert.Empty(maps.ListMapsets(op));
                    Assert.Throws<SecurityException>(() => maps.DownloadMapset(op, mapset.MapsetID));
                    // Nor may he replace it by an upload, though he may upload and update maps.
                    Assert.Throws<SecurityException>(() => maps.StartMapsetUpload(op, "Site Plan", mapset.MapsetID));

                    // The viewer asks for <doc root>/<mapset path>/index.htm with the user's token.
                    string page = "/" + mapset.Path + "/index.htm";
                    string response = Get(port, page, boss);
                    Assert.StartsWith("HTTP/1.0 200", response);
                    Assert.Contains("dev-cam-1", response);
                    // A refused request is answered with 403.
                    Assert.StartsWith("HTTP/1.0 403", Get(port, page, op));
                    Assert.StartsWith("HTTP/1.0 403", Get(port, page, null));
                }
            }
            finally
            {
                store.Close();
            }
        }

        [Fact]
        public void MapService_RefusedUpload_LeavesNoFolder()
        {
            RCXmlMapStore store = new RCXmlMapStore(Path.Combine(m_dir, "maps.xml"));
            RCMapService service = HostedServer.Service<RCMapService>(store);
            HostedServer.Set(service, "m_mapStore", store);
            try
            {
                using (HostedServer s = new HostedServer(new string[0], service))
                {
                    IRCConfigStore config = s.Config;
                    config.SetParam(new RCParam("PelviVel.Mapping.Param.HttpAddr.String", "127.0.0.1"));
                    config.SetParam(new RCParam("PelviVel.Mapping.Param.HttpPort.Integer", 0));
                    Assert.Null(s.Host());
                    IRCMapService maps = service;
                    string boss = HostedServer.Login(s.Server, "boss", HostedServer.BossPassword).Token;

                    // Extracted, then refused for want of an index page: the extracted files go too.
                    byte[] zip = MapsetFiles.Zip("plan.htm", MapsetFiles.Page("Site", ""));
                    string cookie = maps.StartMapsetUpload(boss, "Site Plan", null);
                    maps.UploadChunk(boss, cookie, 0, zip);
                    ArgumentException refused = Assert.Throws<ArgumentException>(() =>
                        maps.CompleteMapsetUpload(boss, cookie, Convert.ToBase64String(new SHA1Managed().ComputeHash(zip)), null));
                    Assert.Equal("Mapset has no 'index.htm' page", refused.Message);
                    Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(m_dir, "mapsetData")));
                }
            }
            finally
            {
                store.Close();
            }
        }
    }
}
