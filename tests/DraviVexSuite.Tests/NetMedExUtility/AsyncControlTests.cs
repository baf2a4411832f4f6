using System;
using System.Threading;
using System.Windows.Forms;
using Galvoza.NetMedEx.Utility;
using Xunit;

namespace DraviVexSuite.Tests.NetMedExUtility
{
	/// <summary>
	/// BaseAsyncControl (JaldeMex.CCTV.UIControls RCAsyncControl, VideoWall.Server View, JALRINEX.DraviVexSuite.Manager pages): a method called by name off the GUI thread
	/// hands its result back on the GUI thread; an async event is raised there too.
	/// </summary>
	public class AsyncControlTests
	{
		public sealed class Panel : BaseAsyncControl
		{
			public int WorkerThread;
			private int Square(int x) { WorkerThread = Thread.CurrentThread.ManagedThreadId; return x * x; }
			public IAsyncResult BeginSquare(int x, AsyncCallback cb) { return DoBeginInvoke("Square", new object[] { x }, cb, null); }
			public int EndSquare(IAsyncResult r) { return (int)DoEndInvoke("Square", r); }
			public event EventHandler Changed { add { AddHandler("Changed", value); } remove { RemoveHandler("Changed", value); } }
			public void RaiseFromAnyThread() { CallEventAsync("Changed"); }
			public void Fail() { HandleException(new InvalidOperationException("boom")); }
		}

		private static void PumpUntil(Func<bool> done)
		{
			for (int i = 0; i < 500 && !done(); i++)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		[Fact]
		public void DoBeginInvoke_CallbackAndEventsOnGuiThread()
		{
			Panel p = new Panel();
			IntPtr handle = p.Handle;	// the handle makes this thread the GUI thread
			int gui = Thread.CurrentThread.ManagedThreadId;

			int callbackThread = -1, result = 0;
			p.BeginSquare(7, r => { callbackThread = Thread.CurrentThread.ManagedThreadId; result = p.EndSquare(r); });
			PumpUntil(() => callbackThread != -1);
			Assert.Equal(49, result);
			Assert.Equal(gui, callbackThread);
			Assert.NotEqual(gui, p.WorkerThread);

			int eventThread = -1;
			p.Changed += (s, e) => eventThread = Thread.CurrentThread.ManagedThreadId;
			new Thread(p.RaiseFromAnyThread).Start();
			PumpUntil(() => eventThread != -1);
			Assert.Equal(gui, eventThread);

			// With no Error handler the exception is thrown to the caller.
			Assert.Throws<InvalidOperationException>(() => p.Fail());
			p.Dispose();
		}
	}
}
