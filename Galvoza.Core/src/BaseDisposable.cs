/*
 * Provides a reusable dispose pattern. The explicit IDisposable.Dispose, reached directly or
 * through BaseDispose, marks the object as disposing under SyncRoot, runs the derived
 * Dispose(true), then records completion and suppresses finalization. The finalizer runs
 * Dispose(false) instead. Derived code calls CheckDisposed to reject use once disposal has
 * started.
 */
using System;

using Galvoza.Core.Logging;

namespace Galvoza.Core
{
    /// <summary>
    /// This class implements the dispose pattern.
    /// </summary>
    public abstract class BaseDisposable : IDisposable
    {
        private bool m_disposed;
        private bool m_disposing;
        private object m_lock;

        protected BaseDisposable()
        {
            m_lock = new object();
        }

        /// <summary>
        /// Lets a derived object share its lock with another object. A null lock is rejected here,
        /// so SyncRoot is never null.
        /// </summary>
        protected BaseDisposable(object syncRoot)
        {
            if (syncRoot == null)
            {
                throw new ArgumentNullException("syncRoot");
            }

            m_lock = syncRoot;
        }

        ~BaseDisposable()
        {
            Dispose(false);
        }

        /// <summary>
        /// Goes through the explicit interface method, so the same re-entry guard and flag handling
        /// apply as for an outside caller.
        /// </summary>
        protected void BaseDispose()
        {
            ((IDisposable)this).Dispose();
        }

        #region Properties

        protected object SyncRoot
        {
            get { return m_lock; }
        }

        /// <summary>
        /// Also throws while disposal is still running, not only after it has finished.
        /// </summary>
        protected void CheckDisposed()
        {
            if (IsDisposed || IsDisposing)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }

        public bool IsDisposed
        {
            get { return m_disposed; }
        }

        public bool IsDisposing
        {
            get { return m_disposing; }
        }

        #endregion

        #region IDisposable Members

        void System.IDisposable.Dispose()
        {
            using (TimedLock.Lock(SyncRoot))
            {
                if (IsDisposed)
                {
                    return;
                }

                if (IsDisposing)
                {
                    return;
                }

                m_disposing = true;
            }

            // Dispose(true) runs outside the lock, and a second caller arriving meanwhile returns
            // at once without waiting. If it throws, m_disposed stays false and the finally clears
            // m_disposing, so a later call retries and the finalizer still runs.
            try
            {
                Dispose(true);
                m_disposed = true;
                GC.SuppressFinalize(this);
            }
            catch (Exception e)
            {
                LOG.ERROR("Failed to dispose heirachy", e);
                throw;
            }
            finally
            {
                m_disposing = false;
            }
        }
        #endregion

        /// <summary>
        /// Derived must dispose all infra structures owned by them
        /// </summary>
        /// <param name="disposing"></param>
        protected abstract void Dispose(bool disposing);
    }
}
