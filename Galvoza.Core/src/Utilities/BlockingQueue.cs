/*
 * A Queue that lets consumers block until an item arrives or a timeout passes. Enqueue adds an
 * item under the SyncRoot lock and then signals an AutoResetEvent. Dequeue(int) loops: it tries to
 * take an item under that same lock, and if none is there it waits on the event and tries again.
 * Dequeue() waits with no limit, and Close releases the event.
 */
using System;
using System.Threading;
using System.Collections;

namespace Galvoza.Core.Utilities
{
    #region QueuTimeoutException

    /// <summary>
    /// Summary description for QueuTimeout.
    /// </summary>
    public class QueueTimeoutException : Exception
    {
        public QueueTimeoutException() : base("Queue method timed out on wait.")
        {
        }
    }

    #endregion QueuTimeoutException



    #region BlockingQueue

    public class BlockingQueue : Queue
    {
        AutoResetEvent m_waitForData = new AutoResetEvent(false);

        public BlockingQueue()
        {
        }

        public BlockingQueue(ICollection col)
            : base(col)
        {
        }

        public BlockingQueue(int cap)
            : base(cap)
        {
        }

        public BlockingQueue(int cap, float load)
            : base(cap, load)
        {
        }

        public override void Enqueue(object obj)
        {
            lock (SyncRoot)
            {
                base.Enqueue(obj);
            }
            // The event stays signalled until one waiter consumes it, so an item added before
            // anyone waits is still found.
            m_waitForData.Set();
        }

        public object Dequeue(int maxWait)
        {
            object objRet = null;

            // A dequeued null looks the same as an empty queue, so the loop keeps waiting after
            // one.
            while (objRet == null)
            {
                lock (SyncRoot)
                    if (Count > 0)
                        try
                        {
                            objRet = base.Dequeue();
                        }
                        catch (InvalidOperationException)
                        {
                            objRet = null;
                        }

                if (objRet == null)
                {
                    // Int32.MaxValue means wait forever. Otherwise each wakeup restarts a full
                    // maxWait, so with 100 ms and a rival consumer taking the item, the total wait
                    // can exceed 100 ms. On timeout the method returns null.
                    if (maxWait == Int32.MaxValue)
                        m_waitForData.WaitOne();
                    else
                        if (!m_waitForData.WaitOne(maxWait, false))
                        break;
                }
            }
            return objRet;
        }

        public override object Dequeue()
        {
            return Dequeue(Int32.MaxValue);
        }

        public override void Clear()
        {
            lock (SyncRoot)
            {
                base.Clear();
            }
        }

        public void Close()
        {
            lock (SyncRoot)
            {
                if (m_waitForData != null)
                {
                    m_waitForData.Close();
                    m_waitForData = null;
                }
            }
        }

        public override int Count
        {
            get
            {
                int iRet;
                lock (SyncRoot)
                {
                    iRet = base.Count;
                }
                return iRet;
            }
        }
    }
    #endregion BlockingQueue
}
