using System;
using System.Collections.Generic;
using JaldeMex.CCTV.Scheduler;

namespace JaldeMex.CCTV.Utility {
    /// <summary>
    /// Passes a timed-out watch's token and info to WatchdogTimeout handlers.
    /// </summary>
    public class RCWatchdogEventArgs : EventArgs {
        private string m_token;
        private string m_info;

        public string Token {
            get { return m_token; }
        }

        public string Info {
            get { return m_info; }
        }

        public RCWatchdogEventArgs(string token, string info) {
            this.m_token = token;
            this.m_info = info;
        }
    }

    /// <summary>
    /// The Watchdog class raises an event when a watch is not refreshed or removed within its timeout.
    /// Shutdown schedules a final watch that fires if the application shutdown does not complete in time.
    /// </summary>
    public class RCWatchdog {
        /// <summary>
        /// Interval of the scheduler's timer: the scheduler polls on this timer, so a watch can
        /// fire up to about a second after its due time.
        /// </summary>
        private const long SCHEDULE_PERIOD_MS = 1000; //in milliseconds
        private const double SCHEDULE_SHUTDOWN_MINS = 10.0; //Schedule watchdog after 10 minutes

        private static RCWatchdog sm_instance = null;
        private static object sm_instLock = new Object();

        /// <summary>
        /// Lazily creates the shared watchdog under a lock. After Shutdown clears it, the next call
        /// builds a fresh watchdog with a new scheduler.
        /// </summary>
        public static RCWatchdog GetInstance() {
            lock (sm_instLock) {
                if (sm_instance == null) {
                    sm_instance = new RCWatchdog();
                }
                return sm_instance;
            }
        }

        private RCScheduler m_sched;
        private Dictionary<string, Watch> m_watchlist;

        /// <summary>
        /// Handlers are held privately and exposed through the WatchdogTimeout accessors below.
        /// </summary>
        private event RCWatchdogEventHandler m_watchTimeout;

        private RCWatchdog() {
            m_sched = new RCScheduler(SCHEDULE_PERIOD_MS);
            m_watchlist = new Dictionary<string, Watch>();
        }

        /// <summary>
        /// Keeps what a watch needs to reschedule itself: its duration, and the scheduled entry
        /// that must be cancelled first.
        /// </summary>
        private class Watch {
            private string m_token;
            private string m_info;
            private RCScheduleArgs m_args;
            private TimeSpan m_duration;

            public string Token {
                get { return m_token; }
            }

            public string Info {
                get { return m_info; }
            }

            public TimeSpan Duration {
                get { return m_duration; }
            }

            public RCScheduleArgs Args {
                get { return m_args; }
                set { m_args = value; }
            }

            public Watch(string token, string info, TimeSpan duration, RCScheduleArgs args) {
                m_token = token;
                m_info = info;
                m_args = args;
                m_duration = duration;
            }
        }

        /// <summary>
        /// Runs on the scheduler's thread. The watch is not removed from m_watchlist when it fires,
        /// so its token stays taken until RemoveWatch is called.
        /// </summary>
        private void OnWatchTimeout(RCScheduleArgs args) {
            if (m_watchTimeout != null) {
                Watch w = args.State as Watch;
                if (w != null) {
                    m_watchTimeout(this, new RCWatchdogEventArgs(w.Token, w.Info));
                }
            }
        }

        public event RCWatchdogEventHandler WatchdogTimeout {
            add {
                m_watchTimeout += new RCWatchdogEventHandler(value);
            }
            remove {
                m_watchTimeout -= new RCWatchdogEventHandler(value);
            }
        }

        public void AddWatch(string token, TimeSpan timeout, string info) {
            try {
                if (m_sched != null) {
                    // A duplicate token is logged and refused, and the existing watch keeps its
                    // original schedule.
                    if (m_watchlist.ContainsKey(token)) {
                        LOG.ERROR(true, "The token for this watch already exists! Token = {0}", token);
                        return;
                    }

                    // The watch is built first so it can be the schedule state; Args is filled in
                    // afterwards for later Cancel calls. OnWatchTimeout never reads Args, so an
                    // early firing is harmless.
                    Watch watch = new Watch(token, info, timeout, null);
                    RCScheduleArgs args = m_sched.Schedule(timeout, OnWatchTimeout, watch);
                    watch.Args = args;
                    m_watchlist.Add(token, watch);
                }
            }
            catch {
                LOG.ERROR(true, "Failed to add new watch to watchdog with Token = {0}, Info = {1}", token, info);
            }
        }

        /// <summary>
        /// Restarts the full duration from now: for a 30-second watch refreshed after 20 seconds,
        /// it fires 30 seconds after the refresh. Unknown tokens are ignored without logging.
        /// </summary>
        public void RefreshWatch(string token) {
            try {
                if (m_sched != null) {
                    if (m_watchlist.ContainsKey(token)) {
                        Watch watch = m_watchlist[token];

                        m_sched.Cancel(watch.Args);
                        watch.Args = m_sched.Schedule(watch.Duration, OnWatchTimeout, watch);
                    }
                }
            }
            catch {
                LOG.ERROR(true, "Failed to refresh a watch with Toekn = {0}", token);
            }
        }

        public void RemoveWatch(string token) {
            try {
                if (m_sched != null) {
                    // A missing token is logged here, and the indexer below then throws
                    // KeyNotFoundException, which the outer catch logs a second time.
                    if (!m_watchlist.ContainsKey(token)) {
                        LOG.ERROR(true, "The token for this watch doesn't exist! Token = {0}", token);
                    }
                    try {
                        Watch watch = m_watchlist[token];
                        m_sched.Cancel(watch.Args);
                    }
                    finally {
                        // The token is removed even if the lookup or cancel fails.
                        m_watchlist.Remove(token);
                    }
                }
            }
            catch {
                LOG.ERROR(true, "Failed to remove watch with token = {0}", token);
            }
        }


        public void Shutdown() {
            Shutdown(TimeSpan.FromMinutes(SCHEDULE_SHUTDOWN_MINS));
        }

        public void Shutdown(TimeSpan timeout) {
            try {
                if (m_sched != null) {
                    // The shutdown watch never enters m_watchlist, so it cannot be refreshed or
                    // removed; handlers on this instance are raised when it times out.
                    Watch watch = new Watch("SHUTDOWN", "Application Shutdown failure", timeout, null);
                    watch.Args = m_sched.Schedule(watch.Duration, OnWatchTimeout, watch);
                }
            }
            finally {
                // Afterwards every watch method on this instance does nothing. The old scheduler
                // is not shut down, so it still fires the pending shutdown watch.
                m_sched = null;
                lock (sm_instLock) {
                    sm_instance = null;
                }
            }
        }
    }
}
