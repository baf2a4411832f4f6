using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using JALRINEX.DraviVexSuite.Manager;
using Xunit;

namespace DraviVexSuite.Tests.Manager
{
	/// <summary>
	/// The main window's inactivity lock: locked after its interval without input; the next mouse
	/// input (a real pointer move over the window) raises Reactivated once, on the window's thread.
	/// </summary>
	public class InactivityMonitorTests
	{
		private static bool PumpUntil(Func<bool> condition, int timeoutMs = 10000)
		{
			DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
			while (!condition() && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
			return condition();
		}

		[Fact]
		public void Monitor_LocksAfterItsInterval_AndReactivatesOnInput()
		{
			using (Form window = new Form())
			{
				window.StartPosition = FormStartPosition.Manual;
				window.Bounds = new Rectangle(0, 0, 300, 300);
				window.Show();
				InactivityMonitor monitor = new InactivityMonitor();
				monitor.SynchronizingObject = window;
				monitor.Interval = 300;
				monitor.Enabled = true;
				int reactivated = 0;
				int thread = -1;
				monitor.Reactivated += delegate { reactivated++; thread = Thread.CurrentThread.ManagedThreadId; };

				Assert.False(monitor.Locked);
				Assert.True(PumpUntil(() => monitor.Locked), "not locked after the interval");
				Assert.Equal(0, reactivated);

				Cursor.Position = new Point(100, 100);
				Cursor.Position = new Point(150, 120);
				Assert.True(PumpUntil(() => reactivated > 0), "no Reactivated on input");
				Cursor.Position = new Point(120, 150);
				PumpUntil(() => false, 300);
				Assert.Equal(1, reactivated);
				Assert.Equal(Thread.CurrentThread.ManagedThreadId, thread);

				// Unlocked, input restarts the count instead.
				monitor.Locked = false;
				Cursor.Position = new Point(110, 110);
				Application.DoEvents();
				Assert.False(monitor.Locked);
				Assert.Equal(1, reactivated);
				monitor.Enabled = false;
			}
		}
	}
}
