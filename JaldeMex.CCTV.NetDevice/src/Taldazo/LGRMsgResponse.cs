/*
 * Pairs a control request with its response and lets one thread wait for the response while
 * another signals completion. WaitForResponse and Complete share the SyncRoot monitor and the
 * complete flag, so a Complete that comes before the wait is seen through the flag instead of a
 * missed pulse. Disposing completes any pending wait and disposes both messages; the finalizer
 * only marks the object disposed.
 */
using System;
using System.Threading;
using Galvoza.Taldazo;

namespace JaldeMex.CCTV.NetDevice.Taldazo
{
    class LGRStartRespMessage
    {
        public LGRStartRespMessage()
        { }
    }

    class LGRStopRespMessage
    {
        public LGRStopRespMessage()
        { }
    }

    class LGRMsgResponse : IDisposable
    {
        private LGRControlMessage m_msgRequest;
        private LGRControlMessage m_msgResponse;
        private Object m_objSyncRoot = new Object();
        private bool m_fComplete;
        private bool m_fDisposed;

        public LGRMsgResponse()
        {
        }
        public LGRControlMessage MessageRequest
        {
            set { m_msgRequest = value; }
            get { return m_msgRequest; }
        }
        public LGRControlMessage MessageResponse
        {
            set { m_msgResponse = value; }
            get { return m_msgResponse; }
        }
        public Object SyncRoot
        {
            get { return m_objSyncRoot; }
        }
        public bool IsComplete
        {
            get { return m_fComplete; }
        }

        /// <summary>
        /// Before completion this waits up to nTimeOutMS and returns whether it was pulsed, true
        /// even if MessageResponse is still null; after completion it returns whether a response is
        /// set.
        /// </summary>
        public bool WaitForResponse(int nTimeOutMS)
        {
            bool fRet = false;
            lock (SyncRoot)
            {
                if (!m_fComplete)
                {
                    fRet = Monitor.Wait(SyncRoot, nTimeOutMS);
                }
                else
                {
                    fRet = (m_msgResponse != null);
                }
            }
            return fRet;
        }

        public void Complete()
        {
            lock (SyncRoot)
            {
                // Pulse wakes at most one waiter, which cannot resume until this lock is released,
                // so the flag is set in time either way.
                Monitor.Pulse(SyncRoot);
                m_fComplete = true;
            }
        }

        ~LGRMsgResponse()
        {
            // Passing false skips the message objects, which may already be finalized.
            InternalDispose(false);
        }

        protected void InternalDispose(bool fDisposing)
        {
            lock (SyncRoot)
            {
                if (!m_fDisposed)
                {
                    if (fDisposing)
                    {
                        if (m_msgRequest != null)
                        {
                            // Completing first wakes a thread still blocked in WaitForResponse
                            // before the request is disposed.
                            Complete();
                            m_msgRequest.Dispose();
                            m_msgRequest = null;
                        }
                        if (m_msgResponse != null)
                        {
                            m_msgResponse.Dispose();
                            m_msgResponse = null;
                        }
                    }
                    m_fDisposed = true;
                }
            }
        }

        #region IDisposable Members
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            InternalDispose(true);
        }

        #endregion IDisposable Members
    }
}
