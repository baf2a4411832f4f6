using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using JaldeMex.CCTV;
using JaldeMex.CCTV.MapControls;
using JaldeMex.CCTV.Server;
using JaldeMex.CCTV.Server.Store;
using Xunit;

namespace DraviVexSuite.Tests.Mapping
{
    /// <summary>
    /// The mapping service's jobs behind its licence: an uploaded mapset is checked, unzipped,
    /// its XHTML pages parsed for map controls (DTDs answered locally) and the result kept in the
    /// XML map store.
    /// </summary>
    public class MapsetTests : IDisposable
    {
        private readonly string m_dir = MapsetFiles.NewDir();

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        [Fact]
        public void MapService_RefusedWithoutLicence()
        {
            RCXmlMapStore store = new RCXmlMapStore(Path.Combine(m_dir, "maps.xml"));
            try
            {
                Assert.Throws<LicenseException>(() => new RCMapService(store));
            }
            finally
            {
                store.Close();
            }
        }

        [Fact]
        public void Parser_FindsMapControlsAndTriggers()
        {
            string page = Path.Combine(m_dir, "index.htm");
            File.WriteAllText(page, MapsetFiles.Page("Ground",
                MapsetFiles.MapObject("cam1", typeof(RCMapCamera), "dev-cam-1") +
                MapsetFiles.MapObject("alarm1", typeof(RCMapAlarm), "dev-alarm-1") +
                // No ObjectID param, and an object of another DLL: both are not map objects.
                "<object id=\"noparam\" classid=\"" + MapsetFiles.ControlDll + "#" + typeof(RCMapCamera).FullName + "\"><param name=\"Other\" value=\"x\" /></object>" +
                "<object id=\"other\" classid=\"Other.dll#Other.Control\"><param name=\"ObjectID\" value=\"dev-other\" /></object>" +
                "<a href=\"video://targets/site1/cam2\">Camera 2</a>"));

            Dictionary<string, RCMapObject> objects = MapsetFiles.ParsePages(m_dir, page);

            Assert.Equal(new[] { "/site1/cam2", "dev-alarm-1", "dev-cam-1" }, objects.Keys.OrderBy(k => k, StringComparer.Ordinal));
            RCMapObject cam = objects["dev-cam-1"];
            Assert.Equal("cam1", cam.ObjectKey);
            Assert.Equal("PelviVel.Mapping.Type.Camera", cam.ObjectType);
            Assert.Equal("index.htm", cam.ObjectPage);
            Assert.Equal("PelviVel.Mapping.Type.Alarm", objects["dev-alarm-1"].ObjectType);
            Assert.Equal("PelviVel.Mapping.Type.Camera", objects["/site1/cam2"].ObjectType);
        }

        [Fact]
        public void Parser_UnknownRemoteDtd_NotFetched()
        {
            // A DTD on a port nothing listens on: fetching it would fail the parse.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string page = Path.Combine(m_dir, "index.htm");
            File.WriteAllText(page,
                "<!DOCTYPE html SYSTEM \"http://127.0.0.1:" + port + "/none.dtd\">\n" +
                "<html xmlns=\"http://www.w3.org/1999/xhtml\"><body>" +
                MapsetFiles.MapObject("cam1", typeof(RCMapCamera), "dev-cam-1") + "</body></html>");

            Assert.Equal(new[] { "dev-cam-1" }, MapsetFiles.ParsePages(m_dir, page).Keys);
        }

        [Fact]
        public void Upload_ChunkedUnzippedParsedStoredAndReloaded()
        {
            string data = Path.Combine(m_dir, "mapsetData");
            string archive = Path.Combine(m_dir, "mapsetArchive");
            string folder = Path.Combine(data, "upload1");
            Directory.CreateDirectory(folder);
            Directory.CreateDirectory(archive);
            byte[] zip = MapsetFiles.Zip(
                "index.htm", MapsetFiles.Page("Site", MapsetFiles.MapObject("cam1", typeof(RCMapCamera), "dev-cam-1")),
                "floor1/plan.htm", MapsetFiles.Page("Floor", MapsetFiles.MapObject("alarm1", typeof(RCMapAlarm), "dev-alarm-1")));

            // The client sends the archive in chunks with the SHA1 of the whole, as RCMapService takes it.
            object upload = MapsetFiles.New("JaldeMex.CCTV.Server.MapUpload",
                Path.Combine(archive, "upload1.mapset"), folder, "Site Plan", null);
            int half = zip.Length / 2;
            MapsetFiles.Invoke(upload, "AddChunk", zip.Take(half).ToArray(), 0);
            MapsetFiles.Invoke(upload, "AddChunk", zip.Skip(half).ToArray(), 1);
            MapsetFiles.Invoke(upload, "CompleteUpload", Convert.ToBase64String(new SHA1Managed().ComputeHash(zip)));
            MapsetFiles.Invoke(upload, "Dispose");

            string[] pages = RCMapsetParser.FindMapsetPages(folder);
            Assert.Equal(2, pages.Length);
            Dictionary<string, RCMapObject> objects = MapsetFiles.ParsePages(folder, pages);

            string path = Path.Combine(m_dir, "maps.xml");
            RCXmlMapStore store = new RCXmlMapStore(path);
            IRCMapStore maps = store;
            maps.AddMapset(new RCMapset("m1", "Site Plan", "upload1", objects.Values.ToArray()));
            maps.AddMapset(new RCMapset("m2", "Other", null, null));
            Assert.Equal(data, maps.MapRootFolder);
            MapsetFiles.WaitSaved(path, xml => xml.Contains("dev-alarm-1") && xml.Contains("m2"));
            store.Close();

            store = new RCXmlMapStore(path);
            maps = store;
            try
            {
                RCMapset read = maps.GetMapset("m1");
                Assert.Equal("upload1", read.Path);
                RCMapObject alarm = read.MapObjects.Single(o => o.ObjectID == "dev-alarm-1");
                Assert.Equal("PelviVel.Mapping.Type.Alarm", alarm.ObjectType);
                Assert.Equal("alarm1", alarm.ObjectKey);
                Assert.Equal("plan.htm", alarm.ObjectPage);
                Assert.Null(alarm.ObjectParam);
                // A mapset stored without a path reports its name as its path.
                Assert.Equal("Other", maps.GetMapset("m2").Path);
                Assert.Equal("m1", maps.GetMapsetsByName("site plan", true).Single().MapsetID);
                Assert.Empty(maps.GetMapsetsByName("site plan", false));

                // Deleting a mapset takes its objects along.
                maps.DeleteMapset("m1");
                Assert.Null(maps.GetMapset("m1"));
                Assert.Equal(new[] { "m2" }, maps.ListMapsets().Select(m => m.MapsetID));
            }
            finally
            {
                store.Close();
            }
        }

        [Fact]
        public void Upload_BadChunkHashOrEntryRefused()
        {
            string folder = Path.Combine(m_dir, "upload");
            Directory.CreateDirectory(folder);
            byte[] zip = MapsetFiles.Zip("index.htm", MapsetFiles.Page("Site", ""));

            object upload = MapsetFiles.New("JaldeMex.CCTV.Server.MapUpload", Path.Combine(m_dir, "a.mapset"), folder, "Site", null);
            Assert.Throws<ArgumentException>(() => MapsetFiles.Invoke(upload, "AddChunk", zip, 1));
            MapsetFiles.Invoke(upload, "Dispose");

            upload = MapsetFiles.New("JaldeMex.CCTV.Server.MapUpload", Path.Combine(m_dir, "b.mapset"), folder, "Site", null);
            MapsetFiles.Invoke(upload, "AddChunk", zip, 0);
            Assert.Throws<ArgumentException>(() => MapsetFiles.Invoke(upload, "CompleteUpload", "not-the-hash"));
            MapsetFiles.Invoke(upload, "Dispose");
            Assert.False(File.Exists(Path.Combine(folder, "index.htm")));

            // An entry climbing out of the mapset folder is refused before anything is written.
            string evil = Path.Combine(m_dir, "evil.mapset");
            File.WriteAllBytes(evil, MapsetFiles.Zip("../escaped.htm", "x"));
            Assert.Throws<ArgumentException>(() => RCMapsetParser.ExtractMapset(evil, folder));
            Assert.False(File.Exists(Path.Combine(m_dir, "escaped.htm")));
        }

        [Fact]
        public void Extract_OverAnEarlierMapset_LeavesNoOldBytes()
        {
            string folder = Path.Combine(m_dir, "upload");
            string first = Path.Combine(m_dir, "a.mapset"), second = Path.Combine(m_dir, "b.mapset");
            File.WriteAllBytes(first, MapsetFiles.Zip("index.htm", "a longer first page"));
            File.WriteAllBytes(second, MapsetFiles.Zip("index.htm", "short"));

            RCMapsetParser.ExtractMapset(first, folder);
            RCMapsetParser.ExtractMapset(second, folder);
            Assert.Equal("short", File.ReadAllText(Path.Combine(folder, "index.htm")));
        }
    }
}
