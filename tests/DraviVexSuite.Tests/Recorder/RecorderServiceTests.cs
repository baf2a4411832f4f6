using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using DraviVexSuite.Tests.Fakes;
using DraviVexSuite.Tests.Server;
using Galvoza.NetMedEx.Utility;
using Galvoza.SDKs.NMRecordSDK;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Server;
using JaldeMex.CCTV.Server.Store;
using Xunit;

namespace DraviVexSuite.Tests.Recorder
{
    /// <summary>
    /// The recorder service as the server hosts it, up to the record SDK's start, which its licence
    /// check refuses; a recorder that only notes the sessions asked of it takes the SDK's place.
    /// </summary>
    public class RecorderServiceTests
    {
        /// <summary>Notes the sessions started and stopped; the SDK's other calls aren't reached.</summary>
        private sealed class NotingRecorder : RealProxy
        {
            private readonly List<string> m_calls = new List<string>();

            public NotingRecorder() : base(typeof(INmrRecorder)) { }

            public string[] Seen { get { lock (m_calls) return m_calls.ToArray(); } }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                object ret = null;
                lock (m_calls)
                {
                    switch (call.MethodName)
                    {
                        case "StartSession":
                            m_calls.Add("start " + call.InArgs[0]);
                            ret = "rec-" + call.InArgs[0];
                            break;
                        case "StopSession":
                            m_calls.Add("stop " + call.InArgs[0]);
                            break;
                        default:
                            return new ReturnMessage(new NotImplementedException(call.MethodName), call);
                    }
                }
                return new ReturnMessage(ret, null, 0, call.LogicalCallContext, call);
            }
        }

        private sealed class Devices : IRCServerDevices
        {
            public RCDevice GetDeviceInfo(string deviceID)
            {
                return new RCDevice(deviceID, RCDevConst.Types.Unknown, deviceID + "-target", "site/" + deviceID, null, null, null);
            }
        }

        private readonly RCRecorder m_recorder = HostedServer.Service<RCRecorder>();
        private readonly NotingRecorder m_sdk = new NotingRecorder();

        /// <summary>Hosts the recorder; its start is refused at the record SDK.</summary>
        private void Host(HostedServer s)
        {
            // What the rest of its constructor sets: a scheduler, and no job store.
            HostedServer.Set(m_recorder, "m_scheduler", new Scheduler(TimeSpan.FromMilliseconds(50)));
            HostedServer.Set(s.Server, "m_devices", new Devices());
            IRCConfigStore config = s.Config;
            config.SetParam(new RCParam("PelviVel.Recording.Param.SdkConfigFile.String", Path.Combine(s.Dir, "RecordSDKConfig.xml")));
            config.SetParam(new RCParam("PelviVel.Recording.Param.RecordingDirectory.String", Path.Combine(s.Dir, "RecordingData")));
            config.SetParam(new RCParam("PelviVel.Recording.Param.TranscodeEnabled.Bool", false));
            config.SetParam(new RCParam("PelviVel.Recording.Param.RTSPEnabled.Bool", false));
            Assert.IsType<LicenseException>(s.Host());
            HostedServer.Set(m_recorder, "m_recorder", m_sdk.GetTransparentProxy());
        }

        private string[] WaitFor(int count)
        {
            for (int i = 0; i < 100 && m_sdk.Seen.Length < count; i++)
                Thread.Sleep(50);
            return m_sdk.Seen;
        }

        [Fact]
        public void Jobs_RecordOnTheirDaysAndPersistenceNeedsAStore()
        {
            using (HostedServer s = new HostedServer(new string[0], m_recorder))
            {
                Host(s);
                IRCRecorder recorder = m_recorder;
                string boss = HostedServer.Login(s.Server, "boss", HostedServer.BossPassword).Token;

                RCRecJob kept = new RCRecJob("cam-kept", "data");
                kept.Persistent = true;
                Assert.Throws<InvalidOperationException>(() => recorder.CreateJob(boss, kept));

                // A job for every day but today schedules nothing today; one for today starts now.
                RCDays today = (RCDays)(1 << (((int)DateTime.UtcNow.DayOfWeek + 6) % 7));
                recorder.CreateJob(boss, new RCRecJob("cam-other", RCRecJob.MinTimeOfDay, RCRecJob.MaxTimeOfDay, RCDays.EVERYDAY & ~today, null));
                string job = recorder.CreateJob(boss, new RCRecJob("cam-today", RCRecJob.MinTimeOfDay, RCRecJob.MaxTimeOfDay, today, null));
                Assert.Equal(new string[] { "start cam-today-target" }, WaitFor(1));

                recorder.FinishJob(boss, job);
                Assert.Equal(new string[] { "start cam-today-target", "stop rec-cam-today-target" }, m_sdk.Seen);
            }
        }

        [Fact]
        public void DiskSpace_BelowTheLevels_RaisesLowThenCritical()
        {
            using (HostedServer s = new HostedServer(new string[0], m_recorder))
            {
                Host(s);
                IRCServer server = s.Server;
                string boss = HostedServer.Login(server, "boss", HostedServer.BossPassword).Token;
                IRCConfigStore config = s.Config;
                MethodInfo check = typeof(RCRecorder).GetMethod("CheckDiskSpace", BindingFlags.NonPublic | BindingFlags.Instance);
                RCTimestamp now;
                string cookie = null;
                server.PollEvents(boss, ref cookie, out now);

                // The periodic check, as the recorder schedules it.
                config.SetParam(new RCParam("PelviVel.Recording.Param.LowDiskSpaceLevel.Integer", long.MaxValue));
                config.SetParam(new RCParam("PelviVel.Recording.Param.CriticalDiskSpaceLevel.Integer", 0L));
                check.Invoke(m_recorder, new object[] { null, null });
                config.SetParam(new RCParam("PelviVel.Recording.Param.CriticalDiskSpaceLevel.Integer", long.MaxValue));
                check.Invoke(m_recorder, new object[] { null, null });
                config.SetParam(new RCParam("PelviVel.Recording.Param.LowDiskSpaceLevel.Integer", 0L));
                config.SetParam(new RCParam("PelviVel.Recording.Param.CriticalDiskSpaceLevel.Integer", 0L));
                check.Invoke(m_recorder, new object[] { null, null });

                RCEvent[] events = server.PollEvents(boss, ref cookie, out now).Where(e => e.EventType.Contains("DiskSpace")).ToArray();
                Assert.Equal(new string[] { RCRecConst.Events.DiskSpaceLow, RCRecConst.Events.DiskSpaceCritical }, events.Select(e => e.EventType));
                Assert.Equal(Path.Combine(s.Dir, "RecordingData"), events[0][RCRecConst.EventParams.DiskEventDir].AsString);
                Assert.True(events[1][RCRecConst.EventParams.FreeDiskBytes].AsInt64 > 0);
            }
        }

        [Fact]
        public void ExportClip_OfAWholeClip_ReachesTheCsrecSink_AndAFailedOneThrows()
        {
            using (RecordServerRig rig = new RecordServerRig())
            using (HostedServer s = new HostedServer(new string[0], m_recorder))
            {
                Host(s);
                // The record server's recorder and database, as NMRServerLib would hand them out.
                HostedServer.Set(m_recorder, "m_recorder", rig.Recorder);
                HostedServer.Set(m_recorder, "m_database", rig.Database);
                string clip = rig.Record(30);
                string file = Path.Combine(rig.Dir, "exports", "clip.rex");

                IRCRecorder recorder = m_recorder;
                string boss = HostedServer.Login(s.Server, "boss", HostedServer.BossPassword).Token;
                // A progress ID, as the client passes its poller's.
                recorder.ExportClip(boss, clip, file, "export-1");

                Assert.True(File.Exists(file) && new FileInfo(file).Length > 0);

                // A folder stands where the export file should go, so writing it fails, and the caller hears of it.
                string blocked = Path.Combine(rig.Dir, "exports", "blocked.rex");
                Directory.CreateDirectory(blocked);
                Assert.ThrowsAny<Exception>(() => recorder.ExportClip(boss, clip, blocked, "export-2"));
            }
        }
    }
}
