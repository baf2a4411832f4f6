using System;
using System.Collections.Generic;
using JaldeMex.CCTV.Client;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.UI
{
    /// <summary>
    /// Device Service Control class
    /// </summary>
    public class RCDeviceServiceControl : RCBaseControl
    {
        /// <summary>
        /// Services refreshed event definition.
        /// </summary>
        private const string ServicesRefreshedEvent = "ServicesRefreshedEvent";

        // Device ID
        protected string m_deviceID;

        // Locks for closing etc.
        protected SafeLock m_lock = new SafeLock();

        // Flag to indicate the status
        protected bool m_refreshing = false;

        // List of proxies
        protected Dictionary<string, IRCNetServiceProxy> m_proxies;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Default constructor
        /// </summary>
        public RCDeviceServiceControl()
        {
            this.m_proxies = new Dictionary<string, IRCNetServiceProxy>();
            InitializeComponent();
        }

        /// <summary>
        /// Updates the services
        /// </summary>
        private void UpdateServices()
        {
            // No request is made in the designer, without a device service client, or while
            // m_refreshing is set.
            if ((DevServiceClient != null) &&
                m_refreshing == false &&
                DesignMode == false)
            {
                try
                {
                    m_refreshing = true;
                    DevServiceClient.BeginListDeviceServices(m_deviceID, new AsyncCallback(OnServicesListed), m_deviceID);
                }
                catch
                {
                    m_refreshing = false;
                }
            }
        }

        /// <summary>
        /// The services listed call back.
        /// </summary>
        /// <param name="result">The result.</param>
        private void OnServicesListed(IAsyncResult result)
        {
            // The list callback may arrive on a worker thread, so it is re-posted to the UI thread
            // before it touches the proxies or raises the event.
            if (InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnServicesListed), new object[]{result});
                return;
            }

            try
            {
                try
                {
                    // If this call throws, the exception is swallowed and the old proxy set stays
                    // in place, because Clear only runs after it returns.
                    IRCNetServiceProxy[] proxies = DevServiceClient.EndListDeviceServices(result);

                    // Store the proxies in a thread safe manner.
                    using (SyncRoot.Enter())
                    {
                        m_proxies.Clear();
                        foreach (IRCNetServiceProxy proxy in proxies)
                        {
                            // Proxies are keyed by service type name. A duplicate name keeps the
                            // last proxy listed.
                            m_proxies[proxy.ServiceType.Name.ToString()] = proxy;
                        }
                    }
                    CallEvent(ServicesRefreshedEvent);
                }
                catch
                {
                    // squelch
                }
            }
            finally
            {
                // The flag is reset whether or not the listing succeeded, and a device ID set
                // while the listing ran is listed now.
                m_refreshing = false;
                if (!String.Equals(result.AsyncState as String, m_deviceID))
                {
                    UpdateServices();
                }
            }
        }

        /// <summary>
        /// Gets the sync object to lock safely access to fields.
        /// </summary>
        /// <value>The sync object instance</value>
        protected SafeLock SyncRoot
        {
            get
            {
                return m_lock;
            }
        }

        /// <summary>
        /// Requests the services to get refreshed from the server.
        /// </summary>
        /// <remarks>This is an asynchronous operation and it may take
        /// some time before the results are reflected in this control.</remarks>
        protected void RefreshServices()
        {
            UpdateServices();
        }

        /// <summary>
        /// Gets the device service client.
        /// </summary>
        protected RCDeviceServiceClient DevServiceClient
        {
            get
            {
                return GetServiceClient(typeof(IRCDeviceServiceManager)) as RCDeviceServiceClient;
            }
        }

        /// <summary>
        /// Gets the specified client service object.
        /// </summary>
        /// <param name="name">The service name.</param>
        /// <returns>The service instance</returns>
        protected IRCNetServiceProxy GetProxyService(String name)
        {
            IRCNetServiceProxy proxy = null;

            using (SyncRoot.Enter())
            {
                // An unknown name returns null.
                if (m_proxies.ContainsKey(name))
                {
                    proxy = m_proxies[name];
                }
            }
            return proxy;
        }

        /// <summary>
        /// Gets the services that are stored.
        /// </summary>
        /// <returns>The proxies information</returns>
        protected IRCNetServiceProxy[] GetProxyServices()
        {
            using (SyncRoot.Enter())
            {
                IRCNetServiceProxy[] listProxies = new IRCNetServiceProxy[m_proxies.Count];
                // The caller gets a copy taken under the lock, so later refreshes do not change
                // the returned array.
                m_proxies.Values.CopyTo(listProxies, 0);
                return listProxies;
            }
        }

        /// <summary>
        /// List the required client service types needed for this control to work.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <remarks>Derrived classes will need to override this to add the type
        /// to the list when getting information from the device service for this 
        /// module.</remarks>
        protected override void ListRequiredServices(RCBaseControl.TypeList list)
        {
            // This registers the device service manager type that DevServiceClient looks up.
            list.Add(typeof(IRCDeviceServiceManager));
            base.ListRequiredServices (list);
         }

        /// <summary>
        /// Raises the <see cref="System.Windows.Forms.Control.Load"/> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.EventArgs"></see> that contains the
        /// event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            // The request goes out before the base Load handlers run. The results arrive later
            // through ServicesRefreshed.
            UpdateServices();
            base.OnLoad(e);
        }

        /// <summary>
        /// Gets or sets the device ID whose services are being queried.
        /// </summary>
        [System.ComponentModel.Category("Services")]
        public string DeviceID
        {
            get
            {
                return m_deviceID;
            }
            set
            {
                // Null or empty values are ignored, so the device ID cannot be cleared. Each
                // accepted value is listed, once any listing in flight has ended.
                if (String.IsNullOrEmpty(value) == false)
                {
                    m_deviceID = value;
                    UpdateServices();
                }
            }
        }

        /// <summary>
        /// Services updated event.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Services")]
        public event EventHandler ServicesRefreshed
        {
            add
            {
                // The handler is stored under the same name that OnServicesListed passes to
                // CallEvent.
                AddHandler(ServicesRefreshedEvent, value);
            }
            remove
            {
                RemoveHandler(ServicesRefreshedEvent, value);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        #endregion
    }
}
