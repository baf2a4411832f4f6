/*
 * A base class for media sinks. The explicit IMediaSink members check for disposal and pass each
 * call to an abstract Impl method or a virtual hook that a subclass supplies. A sink holds at most
 * one source, and registering or unregistering one happens under the shared lock. The base Dispose
 * only sets a flag. After that, CanHandle and ControlSink throw, while SendMedia drops packets
 * without an error.
 */
using System;
using System.Collections;
using Galvoza.Core.Logging;

namespace Galvoza.Core.Media
{
	public abstract class BaseMedSink : IMediaSink, IDisposable
	{
        /// <summary>
        /// Every lock here uses this object through SyncRoot. Monitor locks are reentrant, so
        /// CheckDisposed can take it again inside RegisterSource without deadlocking.
        /// </summary>
        private object m_lock = new object();

        protected object SyncRoot
        { get { return m_lock; } }

        protected void CheckDisposed()
        {
         lock (SyncRoot)
         {
             if (IsDisposed)
                 throw new ObjectDisposedException("BaseMedSink");
         }
        }

        private bool m_disposed;
        protected virtual void Dispose(bool disposing)
        {
            lock (SyncRoot)
            {
                m_disposed = true;
            }
        }

        protected IMediaSink AsIMediaSink
        {
            get
            {
                return this;
            }
        }

        public bool IsDisposed
        { get { return m_disposed; } }

        private string m_name;
        /// <summary>
        /// Subclasses fill this list with IStatHandler items. StatHandlers copies it into a typed
        /// array.
        /// </summary>
        protected ArrayList m_aStatHandlers = new ArrayList();

        public BaseMedSink( string name)
                {
                    if (name == null) 
                    {
                        throw new ArgumentNullException();
                    }
                    
                    m_name = name;
                }


        /// <summary>
        /// The name given at construction, the same as IMediaSink.SinkName.
        /// </summary>
        public string SinkName
        { get { return m_name;} }

        #region IMedSink contract
        string IMediaSink.SinkName
        { get { return m_name;} }

        bool IMediaSink.CanHandle( MediaDescription desc)
        {
            CheckDisposed();
            return ImplCanHandle(desc);    
        }

        protected abstract bool ImplCanHandle( MediaDescription desc);

        void IMediaSink.ControlSink( MediaSnkCtrl ctrl, object data)
        {
            CheckDisposed();
            ImplControlSink(ctrl,data);
        }

        protected abstract void ImplControlSink( MediaSnkCtrl ctrl, object data);

        void IMediaSink.SendMedia( MediaPacket mPacket)
        {
            // Unlike the other contract members, a disposed sink ignores packets here instead of
            // throwing.
            if (!IsDisposed)
                ImplSendMedia(mPacket);
        }

        protected abstract void ImplSendMedia( MediaPacket mPacket);

        void IMediaSink.RegisterSource( IMediaSource src)
        {
            lock (SyncRoot)
            {
                CheckDisposed();
                // Registering the same source twice passes this check and runs OnSourceRegister
                // again. Only a different source is rejected.
                if (m_source != null &&
                    m_source != src)
                    throw new InvalidOperationException("Sink has already been attached to a source");
		        m_source = src;
		        OnSourceRegister();
            }
                
        }
        void IMediaSink.UnregisterSource( IMediaSource src) 
        {
            // After disposal, unregistering logs a warning and returns, so a source can still
            // detach without an exception.
            lock (SyncRoot)
            if (IsDisposed)
        		LOG.WARN_EX("Cannot unregister in disposed sink");
            else
            {
                CheckDisposed();
                // With no source registered, passing null matches the null field, so
                // OnSourceUnregister still runs.
                if (src != m_source)
                    throw new ArgumentException("Not the registered source");
                m_source = null;
                OnSourceUnregister();
            }
        }

        protected virtual void OnSourceRegister()
        {}

        protected virtual void OnSourceUnregister()
        {}

        private IMediaSource m_source;
        IMediaSource IMediaSink.Source
        { 
            get 
            {
                lock (SyncRoot)
                {		
	                if (IsDisposed)
	                {
		                LOG.WARN("Cannot get source, sink has been disposed");
		                return null;
	                }
	                else
		                return m_source;
                }
            } 
        }
		#endregion

        virtual public IStatHandler[] StatHandlers
        { 
            get 
            { 
                // An empty list gives null rather than an empty array, so callers must check for
                // null.
                if (m_aStatHandlers != null && m_aStatHandlers.Count > 0)
                    return (IStatHandler[])m_aStatHandlers.ToArray(typeof(IStatHandler));
                
                return null;
            }
        }
        
        #region IDisposable Members
            /// <summary>
            /// The finalizer passes false, which tells Dispose it is running from finalization.
            /// </summary>
            ~BaseMedSink()
            { Dispose(false);}
		public void Dispose()
		{
            // Suppressing finalization first keeps the finalizer from calling Dispose(false) after
            // an explicit dispose.
            GC.SuppressFinalize(this);
            Dispose(true);
		}

        #endregion

    }
}
