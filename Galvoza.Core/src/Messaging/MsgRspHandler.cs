/*
 * Pairs a request object with its response and lets one thread wait until another thread calls
 * Complete. WaitForResponse blocks on the object's monitor until it is pulsed or the timeout
 * passes. Once Complete has run, later waits return at once and report whether a response was
 * stored. The static helpers count success only as a completed wait with a non-null response, and
 * by default they dispose the handler. Disposal wakes any waiter and disposes request and response
 * objects that implement IDisposable.
 */
using System;
using System.Threading;

namespace Galvoza.Core.Messaging
{
    /// <summary>
    /// Container that handles datalink requests that expect a matching response.
    /// </summary>
    public class MsgRspHandler : IDisposable
    {
        #region member variables
        /// <summary>
        /// Default wait, in milliseconds, used by the static helpers.
        /// </summary>
        public const int DEF_MSGRSP_TIMEOUT = 8000;

        private object m_objSyncRoot = new object();
        private object m_reqMsg;
        private object m_rspMsg;
        /// <summary>
        /// Set by Complete under the lock, so a wait that starts afterwards does not block.
        /// </summary>
        private bool m_fComplete;
        private bool m_fDisposed;
        #endregion
        #region member variable access
        public object RequestMessage
        {
            get { return m_reqMsg; }
            set { m_reqMsg = value; }
        }
        public object ResponseMessage
        {
            get { return m_rspMsg; }
            set { m_rspMsg = value; }
        }
        public object SyncRoot
        {
            get { return m_objSyncRoot; }
        }
        public bool IsComplete
        {
            get { return m_fComplete; }
        }
        #endregion

        public bool WaitForResponse(int nTimeOutMS)
        {
            bool mboxReady;
            lock (SyncRoot)
            {
                if (!m_fComplete)
                {
                    // Returns true if Complete pulsed before the timeout, even when no response
                    // was stored, and false on timeout.
                    mboxReady = Monitor.Wait(SyncRoot, nTimeOutMS);
                }
                else
                {
                    mboxReady = m_rspMsg != null;
                }
            }
            return mboxReady;
        }
        public void Complete()
        {
            lock (SyncRoot)
            {
                // Pulse wakes one waiter, and setting the flag under the same lock covers callers
                // that start waiting later.
                Monitor.Pulse(SyncRoot);
                m_fComplete = true;
            }
        }
        public static bool WaitForResponse(MsgRspHandler msgResp)
        {
            return WaitForResponse(msgResp, true);
        }
        public static bool WaitForResponse(MsgRspHandler msgResp, bool fDispose)
        {
            return WaitForResponse(msgResp, fDispose, MsgRspHandler.DEF_MSGRSP_TIMEOUT);
        }
        public static bool WaitForResponse(MsgRspHandler msgResp, bool fDispose, int nTimeout)
        {
            bool fSuccess = false;
            // Success needs both a completed wait and a stored response; for example, a Complete
            // call with no response set gives false.
            if (msgResp.WaitForResponse(nTimeout) == true && msgResp.ResponseMessage != null)
            {
                fSuccess = true;
            }
            if (fDispose)
            {
                msgResp.Dispose();
            }
            return fSuccess;
        }

        #region IDispose implementation
        /// <summary>
        /// The finalizer passes false, so only the disposed flag is set.
        /// </summary>
        ~MsgRspHandler()
        {
            InternalDispose(false);
        }
        protected void InternalDispose(bool fDisposing)
        {
            lock(SyncRoot)
            {
                if (!m_fDisposed)
                {
                    if (fDisposing)
                    {
                        if (m_reqMsg != null)
                        {
                            // Only when a request is held, any waiting thread is woken before that
                            // request is disposed.
                            Complete();
                            if (m_reqMsg is IDisposable)
                            {
                                (m_reqMsg as IDisposable).Dispose();
                            }
                            m_reqMsg = null;
                        }
                        if (m_rspMsg != null)
                        {
                            if (m_rspMsg is IDisposable)
                            {
                                (m_rspMsg as IDisposable).Dispose();
                            }
                            m_rspMsg = null;
                        }
                    }
                    m_fDisposed = true;
                }
            }
        }
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            InternalDispose(true);
        }
        #endregion
    }
}
