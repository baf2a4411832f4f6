using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using JaldeMex.CCTV.ZenviTix;
using JaldeMex.CCTV.ZenviTix.Store;
using Xunit;

namespace DraviVexSuite.Tests.ZenviTixNvr
{
    /// <summary>
    /// The NVR service's licence gate and its SQLite stores, opened with the connection strings the
    /// service builds (RCConnString "Data Source=&lt;file&gt;.sq3").
    /// </summary>
    public class StoreTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "nvr054-" + Guid.NewGuid().ToString("N"));

        public StoreTests()
        {
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(m_dir, true); } catch { }
        }

        private string Cnn(string file)
        {
            return "Data Source=" + Path.Combine(m_dir, file) + ";";
        }

        private static ZenviTixRec Rec(string recID, int? timezoneID)
        {
            ZenviTixRec rec = new ZenviTixRec();
            rec.RecID = recID;
            rec.JobID = "job-" + recID;
            rec.StartUtc = new DateTime(2024, 5, 1, 8, 0, 0, DateTimeKind.Utc);
            rec.EndUtc = rec.StartUtc.AddHours(2);
            rec.SourceUserData = "Cam " + recID;
            rec.IsArchived = timezoneID != null;
            rec.TimezoneID = timezoneID;
            rec.ChunkCount = 3;
            rec.ChunkDuration = TimeSpan.FromMinutes(20);
            return rec;
        }

        [Fact]
        public void Initialise_RefusesWithoutAValidLicence()
        {
            // The service's first try: the licence under the common application data folder.
            string error;
            Assert.False(ZenviTixServer.Initialise("f00c6a05-9ea9-4ddf-954b-b10e549831f1",
                Path.Combine(m_dir, "DraviVexRecorderLicense.ral"), out error));
        }

        [Fact]
        public void Stores_KeepJobsRecordingsAndPartitions_AcrossReopening()
        {
            ZenviTixJobSpec spec = new ZenviTixJobSpec();
            spec.Source = new ZenviTixSource { Target = "/test/cam/video/source/0", SourceUserData = "Cam A" };
            spec.Schedule = new ZenviTixSchedule { StartUtc = DateTime.UtcNow, EndUtc = DateTime.UtcNow.AddDays(1), LoopDuration = 24 };
            spec.IsPersistent = true;
            ZenviTixJob kept = new ZenviTixJob { JobSpec = spec };
            ZenviTixJob removed = new ZenviTixJob { JobSpec = spec };
            ZenviTixJobStore jobs = new ZenviTixJobStore(Cnn("jobs.sq3"));
            jobs.Save(kept);
            jobs.Save(removed);
            jobs.Save(kept);
            jobs.Remove(removed.JobID);

            // recordings and partitions share one database, as RCDbSettings names it
            ZenviTixRecStore recs = new ZenviTixRecStore(Cnn("nvr.sq3"));
            recs.Save(Rec("r1", null));
            recs.Save(Rec("r2", 7));
            recs.Save(Rec("r3", null));
            recs.Remove("r3");
            ZenviTixPartStore parts = new ZenviTixPartStore(Cnn("nvr.sq3"));
            parts.Save(new ZenviTixPartition("p1", "Disk 1", "/data/rec", ZenviTixPartition.Mode.Protect, 2048.5m, "G1,G2"));

            ZenviTixJob job = Assert.Single(new ZenviTixJobStore(Cnn("jobs.sq3")).List());
            Assert.Equal(kept.JobID, job.JobID);
            Assert.Equal("/test/cam/video/source/0", job.JobSpec.Source.Target);
            Assert.Equal(24, job.JobSpec.Schedule.LoopDuration);
            Assert.True(job.JobSpec.IsPersistent);

            ZenviTixRecStore reopened = new ZenviTixRecStore(Cnn("nvr.sq3"));
            Assert.Equal(new[] { "r1", "r2" }, reopened.List().Select(r => r.RecID).OrderBy(id => id));
            ZenviTixRec r2 = reopened.Get("r2");
            Assert.Equal(new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc), r2.EndUtc);
            Assert.Equal(7, r2.TimezoneID);
            Assert.True(r2.IsArchived);
            Assert.Equal(TimeSpan.FromMinutes(20), r2.ChunkDuration);
            Assert.Null(reopened.Get("r1").TimezoneID);
            Assert.Null(reopened.Get("r3"));

            ZenviTixPartition part = Assert.Single(new ZenviTixPartStore(Cnn("nvr.sq3")).List());
            Assert.Equal("p1", part.PartitionID);
            Assert.Equal(ZenviTixPartition.Mode.Protect, part.OperationMode);
            Assert.Equal(2048.5m, part.Size);
            Assert.Equal("G1,G2", part.Group);
        }

        [Fact]
        public void Store_OpensTheSqlServerStringAs050Writes()
        {
            // As JaldeMex.CCTV.Server.Store.Setup's setup writes it (Provider=SQLOLEDB for SQL-DMO), naming a port where no SQL Server
            // answers: the one connection is closed at once.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            listener.BeginAcceptSocket(ar => listener.EndAcceptSocket(ar).Close(), null);
            string cnn = "Database=nvr;Data Source=127.0.0.1," + ((IPEndPoint)listener.LocalEndpoint).Port +
                ";Provider=SQLOLEDB;Integrated Security=sspi;Persist Security Info=false;";
            try
            {
                // Only reaching the server fails, not the string's keywords.
                Assert.IsType<SqlException>(Record.Exception(() => new ZenviTixPartStore(cnn)));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void ImportFrom_CopiesTheRecordingsOfALegacyRecsSq3_AndReportsAnUnreadableFile()
        {
            string legacy = Path.Combine(m_dir, "recs.sq3");
            new ZenviTixRecStore("Data Source=" + legacy + ";").Save(Rec("old1", null));
            ZenviTixRecStore recs = new ZenviTixRecStore(Cnn("nvr.sq3"));
            recs.Save(Rec("new1", null));

            Assert.True(recs.ImportFrom("Data Source=" + legacy + ";"));
            Assert.Equal(new[] { "new1", "old1" }, recs.List().Select(r => r.RecID).OrderBy(id => id));
            Assert.Equal("Cam old1", recs.Get("old1").SourceUserData);

            // The service renames the old file only when the import succeeded.
            string broken = Path.Combine(m_dir, "broken.sq3");
            File.WriteAllBytes(broken, Enumerable.Repeat((byte)0x5A, 4096).ToArray());
            Assert.False(recs.ImportFrom("Data Source=" + broken + ";"));
        }
    }
}
