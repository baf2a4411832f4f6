using System;
using System.Collections;
using System.Reflection;
using System.Threading;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Server;
using Xunit;

namespace DraviVexSuite.Tests.Server
{
    /// <summary>
    /// The server's alarm filter rules (AlarmHandler and FilterHandler are internal, so they are
    /// reached by reflection): a filter fires when the hits counted within its time limit lie
    /// between a condition's minimum and maximum.
    /// </summary>
    public class AlarmHandlerTests
    {
        private static readonly Type sm_handler =
            typeof(RCEventManager).Assembly.GetType("JaldeMex.CCTV.Server.AlarmHandler", true);

        private static object Call(string method, params object[] args)
        {
            try
            {
                return sm_handler.GetMethod(method, BindingFlags.Public | BindingFlags.Static).Invoke(null, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        private static DateTime LastFired(string key, RCAlarmFilter filter)
        {
            IDictionary handlers = (IDictionary)sm_handler.GetField("sm_hdrs", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            foreach (object handler in (IEnumerable)handlers[key])
                if (handler.GetType().GetProperty("Filter").GetValue(handler, null) == filter)
                    return (DateTime)handler.GetType().GetProperty("LastFiredUtc").GetValue(handler, null);
            throw new InvalidOperationException("No handler for the filter");
        }

        private static RCEvent Motion(string resourceID, int secondsAgo)
        {
            return new RCEvent(Guid.NewGuid().ToString("N"), new RCTimestamp(DateTime.UtcNow.AddSeconds(-secondsAgo), TimeSpan.Zero),
                "Test.Event.Motion", "Test.Source", "Test.Location", "tester", resourceID);
        }

        [Fact]
        public void Filter_FiresWhileHitCountWithinConditionRange()
        {
            string cam = "cam-" + Guid.NewGuid().ToString("N");
            RCAlarmFilter filter = new RCAlarmFilter(
                new RCAlarmFilter.Condition[] { new RCAlarmFilter.Condition(cam, "Test.Event.Motion", 2, 3) },
                null, TimeSpan.FromMinutes(1), TimeSpan.Zero, "Test.Alarm.Intruder");
            Call("RegisterFilter", filter);
            Call("RegisterFilter", filter);
            string key = "Test.Event.Motion" + cam;

            // Hits are counted before the event's own hit is added.
            Call("HandleEvent", Motion(cam, 50));
            Call("HandleEvent", Motion(cam, 40));
            Assert.Equal(DateTime.MinValue, LastFired(key, filter));
            Call("HandleEvent", Motion(cam, 30));
            DateTime fired = LastFired(key, filter);
            Assert.NotEqual(DateTime.MinValue, fired);
            Thread.Sleep(20);
            Call("HandleEvent", Motion(cam, 20));
            Assert.True(LastFired(key, filter) > fired);
            fired = LastFired(key, filter);

            // Past the maximum it stays quiet; other resources have no handler and leave no hit.
            Thread.Sleep(20);
            Call("HandleEvent", Motion(cam, 10));
            Assert.Equal(fired, LastFired(key, filter));
            Call("HandleEvent", Motion("cam-other", 5));
            // A late event, older than every stored hit but within the limit, is counted too.
            Call("HandleEvent", Motion(cam, 55));
            Assert.Equal(6, (int)Call("GetHitCount", DateTime.UtcNow.AddMinutes(-1), Motion(cam, 0)));

            Call("UnregisterFilter", filter);
        }

        [Fact]
        public void Filter_CountsEachConditionsOwnHits()
        {
            string cam = "cam-" + Guid.NewGuid().ToString("N"), door = "door-" + Guid.NewGuid().ToString("N");
            RCAlarmFilter filter = new RCAlarmFilter(
                new RCAlarmFilter.Condition[] { new RCAlarmFilter.Condition(cam, "Test.Event.Motion", 1, 9),
                                                new RCAlarmFilter.Condition(door, "Test.Event.Motion", 1, 9) },
                null, TimeSpan.FromMinutes(1), TimeSpan.Zero, "Test.Alarm.Intruder");
            // A second filter on the camera alone gets the camera's events too.
            RCAlarmFilter camOnly = new RCAlarmFilter(
                new RCAlarmFilter.Condition[] { new RCAlarmFilter.Condition(cam, "Test.Event.Motion", 1, 9) },
                null, TimeSpan.FromMinutes(1), TimeSpan.Zero, "Test.Alarm.Motion");
            Call("RegisterFilter", filter);
            Call("RegisterFilter", camOnly);
            string key = "Test.Event.Motion" + cam;

            // The camera's hits do not count for the door's condition.
            Call("HandleEvent", Motion(cam, 30));
            Call("HandleEvent", Motion(cam, 20));
            Assert.Equal(DateTime.MinValue, LastFired(key, filter));
            Assert.NotEqual(DateTime.MinValue, LastFired(key, camOnly));
            Call("HandleEvent", Motion(door, 10));
            Call("HandleEvent", Motion(cam, 5));
            Assert.NotEqual(DateTime.MinValue, LastFired(key, filter));

            Call("UnregisterFilter", filter);
            Call("UnregisterFilter", camOnly);
        }
    }
}
