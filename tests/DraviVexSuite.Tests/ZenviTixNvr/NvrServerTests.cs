using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Xml.Serialization;
using JaldeMex.CCTV.ZenviTix;
using JaldeMex.CCTV.ZenviTix.Store;
using Xunit;
using Soap = JaldeMex.CCTV.NetDevice.ZenviTix;

namespace DraviVexSuite.Tests.ZenviTixNvr
{
    /// <summary>
    /// The NVR engine behind the service's licence check, built as MainService builds it (stores in
    /// its config folder, exports on its port). Recording itself is refused by the record SDK's own
    /// licence, so these tests keep to what runs before a recording starts: jobs not yet due, the
    /// partitions, events, tags and the service's web endpoints.
    /// </summary>
    public class NvrServerTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "nvr054-" + Guid.NewGuid().ToString("N"));
        private readonly int m_port;
        private readonly List<ZenviTixServer> m_servers = new List<ZenviTixServer>();

        public NvrServerTests()
        {
            Directory.CreateDirectory(m_dir);
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            m_port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
        }

        public void Dispose()
        {
            foreach (ZenviTixServer server in m_servers)
            {
                try { server.Shutdown(); } catch { }
            }
            try { Directory.Delete(m_dir, true); } catch { }
        }

        private string Dir(string name)
        {
            return Path.Combine(m_dir, name);
        }

        /// <summary>A server over the stores of the test's config folder.</summary>
        private ZenviTixServer Start()
        {
            string nvrDb = "Data Source=" + Dir("nvr.sq3") + ";";
            ZenviTixServer server = new ZenviTixServer(new ZenviTixJobStore("Data Source=" + Dir("jobs.sq3") + ";"),
                new ZenviTixRecStore(nvrDb), new ZenviTixPartStore(nvrDb), "NvrService", m_dir,
                Dir("Recording"), Dir("Archive"), Dir("Export"), m_port, "/zenvitix_exports/", 12);
            m_servers.Add(server);
            return server;
        }

        private void Stop(ZenviTixServer server)
        {
            m_servers.Remove(server);
            server.Shutdown();
        }

        /// <summary>A job on a partition of group G1 that starts recording tomorrow.</summary>
        private static ZenviTixJobSpec Tomorrow(string group)
        {
            ZenviTixJobSpec spec = new ZenviTixJobSpec();
            spec.Source = new ZenviTixSource { Target = "/test/cam/video/source/0", SourceUserData = "Cam A" };
            spec.Schedule = new ZenviTixSchedule { StartUtc = DateTime.UtcNow.AddDays(1), EndUtc = DateTime.UtcNow.AddDays(2) };
            spec.Partition = new ZenviTixPartition { Group = group };
            spec.IsPersistent = true;
            return spec;
        }

        [Fact]
        public void Jobs_AreValidated_ListedStopped_AndTakenUpAgainAfterARestart()
        {
            IZenviTixServer nvr = Start();
            nvr.AddPartition(new ZenviTixPartition { Name = "Disk 1", Location = Dir("Disk1"),
                OperationMode = ZenviTixPartition.Mode.Overwrite, Size = 1000m, Group = "G0, G1" });

            Assert.Throws<ArgumentException>(() => nvr.StartJob(new ZenviTixJobSpec()));
            Assert.Throws<ArgumentException>(() => nvr.StartJob(Tomorrow("G9")));
            Assert.Empty(nvr.ListJobs());

            ZenviTixJob started = nvr.StartJob(Tomorrow("G1"));
            Assert.Null(started.RecID);
            Assert.Equal(nvr.ListPartitions()[0].PartitionID, started.JobSpec.Partition.PartitionID);
            Assert.Equal(started.JobID, Assert.Single(nvr.ListJobs()).JobID);

            Stop((ZenviTixServer)nvr);
            nvr = Start();
            ZenviTixJob reloaded = Assert.Single(nvr.ListJobs());
            Assert.Equal(started.JobID, reloaded.JobID);
            Assert.Equal("/test/cam/video/source/0", reloaded.JobSpec.Source.Target);
            Assert.Contains(reloaded, nvr.ListPartitions()[0].ListJobs());

            nvr.StopJob(started.JobID);
            Assert.Empty(nvr.ListJobs());
            Assert.Throws<ArgumentException>(() => nvr.StopJob(started.JobID));
            Stop((ZenviTixServer)nvr);
            Assert.Empty(((IZenviTixServer)Start()).ListJobs());
        }

        [Fact]
        public void UpdateJob_ToAGroupWithNoPartition_IsRefused_AndLeavesTheJobAsItWas()
        {
            IZenviTixServer nvr = Start();
            nvr.AddPartition(new ZenviTixPartition { Name = "Disk 1", Location = Dir("Disk1"),
                OperationMode = ZenviTixPartition.Mode.Overwrite, Size = 1000m, Group = "G1" });
            ZenviTixJob job = nvr.StartJob(Tomorrow("G1"));
            DateTime start = job.JobSpec.Schedule.StartUtc;

            ZenviTixJobSpec moved = Tomorrow("G9");
            moved.Schedule.StartUtc = start.AddDays(5);
            moved.Schedule.EndUtc = start.AddDays(6);
            Assert.Throws<ArgumentException>(() => nvr.UpdateJob(job.JobID, moved));

            // Listed, on its partition, and after a restart from the store: the job as it was.
            ZenviTixJob listed = Assert.Single(nvr.ListJobs());
            Assert.Equal(start, listed.JobSpec.Schedule.StartUtc);
            Assert.Equal(nvr.ListPartitions()[0].PartitionID, listed.JobSpec.Partition.PartitionID);
            Assert.Contains(listed, nvr.ListPartitions()[0].ListJobs());
            Stop((ZenviTixServer)nvr);
            ZenviTixJob stored = Assert.Single(((IZenviTixServer)Start()).ListJobs());
            Assert.Equal(start, stored.JobSpec.Schedule.StartUtc);
            Assert.Equal(listed.JobSpec.Partition.PartitionID, stored.JobSpec.Partition.PartitionID);
        }

        [Fact]
        public void PollEvents_GivesEachEventOnce_ByCookie_AndWarnsOfAFullProtectedPartition()
        {
            // A protected partition with no room left, stored before the service starts.
            Directory.CreateDirectory(Dir("Disk2"));
            new ZenviTixPartStore("Data Source=" + Dir("nvr.sq3") + ";").Save(
                new ZenviTixPartition("p2", "Disk 2", Dir("Disk2"), ZenviTixPartition.Mode.Protect, 0m, "G2"));
            IZenviTixServer nvr = Start();

            string cookie = null;
            List<ZenviTixEvent> seen = new List<ZenviTixEvent>();
            for (int i = 0; i < 50 && !seen.Any(e => e.EventType == "PelviVel.Recording.Event.DiskSpaceCritical"); i++)
            {
                seen.AddRange(nvr.PollEvents(ref cookie));
                Assert.NotNull(cookie);
                Thread.Sleep(100);
            }

            Assert.Single(seen, e => e.EventType == "PelviVel.Event.ServerStarted");
            ZenviTixEvent critical = Assert.Single(seen, e => e.EventType == "PelviVel.Recording.Event.DiskSpaceCritical");
            Assert.Equal("Disk 2", critical.Source);
            Assert.StartsWith(Dir("Disk2"), critical.Location);
            Assert.Empty(nvr.PollEvents(ref cookie));

            string none = null;
            Assert.Equal(2, nvr.PollEvents(ref none).Length);
        }

        [Fact]
        public void Tags_InTheRecordEnginesMetadataForm_AreParsedBack()
        {
            MethodInfo parse = typeof(ZenviTixServer).GetMethod("ParseTag", BindingFlags.Static | BindingFlags.NonPublic);
            ZenviTixRec rec = new ZenviTixRec { RecID = "r1" };
            DateTime at = new DateTime(2024, 5, 1, 8, 30, 0, DateTimeKind.Utc);

            // As Galvoza.SDKs.NMRecordSDK.Server's recorder writes a tag of a recording (IRecObserver.OnRecMeta).
            string meta = String.Format("[{0}][{1}][{2}][{3}]{4}", "ZenviTixTag", at.AddMinutes(5).Ticks, at.Ticks, "Door", "opened\n[twice]");
            ZenviTixTag tag = (ZenviTixTag)parse.Invoke(null, new object[] { meta, rec });
            Assert.Equal("Door", tag.Category);
            Assert.Equal("opened\n[twice]", tag.Data);
            Assert.Equal(at, tag.TimestampUtc);
            Assert.Equal(at.AddMinutes(5), tag.CreatedUtc);
            Assert.Same(rec, tag.Recording);

            // An event tag carries its event as XML, as SignalEvent writes it.
            ZenviTixTagEventInfo info = new ZenviTixTagEventInfo { EventType = "PelviVel.Devices.Event.TriggerAlarm", EventTime = at };
            info.EventParameters.Add(new ZenviTixParam("Input", "3"));
            StringWriter xml = new StringWriter();
            new XmlSerializer(typeof(ZenviTixTagEventInfo)).Serialize(xml, info);
            meta = String.Format("[ZenviTixTag][{0}][{0}][{1}]{2}", at.Ticks, ZenviTixTag.ZenviTixTagEvent, xml);
            ZenviTixTagEventInfo read = Assert.IsType<ZenviTixTagEventInfo>(((ZenviTixTag)parse.Invoke(null, new object[] { meta, rec })).TagInfo);
            Assert.Equal("PelviVel.Devices.Event.TriggerAlarm", read.EventType);
            Assert.Equal("3", Assert.Single(read.EventParameters).Value);

            // Other metadata of the recording is no tag.
            Assert.Null(parse.Invoke(null, new object[] { "[Other][1][2][Door]x", rec }));
        }

        [Fact]
        public void Service_AnswersTheNetDeviceClient_AndServesExportsOnItsPort()
        {
            IZenviTixServer nvr = Start();
            // Hosted as MainService hosts it: the server object and a base address, no configuration.
            string url = "http://127.0.0.1:" + m_port + "/zenvitix";
            ServiceHost host = new ServiceHost(nvr, new Uri(url));
            host.Open();
            try
            {
                Soap.ZenviTixServer client = new Soap.ZenviTixServer { Url = url, Timeout = 10000 };
                client.AddPartition(new Soap.ZenviTixPartition { Name = "Disk 1", Location = Dir("Disk1"),
                    OperationMode = Soap.ZenviTixPartitionMode.Protect, Size = 500m, Group = "G1" });
                Soap.ZenviTixPartition part = Assert.Single(client.ListPartitions());
                Assert.Equal(Soap.ZenviTixPartitionMode.Protect, part.OperationMode);
                Assert.Equal("G1", part.Group);

                Soap.ZenviTixJob job = client.StartJob(new Soap.ZenviTixJobSpec
                {
                    Source = new Soap.ZenviTixSource { Target = "/test/cam/video/source/0", SourceUserData = "Cam A" },
                    Schedule = new Soap.ZenviTixSchedule { StartUtc = DateTime.UtcNow.AddDays(1), EndUtc = DateTime.UtcNow.AddDays(2) },
                    Partition = new Soap.ZenviTixPartition { Group = "G1" },
                    IsPersistent = true,
                    IsPersistentSpecified = true,
                });
                Assert.Equal(part.PartitionID, job.JobSpec.Partition.PartitionID);
                Assert.Equal(job.JobID, Assert.Single(client.ListJobs()).JobID);
                client.StopJob(job.JobID);
                Assert.Empty(client.ListJobs() ?? new Soap.ZenviTixJob[0]);

                string cookie = null;
                Assert.Contains(client.PollEvents(ref cookie), e => e.EventType == "PelviVel.Event.ServerStarted");
                Assert.NotNull(cookie);
                Assert.Empty(client.PollEvents(ref cookie) ?? new Soap.ZenviTixEvent[0]);

                // A finished export, fetched as the client's export URL names it.
                Directory.CreateDirectory(Dir("Export"));
                File.WriteAllBytes(Path.Combine(Dir("Export"), "clip.rec"), new byte[] { 1, 2, 3, 4 });
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + m_port + "/zenvitix_exports/clip.rec");
                request.Timeout = 10000;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (MemoryStream body = new MemoryStream())
                {
                    response.GetResponseStream().CopyTo(body);
                    Assert.Equal(new byte[] { 1, 2, 3, 4 }, body.ToArray());
                }
            }
            finally
            {
                host.Close();
            }
        }
    }
}
