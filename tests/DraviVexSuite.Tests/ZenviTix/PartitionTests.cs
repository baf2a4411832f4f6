using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galvoza.Core.Data;
using JaldeMex.CCTV.ZenviTix;
using Xunit;

namespace DraviVexSuite.Tests.ZenviTix
{
    public class PartitionTests
    {
        private static ZenviTixJob NewJob(double loopHours)
        {
            ZenviTixJobSpec spec = new ZenviTixJobSpec();
            spec.Source = new ZenviTixSource { Target = "/westwood/localhost/video/source/mpeg4/0" };
            if (loopHours > 0)
                spec.Schedule = new ZenviTixSchedule { StartUtc = DateTime.UtcNow.AddHours(-1), EndUtc = DateTime.UtcNow.AddDays(1), LoopDuration = loopHours };
            return new ZenviTixJob { JobSpec = spec };
        }

        /// <summary>Runs the allocation and keeps a copy of the props each job was handed.</summary>
        private static Dictionary<string, Dictionary<string, object>> Allocate(ZenviTixPartition part)
        {
            var got = new Dictionary<string, Dictionary<string, object>>();
            part.RegisterUpdateMethod((job, props) => got[job.JobID] = props.ToDictionary(nv => nv.Name, nv => nv.Value));
            part.UpdatePartitionLoopProperties();
            return got;
        }

        [Fact]
        public void Overwrite_SharesSizeAmongJobsByLoopHours()
        {
            ZenviTixPartition part = new ZenviTixPartition("p1", "Loop", "/data", ZenviTixPartition.Mode.Overwrite, 1000m, "");
            ZenviTixJob looped = NewJob(12.0);
            ZenviTixJob plain = NewJob(0.0);    // not looped: counts as 24 h
            ZenviTixJob removed = NewJob(6.0);
            part.AddJob(looped);
            part.AddJob(plain);
            part.AddJob(removed);
            part.RemoveJob(removed);

            var got = Allocate(part);

            Assert.Equal(2, got.Count);
            // 1000 MB shared 12:24; 12 h -> 13 chunks, 24 h -> 25 chunks.
            Assert.Equal(new Dictionary<string, object> { { "recChunkLength", 26886564UL } }, got[looped.JobID]);
            Assert.Equal(new Dictionary<string, object> { { "recChunkLength", 27962026UL } }, got[plain.JobID]);
        }

        [Fact]
        public void Allocation_FloorsChunkAt10MB_AndOnlyOverwriteIsSized()
        {
            ZenviTixPartition part = new ZenviTixPartition("p2", "Small", "/data", ZenviTixPartition.Mode.Overwrite, 100m, "");
            ZenviTixJob job = NewJob(0.0);
            part.AddJob(job);

            // 100 MB / 25 chunks is under 10 MB: ten chunks of 10 MB instead.
            var props = Allocate(part)[job.JobID];
            Assert.Equal(10, props["recChunkCount"]);
            Assert.Equal(10485760UL, props["recChunkLength"]);

            part.OperationMode = ZenviTixPartition.Mode.Protect;
            Assert.Empty(Allocate(part));
        }

        [Theory]
        [InlineData(ZenviTixPartition.Mode.Overwrite, 12.0, 13)]
        [InlineData(ZenviTixPartition.Mode.Overwrite, 0.0, 25)]
        [InlineData(ZenviTixPartition.Mode.Default, 0.0, 25)]
        [InlineData(ZenviTixPartition.Mode.Default, 12.0, null)]
        [InlineData(ZenviTixPartition.Mode.Protect, 12.0, null)]
        public void SetPartitionJobProps_ChunkCountByModeAndLoop(ZenviTixPartition.Mode mode, double loop, int? count)
        {
            ZenviTixPartition part = new ZenviTixPartition("p3", "P", "/data", mode, 100m, "");
            NamedValueList props = new NamedValueList();
            part.SetPartitionJobProps(loop, props);

            Assert.Equal(count, props.Where(nv => nv.Name == "recChunkCount").Select(nv => (int?)nv.Value).SingleOrDefault());
            Assert.Equal(TimeSpan.FromHours(1), props.Single(nv => nv.Name == "recChunkSpan").Value);
        }

        [Fact]
        public void Protect_ReportsNearlyFullAndBreach_FromFolderContents()
        {
            string dir = Path.Combine(Path.GetTempPath(), "zvx-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // 1 MB partition: nearly full under 10% left, in breach at nothing left.
                ZenviTixPartition part = new ZenviTixPartition("p4", "Evidence", dir, ZenviTixPartition.Mode.Protect, 1m, "");
                ZenviTixPartition loop = new ZenviTixPartition("p5", "Loop", dir, ZenviTixPartition.Mode.Overwrite, 1m, "");
                Assert.False(part.NearlyFull());
                Assert.False(part.InBreich());

                File.WriteAllBytes(Path.Combine(dir, "chunk1.nmr"), new byte[1000000]);
                Assert.True(part.NearlyFull());
                Assert.False(part.InBreich());

                File.WriteAllBytes(Path.Combine(dir, "chunk2.nmr"), new byte[100000]);
                Assert.True(part.InBreich());
                Assert.False(loop.NearlyFull());
                Assert.False(loop.InBreich());

                foreach (string f in Directory.GetFiles(dir))
                    File.Delete(f);
                Assert.False(part.NearlyFull());
                Assert.False(part.InBreich());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
