using System;
using System.Linq;
using System.Threading;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Server;
using Xunit;

namespace DraviVexSuite.Tests.Server
{
    /// <summary>
    /// The alarm manager as the server hosts it: alarmable events become alarms, repeats of an
    /// open alarm are counted into it, and users acknowledge and close them.
    /// </summary>
    public class AlarmManagerTests
    {
        private static RCAlarm WaitFor(IRCAlarmManager alarms, string token, Func<RCAlarm, bool> match)
        {
            for (int i = 0; i < 100; i++)
            {
                string cookie = string.Empty;
                RCAlarm found = alarms.PollAlarms(token, ref cookie).LastOrDefault(match);
                if (found != null)
                    return found;
                Thread.Sleep(50);
            }
            throw new TimeoutException("No such alarm");
        }

        [Fact]
        public void Alarms_RaisedCountedAcknowledgedAndClosed()
        {
            RCAlarmManager manager = HostedServer.Service<RCAlarmManager>();
            using (HostedServer s = new HostedServer(new string[] { "PelviVel.Alarms.Permission.CanPollAlarms" }, manager))
            {
                string root = "Test.Alarm" + Guid.NewGuid().ToString("N");
                // Registered before hosting: the manager reads the alarmable types when hosted.
                s.Server.RegisterEvents(new RCEventSpec(root + ".Motion", true, false), new RCEventSpec(root + ".Info", false, false));
                Assert.Null(s.Host());
                IRCAlarmManager alarms = manager;
                string boss = HostedServer.Login(s.Server, "boss", HostedServer.BossPassword).Token;
                string op = HostedServer.Login(s.Server, "op", HostedServer.OpPassword).Token;

                s.Server.RaiseEvent(root + ".Info", "Test.Source", "cam1");
                s.Server.RaiseEvent(root + ".Motion", "Test.Source", "cam1");
                RCAlarm first = WaitFor(alarms, boss, a => a.Event.ResourceID == "cam1");
                s.Server.RaiseEvent(root + ".Motion", "Test.Source", "cam1");
                RCAlarm alarm = WaitFor(alarms, boss, a => a.AlarmID == first.AlarmID && a.AlarmCount == 2);
                Assert.Equal(RCAlarm.AlarmStateUnacknowledged, alarm.Status);
                Assert.Equal(root + ".Motion", alarm.Event.EventType);

                // Acknowledging needs its own permission; the operator may only poll.
                Assert.Throws<System.Security.SecurityException>(() => alarms.AckAlarm(op, alarm.AlarmID, "seen"));
                alarms.AckAlarm(boss, alarm.AlarmID, "seen");
                alarm = WaitFor(alarms, op, a => a.AlarmID == first.AlarmID && a.Status == RCAlarm.AlarmStateAcknowledged);
                Assert.Equal(new string[] { "Boss" }, alarm.UsersAcked);

                // Once acknowledged, a repeat starts a new alarm.
                s.Server.RaiseEvent(root + ".Motion", "Test.Source", "cam1");
                RCAlarm second = WaitFor(alarms, boss, a => a.Event.EventType == root + ".Motion" && a.AlarmID != first.AlarmID);
                Assert.Equal(1, second.AlarmCount);

                alarms.CloseAlarm(boss, alarm.AlarmID, "done");
                alarm = WaitFor(alarms, boss, a => a.AlarmID == first.AlarmID && a.Status == RCAlarm.AlarmStateHandled);
                Assert.Equal(new string[] { "Boss" }, alarm.UsersHandled);
                Assert.Equal(2, alarm.AlarmCount);
                // The non-alarmable type raised nothing.
                string all = string.Empty;
                Assert.Equal(2, alarms.PollAlarms(boss, ref all).Count(a => a.Event.EventType.StartsWith(root)));
            }
        }
    }
}
