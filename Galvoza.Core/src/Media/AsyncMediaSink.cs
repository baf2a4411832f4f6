/*
 * Wraps an IMediaSink so that SendMedia and ControlSink hand their work to an asynchronous
 * delegate call instead of running it on the caller's thread. Each new call, under the lock on
 * this object, first waits for the previous asynchronous send to end and then starts the next one.
 * At most one send therefore runs at a time, and sends reach the inner sink in call order. Errors
 * from the inner sink are swallowed, and registration calls lock on the inner sink and pass
 * straight through.
 */
using System;
using Galvoza.Core.Logging;
using Galvoza.Core.Utilities;

namespace Galvoza.Core.Media
{
	public sealed class AsyncMediaSink : IMediaSink
	{
        private bool m_disposed = false;
        private IMediaSink m_sink;
        private StartSend m_sendFunc;
        /// <summary>
        /// Handle of the most recent BeginInvoke, ended before the next send starts or on Dispose;
        /// null until the first send.
        /// </summary>
        private IAsyncResult m_asyncLast;

        public AsyncMediaSink(IMediaSink sink)
        {
            m_sink = sink;
            m_sendFunc = new StartSend(PerfromMediaSend);
        }

        // Properties
        public IMediaSink Sink
        {
            get
            {
                CheckDisposed();
                return m_sink;
            }
        }
        public object SyncRoot
        {
            get
            {
                // The wrapper itself is the lock object, so outside code that locks this instance
                // also serializes with sends and disposal.
                return this;
            }
        }

        public bool IsDisposed
        {
            get
            {
                bool fDisposed = false;
                lock (SyncRoot)
                {
                    fDisposed = m_disposed;
                }

                return fDisposed;
            }
        }

		// Helpers
        private void CheckDisposed()
        {
            lock (SyncRoot)
            {
                if (m_disposed)
                    throw new ObjectDisposedException("MediaSinkBuffer");
            }
        }

        /// <summary>
        /// Runs on the asynchronous worker; a MediaEntry carries either a packet or a control code
        /// with its data, and IsSendMedia picks which inner call to make.
        /// </summary>
        private void PerfromMediaSend(MediaEntry mEntry)
        {
            try
            {
                if (mEntry.IsSendMedia)
                    m_sink.SendMedia(mEntry.MediaPacket);
                else
                    m_sink.ControlSink(mEntry.Control, mEntry.ControlData);                    
            }
            catch (Exception)
            {
            }            
        }

        private void StartAsyncSend(MediaEntry mEntry)
        {
            try
            {
                m_asyncLast = m_sendFunc.BeginInvoke(mEntry, null, null);
            }
            catch (Exception)
            {
            }
        }

        private void CompleteAsyncSend()
        {
            try
            {
                // EndInvoke blocks until the previous send has finished, so the caller holding the
                // lock waits here before queuing the next entry.
                if (m_asyncLast != null)
                    m_sendFunc.EndInvoke(m_asyncLast);
            }
            catch (Exception)
            {                
            }
        }

        // IMediaSink methods
        public bool CanHandle(MediaDescription desc)
        {
            CheckDisposed();
            return m_sink.CanHandle(desc);
        }

        public string SinkName
        {
            get
            {
                CheckDisposed();
                return m_sink.SinkName;
            }
        }

        public void ControlSink(MediaSnkCtrl ctrl, Object data)
        {
            lock (SyncRoot)
            {
                CompleteAsyncSend();
                MediaEntry mEntry = new MediaEntry(ctrl, data);
                StartAsyncSend(mEntry);
            }
        }

        public void RegisterSource(IMediaSource src)
        {
            lock (m_sink)
            {
                CheckDisposed();                
                m_sink.RegisterSource(src);
            }
        }

        public IStatHandler[] StatHandlers
        {
            get
            {                
                return m_sink.StatHandlers;                
            }
        }

        public IMediaSource Source
        {
            get
            {
                IMediaSource src = null;

                lock (m_sink)
                {
                    CheckDisposed();
                    src = m_sink.Source;
                }

                return src;
            }
        }

        public void UnregisterSource(IMediaSource src)
        {
            lock (m_sink)
            {
                CheckDisposed();                
                m_sink.UnregisterSource(src);
            }
        }

        public void SendMedia(MediaPacket mPacket)
        {
            lock (SyncRoot)
            {
                CompleteAsyncSend();
                MediaEntry mEntry = new MediaEntry(mPacket);
                StartAsyncSend(mEntry);
            }
        }           

        /// <summary>
        /// Waits for the outstanding send to finish before marking the wrapper disposed, and a
        /// second call returns at once. The inner sink itself is not disposed here.
        /// </summary>
        public void Dispose()
		{
            lock (SyncRoot)
            {
                if (m_disposed)
                    return;

                CompleteAsyncSend();
                m_asyncLast = null;
                m_disposed = true;
            }
		}
	}
}
