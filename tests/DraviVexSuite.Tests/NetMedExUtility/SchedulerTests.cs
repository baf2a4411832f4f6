using System;
using System.Threading;
using Galvoza.NetMedEx.Utility;
using Xunit;

namespace DraviVexSuite.Tests.NetMedExUtility
{
	/// <summary>
	/// Scheduler: JaldeMex.CCTV.Server.Recording RCRecorder/RecJobEntry (timed and periodic events), VideoWall.Server View (connection checks).
	/// </summary>
	public class SchedulerTests
	{
		private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

		[Fact]
		public void ScheduledAndPeriodicEvents_Fire_UntilDisposed()
		{
			Scheduler s = new Scheduler(TimeSpan.FromMilliseconds(20));
			ManualResetEvent soon = new ManualResetEvent(false);
			ManualResetEvent timed = new ManualResetEvent(false);
			object soonData = null, sender = null;
			DateTime due = DateTime.UtcNow.AddMilliseconds(300), firedAt = DateTime.MaxValue;
			int periodic = 0;

			s.ScheduleEvent((o, e) => { throw new InvalidOperationException("handler failure is only logged"); }, null);
			s.ScheduleEvent((o, e) => { sender = o; soonData = e.UserData; soon.Set(); }, "now");
			s.ScheduleEvent(due, true, (o, e) => { firedAt = DateTime.UtcNow; timed.Set(); }, null);
			s.SchedulePeriodicEvent(TimeSpan.Zero, TimeSpan.FromMilliseconds(50), (o, e) => Interlocked.Increment(ref periodic), null);

			Assert.True(soon.WaitOne(Wait));
			Assert.Equal("now", soonData);
			Assert.Same(s, sender);
			Assert.True(timed.WaitOne(Wait));
			Assert.True(firedAt >= due);
			for (int i = 0; i < 200 && Volatile.Read(ref periodic) < 3; i++)
				Thread.Sleep(50);
			Assert.True(periodic >= 3);

			s.Dispose();
			Assert.True(s.IsDisposed);
			Thread.Sleep(200);
			int after = Volatile.Read(ref periodic);
			Thread.Sleep(300);
			Assert.Equal(after, Volatile.Read(ref periodic));
		}
	}
}
