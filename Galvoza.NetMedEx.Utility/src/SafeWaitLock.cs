using System;
using System.Threading;

namespace Galvoza.NetMedEx.Utility {

/**
 * How to use this queue:
 *
 * a) Call Lock/Unlock like a normal lock. This way other threads can't modify your data before you do (mutual exclusion).
 * b) Given that you own the lock you can then safely check any variables to see if you need to Wait(), general pattern...
 *   if (!data.OK) data.Wait()
 * c) Once you have finished modifying your data do this
 *        data.IsOk = true (thereby making part b return false)
 *        data.Pulse()
 *    Generally you will want to do this within the lock as well (ie. before you unlock it)
 */
public class SafeWaitLock: SafeLock {
#region Private members

/// <summary>
/// A semaphore releases one waiter for each Release.
/// </summary>
private Semaphore m_waitEvent = new Semaphore(0, int.MaxValue);
private Object m_waitLock = new Object();
/// <summary>
/// Counts the threads blocked in Wait, so that Pulse sets the event only when someone is waiting.
/// </summary>
private int m_waitCount;

#endregion

#region Constructors

/**
 * Construct a new safe wait lock
 */
public SafeWaitLock(): base() {
}

#endregion

#region Public methods

/**
 * Wait for a pulse (blocking call) with the default wait period
 * @return Wait status (true means that the pulse has gone, false means time out)
 */
public bool Wait() {
  return Wait(DefaultWait);
}

/**
 * Wait for a pulse (blocking call)
 * @param timeout the period to wait. After this period stops blocking.
 * @return Wait status (true means that the pulse has gone, false means time out)
 */
public bool Wait(TimeSpan timeout) {
  return Wait((int)timeout.TotalMilliseconds);
}

/**
 * Wait for a pulse (blocking call)
 * @param timeoutMillis the period to wait. After this period stops blocking.
 * @return Wait status (TRUE means that the pulse has gone, FALSE means time out)
 */
public bool Wait(int timeoutMillis) {

  // Somewhere to store the current lock count
  int lockCount;
  bool result = false;

  // Check min/max wait duration:
  if ((timeoutMillis > MaxWait.TotalMilliseconds) || (timeoutMillis == System.Threading.Timeout.Infinite)) {
    timeoutMillis = (int)MaxWait.TotalMilliseconds;
  } else if (timeoutMillis <= 0) {
    throw new ArgumentOutOfRangeException("timeoutMillis");
  }

  // Check lock state
  if (CurrentOwner != Thread.CurrentThread)
    throw new System.InvalidOperationException("Cannot Wait on a lock owned by another thread");

  // Record how many times we've been into the lock
  lock (m_waitLock) {
    // The counter is raised before the lock is released, so a Pulse sent in the gap is still
    // counted.
    m_waitCount++;
  }

  // Unwind lock to next level
  lockCount = this.LockCount;
  // Every recursive level is released, so other threads can take the lock while this one waits.
  for (int count = 0; count < lockCount; count++)
    this.Exit();

  result = m_waitEvent.WaitOne(timeoutMillis, false);
  // After a timeout this waiter stops being counted; the check against zero covers a Pulse that
  // already decreased the count.
  if (!result) {
    // Clean up wait count since we have timedout
    lock (m_waitLock) {
      if (m_waitCount > 0)
        m_waitCount--;
    }
  }

  // Re-enter
  this.Enter();

  // Restore lock count (ensure we restore our recursive locking to the desired level)
  while(this.LockCount < lockCount)
    if (!this.TryEnter())
      throw new InvalidOperationException("Serious Error: Must be able to re-Enter lock multiple times from within the same thread.");

  return result;

}

/**
 * Pulse any waiting managing thread, releases only 1 waiting thread and then return
 */
public void Pulse() {

  // Check lock state
  if (this.CurrentOwner != Thread.CurrentThread)
    throw new System.InvalidOperationException("Cannot Pulse a lock held by another thread");

  lock (m_waitLock) {
    // Bale if no-one is waiting
    if (m_waitCount == 0)
      return;

    // Release frees one waiter, and the count is reduced with it.
    m_waitEvent.Release();
    m_waitCount--;
  }
}

/**
 * Pulse all waiting managing threads, releases all waiting threads and then return. Slow, must fire an
 * event for each blocked thread. Adds considerable (ish) delay to callback. Use Pulse() rather
 * if possible. This method may release threads waiting on 'previous event'.
 */
public void PulseAll() {

  int count;

  // Check lock state
  if (CurrentOwner != Thread.CurrentThread)
    throw new System.InvalidOperationException("Cannot Pulse a lock held by another thread");

  lock (m_waitLock) {
    // Each Release adds one permit, so releases made before any waiter wakes do not merge;
    // Sleep(0) gives a waiter a chance to run between them.
    for (count = m_waitCount; count > 0; count--) {
      m_waitEvent.Release();
      m_waitCount--;
      // Give a chance for even a context switch
      Thread.Sleep(0);
    }
  }
}

#endregion

}
}
