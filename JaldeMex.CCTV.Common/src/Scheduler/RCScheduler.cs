using System;
using Galvoza.NetMedEx.Utility;
using System.Threading;

namespace JaldeMex.CCTV.Scheduler {

    /// <summary>
    /// Schedules events to be fired at defined times.
    /// The scheduler does not do any scheduling tasks at start-up.
    /// The first event to be scheduled kicks off the scheduler.
    /// </summary>
    public sealed class RCScheduler : BaseAsync {

        private System.Timers.Timer m_timer;	// Event to trigger the scheduler
        private SortedEntryList m_entries = new SortedEntryList(); // List of scheduled events

        /// <summary>
        /// Shared across all scheduler instances and starts at the minimum value, so ids stay
        /// unique and increasing process-wide.
        /// </summary>
        private static long sm_schedIdx = Int64.MinValue;

        public RCScheduler(long interval) {

            ParamCheck.NotNegative(interval);

            m_timer = new System.Timers.Timer(interval);
            m_timer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimerTick);
            // One-shot timer: each tick re-arms it explicitly, which prevents overlapping Elapsed
            // callbacks from a still-running tick.
            m_timer.AutoReset = false;
            m_timer.Stop();
        }
        private void OnTimerTick(object sender, System.Timers.ElapsedEventArgs e) {

            // Disable the timer while events are being fired
            m_timer.Stop();

            // Any new events scheduled from within the callbacks will enable and start the timer.
            // This will mean that lasting events will be called back without any delay - which is good.

            while (true) {

                // Loop drains every entry that is already due, taking the lock once per entry, and
                // stops at the first one that is not yet due.
                RCScheduleArgs entry = null;

                using (SyncRoot.Enter()) {

                    entry = null;

                    // See if there is an entry to process
                    if (m_entries.Count > 0) {

                        // Get the entry with the lowest 'Due' time
                        entry = m_entries.Keys[0];

                        // Has the event fired yet?
                        if (entry.DueUtc <= DateTime.UtcNow) {

                            // Remove the entry from the collection (regardless of errors)
                            try {
                                // The entry leaves the list before it fires, so a callback that
                                // throws is never retried.
                                m_entries.RemoveAt(0);
                            } catch { }
                            // Free the lock and process the item

                        } else {

                            // Re-enable the timer (unless we are stopping)
                            // The 'if' has to be within the 'using' since the SyncRoot does not have a signal that indicates when shutdown has finished.
                            if (!IsDisposed) {
                                // Re-arms for another full interval; the next due entry may
                                // therefore fire up to one interval late.
                                m_timer.Start();
                            }
                            break;
                        }

                    } else {
                        LOG.DEBUG(true, "No events scheduled so disabling timer");
                        // Do not re-enable the timer - it will be enabled when a new entry is added.
                        break;
                    }

                } // Release the sync lock

                // Fire off the event outside the lock.
                // If the callback takes a long time, threads will exit the above 'using' statement and process the next outstanding event.
                // If new events are scheduled from within the callback, inter-thread conflicts will start to arise.
                // Hence the call to Sleep() at the bottom of this loop prevents this from happening unless you are really trying to break it.
                try {
                    if (entry != null) {
                        // Firing runs outside the lock so callbacks can schedule or cancel entries
                        // without deadlocking, and exceptions from callbacks are swallowed.
                        entry.Fire();
                    }
                } catch { }

                // Short pause between entries reduces contention with threads scheduling from
                // inside callbacks.
                Thread.Sleep(10);
            }
        }

        protected override void Dispose(bool isDisposing) {
            try {
                if (isDisposing) {
                    // Get rid of the timer
                    m_timer.Dispose();
                    // Get rid of the list of entries
                    m_entries.Clear();
                }
            } finally {
                // Signal that we're done (this method checks for & handles reentrancy)
                base.Dispose(isDisposing);
            }
        }

        /// <summary>
        /// Schedules for immediate execution on the next timer tick.
        /// </summary>
        public RCScheduleArgs Schedule(RCScheduleCallback callback, object state) {
            return Schedule(DateTime.UtcNow, callback, state);
        }

        public RCScheduleArgs Schedule(TimeSpan fromNow, RCScheduleCallback callback, object state) {
            return Schedule(DateTime.UtcNow.Add(fromNow), callback, state);
        }

        public RCScheduleArgs Schedule(DateTime whenUtc, RCScheduleCallback callback, object state) {

            // The sequence number orders entries that share the same due time.
            RCScheduleArgs entry = new RCScheduleArgs(whenUtc, callback, state, Interlocked.Increment(ref sm_schedIdx));

            using (SyncRoot.Enter()) {

                CheckDisposed();

                // Add the entry to the sorted list of entries
                m_entries.Add(entry);

                // This is the first event to be scheduled - get the timer going
                if (m_entries.Count == 1) {
                    LOG.DEBUG(false, "Event scheduled, enabling timer");
                    // Only the transition from empty starts the timer; while entries remain, the
                    // tick handler keeps it running.
                    m_timer.Start();
                }
            }

            return entry;
        }

        /// <summary>
        /// Remove event (if it hasn't been triggered already) from the schedule.
        /// The list of listeners will also be purged.
        /// </summary>
        /// <param name="entry"></param>
        public void Cancel(RCScheduleArgs entry) {

            using (SyncRoot.Enter()) {
                LOG.DEBUG(true, "Cancelling scheduled job");
                // Removing an entry that has already fired or been removed is tolerated by the
                // list.
                m_entries.Remove(entry);
            }
        }


        public void Shutdown() {
            BaseDispose();
        }

    }
}
