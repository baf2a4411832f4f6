using System;
using System.Collections.Generic;
using System.Threading;
using JaldeMex.CCTV;
using Xunit;

namespace DraviVexSuite.Tests.Common
{
	/// <summary>
	/// RCLogic alarm trees (JaldeMex.CCTV.NetDevice AlarmDevice evaluates them, JaldeMex.CCTV.UI, JALRINEX.DraviVexSuite.Manager build and store them as XML).
	/// </summary>
	public class LogicTests
	{
		private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

		private static RCEvent Event(string type, string device, params RCParam[] ps)
		{
			return new RCEvent(type, "Test source", RCEvent.UnknownLocation, RCEvent.UnknownUsername, device, ps);
		}

		private static RCEvent StateEvent(string type, string device, bool state)
		{
			return Event(type, device, new RCParam(RCDevConst.Params.EventState, state));
		}

		[Fact]
		public void GateTree_FollowsStateInputs_AndReportsTheEventsBehindIt()
		{
			RCLogicOperator root = new RCLogicOperator(RCLogicType.AND);
			RCLogicOperator not = new RCLogicOperator(RCLogicType.NOT);
			RCLogicOperator or = new RCLogicOperator(RCLogicType.OR);
			RCLogicOperator buffer = new RCLogicOperator(RCLogicType.BUFFER);
			root.AddLogic(new RCLogicElement("cam1", RCDevConst.Events.MotionDetection));
			not.AddLogic(new RCLogicElement("cam2", RCDevConst.Events.VideoLost));
			or.AddLogic(new RCLogicElement("cam3", RCDevConst.Events.TriggerAlarm));
			buffer.AddLogic(new RCLogicElement("cam4", RCDevConst.Events.MotionDetection));
			or.AddLogic(buffer);
			root.AddLogic(not);
			root.AddLogic(or);

			LogicEventArgs raised = null;
			ManualResetEvent changed = new ManualResetEvent(false);
			root.LogicChanged += (s, e) => { raised = e; changed.Set(); };

			RCEvent motion1 = Event(RCDevConst.Events.MotionDetection, "cam1");
			root.SignalEvent(motion1);
			Assert.False(root.State);
			// An event of another device or type changes nothing.
			root.SignalEvent(Event(RCDevConst.Events.VideoLost, "cam4"));
			Assert.False(root.State);
			// Changes travel up the tree asynchronously; let the first one settle.
			Thread.Sleep(300);

			RCEvent motion4 = Event(RCDevConst.Events.MotionDetection, "cam4");
			root.SignalEvent(motion4);
			Assert.True(root.State);
			Assert.True(changed.WaitOne(Wait), "no change raised by the tree");
			Assert.True(raised.State);
			Assert.Equal(new[] { motion1.EventID, motion4.EventID },
				Array.ConvertAll(raised.LogicEvents, e => e.EventID));

			root.SignalEvent(StateEvent(RCDevConst.Events.VideoLost, "cam2", true));
			Assert.False(root.State);
			root.SignalEvent(StateEvent(RCDevConst.Events.VideoLost, "cam2", false));
			Assert.True(root.State);
			root.SignalEvent(StateEvent(RCDevConst.Events.MotionDetection, "cam4", false));
			Assert.False(root.State);
			root.SignalEvent(Event(RCDevConst.Events.TriggerAlarm, "cam3"));
			Assert.True(root.State);
			root.Dispose();
		}

		[Fact]
		public void TimedInput_LatchesBackOff_AfterItsLatchTime()
		{
			RCLogicOperator buffer = new RCLogicOperator(RCLogicType.BUFFER);
			buffer.AddLogic(new RCLogicTimedElement("cam1", RCDevConst.Events.MotionDetection, TimeSpan.FromMilliseconds(300)));
			List<bool> states = new List<bool>();
			ManualResetEvent off = new ManualResetEvent(false);
			buffer.LogicChanged += (s, e) => { lock (states) states.Add(e.State); if (!e.State) off.Set(); };

			DateTime start = DateTime.UtcNow;
			buffer.SignalEvent(Event(RCDevConst.Events.MotionDetection, "cam1"));
			Assert.True(buffer.State);
			Assert.True(off.WaitOne(Wait), "the timed input did not latch off");
			Assert.True(DateTime.UtcNow - start >= TimeSpan.FromMilliseconds(300));
			Assert.False(buffer.State);
			lock (states) Assert.Equal(new[] { true, false }, states.ToArray());
			buffer.Dispose();
		}

		[Fact]
		public void Tree_RoundTripsThroughItsXml()
		{
			RCLogicOperator root = new RCLogicOperator(RCLogicType.OR);
			RCLogicOperator and = new RCLogicOperator(RCLogicType.AND);
			RCLogicOperator not = new RCLogicOperator(RCLogicType.NOT);
			RCLogicOperator buffer = new RCLogicOperator(RCLogicType.BUFFER);
			and.AddLogic(new RCLogicElement("cam1", RCDevConst.Events.MotionDetection));
			not.AddLogic(new RCLogicTimedElement("cam2", RCDevConst.Events.VideoLost, TimeSpan.FromSeconds(7)));
			and.AddLogic(not);
			// JaldeMex.CCTV.UI and JALRINEX.DraviVexSuite.Manager build timed inputs with the default latch.
			buffer.AddLogic(new RCLogicTimedElement("cam3", RCDevConst.Events.TriggerAlarm));
			root.AddLogic(and);
			root.AddLogic(buffer);

			string xml = root.Serialise();
			RCLogic back = RCLogic.Deserialise(xml);

			Assert.Equal(xml, back.Serialise());
			RCLogicOperator r = Assert.IsType<RCLogicOperator>(back);
			Assert.Equal(RCLogicType.OR, r.LogicType);
			RCLogicOperator a = Assert.IsType<RCLogicOperator>(r.Elements[0]);
			Assert.Equal(RCLogicType.AND, a.LogicType);
			RCLogicElement e1 = Assert.IsType<RCLogicElement>(a.Elements[0]);
			Assert.Equal("cam1", e1.DeviceID);
			Assert.Equal(RCDevConst.Events.MotionDetection, e1.Event);
			RCLogicOperator n = Assert.IsType<RCLogicOperator>(a.Elements[1]);
			Assert.Equal(RCLogicType.NOT, n.LogicType);
			RCLogicTimedElement t = Assert.IsType<RCLogicTimedElement>(n.Elements[0]);
			Assert.Equal("cam2", t.DeviceID);
			Assert.Equal(RCLogicType.BUFFER, Assert.IsType<RCLogicOperator>(r.Elements[1]).LogicType);

			// The restored tree works: the timed input is the negated one.
			back.SignalEvent(Event(RCDevConst.Events.MotionDetection, "cam1"));
			Assert.True(back.State);
			back.SignalEvent(Event(RCDevConst.Events.VideoLost, "cam2"));
			Assert.False(back.State);
			back.Dispose();
			root.Dispose();
		}
	}
}
