using System;
using Galvoza.Core.Utilities;
using Galvoza.Core.Logging;
using System.Threading;
using System.IO;


namespace Galvoza.Core.DataConn
{
    /// <summary>
    /// Received data is queued by the subclass and delivered to one handler on a dedicated
    /// background thread; a queue entry with a negative count marks the end of the stream.
    /// </summary>
    public abstract class BaseConn : BaseDisposable
    {
        /// <summary>
        /// Byte cap on queued data while no handler is set.
        /// </summary>
        public const int DEFAULT_RX_BUFFER = 655360;
        public const int DEFAULT_TX_BUFFER = 655360;
        public const int DEFAULT_Q_SIZE = 50;
        public const int RX_THREAD_WAITTIME = 2000;
        public const int FLUSH_THREAD_WAITTIME = 5000;

        private Delegate m_handler;
        private Thread m_rxThread;

        private BoundedBlockingQueue m_rxQueue;
        private string m_connName;
        private bool m_connLostFired = false;

        private int m_bufferedData = 0;

        private bool m_rxCompleted = false;
        private bool m_rxQueueEndSignaled = false;

        private object m_rxQueueEndLock = new object();
        
        private event EventHandler m_rxEndEvent;
        private event EventHandler m_connLostEvent;

        protected bool m_fFlush = true;

        protected BaseConn(string connName, bool fFlush, int qSize)
            : this(connName, qSize)
        {
            m_fFlush = fFlush;
        }//eof cst

        protected BaseConn(string connName, int qSize)
        {
            m_rxQueue = new BoundedBlockingQueue(qSize);
            m_connName = connName;
        }//eof cst

        protected BaseConn(string connName)
        {
            m_rxQueue = new BoundedBlockingQueue(DEFAULT_Q_SIZE);
            m_connName = connName;
        }//eof cst

        ~BaseConn()
        {
            Dispose(false);
        }//eof m

        /// <summary>
        /// An immutable queue item; Count of -1 with a null buffer is the end marker.
        /// </summary>
        private sealed class RxQEntry
        {
            public readonly byte[] Buffer;
            public readonly int Count;
            public readonly DateTime UtcTimestamp;
            public readonly object RemoteObject;

            public RxQEntry(byte[] buffer, int count, DateTime utcTimestamp, object remoteObject)
            {
                Buffer = buffer;
                Count = count;
                UtcTimestamp = utcTimestamp;
                RemoteObject = remoteObject;
            }//eof cst
        }//eof class

        /// <summary>
        /// Waits up to one second, so the worker thread can loop without blocking forever; the
        /// buffered byte total falls only for real data entries.
        /// </summary>
        private RxQEntry DequeueData()
        {
            RxQEntry entry = m_rxQueue.Dequeue(1000) as RxQEntry;
            if (entry != null && entry.Count > 0)
            {
                m_bufferedData -= entry.Count;
            }//eof m
            return entry;
        }//eof m

        /// <summary>
        /// Runs on the receive thread until the end marker arrives or the thread is aborted;
        /// exceptions from ProcessData are logged and do not stop the loop.
        /// </summary>
        private void QueueDataProc()
        {
            m_rxCompleted = false;

            try
            {
                Boolean endOfProc = false;
                while (!endOfProc)
                {
                    RxQEntry entry = DequeueData();
                    if (entry != null)
                    {
                        if (entry.Count < 0)
                        {
                            break;
                        }//eof m

                        try
                        {
                            ProcessData(entry.Buffer, entry.Count, entry.UtcTimestamp, entry.RemoteObject);

                        }//eof 
                        catch (ThreadAbortException)
                        {
                            // the thread is being aborted, exit the loop
                            break;
                        }//eof m
                        catch (Exception x)
                        {
                            LOG.WARN("Exception in ProcessData", x);
                        }//eof m
                    }//eof entry

                }//eof m
            }//eof 
            catch (ThreadAbortException)
            {
                // the thread is being aborted, continue on
            }//eof m
            catch (Exception x)
            {
                LOG.WARN("Caught exception while processing data queue", x);
            }//eof m
            finally
            {
                // The queue is cleared but kept for a later StartReceive; AddQueueEndMarker returns
                // early until then, as the end has already been signalled.
                m_rxCompleted = true;

                // clear out the data queue
                if (m_rxQueue != null)
                {
                    m_rxQueue.Clear();
                }//eof m

                // spawn thread to fire receive complete event
                ThreadPool.QueueUserWorkItem(FireRxCompleteEvent);
            }//eof m

        }//eof haveData

        private void FireRxCompleteEvent(object state)
        {
            if (m_rxEndEvent != null)
            {
                m_rxEndEvent(this, new EventArgs());
            }//eof m
        }//eof m

        /// <summary>
        /// Adds at most one end marker; with flush set, queued data is dropped first, so the worker
        /// stops without delivering it.
        /// </summary>
        protected void AddQueueEndMarker(bool flush)
        {
            lock (m_rxQueueEndLock)
            {
                if (m_rxQueueEndSignaled || m_rxQueue == null)
                {
                    return;
                }//eof m

                try
                {
                    // flush out the data queue
                    if (flush)
                    {
                        m_rxQueue.Clear();
                    }//eof m

                    m_rxQueue.Enqueue(new RxQEntry(null, -1, DateTime.UtcNow, null));
                }//eof 
                catch (Exception x)
                {
                    LOG.WARN_EX("Failed to flush queue or add and of data marker: {0}", x.Message);
                }//eof m

                m_rxQueueEndSignaled = true;
            }//eof lock
        }//eof m

        protected void OnConnectionLost()
        {
            // Handlers fire at most once and never while the connection is disposing; each
            // handler's exception is logged so the others still run.
            using (TimedLock.Lock(SyncRoot, FLUSH_THREAD_WAITTIME))
            {
                if (IsDisposed || IsDisposing)
                {
                    // connection in closing
                    return;
                }//eof m

                if (m_connLostFired)
                {
                    // it's already been fired
                    return;
                }//eof m

                if (m_connLostEvent != null)
                {
                    Delegate[] handlers = m_connLostEvent.GetInvocationList();
                    for (int i = 0; i < handlers.Length; i++)
                    {
                        try
                        {
                            (handlers[i] as EventHandler)(this, new EventArgs());
                        }//eof try
                        catch (Exception x)
                        {
                            LOG.ERROR("Exception when firing connection lost event", x);
                        }//eof m
                    }//eof m
                }//eof m

                m_connLostFired = true;
            }//eof m


            // Runs outside the timed lock, after the handlers have been called.
            BaseDispose();
        }//eof m

        protected virtual void SubStartReceive()
        {
            // do nothing
        }//eof m

        protected virtual void ProcessData(byte[] buffer, int count, DateTime utcTimestamp, object remoteObject)
        {
            SendToHandler(buffer, count, utcTimestamp, remoteObject);
        }//eof m

        protected void SendToHandler(byte[] buffer, DateTime utcTimestamp, object remoteObject)
        {
            SendToHandler(buffer, buffer.Length, utcTimestamp, remoteObject);
        }//eof m

        protected void SendToHandler(byte[] buffer, int count, DateTime utcTimestamp, object remoteObject)
        {
            try
            {
                if (m_handler is RxDataHandler2)
                {
                    (m_handler as RxDataHandler2)(buffer, count, utcTimestamp, remoteObject);
                }//eof m
                else if (m_handler is RxDataHandler)
                {
                    (m_handler as RxDataHandler)(buffer, count, utcTimestamp);
                }//eof m 
                else
                {
                    LOG.WARN_EX("No handler, dropping {0} bytes", count);
                }//eof m
            }//eof m
            catch (ThreadAbortException)
            {
                // the thread is being aborted, continue on
            }//eof m
            catch (Exception x)
            {
                LOG.WARN("Data handler threw exception", x);
            }//eof m
        }//eof m

        protected void FlushPendingData()
        {
            if (m_rxThread != null)
            {
                m_rxThread.Join(FLUSH_THREAD_WAITTIME);
                m_rxThread = null;
            }//eof m
        }//eof m

        /// <summary>
        /// With no handler, the oldest entries are dropped until the new data fits under
        /// RxBufferLength. With a handler set, nothing is dropped here and the bounded queue
        /// governs.
        /// </summary>
        protected void QueueData(byte[] buffer, int count, object remoteObject)
        {
            // cleanup queue if buffer to large
            if (m_handler == null)
            {
                while (m_bufferedData > 0 && m_bufferedData + count > RxBufferLength)
                {
                    // no data handler, so make sure queue doesn't overrun
                    LOG.WARN_EX("Buffer is full, no handler, dropping data");
                    DequeueData();
                }//eof m
            }//eof m

            // Counted before enqueueing so DequeueData's subtraction matches.
            m_bufferedData += count;

            // queue data
            m_rxQueue.Enqueue(new RxQEntry(buffer, count, DateTime.UtcNow, remoteObject));
        }//eof m

        protected override void Dispose(bool disposing)
        {
            LOG.INFO_SDK(string.Format("Connection {0} dispose: disposing={1}", m_connName, disposing));

            // On explicit dispose the end marker honours m_fFlush and the thread is not waited
            // for. From the finaliser, queued data is dropped and the thread gets two seconds
            // before it is aborted.
            if (disposing)
            {
                AddQueueEndMarker(m_fFlush);
            }//eof m
            else
            {
                if (m_rxThread != null)
                {
                    try
                    {
                        AddQueueEndMarker(true);

                        if (!m_rxThread.Join(RX_THREAD_WAITTIME))
                        {
                            m_rxThread.Abort();
                        }//eof m
                        m_rxThread = null;
                    }//eof m
                    catch (Exception x)
                    {
                        LOG.ERROR("Failed to abort thread", x);
                    }//eof m
                }//eof m
            }//eof m
        }//eof m

        public void Close()
        {
            // make sure any pending sends are flushed
            BaseDispose();

            lock (SyncRoot)
            {
                AddQueueEndMarker(true);

                // Skips the join when Close runs on the receive thread itself, because that thread
                // would then wait for itself to finish.
                if (m_rxThread != null && Thread.CurrentThread != m_rxThread)
                {
                    if (m_rxThread != null && !m_rxThread.Join(RX_THREAD_WAITTIME))
                    {
                        m_rxThread.Abort();
                    }//eof m
                    m_rxThread = null;
                }//eof m
            }//eof lock
        }//eof m

        public bool IsClosed
        {
            get { return IsDisposed; }
        }//eof m

        public string ConnectionName
        {
            get { return m_connName; }
        }//eof m

        public event EventHandler ReceiveComplete
        {
            add { m_rxEndEvent += value; }
            remove { m_rxEndEvent -= value; }
        }//eof m

        public event EventHandler ConnectionLost
        {
            add
            {
                lock (SyncRoot)
                {
                    m_connLostEvent += value;
                }//eof lock
            }//eof m
            remove
            {
                lock (SyncRoot)
                {
                    m_connLostEvent -= value;
                }//eof lock
            }//eof m
        }//eof m

        public bool IsReceiving
        {
            get
            {
                using (TimedLock.Lock(SyncRoot))
                {
                    // Receiving means a handler and thread exist and the loop has not finished;
                    // once it finishes, StartReceive may be called again.
                    return m_handler != null && m_rxThread != null && !m_rxCompleted;
                }//eof lock
            }//eof m
        }//eof m

        public Stream GetReceiveStream()
        {
            return new RxStream(this);
        }//eof m

        public void StartReceive(RxDataHandler handler)
        {
            PrivStartReceive(handler);
        }//eof m

        public void StartReceive(RxDataHandler2 handler)
        {
            PrivStartReceive(handler);
        }//eof m

        private void PrivStartReceive(Delegate handler)
        {
            if (handler == null)
            {
                throw(new ArgumentNullException());
            }//eof m

            if (!(handler is RxDataHandler || handler is RxDataHandler2))
            {
                throw new ArgumentException("Invalid handler delgate specified");
            }//eof m

            // The check and the thread start happen under one lock, so two callers cannot both
            // start receiving.
            using (TimedLock rxLock = TimedLock.Lock(SyncRoot))
            {
                CheckDisposed();
                if (IsReceiving)
                {
                    LOG.ERROR_EX("Connection '{0}' Receive already been started", m_connName);
                    throw new InvalidOperationException("Receive has already been started");
                }//eof m

                m_handler = handler;

                // A receive started again after the loop ended needs its own end marker.
                lock (m_rxQueueEndLock)
                {
                    m_rxQueueEndSignaled = false;
                }//eof lock

                m_rxThread = new Thread(QueueDataProc);
                m_rxThread.Name = m_connName;
                m_rxThread.Priority = ThreadPriority.AboveNormal;

                m_rxThread.Start();

                // The subclass hook runs once the worker thread has started, with the handler already
                // set: a peer that closes at once makes FlushPendingData join this thread.
                SubStartReceive();
            }//eof lock
        }//eof m

        public virtual int TxBufferLength
        {
            get { return BaseConn.DEFAULT_TX_BUFFER; }
            set { throw(new NotSupportedException()); }
        }//eof m

        public virtual int RxBufferLength
        {
            get { return BaseConn.DEFAULT_RX_BUFFER; }
        }//eof m

        /// <summary>
        /// Get whether the conn instance supports send operations
        /// </summary>
        /// <returns> True if the conn supports sending, false if only receiving is supported.
        /// </returns>
        public virtual bool CanSend
        {
            get { return false; }
        }//eof m

        public virtual void Send(byte[] buffer, int offset, int count)
        {
            throw(new NotSupportedException());
        }//eof m

        public void Send(byte[] buffer)
        {
            Send(buffer, 0, buffer.Length);
        }//eof m

        public override string ToString()
        {
            return string.Format("{0}[{1}]", base.ToString(), m_connName);
        }//eof m

    }//eof class

}//eof ns
