using System;
using System.Collections.Generic;
using System.Threading;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Server;
using Xunit;

namespace DraviVexSuite.Tests.Server
{
    /// <summary>
    /// The server's event manager: registered specs decide which events reach polling clients
    /// and which can raise alarms; sinks get the events whose type starts with one they handle.
    /// </summary>
    public class EventManagerTests
    {
        private sealed class Sink : IRCServerEventSink
        {
            private readonly string[] m_handled;
            public readonly List<string> Received = new List<string>();

            public Sink(string[] handled)
            {
                m_handled = handled;
            }

            public string[] HandledEvents { get { return m_handled; } }

            public void SendEvent(RCEvent evt)
            {
                lock (Received) Received.Add(evt.EventType);
            }

            public int Count
            {
                get { lock (Received) return Received.Count; }
            }
        }

        [Fact]
        public void EventManager_DeliversBySpecToSinksAndClients()
        {
            IRCServerEventManager mgr = RCEventManager.EventManager;
            string root = "Test.Ev" + Guid.NewGuid().ToString("N");
            string shown = root + ".Shown", alarm = root + ".Alarm";
            mgr.RegisterEvents(new RCEventSpec[] { new RCEventSpec(shown, false, true), new RCEventSpec(alarm, true, false) });
            // A second registration can add a flag but never takes one away.
            mgr.RegisterEvents(new RCEventSpec[] { new RCEventSpec(alarm, false, false) });
            RCEventQuery alarms = new RCEventQuery();
            alarms.EventTypePrefix = root;
            alarms.CanRaiseAlarm = true;
            Assert.Equal(new string[] { alarm }, mgr.GetEventTypes(alarms));

            Sink prefixSink = new Sink(new string[] { root + ".Sh" });
            Sink allSink = new Sink(null);
            mgr.AddSink(prefixSink);
            mgr.AddSink(allSink);
            mgr.AddSink(allSink);

            string cookie = null;
            mgr.ClientPoll(ref cookie);
            mgr.RaiseEvent(alarm, "Test.Source", "Test.Location", "tester", RCEvent.UniversalResource, new RCParam[0]);
            mgr.RaiseEvent(shown, "Test.Source", "Test.Location", "tester", RCEvent.UniversalResource, new RCParam[0]);
            mgr.RaiseEvent(root + ".Unregistered", "Test.Source", "Test.Location", "tester", RCEvent.UniversalResource, new RCParam[0]);

            // Only the propagated type reaches a polling client, once; an unregistered type never does.
            RCEvent[] polled = mgr.ClientPoll(ref cookie);
            Assert.Equal(new string[] { shown }, Array.ConvertAll(polled, e => e.EventType));
            Assert.Empty(mgr.ClientPoll(ref cookie));

            for (int i = 0; i < 100 && (allSink.Count < 3 || prefixSink.Count < 1); i++)
                Thread.Sleep(50);
            Thread.Sleep(100);
            allSink.Received.Sort();
            Assert.Equal(new string[] { alarm, shown, root + ".Unregistered" }, allSink.Received.ToArray());
            Assert.Equal(new string[] { shown }, prefixSink.Received.ToArray());
        }
    }
}
