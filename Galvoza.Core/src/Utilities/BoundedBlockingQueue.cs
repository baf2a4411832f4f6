using System;
using System.Threading;
using System.Collections;

namespace Galvoza.Core.Utilities
{
    #region BoundedBlockingQueue

    /// <summary>
    /// BlockingQueue with a bound: Enqueue waits while the queue holds the bound's number of
    /// items, Dequeue waits while it is empty.
    /// </summary>
    public class BoundedBlockingQueue
    {
        private Queue m_queue = new Queue();
        private int m_nBound;

        public BoundedBlockingQueue(int nBound)
        {
            m_nBound = nBound;
        }

        /// <summary>
        /// Adds obj at the end, waiting until a dequeue or Clear makes room.
        /// </summary>
        public void Enqueue(object obj)
        {
            lock (m_queue)
            {
                while (m_queue.Count >= m_nBound)
                    Monitor.Wait(m_queue);
                m_queue.Enqueue(obj);
                Monitor.PulseAll(m_queue);
            }
        }

        /// <summary>
        /// Removes the oldest item, waiting up to maxWait ms (Int32.MaxValue waits forever);
        /// returns null on timeout, as BlockingQueue does.
        /// </summary>
        public object Dequeue(int maxWait)
        {
            lock (m_queue)
            {
                DateTime dtEnd = DateTime.UtcNow.AddMilliseconds(maxWait == Int32.MaxValue ? 0 : maxWait);
                while (m_queue.Count == 0)
                {
                    if (maxWait == Int32.MaxValue)
                        Monitor.Wait(m_queue);
                    else
                    {
                        int nLeft = (int)(dtEnd - DateTime.UtcNow).TotalMilliseconds;
                        if (nLeft <= 0 || !Monitor.Wait(m_queue, nLeft))
                        {
                            if (m_queue.Count == 0)
                                return null;
                        }
                    }
                }
                object objRet = m_queue.Dequeue();
                Monitor.PulseAll(m_queue);
                return objRet;
            }
        }

        public object Dequeue()
        {
            return Dequeue(Int32.MaxValue);
        }

        public void Clear()
        {
            lock (m_queue)
            {
                m_queue.Clear();
                Monitor.PulseAll(m_queue);
            }
        }

        public int Count
        {
            get
            {
                lock (m_queue)
                {
                    return m_queue.Count;
                }
            }
        }
    }

    #endregion BoundedBlockingQueue
}
