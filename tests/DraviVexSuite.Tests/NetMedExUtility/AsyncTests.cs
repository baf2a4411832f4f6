using System;
using System.Reflection;
using System.Threading;
using Galvoza.NetMedEx.Utility;
using Xunit;

namespace DraviVexSuite.Tests.NetMedExUtility
{
	/// <summary>
	/// BaseAsync (Galvoza.Core CSScheduler, JaldeMex.CCTV.Client clients, JaldeMex.CCTV.Common, JaldeMex.CCTV.NetDevice, JaldeMex.CCTV.Server) and BaseAsyncMarshalByRef (JaldeMex.CCTV.Common discovery, JaldeMex.CCTV.NetDevice proxy,
	/// JaldeMex.CCTV.Server RCServerBase): named events, calls by method name, one-way calls and the disposal rule.
	/// </summary>
	public class AsyncTests
	{
		private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

		public sealed class Worker : BaseAsync
		{
			public readonly ManualResetEvent Pinged = new ManualResetEvent(false);
			public event EventHandler Changed { add { AddHandler("Changed", value); } remove { RemoveHandler("Changed", value); } }
			public void Raise() { CallEvent("Changed", EventArgs.Empty); }
			public void RaiseAsync() { CallEventAsync("Changed"); }
			public bool Handles(EventHandler h) { return IsHandlingEvent("Changed", h); }
			private int Add(int a, int b) { if (a < 0) throw new InvalidOperationException("negative"); return a + b; }
			private void Ping() { Pinged.Set(); }
			public IAsyncResult BeginAdd(int a, int b) { return BeginInvoke("Add", new object[] { a, b }, null, null); }
			public int EndAdd(IAsyncResult r) { return (int)EndInvoke("Add", r); }
			public object EndAs(string name, IAsyncResult r) { return EndInvoke(name, r); }
			public void PingOneWay() { OneWayInvoke("Ping"); }
		}

		public sealed class Remote : BaseAsyncMarshalByRef
		{
			public readonly ManualResetEvent Pinged = new ManualResetEvent(false);
			public event EventHandler Changed { add { AddHandler("Changed", value); } remove { RemoveHandler("Changed", value); } }
			public void RaiseAsync() { CallEventAsync("Changed"); }
			private void Ping(string text) { if (text == "go") Pinged.Set(); }
			public void PingOneWay() { OneWayInvoke("Ping", new object[] { "go" }); }
			public void Close() { BaseDispose(); }
		}

		[Fact]
		public void BaseAsync_NamedEvent_ReachesHandler_SyncAndAsync()
		{
			Worker w = new Worker();
			object sender = null;
			int thread = -1;
			ManualResetEvent fired = new ManualResetEvent(false);
			EventHandler h = (s, e) => { sender = s; thread = Thread.CurrentThread.ManagedThreadId; fired.Set(); };
			w.Changed += h;
			Assert.True(w.Handles(h));

			w.Raise();
			Assert.Same(w, sender);
			Assert.Equal(Thread.CurrentThread.ManagedThreadId, thread);

			fired.Reset();
			w.RaiseAsync();
			Assert.True(fired.WaitOne(Wait));
			Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, thread);

			w.Changed -= h;
			Assert.False(w.Handles(h));
		}

		[Fact]
		public void BaseAsync_InvokeByName_ReturnsResultAndRethrows()
		{
			Worker w = new Worker();
			Assert.Equal(5, w.EndAdd(w.BeginAdd(2, 3)));

			// The method's exception comes back from EndInvoke.
			IAsyncResult failing = w.BeginAdd(-1, 0);
			Exception ex = Assert.ThrowsAny<Exception>(() => w.EndAdd(failing));
			Assert.IsType<InvalidOperationException>(ex is TargetInvocationException ? ex.InnerException : ex);

			// Each result is ended once, under the name that started it.
			IAsyncResult r = w.BeginAdd(1, 1);
			Assert.Throws<ArgumentException>(() => w.EndAs("Ping", r));
			Assert.Equal(2, w.EndAdd(r));
			Assert.Throws<ArgumentException>(() => w.EndAdd(r));

			// One-way by name, without arguments.
			w.PingOneWay();
			Assert.True(w.Pinged.WaitOne(Wait));
		}

		[Fact]
		public void MarshalByRef_EventsAndOneWay_ThenDisposedThrows()
		{
			Remote r = new Remote();
			Assert.Null(r.InitializeLifetimeService());

			ManualResetEvent fired = new ManualResetEvent(false);
			r.Changed += (s, e) => { if (s == r) fired.Set(); };
			r.RaiseAsync();
			Assert.True(fired.WaitOne(Wait));

			r.PingOneWay();
			Assert.True(r.Pinged.WaitOne(Wait));

			r.Close();
			Assert.True(r.IsDisposed);
			Assert.Throws<ObjectDisposedException>(() => r.Changed += (s, e) => { });
		}
	}
}
