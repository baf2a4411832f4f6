/*
 * Runs callbacks at given UTC times. Schedule wraps each callback in a CSScheduleArgs entry, adds
 * it to a list under SyncRoot and starts a one-shot timer. Each tick removes due entries from the
 * head of the list and fires them asynchronously. It restarts the timer while a not-yet-due entry
 * remains. Entries order by due time, then by a global scheduling index.
 */
using System;
using System.Threading;
using System.Timers;
using Galvoza.NetMedEx.Utility;
using Galvoza.Core.Logging;

namespace Galvoza.Core.Utilities
{
    public sealed class CSScheduleArgs : IComparable
    {
        private DateTime m_dueUtc;
        private CSScheduleCallback m_callback;
        private object m_state;
        private long m_index;

        internal CSScheduleArgs(DateTime dueUtc, CSScheduleCallback callback, object state, long index)
        {
            ParamCheck.NotNull(callback);
            m_dueUtc = dueUtc;
            m_callback = callback;
            m_state = state;
            m_index = index;
        }

        /// <summary>
        /// Completes the asynchronous call begun by Fire, so an exception thrown by the callback is
        /// logged rather than lost.
        /// </summary>
        private void OnFired(IAsyncResult asyncResult)
        {
            try { m_callback.EndInvoke(asyncResult); }
            catch (Exception ex) { LOG.ERROR("Failed to call scheduled callback: {0}", ex); }
        }

        internal void Fire()
        {
            try { m_callback.BeginInvoke(this, new AsyncCallback(OnFired), null); }
            catch (Exception ex) { LOG.ERROR("Failed to begin asynchronous callback: {0}", ex); }
        }

        public DateTime DueUtc
        {
            get { return m_dueUtc; }
        }

        public object State
        {
            get { return m_state; }
        }

        /// <summary>
        /// For equal due times the scheduling index decides, so entries due at the same instant
        /// sort in the order Schedule created them.
        /// </summary>
        int IComparable.CompareTo(object args)
        {
            CSScheduleArgs other = args as CSScheduleArgs;
            int order = this.m_dueUtc.CompareTo(other.m_dueUtc);
            if (order != 0) { return order; }
            return this.m_index.CompareTo(other.m_index);
        }
    }

    public sealed class CSScheduler : BaseAsync
    {
        /// <summary>
        /// This counter is shared by all schedulers. Interlocked.Increment gives each entry a
        /// distinct, increasing index, the first being long.MinValue + 1.
        /// </summary>
        private static long sm_schedIdx = long.MinValue;

        private System.Timers.Timer m_timer;
        private SortableList m_entries = new SortableList();

        public CSScheduler(long interval)
        {
            ParamCheck.NotNegative(interval);
            m_timer = new System.Timers.Timer(interval);
            m_timer.Elapsed += new ElapsedEventHandler(OnTimerTick);
            // The timer is one-shot and starts stopped. It runs only after Schedule adds an entry
            // to an empty list, or after a tick finds a head entry that is not yet due.
            m_timer.AutoReset = false;
            m_timer.Stop();
        }

        private void OnTimerTick(object sender, ElapsedEventArgs e)
        {
            m_timer.Stop();

            // Loop until we find an item with a due-time after the current time.
            for (; ; )
            {
                CSScheduleArgs entry = null;
                using (SyncRoot.Enter())
                {
                    entry = null;
                    if (m_entries.Count <= 0) { break; }
                    entry = (CSScheduleArgs)m_entries[0];
                    // The loop treats entry 0 as the earliest. A due entry is removed under the
                    // lock, and Fire is called after the lock is released.
                    if (entry.DueUtc <= DateTime.UtcNow)
                    {
                        try
                        {
                            // Remove item from list:
                            m_entries.RemoveAt(0);
                        }
                        catch { }
                    }
                    else
                    {
                        if (!this.IsDisposed)
                        {
                            // The restart uses the fixed constructor interval, not the head
                            // entry's due time. With a 100 ms interval and an entry due in 250 ms,
                            // the ticks near 100 and 200 ms pass it over, and the one near 300 ms
                            // fires it.
                            m_timer.Start();
                        }
                        break;
                    }
                }
                try
                {
                    if (entry != null)
                    {
                        entry.Fire();
                    }
                }
                catch { }
                // A burst of five due entries keeps the timer thread busy for at least 50 ms.
                Thread.Sleep(10);
            }
        }

        protected override void Dispose(bool isDisposing)
        {
            try
            {
                if (isDisposing)
                {
                    m_timer.Dispose();
                    m_entries.Clear();
                }
            }
            finally
            {
                base.Dispose(isDisposing);
            }
        }

        public CSScheduleArgs Schedule(CSScheduleCallback callback, object state)
        {
            return Schedule(DateTime.UtcNow, callback, state);
        }

        public CSScheduleArgs Schedule(TimeSpan fromNow, CSScheduleCallback callback, object state)
        {
            return Schedule(DateTime.UtcNow.Add(fromNow), callback, state);
        }

        public CSScheduleArgs Schedule(DateTime whenUtc, CSScheduleCallback callback, object state)
        {
            CSScheduleArgs entry = new CSScheduleArgs(whenUtc, callback, state, Interlocked.Increment(ref sm_schedIdx));
            using (SyncRoot.Enter())
            {
                CheckDisposed();
                m_entries.Add(entry);
                // When other entries exist, the pending tick or the running tick loop reaches the
                // new entry.
                if (m_entries.Count == 1)
                {
                    // Restart timer to fire at the new earliest time:
                    m_timer.Start();
                }
                return entry;
            }
        }

        /// <summary>
        /// The timer is left as it is. If the list empties, the next tick finds nothing and stays
        /// stopped.
        /// </summary>
        public void Cancel(CSScheduleArgs entry)
        {
            using (SyncRoot.Enter())
            {
                m_entries.Remove(entry);
            }
        }

        public void Shutdown()
        {
            BaseDispose();
        }
    }
}
