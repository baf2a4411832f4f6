using System;
using System.Threading;
using Galvoza.NetMedEx.Utility;
using Xunit;

namespace DraviVexSuite.Tests.NetMedExUtility
{
	/// <summary>
	/// SafeLock (every SyncRoot), SafeWaitLock and SimpleMutex (DataSetPersist, JaldeMex.CCTV.Client, JaldeMex.CCTV.UI, JaldeMex.CCTV.UIControls connect guards).
	/// </summary>
	public class LockTests
	{
		private static bool TryFromOtherThread(Func<bool> attempt)
		{
			bool result = false;
			Thread t = new Thread(() => result = attempt());
			t.Start();
			Assert.True(t.Join(TimeSpan.FromSeconds(10)));
			return result;
		}

		[Fact]
		public void SafeLock_IsReentrantAndTimesOutForOthers()
		{
			SafeLock l = new SafeLock();
			IDisposable outer = l.Enter();
			IDisposable inner = l.Enter();
			Assert.False(TryFromOtherThread(() => l.TryEnter(TimeSpan.FromMilliseconds(100))));
			inner.Dispose();
			// Still held once by this thread.
			Assert.False(TryFromOtherThread(() => l.TryEnter(0)));
			outer.Dispose();
			Assert.True(TryFromOtherThread(() => { bool ok = l.TryEnter(1000); if (ok) l.Exit(); return ok; }));
			// Only the owner may exit.
			Assert.Throws<InvalidOperationException>(() => l.Exit());
		}

		[Fact]
		public void SafeWaitLock_WaitReleasesLockAndRestoresDepth()
		{
			SafeWaitLock l = new SafeWaitLock();
			using (l.Enter())
			using (l.Enter())
			{
				Thread pulser = new Thread(() => { using (l.Enter()) l.Pulse(); });
				pulser.Start();
				Assert.True(l.Wait(5000));
				Assert.True(pulser.Join(TimeSpan.FromSeconds(10)));
				// Timing out gives false and the lock is held again at the same depth.
				Assert.False(l.Wait(50));
			}
			Assert.True(TryFromOtherThread(() => { bool ok = l.TryEnter(1000); if (ok) l.Exit(); return ok; }));
		}

		[Fact]
		public void SimpleMutex_NotReentrant_ReleasedByAnyThread_WaitingAcquire()
		{
			SimpleMutex m = new SimpleMutex();
			Assert.True(m.Acquire());
			Assert.True(m.IsHeld);
			Assert.False(m.Acquire());
			Assert.False(TryFromOtherThread(() => m.Acquire()));

			Thread releaser = new Thread(() => { Thread.Sleep(200); m.Release(); });
			releaser.Start();
			Assert.True(m.Acquire(true));
			Assert.True(releaser.Join(TimeSpan.FromSeconds(10)));
			m.Release();
			Assert.False(m.IsHeld);
		}
	}
}
