using System;
using System.ComponentModel;
using Galvoza.Core.Data;
using Galvoza.Shared;
using Galvoza.Core.Media;

namespace Galvoza.SDKs.NMClientSDK
{
	/// <summary>
	/// Provides access to a Pan/Tilt/Zoom web media streams
	/// </summary>
	public sealed class PTZProvider : BaseSDKComponent, IPTZProvider, IMediaControl
	{
		#region Members

		private DataProvider	m_do;
		private DataClient		m_di;
		private IPTZProvider	m_prov;
		private PTZMode			m_mode;
		private string			m_sink;
		private string			m_source;
		private NamedValue[]	m_options;


		#endregion

		#region Construct

		/// <summary>
		/// Creates an empty ptz provider
		/// </summary>
		public PTZProvider() : this(null)
		{
		}

		/// <summary>
		/// Creates an empty PTZProvider 
		/// </summary>
		public PTZProvider(IContainer container) : base(container)
		{
			// Both channels are created up front even though the mode may use only one of them.
			m_do			= new DataProvider(container);
			m_di			= new DataClient(container);
			m_prov			= null;
			m_options		= null;
		}


        /// <summary>
        /// Clears up resources when the <see cref="Dispose()"/> method has been called.
        /// </summary>
        /// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			lock (SyncRoot)
			{
				// The guard stops a second Dispose call from disposing the data provider again.
				if (!IsDisposed)
				{
					if (disposing && m_do != null)
					{
						// The data provider and the data client are both released here.
						m_do.Dispose();
						m_do = null;
					}
					if (disposing && m_di != null)
					{
						m_di.Dispose();
						m_di = null;
					}
				}
			}
			base.Dispose (disposing);
		}
		#endregion

		#region IPTZProvider Members


		/// <summary>
        /// Internal method to build sink/source strings from the target
		/// </summary>
		/// <param name="target"></param>
		private void BuildTargets(string target)
		{
			// Build the sink and sources
			if ( target.ToLower().IndexOf("sink") != -1 )
			{
				// The other address is derived by swapping "sink" and "source", so a target
				// containing neither gives identical sink and source strings.
				m_sink		= target;
				m_source	= target.Replace("sink", "source");
			}
			else
			{
				m_sink		= target.Replace("source", "sink");
				m_source	= target;
			}
			// These two target names force send-only mode; any other target keeps whatever mode
			// was set before, and no shown code ever leaves send-only once set.
			if (target.IndexOf("evroza") >= 0 || target.IndexOf("taldazo") >= 0)
			{
				SetMode(PTZMode.SENDONLY);
			}
		}

		#region IMediaProvider Members

		/// <summary>
		/// Used to asynchronously establish the connection to the media stream(s)
		/// </summary>
		/// <param name="target">
		/// For SENDONLY, it is the target data sink
		/// For RECVONLY, it is the target data source
		/// For SENDRECV, it is either the data sink or data source and the
		/// alternate address is deduced by convention
		/// </param>
		/// <param name="callback">A callback delegate</param>
		/// <param name="options">Named initialisation options, ie network credentials</param>
		/// <param name="asyncState">An asynchronous state variable</param>
		public IAsyncResult BeginConnect(string target, NamedValue[] options, AsyncCallback callback, object asyncState)
		{
			throw new NotSupportedException("This method is not supported");
		}

		/// <summary>
		/// Completes a call to BeginConnect
		/// </summary>
		/// <param name="result"></param>
		public void EndConnect(IAsyncResult result)
		{
			throw new NotSupportedException("This method is not supported");
		}

		/// <summary>
		/// Yes when a call to BeginConnect has not completed
		/// </summary>
		public bool IsConnecting
		{
			get
			{
				// Reports only the outgoing channel, so a receive-only connection attempt is not
				// reflected here.
				return m_do.IsConnecting;
			}
		}

		/// <summary>
		/// Connect to the specified target
		/// </summary>
		/// <param name="target">
		/// For SENDONLY, it is the target data sink
		/// For RECVONLY, it is the target data source
		/// For SENDRECV, it is either the data sink or data source and the
		/// alternate address is deduced by convention
		/// </param>
		public void Connect(string target)
		{
			BuildTargets(target);
			// With the default mode value nothing matches and no channel is connected, while the
			// targets are still rebuilt.
			switch (m_mode)
			{
			case PTZMode.RECVONLY:
				m_di.Connect(m_source);
				break;
			case PTZMode.SENDONLY:
				m_do.Connect(m_sink);
				break;
			case PTZMode.SENDRECV:
				m_do.Connect(m_sink);
				m_di.Connect(m_source);
				break;
			}
		}

		/// <summary>
		/// Used to establish the connection to the media stream(s)
		/// </summary>
		/// <param name="target">
		/// For SENDONLY, it is the target data sink
		/// For RECVONLY, it is the target data source
		/// For SENDRECV, it is either the data sink or data source and the
		/// alternate address is deduced by convention
		/// </param>
		/// <param name="options">additional options for the IDataProvider</param>
		public void Connect(string target, params NamedValue[] options)
		{
			BuildTargets(target);
			switch (m_mode)
			{
			case PTZMode.RECVONLY:
				m_di.Connect(m_source, options);
				break;
			case PTZMode.SENDONLY:
				m_do.Connect(m_sink, options);
				break;
			case PTZMode.SENDRECV:
				m_do.Connect(m_sink, options);
				m_di.Connect(m_source, options);
				break;
			}
			// The options are kept so the protocol chosen later in SetProtocol receives the same
			// initialisation values; this overload must run before SetProtocol for them to reach
			// it.
			m_options = options;
		}

		/// <summary>
		/// Returns true if the data connection has succuessfully been connected
		/// </summary>
		public bool IsConnected
		{
			get
			{
				if (IsDisposed)
					return false;
				// Either channel being up counts as connected, so in send-and-receive mode a
				// half-open connection still reports true.
				return ( m_do.IsConnected || m_di.IsConnected );
			}
		}

		/// <summary>
		/// The media location we are connected to
		/// </summary>
		public string Target
		{
			get
			{
				// Always the sink address, even in receive-only mode.
				return m_do.Target;
			}
		}


		/// <summary>
		/// Used to close the media connection
		/// </summary>
		public void Disconnect()
		{
			// Mirrors Connect, so the mode must not change between Connect and Disconnect or a
			// channel may stay open.
			switch ( m_mode )
			{
			case PTZMode.RECVONLY:
				m_di.Disconnect();
				break;
			case PTZMode.SENDONLY:
				m_do.Disconnect();
				break;
			case PTZMode.SENDRECV:
				m_do.Disconnect();
				m_di.Disconnect();
				break;
			}
		}


		#endregion

		#region IDataControl Members

		/// <summary>
		/// Alters the address of the device we communicate with
		/// </summary>
		/// <param name="address">The new address</param>
		/// <returns>True if successful; false otherwise</returns>
		public bool SetAddress(int address)
		{
			// Returns false until SetProtocol has chosen a protocol.
			if (m_prov == null)
			{
				return false;
			}
			return m_prov.SetAddress(address);
		}

		/// <summary>
		/// Internal method to set the mode is which the PTZ data stream
		/// works.
		/// </summary>
		/// <param name="ptzm"></param>
		private bool SetMode(PTZMode ptzm)
		{
			m_mode = ptzm;
			return true;
		}


		/// <summary>
		/// Used to set the protocol used to communicate with the PTZ
		/// End-point.
		/// </summary>
		/// <param name="type">
		/// Protocol types are cdomev1, allviewv1, zrdhc1630, netvuv1, pelcop, bicomip, ipproxy, welbevel</param>
		/// <returns>True on success; false otherwise</returns>
		public bool SetProtocol(string type)
		{
			// The protocol can only be set once connected.
			if (this.IsConnected)
			{
				// Each call replaces the previous protocol object; an unknown name returns false
				// and keeps the old one.
				switch (type)
				{
				case "cdomev1":
					// CDome Bidirectional Protocol
					m_prov = new CDomeProtocol(m_do, m_di, m_options);
					break;
				case "allviewv1":
					// AllView Bidirectional Protocol
					m_prov = new AllViewProtocol(m_do, m_di, m_options);
					break;
                case "zrdhc1630":
					// Send Only PTZ Protocol for Lanbox Camera
                    m_prov = new LGRPTZProtocol(m_do, m_sink, m_options);
					break;
                case "netvuv1":
					// Send Only PTZ Protocol for DS2 Camera
                    m_prov = new DS2Protocol(m_do, m_sink, m_options);
					break;
                case "pelcop":
					// Bi-directional PelcoP PTZ Protocol for GemStar PTZs
                    m_prov = new PelcoPProtocol(m_do, m_di, m_options);
					break;
				case "bicomip":
                    m_prov = new BicomIPProtocol(m_do, m_di, m_options);
					break;
				case "ipproxy":
                    m_prov = new IPBasedProtocol(m_do, m_di, m_options);
					break;
				case "welbevel":
					// Welbevel related IP PTZ Commands for GemStar PTZs
                    m_prov = new WelbevelIPProtocol(m_do, m_di, m_options);
					break;
				default:
					return false;
				}
				return true;
			}
			return false;
		}


		/// <summary>
		/// Issues a PTZ command to the camera to change its current view 
		/// </summary>
		/// <param name="pan">Angle about the Z-Axis</param>
		/// <param name="tilt">Angle about the X-Axis</param>
		/// <param name="zoom">Focal Length</param>
		/// <returns>True on success; false otherwise</returns>
		public bool SetDirection(double pan, double tilt, double zoom)
		{
			if (!this.IsConnected || m_prov == null)
				return false;
			return m_prov.SetDirection(pan, tilt, zoom);
		}

		/// <summary>
		/// Sends a ptz control command to the camera
		/// </summary>
		/// <param name="control">Command name</param>
		/// <param name="args">Command arguments (command specific)</param>
		/// <returns>Command result (command specific): null if no result</returns>
		/// <exception cref="NotSupportedException">Thrown if the command is not supported</exception>
		public object Control(string control, object args)
		{
			// Also fails when not connected or no protocol is set, so those cases surface as
			// NotSupportedException too.
			if (!this.AreControlsSupported(control))
			{
				throw new NotSupportedException("Control is not supported");
			}
			return m_prov.Control(control, args);
		}

		/// <summary>
		/// Yes when all controls are supported
		/// </summary>
		/// <param name="controls">The enquired control(s)</param>
		/// <returns></returns>
		public bool AreControlsSupported(params string[] controls)
		{
			if (!this.IsConnected || m_prov == null)
				return false;
			return m_prov.AreControlsSupported(controls);
		}
		#endregion
		#endregion
	}
}
