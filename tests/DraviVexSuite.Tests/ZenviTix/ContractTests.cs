using System;
using System.IO;
using System.Runtime.Serialization;
using JaldeMex.CCTV;
using JaldeMex.CCTV.ZenviTix;
using Xunit;

namespace DraviVexSuite.Tests.ZenviTix
{
    public class ContractTests
    {
        // 2100-01-04 is a Monday: the start of a schedule week.
        private static readonly DateTime sm_monday = new DateTime(2100, 1, 4, 0, 0, 0, DateTimeKind.Utc);

        private static string Write<T>(T obj)
        {
            var ser = new DataContractSerializer(typeof(T));
            using (var sw = new StringWriter())
            {
                using (var xw = System.Xml.XmlWriter.Create(sw))
                    ser.WriteObject(xw, obj);
                return sw.ToString();
            }
        }

        private static T Read<T>(string xml)
        {
            var ser = new DataContractSerializer(typeof(T));
            using (var xr = System.Xml.XmlReader.Create(new StringReader(xml)))
                return (T)ser.ReadObject(xr);
        }

        private static ZenviTixJobSpec ValidSpec()
        {
            ZenviTixJobSpec spec = new ZenviTixJobSpec();
            spec.Source = new ZenviTixSource { Target = "/cam/1", Params = new[] { new ZenviTixParam(ZenviTixConst.SourceParamTransBitrate, 384) } };
            spec.Params = new[] { new ZenviTixParam(ZenviTixConst.JobParamPreAlarmTime, "5") };
            spec.Schedule = new ZenviTixSchedule
            {
                StartUtc = sm_monday,
                EndUtc = sm_monday.AddDays(7),
                LoopDuration = 12,
                Periods = new[] { new ZenviTixSchedule.Period { StartHourUtc = 10, DurationHours = 2 } },
            };
            spec.Partition = new ZenviTixPartition("p1", "Evidence", "/data/rec", ZenviTixPartition.Mode.Protect, 500m, "a,b");
            spec.IsPersistent = true;
            return spec;
        }

        [Fact]
        public void Job_RoundTripsThroughDataContractSerializer()
        {
            ZenviTixJob job = new ZenviTixJob { JobSpec = ValidSpec(), RecID = "rec1" };

            string xml = Write(job);
            ZenviTixJob back = Read<ZenviTixJob>(xml);

            // JaldeMex.CCTV.NetDevice's proxy reads the partition mode by its name.
            Assert.Contains(">Protect</", xml);
            Assert.Equal(job.JobID, back.JobID);
            Assert.Equal("rec1", back.RecID);
            Assert.Equal("/cam/1", back.JobSpec.Source.Target);
            Assert.Equal("384", back.JobSpec.Source.Params[0].Value);
            Assert.Equal(ZenviTixConst.JobParamPreAlarmTime, back.JobSpec.Params[0].Name);
            Assert.Equal(sm_monday.AddDays(7), back.JobSpec.EndUtc);
            Assert.True(back.JobSpec.IsLoopedJob);
            Assert.Equal(2, back.JobSpec.Schedule.Periods[0].DurationHours);
            Assert.Equal(ZenviTixPartition.Mode.Protect, back.JobSpec.Partition.OperationMode);
            Assert.Equal(500m, back.JobSpec.Partition.Size);
            Assert.True(back.JobSpec.IsPersistent);
        }

        [Fact]
        public void ExportInfoAndEvent_RoundTripThroughDataContractSerializer()
        {
            ZenviTixExportInfo info = new ZenviTixExportInfo
            {
                Filename = "clip.mp4",
                HttpPort = 25775,
                HttpPath = "/zenvitix_exports/clip.mp4",
                Request = new ZenviTixExportRequest { ExportType = ZenviTixExportType.Mp4, Segment = new ZenviTixSegment { RecID = "rec1", StartUtc = sm_monday, EndUtc = sm_monday.AddMinutes(5) } },
                Recording = new ZenviTixRec { RecID = "rec1", JobID = "job1", StartUtc = sm_monday, EndUtc = sm_monday.AddHours(1), TimezoneID = null },
            };
            string xml = Write(info);
            ZenviTixExportInfo back = Read<ZenviTixExportInfo>(xml);
            Assert.Contains(">Mp4</", xml);
            Assert.Equal("/zenvitix_exports/clip.mp4", back.HttpPath);
            Assert.Equal(25775, back.HttpPort);
            Assert.Equal(ZenviTixExportType.Mp4, back.Request.ExportType);
            Assert.Equal(sm_monday.AddMinutes(5), back.Request.Segment.EndUtc);
            Assert.Equal("job1", back.Recording.JobID);

            // A server event flattened for PollEvents keeps its identity, where and what.
            RCEvent evt = new RCEvent(RCRecConst.Events.DiskSpaceCritical, "p1", "/data/rec", RCEvent.UnknownUsername, RCEvent.UniversalResource,
                new RCParam(RCRecConst.EventParams.FreeDiskBytes, 1024L));
            string evXml = Write(new ZenviTixEvent(evt));
            ZenviTixEvent ev = Read<ZenviTixEvent>(evXml);
            Assert.Equal(evt.EventID, ev.EventID);
            Assert.Equal(RCRecConst.EventParams.FreeDiskBytes, ev.Params[0].Name);
            Assert.Equal("1024", ev.Params[0].Value);
            // An event sent without parameters still reads.
            Assert.Equal(evt.EventID, Read<ZenviTixEvent>(System.Text.RegularExpressions.Regex.Replace(evXml, "<Params>.*?</Params>", "")).EventID);
            Assert.Equal(RCRecConst.Events.DiskSpaceCritical, ev.EventType);
            Assert.Equal("p1", ev.Source);
            Assert.Equal("/data/rec", ev.Location);
            Assert.Equal(evt.Timestamp.UniversalTime, ev.UtcTimestamp);
        }

        [Fact]
        public void JobSpec_CheckIsValid_RejectsBadSpecs_AndJobKeepsItsSpec()
        {
            ValidSpec().CheckIsValid();

            Action<ZenviTixJobSpec>[] breaks =
            {
                s => s.Source = null,
                s => s.Source.Target = "",
                s => s.Params = new[] { new ZenviTixParam() },
                s => s.Schedule.EndUtc = s.Schedule.StartUtc.AddSeconds(-1),
                s => s.Schedule.LoopDuration = 0.5,
                s => s.Schedule.Periods[0].StartHourUtc = 169,
                s => s.Schedule.Periods[0].DurationHours = 0,
                // placed in the start's week, the period ends after the schedule does
                s => s.Schedule.EndUtc = sm_monday.AddHours(11),
            };
            ZenviTixJob job = new ZenviTixJob { JobSpec = ValidSpec() };
            ZenviTixJobSpec kept = job.JobSpec;
            foreach (var brk in breaks)
            {
                ZenviTixJobSpec spec = ValidSpec();
                brk(spec);
                Assert.ThrowsAny<ArgumentException>(() => spec.CheckIsValid());
                Assert.ThrowsAny<ArgumentException>(() => job.JobSpec = spec);
                Assert.Same(kept, job.JobSpec);
            }
        }

        [Fact]
        public void Requests_CheckIsValid_RejectBadValues()
        {
            ZenviTixSegment seg = new ZenviTixSegment { RecID = "rec1", StartUtc = sm_monday, EndUtc = sm_monday };
            new ZenviTixExportRequest { Segment = seg }.CheckIsValid();
            Assert.Equal("ExportType", Assert.ThrowsAny<ArgumentException>(() => new ZenviTixExportRequest { Segment = seg, ExportType = (ZenviTixExportType)7 }.CheckIsValid()).ParamName);
            Assert.Equal("Segment", Assert.ThrowsAny<ArgumentException>(() => new ZenviTixExportRequest().CheckIsValid()).ParamName);
            Assert.Equal("Segment", Assert.ThrowsAny<ArgumentException>(() => new ZenviTixArchiveRequest().CheckIsValid()).ParamName);
            // The messages reach the NVR service's callers, so none is blank.
            Assert.NotEmpty(Assert.ThrowsAny<ArgumentException>(() => new ZenviTixArchiveRequest { Segment = new ZenviTixSegment { StartUtc = sm_monday } }.CheckIsValid()).Message);
            Assert.ThrowsAny<ArgumentException>(() => new ZenviTixSegment { RecID = "r", StartUtc = sm_monday.AddTicks(1), EndUtc = sm_monday }.CheckIsValid());

            new ZenviTixTagQuery { CategoryQuery = "^RecEvent$", RecIDs = new[] { "rec1" } }.CheckIsValid();
            Assert.ThrowsAny<ArgumentException>(() => new ZenviTixTagQuery { CategoryQuery = "(" }.CheckIsValid());
            // CategoryQuery is optional, and a query sent without a range end stays unbounded.
            new ZenviTixTagQuery().CheckIsValid();
            string noEnd = System.Text.RegularExpressions.Regex.Replace(Write(new ZenviTixTagQuery()), "<RangeEndUtc>.*?</RangeEndUtc>", "");
            Assert.Equal(DateTime.MaxValue, Read<ZenviTixTagQuery>(noEnd).RangeEndUtc);
            Assert.ThrowsAny<ArgumentException>(() => new ZenviTixTagQuery { CategoryQuery = ".*", RecIDs = new[] { "rec1", "" } }.CheckIsValid());
            Assert.ThrowsAny<ArgumentException>(() => new ZenviTixTagQuery { CategoryQuery = ".*", RangeStartUtc = sm_monday, RangeEndUtc = sm_monday.AddTicks(-1) }.CheckIsValid());

            new ZenviTixRecQuery { UserDataQuery = "cam.*" }.CheckIsValid();
            Assert.ThrowsAny<ArgumentException>(() => new ZenviTixRecQuery { UserDataQuery = "[" }.CheckIsValid());
            Assert.ThrowsAny<ArgumentException>(() => new ZenviTixRecQuery { StartUtc = sm_monday }.CheckIsValid());

            ZenviTixProgress progress = new ZenviTixProgress { Value = 0.5 };
            Assert.ThrowsAny<ArgumentException>(() => progress.Value = 1.01);
            Assert.ThrowsAny<ArgumentException>(() => progress.Value = -0.01);
            Assert.Equal(0.5, progress.Value);
        }

        [Fact]
        public void Schedule_ValidateUtcTime_WeeklyPeriods()
        {
            ZenviTixSchedule sched = new ZenviTixSchedule
            {
                StartUtc = sm_monday,
                EndUtc = sm_monday.AddDays(14),
                // Monday 10:00-12:00 (start exclusive, end inclusive) and Sunday 06:00-08:00
                Periods = new[]
                {
                    new ZenviTixSchedule.Period { StartHourUtc = 10, DurationHours = 2 },
                    new ZenviTixSchedule.Period { StartHourUtc = 150, DurationHours = 2 },
                },
            };
            Assert.False(sched.ValidateUtcTime(sm_monday.AddHours(10)));
            Assert.True(sched.ValidateUtcTime(sm_monday.AddHours(10.5)));
            Assert.True(sched.ValidateUtcTime(sm_monday.AddHours(12)));
            Assert.False(sched.ValidateUtcTime(sm_monday.AddHours(12.1)));
            Assert.True(sched.ValidateUtcTime(sm_monday.AddDays(6).AddHours(7)));
            Assert.True(sched.ValidateUtcTime(sm_monday.AddDays(7).AddHours(11)));
            Assert.False(sched.ValidateUtcTime(sm_monday.AddDays(14).AddHours(11)));
            Assert.False(sched.ValidateUtcTime(sm_monday.AddDays(-7).AddHours(11)));
        }
    }
}
