using System;
using System.Threading;

using Galvoza.Core.Logging;

namespace Galvoza.Core
{
    /// <summary>
    /// Monitor lock released by Dispose, for use in a using block. The wait is timed: on timeout it
    /// either throws a TimedLockException or logs the delay and goes on waiting.
    /// </summary>
    public struct TimedLock : IDisposable
    {
        /// <summary>
        /// Wait in milliseconds before Lock(o) reports a delay.
        /// </summary>
        public const int DEFAULT_TIMEOUT = 10000;

        private object m_target;

        private TimedLock(object target)
        {
            m_target = target;
        }

        public static TimedLock Lock(object o)
        {
            return Lock(o, DEFAULT_TIMEOUT, false);
        }

        public static TimedLock Lock(object o, int timeout)
        {
            return Lock(o, timeout, false);
        }

        /// <summary>
        /// Enters the lock on o. If it is not had within timeout ms, throws a TimedLockException
        /// when fThrow is set; otherwise logs a warning and blocks until it is had.
        /// </summary>
        public static TimedLock Lock(object o, int timeout, bool fThrow)
        {
            if (!Monitor.TryEnter(o, timeout))
            {
                if (fThrow)
                    throw new TimedLockException(TimeSpan.FromMilliseconds(timeout));
                LOG.WARN_EX("TimedLock: no lock after {0} ms, still waiting", timeout);
                Monitor.Enter(o);
            }
            return new TimedLock(o);
        }

        public void Dispose()
        {
            if (m_target != null)
            {
                Monitor.Exit(m_target);
                m_target = null;
            }
        }
    }
}
