using System;
using System.Collections.Generic;
using System.Threading;
using Galvoza.Core.Utilities;
using Galvoza.Core.Logging;

namespace Galvoza.Core.Media
{
    /// <summary>
    /// Implementation of IMediaSink used as a buffer for passing audio and video packets between media source and sink.
    /// </summary>
	public sealed class MediaSinkBuffer : IMediaSink, IDisposable
    {
        #region Variables
        /// <summary>
        /// Default value for MaxQueueLength
        /// </summary>
        public const int DEF_MAX_QUEUE_LEN = 256;
        /// <summary>
        /// BoundedBlockingQueue for passing media packets between source and sink
        /// </summary>
        private BoundedBlockingQueue m_queue;
        /// <summary>
        /// Max number of packets to buffer
        /// </summary>
        private int m_maxQueueLen;
        /// <summary>
        /// Thread that dequeues media packets and passes the to the sink
        /// </summary>
        private Thread m_thread;
        /// <summary>
        /// Disposal flag
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Encapsulated IMediaSink object
        /// </summary>
        private IMediaSink m_sink;

        /// <summary>
        /// Manual reset, so the worker stays free to dequeue until ClearMediaData resets it. It
        /// starts signalled, meaning the buffer begins unpaused.
        /// </summary>
        private ManualResetEvent m_evUnPaused = new ManualResetEvent(true);
        /// <summary>
        /// Auto reset, so it is consumed by the single WaitAny that ends the worker loop.
        /// </summary>
        private AutoResetEvent m_evStop = new AutoResetEvent(false);
        /// <summary>
        /// When false, a full queue drops buffered media instead of making producers wait on the
        /// bounded queue.
        /// </summary>
        private bool m_fBlocking = true;
        #endregion
        #region construction
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sink">Media sink to encapsulate</param>
        public MediaSinkBuffer(IMediaSink sink) : this(DEF_MAX_QUEUE_LEN, sink)
        {
            // Replaces the queue already built by the chained constructor with one of the same
            // capacity. Any entries enqueued in between would be lost.
            m_queue = new BoundedBlockingQueue(DEF_MAX_QUEUE_LEN);
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="maxQueue">Max queue length for the packet queue</param>
        /// <param name="sink">Sink to encapsulate</param>
        public MediaSinkBuffer(int maxQueue, IMediaSink sink) : this(maxQueue, "snkBuf:" + sink.GetHashCode(), sink)
        {
            m_queue = new BoundedBlockingQueue(maxQueue);
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="maxQueue">Max queue length for packets</param>
        /// <param name="name">Name of the message sending thread (for debugging only)</param>
        /// <param name="sink">Sink to encapsulate</param>
        public MediaSinkBuffer(int maxQueue, string name, IMediaSink sink)
        {
            // The thread starts at the end of this constructor, so every field it reads must be
            // assigned before Start.
            m_maxQueueLen = maxQueue;
            m_sink = sink;
            m_queue = new BoundedBlockingQueue(maxQueue);
            m_thread = new Thread(new ThreadStart(MessageSendProc));
            m_thread.Name = name;
            m_thread.IsBackground = true;
            m_thread.Priority = ThreadPriority.AboveNormal;
            m_thread.Start();
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="maxQueue">Default value for max number of packets to buffer</param>
        /// <param name="sink">Media sink to encapsulate</param>
        /// <param name="fBlocking">Block incomming requests if the buffer is full, if set to false any packets already buffered will be disscarded.</param>
        public MediaSinkBuffer(int maxQueue, IMediaSink sink, bool fBlocking) : this(maxQueue, "snkBuf:" + sink.GetHashCode(), sink)
        {
            m_fBlocking = fBlocking;
            m_queue = new BoundedBlockingQueue(maxQueue);
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="maxQueue">Max number of packets to buffer</param>
        /// <param name="name">Name of the media buffer (for debugging only)</param>
        /// <param name="sink">Media sink to encapsulate</param>
        /// <param name="fBlocking">Block incomming requests if the buffer is full, if set to false any packets already buffered will be disscarded.</param>
        public MediaSinkBuffer(int maxQueue, string name, IMediaSink sink, bool fBlocking)
        {
            m_maxQueueLen = maxQueue;
            m_sink = sink;
            m_fBlocking = fBlocking;
            m_queue = new BoundedBlockingQueue(maxQueue);
            m_thread = new Thread(new ThreadStart(MessageSendProc));
            m_thread.Name = name;
            m_thread.IsBackground = true;
            m_thread.Priority = ThreadPriority.AboveNormal;
            m_thread.Start();
        }
        #endregion

        #region thread proc
        /// <summary>
        /// Thread proc to remove packets from the packet queue and pass to to the media sink.
        /// </summary>
        private void MessageSendProc()
        {
            // The worker waits on two handles: the stop event (index 0) and the unpause event
            // (index 1). WaitAny returns the lowest signalled index, so a pending stop always wins
            // over an unpaused queue.
            WaitHandle[] data = null;
            bool fRunning = true;
            object ele = null;

            data = new WaitHandle[2];
            data[0] = m_evStop;
            data[1] = m_evUnPaused;

            try
            {
                while (fRunning)
                {
                    // Blocks only while paused and not stopped. While unpaused this returns
                    // immediately, so the loop's pacing comes from the one-second dequeue timeout
                    // below.
                    int n = WaitHandle.WaitAny(data);
                    switch (n)
                    {
                        case 0:
                            fRunning = false;
                            break;
                        default:
                            try
                            {
                                // Reuses the previous element if the dequeue times out or throws,
                                // because ele is not reset each pass. A timed-out pass may
                                // therefore resend the last entry.
                                ele = m_queue.Dequeue(1000);
                            }
                            catch (Exception xe)
                            {
                            }
                            if (ele is QueueEntry)
                            {
                                QueueEntry entry = ele as QueueEntry;
                                if (entry.IsSendMedia)
                                {
                                    try
                                    {
                                        m_sink.SendMedia(entry.MediaPacket);
                                    }
                                    catch (ObjectDisposedException)
                                    {
                                        // The sink has gone away, so the buffer disposes itself.
                                        // This is handed to the thread pool because Dispose joins
                                        // this thread, and joining from inside it would wait on
                                        // itself until the two-second timeout.
                                        ThreadPool.QueueUserWorkItem(OnDispose);
                                        return;
                                    }
                                    catch (Exception ex)
                                    {
                                        LOG.WARN("Failed to send data to sink", ex);
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        m_sink.ControlSink(entry.Control, entry.ControlData);
                                    }
                                    catch (Exception cex) {
                                        LOG.WARN("Failed to control sink", cex);
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.WARN("Exception caugth in thread proc", ex);
            }
        }
        /// <summary>
        /// Called if the buffer is being disposed (the is some problem sending data to the sink). We do it using asynchronously (hence the threadpool)
        /// because we are already in the thread we want to stop (hence it cannot abort itself and join itself due to a deadlock)
        /// </summary>
        private void OnDispose(object state)
        {
            Dispose();
        }
        /// <summary>
        /// Check if the object has been disposed and if so, throw and exception (called at the start of every function)
        /// </summary>
        private void CheckDisposed()
        {
            // Locks the same object as Dispose, so this check waits while a disposal is in
            // progress.
            lock (SyncRoot)
            {
                if (m_disposed)
                {
                    throw new ObjectDisposedException("MediaSinkBuffer");
                }
            }
        }
        #endregion
        #region IMediaSink implementation

        /// <summary>
        /// A tagged entry that holds either a media packet or a control command with its data.
        /// Reading the property of the other kind throws InvalidOperationException.
        /// </summary>
        private class QueueEntry
        {
            private bool m_isSendMedia;
            private MediaSnkCtrl m_ctrl;
            private object m_data;
            public QueueEntry(MediaSnkCtrl ctrl, object data)
            {
                m_ctrl = ctrl;
                m_data = data;
                m_isSendMedia = false;
            }
            public QueueEntry(MediaPacket pkt)
            {
                m_data = pkt;
                m_isSendMedia = true;
            }
            public MediaPacket MediaPacket
            {
                get
                {
                    if (!m_isSendMedia)
                        throw new InvalidOperationException("Not a SendMediaPacket entry");
                    return m_data as MediaPacket;
                }
            }
            public MediaSnkCtrl Control
            {
                get
                {
                    if (m_isSendMedia)
                        throw new InvalidOperationException("Not a ControlSink entry");
                    return m_ctrl;
                }
            }
            public object ControlData
            {
                get
                {
                    if (m_isSendMedia)
                        throw new InvalidOperationException("Not a ControlSink entry");
                    return m_data;
                }
            }
            public bool IsSendMedia
            {
                get
                {
                    return m_isSendMedia;
                }
            }
            public bool IsControlSink
            {
                get
                {
                    return !m_isSendMedia;
                }
            }
        }

        /// <summary>
        /// The Media sink object being encapsulated
        /// </summary>
        public IMediaSink Sink
        {
            get { CheckDisposed(); return m_sink; }
        }
        /// <summary>
        /// Lock on the buffer object (just so that we have one consistent property to lock on)
        /// </summary>
        public object SyncRoot
        {
			// The lock is the instance itself, so external code locking the buffer also blocks
			// every locked member.
			get{return this;}
        }
		/// <summary>
		/// Indicates whether the MediaSinkBuffer has been disposed
		/// </summary>
		public bool IsDisposed
		{
			get
			{
				bool ret;
                lock (SyncRoot)
                {
                    ret = m_disposed;
                }
				return ret;
			}
		}
        /// <summary>
        /// Clears the media buffer (compatibility)
        /// </summary>
		public void FlushBuffer()
		{
            lock (SyncRoot)
            {
                if (m_disposed)
                    return;

                ClearMediaData();
            }
        }

        /// <summary>
        /// Pauses the worker while the queue is rebuilt, then keeps only the control entries, in
        /// their original order, and drops all media. Callers hold SyncRoot.
        /// </summary>
        private void ClearMediaData()
        {
            BlockingQueue tmp = new BlockingQueue();
            // Only stops the worker from starting a new dequeue. A dequeue already waiting can
            // still take an entry during the rebuild.
            m_evUnPaused.Reset();
            while (m_queue.Count > 0)
            {
                object o = m_queue.Dequeue(0);
                if (o is QueueEntry)
                {
                    QueueEntry entry = o as QueueEntry;
                    if (entry.IsControlSink)
                    {
                        tmp.Enqueue(entry);
                    }
                }
            }
            // Redundant after the drain loop, but it guarantees the queue is empty before the
            // saved control entries are put back.
            m_queue.Clear();
            while (tmp.Count > 0)
            {
                object o = tmp.Dequeue();
                if (o is QueueEntry)
                    m_queue.Enqueue(o);
            }
            tmp.Clear();
            tmp.Close();
            // Resumes the worker even though nothing is restored if an exception occurs above. An
            // exception here would leave the buffer paused.
            m_evUnPaused.Set();
        }
        /// <summary>
        /// Default method for filtering out unwanted media from source to sink.
        /// </summary>
        /// <param name="desc">Description of the media type in question</param>
        /// <returns>true if the sink can handle the media, false otherwise</returns>
        public bool CanHandle(MediaDescription desc)
        {
            CheckDisposed();
            return m_sink.CanHandle(desc);
        }
        /// <summary>
        /// Name of the media sink (for debugging)
        /// </summary>
        public string SinkName
        {
            get
            {
                CheckDisposed(); 
                return m_sink.SinkName;
            }
        }
        /// <summary>
        /// Called to control the sink in some way (blocks until the request schedules)
        /// </summary>
        /// <param name="ctrl">Control enum</param>
        /// <param name="data">Extra data (depends on the control enum being called)</param>
        public void ControlSink(MediaSnkCtrl ctrl,object data)
        {
            lock (SyncRoot)
            {
                CheckDisposed();

                // Non-blocking overflow: the count has reached the limit, for example 256 of 256.
                // Media is flushed and a RESYNC is queued ahead of this control entry.
                if (!m_fBlocking && (m_queue.Count >= m_maxQueueLen))
                {
                    LOG.ERROR_SDK("Queue is full, clearing media data");
                    ClearMediaData();
                    try
                    {
                        this.ControlSink(MediaSnkCtrl.RESYNC, null);
                    }
                    catch (Exception ex)
                    {
                        LOG.ERROR("Failed to control sink", ex);
                    }
                }
                m_queue.Enqueue(new QueueEntry(ctrl, data));
            }
        }
        /// <summary>
        /// Method returning an array of IStatHandler objects from the encapsulated media sink
        /// </summary>
        public IStatHandler[] StatHandlers
        {
            // Unlike the other members this neither locks nor checks disposal, so it still
            // forwards after Dispose.
            get { return m_sink.StatHandlers; }
        }
        /// <summary>
        /// Called to register a new media source
        /// </summary>
        /// <param name="src">Media source object</param>
        public void RegisterSource(IMediaSource src)
        {
            lock (SyncRoot)
            {
                CheckDisposed();
                m_sink.RegisterSource(src);
            }
        }
        /// <summary>
        /// Media source object currently registered with the media sink
        /// </summary>
        public IMediaSource Source
        {
            get
            {
                IMediaSource src;
                lock (SyncRoot)
                {
                    CheckDisposed();
                    src = m_sink.Source;
                }
                return src;
            }
        }
        /// <summary>
        /// Called to unregister the media source from the media sink
        /// </summary>
        /// <param name="src">Media source object</param>
        public void UnregisterSource(IMediaSource src)
        {
            lock (SyncRoot)
            {
                CheckDisposed();
                m_sink.UnregisterSource(src);
                // Drops all pending entries, control commands included, once the source is gone.
                m_queue.Clear();
            }
        }
        /// <summary>
        /// Called to pass a media packet to the media sink
        /// </summary>
        /// <param name="mPacket">Media packet to buffer</param>
        public void SendMedia(MediaPacket mPacket)
        {
            lock (SyncRoot)
            {
                CheckDisposed();

                // Same overflow rule as ControlSink. The incoming packet is still enqueued after
                // the flush, so the newest media survives.
                if (!m_fBlocking && (m_queue.Count >= m_maxQueueLen))
                {
                    LOG.ERROR_SDK("Queue is full, clearing media data");
                    ClearMediaData();
                    try
                    {
                        this.ControlSink(MediaSnkCtrl.RESYNC, null);
                    }
                    catch (Exception ex)
                    {
                        LOG.ERROR("Failed to control sink", ex);
                    }
                }
                m_queue.Enqueue(new QueueEntry(mPacket));
            }
        }
        #endregion
        #region IDispose implementation
        /// <summary>
        /// Disposal implementation, calls and orderly shutdown of the send thread.
        /// </summary>
        public void Dispose()
        {
            lock (SyncRoot)
            {
                if (m_disposed)
                {
                    return;
                }

                // exit the message thread
                m_evStop.Set();
                // Holding SyncRoot while joining is acceptable only because the worker never takes
                // this lock. Two seconds is allowed before the thread is aborted.
                if (!m_thread.Join(2000))
                {
                    LOG.WARN_EX("Aborting sink buffer thread {0}", m_thread.Name);
                    m_thread.Abort();
                    m_thread.Join();
                }

                if (m_queue != null)
                {
                    m_queue.Clear();
                    m_queue = null;
                }

                // The handles are closed only after the worker has exited, since it waits on both
                // of them.
                m_evStop.Close();
                m_evUnPaused.Close();
                // The flag is set last, so a second Dispose arriving during shutdown blocks on the
                // lock and then returns.
                m_disposed = true;
            }
        }
        #endregion
    }
}
