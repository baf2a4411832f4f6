using System;
using System.Collections.Generic;
using System.Threading;
using JaldeMex.CCTV.Scheduler;
using Xunit;

namespace DraviVexSuite.Tests.Common
{
	/// <summary>
	/// RCScheduler: one-shot callbacks for JaldeMex.CCTV.Server lease expiry, the watchdog and timed alarm logic.
	/// </summary>
	public class SchedulerTests
	{
		[Fact]
		public void OneShotCallbacks_FireInDueOrder_WithTheirState_UnlessCancelled()
		{
			RCScheduler sched = new RCScheduler(20);
			List<object> fired = new List<object>();
			ManualResetEvent last = new ManualResetEvent(false);
			RCScheduleCallback cb = args => { lock (fired) fired.Add(args.State); if ("late".Equals(args.State)) last.Set(); };
			try
			{
				DateTime start = DateTime.UtcNow;
				sched.Schedule(TimeSpan.FromMilliseconds(400), cb, "late");
				RCScheduleArgs cancelled = sched.Schedule(TimeSpan.FromMilliseconds(100), cb, "cancelled");
				sched.Schedule(TimeSpan.FromMilliseconds(150), cb, "early");
				sched.Cancel(cancelled);

				Assert.True(last.WaitOne(TimeSpan.FromSeconds(10)));
				Assert.True(DateTime.UtcNow - start >= TimeSpan.FromMilliseconds(400));
				lock (fired) Assert.Equal(new object[] { "early", "late" }, fired.ToArray());

				// A callback scheduled after the list ran empty starts the timer again.
				ManualResetEvent again = new ManualResetEvent(false);
				sched.Schedule(args => again.Set(), null);
				Assert.True(again.WaitOne(TimeSpan.FromSeconds(10)));
			}
			finally
			{
				sched.Shutdown();
			}
		}
	}
}
