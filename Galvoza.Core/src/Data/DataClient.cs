/*
 * Wraps an InternalClient and forwards its capability flags, playback controls, parameter and
 * generic-control queries, and connect/disconnect calls to it unchanged. Incoming data reaches
 * DataHandler through a DataSink, and DataHandler re-raises it as DataReceived with this wrapper
 * as sender. One lock object, SyncRoot, is handed to the client at construction, and the wrapper
 * takes it to change subscriptions, to dispatch data and to dispose. Through IComponent a
 * container can own the client; Dispose disconnects, releases the sink and then raises Disposed.
 */
using System;
using System.ComponentModel;
using Galvoza.Core.Logging;
using Galvoza.Core.SDK;

namespace Galvoza.Core.Data
{
	/// <summary>
	/// Wrapper around the GalvozaDataClientInterface
	/// </summary>
	public sealed class DataClient : IDataClient, IDisposable, IComponent
	{
		/// <summary>
		/// Created in the constructor and never replaced; every capability, playback and connection
		/// member forwards straight to it.
		/// </summary>
		private InternalClient m_client = null;
		/// <summary>
		/// Holds the callback object that delivers data into DataHandler; the field keeps it
		/// referenced for the client's lifetime, and it is set to null once disposed.
		/// </summary>
		private DataSink m_sink = null;
		/// <summary>
		/// Set by InternalDispose so that cleanup runs at most once; it is read and written only
		/// under SyncRoot.
		/// </summary>
		private bool m_fDisposed = false;

        /// <summary>
        /// Backing delegate for DataReceived; the explicit add/remove accessors guard it with
        /// SyncRoot instead of using the default field-like event accessors.
        /// </summary>
        private event DataEventHandler m_event;
        /// <summary>
        /// Initialised with the field, before any constructor body runs, so the lock already exists
        /// when it is handed to InternalClient.
        /// </summary>
        private object m_objSyncRoot = new object();


		public DataClient()
		{
			// InternalClient is given this wrapper's lock object, and the wrapper uses that same
			// object for events and disposal.
			m_client = new InternalClient(this.SyncRoot);

			// Sets up and stores our unmanaged callback
			m_sink = new DataSink(new DataEventHandler(DataHandler));

			// The sink must be built before it is attached here; from this point data can reach
			// DataHandler.
			m_client.SetSink(m_sink);
		}

		/// <summary>
		/// As DataClient(), added to the container, which then disposes it with its other
		/// components. A null container leaves the client unowned.
		/// </summary>
		public DataClient(IContainer container) : this()
		{
			if (container != null)
			{
				container.Add(this);
			}
		}

		//  -------------- IDataClient Interface ---------------

		#region Events

        public object SyncRoot
        {
            get { return m_objSyncRoot; }
        }

        /// <summary>
        /// Subscribing and unsubscribing take SyncRoot, so they wait while DataHandler is
        /// dispatching and cannot change the handler list mid-dispatch.
        /// </summary>
        public event DataEventHandler DataReceived
        {
            add
            {
                lock (SyncRoot)
                {
                    m_event += value;
                }
            }
            remove
            {
                lock (SyncRoot)
                {
                    m_event -= value;
                }
            }
        }

        /// <summary>
        /// Called through the sink for each incoming data item; the sink's sender is dropped and
        /// replaced with this wrapper, while the event args pass through unchanged.
        /// </summary>
        private void DataHandler(object sender, DataEventArgs e)
        {
            // Subscriber handlers run while SyncRoot is held, so a slow handler holds up
            // add/remove, Dispose and anything else that locks SyncRoot until it returns.
            lock (SyncRoot)
            {
                // With no subscribers the data is simply dropped.
                if (m_event != null)
                    m_event(this, e); // forward the data from the unmanaged world
            }
        }

		#endregion

		#region Public properties

        /// <summary>
        /// Capability flags and speed limits are read from the client on each access, not cached
        /// here.
        /// </summary>
        public bool CanStartAndStop
        {
            get { return m_client.CanStartAndStop; }
        }

        public bool CanPauseAndResume
        {
            get { return m_client.CanPauseAndResume; }
        }

        public bool CanAdjustPosition
        {
            get { return m_client.CanAdjustPosition; }
        }

        public bool CanAdjustSpeed
        {
            get { return m_client.CanAdjustSpeed; }
        }

        public bool CanRequestKeyFrame
        {
            get { return m_client.CanRequestKeyFrame; }
        }

        public double MinSpeed
        {
            get { return m_client.MinSpeed; }
        }

        public double MaxSpeed
        {
            get { return m_client.MaxSpeed; }
        }

        public bool IsStarted
        {
            get { return m_client.IsStarted; }
        }

        public bool IsPaused
        {
            get { return m_client.IsPaused; }
        }

        public double Position
        {
            set { m_client.Position = value; }
            get { return m_client.Position; }
        }

        public double Length
        {
            get { return m_client.Length; }
        }

        /// <summary>
        /// No range check is made in this wrapper; for example, a new Speed is not compared with
        /// MinSpeed or MaxSpeed before it is passed on.
        /// </summary>
        public double Speed
        {
            set { m_client.Speed = value; }
            get { return m_client.Speed; }
        }
		#endregion

		#region Public methods

        public void Start()
        {
            m_client.Start();
        }

        public void Stop()
        {
            m_client.Stop();
        }

        public void RequestKeyFrame()
        {
            m_client.RequestKeyFrame();
        }

        public void Pause()
        {
            m_client.Pause();
        }

        public void Resume()
        {
            m_client.Resume();
        }

        public object GetParameter(string strParamName)
        {
            return m_client.GetParameter(strParamName);
        }

        public bool IsParameterQuerySupported(string strParamName)
        {
            return m_client.IsParameterQuerySupported(strParamName);
        }

        public object GenericControl(string controlName, object controlData)
        {
            return m_client.GenericControl(controlName, controlData);
        }

        public bool IsGenericControlSupported(string controlName)
        {
            return m_client.IsGenericControlSupported(controlName);
        }
		#endregion


		#region Public methods (Connectable)

        /// <summary>
        /// The IAsyncResult returned here is the client's own, and it is passed back to the same
        /// client by EndConnect.
        /// </summary>
        public IAsyncResult BeginConnect(string target, NamedValue[] options, AsyncCallback callback, object asyncState)
        {
            return m_client.BeginConnect(target, options, callback, asyncState);
        }

        public void EndConnect(IAsyncResult result)
        {
            m_client.EndConnect(result);
        }

        public bool IsConnecting
        {
            get { return m_client.IsConnecting; }
        }

        // IConnectable
        public void Connect(string target)
        {
            // Passes a null options array, not an empty one, to the params overload.
            Connect(target, null);
        }

        public void Connect(string target, params NamedValue[] options)
        {
            m_client.Connect(target, options);
        }


        public bool IsConnected
        {
            get { return m_client.IsConnected; }
        }

        public string Target
        {
            get { return m_client.Target; }
        }

        public void Disconnect()
        {
            m_client.Disconnect();
        }
		#endregion

		#region Disposal methods

		/// <summary>
		/// fDisposing is true from Dispose and false from the finalizer; only the true path touches
		/// other objects, since during finalization the client and sink may already have been
		/// finalized.
		/// </summary>
		private void InternalDispose(bool fDisposing)
		{
		    lock (SyncRoot)
		    {
		        if (!m_fDisposed)
		        {
		            if (fDisposing)
		            {
		                try
		                {
		                    // Disconnect runs before the sink is released, so the connection is
		                    // closed before the data callback goes away; any exception from these
		                    // steps is swallowed by the empty catch.
		                    Disconnect(); // do an equivalent of stop

		                    if (m_sink != null)
		                    {
		                        m_sink.Dispose();
		                        m_sink = null;
		                    }
		                }
		                // in case it's an out-of-proc COM object that's
		                // disappeared, we don't care about the exception
		                catch
		                {
		                }
		            }

		            // Set on the finalizer path too, and after a swallowed exception, so a later
		            // call does nothing further in this method.
		            m_fDisposed = true;
		        }
		    }
		}

		/// <summary>
		/// Clean up any resources being used by this object.
		/// </summary>
		public void Dispose()
		{
			// Finalization is suppressed first, so the finalizer will not run
			// InternalDispose(false) after this explicit cleanup.
			System.GC.SuppressFinalize(this);

			InternalDispose(true);

			// Raised after cleanup and outside the lock, so handlers see a client that is already
			// disposed.
			if (m_disposedEvent != null)
				m_disposedEvent(this, EventArgs.Empty);
		}

		#endregion

		#region IComponent

		/// <summary>
		/// Site storage for IComponent; it is assigned from outside and not used anywhere else in
		/// this class.
		/// </summary>
		private ISite m_site;
		private event EventHandler m_disposedEvent;

		ISite IComponent.Site
		{
			get { return m_site; }
			set { m_site = value; }
		}

		/// <summary>
		/// Implemented explicitly, so Disposed is reachable only through an IComponent reference;
		/// unlike DataReceived, these accessors take no lock.
		/// </summary>
		event EventHandler IComponent.Disposed
		{
			add { m_disposedEvent += value; }
			remove { m_disposedEvent -= value; }
		}

		#endregion

		#region Destructor

		/// <summary>
		/// Runs only if Dispose was never called; it sets the disposed flag without disconnecting
		/// or releasing the sink.
		/// </summary>
		~DataClient()
		{
			InternalDispose(false);
		}

		#endregion
	}
}
