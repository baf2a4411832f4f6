#region Using Directives

using System;
using System.ComponentModel;
using System.Runtime.Remoting;

using Galvoza.Core.SDK;
using Galvoza.Core.Media;
using Galvoza.Core.Data;
using Galvoza.Core.Logging;

#endregion

namespace Galvoza.SDKs.NMClientSDK
{
    /// <summary>
    /// Exposes an IDataProvider that forwards connection calls to an InternalSender and routes
    /// outgoing bytes through a DataSource that the sender is pointed at.
    /// </summary>
    public sealed class DataProvider : BaseSDKComponent, IDataProvider
    {
        #region Members

        private DataSource m_source;
        private InternalSender m_sender;

        #endregion

        #region Lifetime

        /// <summary>
        /// Constructs a new instance of the <see cref="DataProvider"/> class.
        /// </summary>
        public DataProvider()
            : this(null)
        {
        }

        /// <summary>
        /// Constructs a new instance of the <see cref="DataProvider"/> class and attaches it to a container.
        /// </summary>
        /// <param name="container">The container to attach this object to.</param>
        public DataProvider(IContainer container)
            : base(container)
        {
            // create components
            m_sender = new InternalSender(SyncRoot);
            // The sender shares this component's SyncRoot, so sending, disposing and sender state
            // are all serialised on one lock.
            m_source = new DataSource();

            // point to source
            m_sender.SetSource(m_source);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Releases unmanaged objects when garbage collection frees them.
        /// </summary>
        /// <param name="disposing"><b>True</b> to dispose of managed components that don't depend on garbage collection.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposal runs under SyncRoot so that a SendData call holding the lock cannot see the
            // source disposed halfway through a send.
            lock (SyncRoot)
            {
                // Guards against a second Dispose call disposing the sender and source twice.
                if (!IsDisposed)
                {
                    // The sender and source are released only on an explicit Dispose, not from a
                    // finaliser, since they are managed objects.
                    if (disposing)
                    {
                        // release components
                        m_sender.Dispose();
                        // The sender is released before the source it was pointed at, so it no
                        // longer uses the source once the source is disposed.
                        m_source.Dispose();

                        // cleanup
                        m_sender = null;
                        // Clearing the fields means that any member that skips CheckDisposed after
                        // disposal fails on a null reference instead of using a released object.
                        m_source = null;
                    }
                }
            }

            // The base class is disposed outside the lock, after this class has released its own
            // components.
            base.Dispose(disposing);
        }

        #endregion

        #region IDataProvider Members

        /// <summary>
        /// Sends data to the target.
        /// </summary>
        /// <param name="data">The data to send.</param>
        public void SendData(byte[] data)
        {
            // send data
            SendData(data, 0, data.Length);
        }

        /// <summary>
        /// Sends data to the target.
        /// </summary>
        /// <param name="buffer">The buffer to send data from.</param>
        /// <param name="offset">The (zero-based) position in <paramref name="buffer"/> to start sending from.</param>
        /// <param name="count">The number of bytes in <paramref name="buffer"/> to send.</param>
        public void SendData(byte[] buffer, int offset, int count)
        {
            // This lock is the same one the sender holds, so data written here cannot interleave
            // with other sends.
            lock (SyncRoot)
            {
                // Throws once disposed, before the source field, which is null after disposal, is
                // touched.
                CheckDisposed();

                // check connection
                if (!IsConnected)
                {
                    // A send while disconnected is only logged as a warning; the data is still
                    // passed to the source.
                    LOG.WARN_SDK("DataProvider is not connected");
                }

                // pass data onto source
                m_source.SendData(buffer, offset, count);
            }
        }

        /// <summary>
        /// Disconnects from the specified target.
        /// </summary>
        /// <param name="target">The target to disconnect from.</param>
        public void Disconnect(string target)
        {
            // pass connection on
            m_sender.Disconnect(target);
        }

        /// <summary>
        /// Gets the connected targets.
        /// </summary>
        /// <remarks>
        /// <para>This property is thread safe.</para>
        /// </remarks>
        public string[] Targets
        {
            // Unlike SendData, this and the other forwarding members take no lock and do no
            // disposed check, so after Dispose they fail on the null sender.
            get
            {
                // get targets
                return m_sender.Targets;
            }
        }

        #endregion

        #region IMediaControl Members

        /// <summary>
        ///  Establishes a connection to the specified target.
        /// </summary>
        /// <param name="target">The target details.</param>
        public void Connect(string target)
        {
            // pass connection on
            m_sender.Connect(target);
        }

        /// <summary>
        ///  Establishes a connection to the specified target.
        /// </summary>
        /// <param name="target">The target details.</param>
        /// <param name="options">Custom options.</param>
        public void Connect(string target, params NamedValue[] options)
        {
            // pass connection on
            m_sender.Connect(target, options);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is connected.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                // get connected state
                return m_sender.IsConnected;
            }
        }

        /// <summary>
        /// Gets the connected target.
        /// </summary>
        /// <remarks>
        /// <para>This property is thread safe.</para>
        /// </remarks>
        public string Target
        {
            get
            {
                // get target
                return m_sender.Target;
            }
        }

        /// <summary>
        /// Disconnects from the current target.
        /// </summary>
        public void Disconnect()
        {
            // pass disconnect on
            m_sender.Disconnect();
        }

        /// <summary>
        ///  Begines an asynchronous connection to the specified target
        /// </summary>
        /// <param name="target">The target details.</param>
        /// <param name="options">Custom options for connection.</param>
        /// <param name="callback">Async callback to invoke.</param>
        /// <param name="asyncState">User defined object to pass to callback.</param>
        /// <returns>
        /// An <see cref="IAsyncResult"/> object that represents the asynchronous operation.
        /// </returns>
        public IAsyncResult BeginConnect(string target, NamedValue[] options, AsyncCallback callback, object asyncState)
        {
            // pass begin connect on
            return m_sender.BeginConnect(target, options, callback, asyncState);
        }

        /// <summary>
        /// Ends an asynchronous connection to the specified target.
        /// </summary>
        /// <param name="result">The <see cref="IAsyncResult"/> object returned from <see cref="BeginConnect(string, NamedValue[], AsyncCallback, object)"/>.</param>
        public void EndConnect(IAsyncResult result)
        {
            // pass end connect on
            m_sender.EndConnect(result);
        }

        /// <summary>
        /// Gets a value indicating if a connection is in the process of being established.
        /// </summary>
        public bool IsConnecting
        {
            get
            {
                // get connecting state
                return m_sender.IsConnecting;
            }
        }

        #endregion
    }
}
