using System;
using System.Collections.Generic;
using System.Text;

using Galvoza.Core;
using Galvoza.Core.DataConn;
using Galvoza.Core.Data;
using Galvoza.Core.Utilities;
using Galvoza.Core.Media.RTSP;

using JaldeMex.CCTV;

namespace JaldeMex.CCTV.NetDevice.Raldetor
{
	/// <summary>
	/// The base class of a Raldetor device
	/// </summary>
	class RaldetorDevBase : RCNetDeviceBase
	{
		#region --- PRIVATE CONSTANTS ---------------------------

		const string DEFAULT_USERNAME = "";
		const string DEFAULT_PASSWORD = "";

		// Raldetor isn't OG or SDK aware but we configure it with the same username and password
		// for convenience
		const string EVENT_TARGET = "/raldetor/{0}:554/data/source/data";
		#endregion
		#region --- PRIVATE VARIABLES ---------------------------
		// Live Services
		private RaldetorLiveService m_liveSvc;
		// Generic State Services
		private RaldetorStateService m_stateSvc;
		// Trigger Services
		private RaldetorTriggerService m_trigSvc;
		// PTZ Services
		private RCPtzService m_ptzSvc;
		// For reading state changes from the 2120 through Galvoza.Data
		private DataClient m_eventClient;
		// keepalive
		private UdpConn m_conn;
		// number of video inputs
		private int m_videoInputs;
		// number of trigger inputs
		private int m_triggers;

		#endregion ----------------------------------------------
		#region --- CONSTRUCTION AND DESTRUCTION ----------------
		/// <summary>
		/// Constructor for the Raldetor device - called from the derived class - does default
		/// initialisation of the device services.
		/// </summary>
		/// <param name="device">Object which implements the IRCDevice interface and acts as a container for all
		/// of the device services.</param>
		public RaldetorDevBase( RCDevice device, int videoInputs, int triggers )
			: base( device )
		{
			// create the services for video / audio state trigger and output functions

			m_videoInputs = videoInputs;
			m_triggers = triggers;

			m_liveSvc = new RaldetorLiveService( m_videoInputs );
			m_stateSvc = new RaldetorStateService();
			m_trigSvc = new RaldetorTriggerService();

			string username = GetStringParam ( "PelviVel.Devices.Param.Username.String");
			// A null parameter is replaced by the default and saved, so CreateEventConnection
			// finds a stored value later.
			if (username == null)
			{
				username = DEFAULT_USERNAME;
				SetParam ( RCParam.FromStringPair("PelviVel.Devices.Param.Username.String", username));
			}

			string password = GetStringParam("PelviVel.Devices.Param.Password.String");
			if (password == null)
			{
				password = DEFAULT_PASSWORD;
				SetParam(RCParam.FromStringPair("PelviVel.Devices.Param.Password.String", password));
			}

            // Sanity: set default url for provisioning 
            RCParam configURL = new RCParam("PelviVel.Devices.Param.ConfigUrl.String", String.Format("http://{0}/", NetworkAddress));
            SetParam(configURL);

			RegisterService( m_liveSvc );
			RegisterService( m_stateSvc );
			RegisterService( m_trigSvc );
            
            // ptz
            ConstructPtzService( m_videoInputs );

			// note that we could log on to the event server here but the config may not be
			// set up at this point (e.g. if we are running a provisioning) and that will
			// trigger an error - instead, the first time the device is 'alive' before the
			// keepalive checkup starts, we run a keepalive check.
			StartKeepaliveCheck();
		}
		#endregion

		private bool QueryDevice()
		{
			RtspClientSession rtsp = null;
			try
			{
				NetNode node = new NetNode( NetworkAddress );
				// A port of 0 means the address gave none, so the RTSP default 554 is used.
				if ( node.Port == 0 )
				{
					node.Port = RCTransportConst.RTSP.DefaultPort;
				}
				string suffix = "";
				string rtspPathLeft = String.Format("/RTSP/UDP/{0}:{1}/video/source{2}", node.Address, node.Port, suffix);
				
				// The device counts as reachable if this session can be built; it is disposed
				// straight away and used for nothing else.
				rtsp = new RtspClientSession (ConnectionProtocol.UDP,
					String.Format("{0}:{1}", node.Address, node.Port), 
					suffix,
					String.Format("/mediastream{0}",rtspPathLeft), //moviePath
					rtspPathLeft,
					Username,
					Password
				);
			}
			catch
			{
				// flag as comms lost
				if ( m_stateSvc.GetState( "PelviVel.Devices.States.Connected" ) == true )
				{
					// Raise comms lost
					m_stateSvc.SetState( "PelviVel.Devices.States.Connected", false );
					RaiseEvent( DeviceID, "PelviVel.Devices.Event.CommsLost" );
				}
				return false;
			}

			if ( rtsp != null)
			{
				rtsp.Dispose();
				rtsp = null;
			}
			
			if ( m_stateSvc.GetState( "PelviVel.Devices.States.Connected" ) == false )
			{
				// Raise comms restored
				m_stateSvc.SetState( "PelviVel.Devices.States.Connected", true );
				RaiseEvent( DeviceID, "PelviVel.Devices.Event.CommsRestored" );

				// The event connection is rebuilt on the change to connected; while the device
				// stays up it is only rebuilt if it is not connected.
				if (m_eventClient != null)
				{
					try
					{
						m_eventClient.Disconnect();
						m_eventClient.Dispose();
					}
					catch
					{
					}
				}

				try
				{
					// A failure to connect events is swallowed; the device still shows as
					// connected, and the next check retries the event connection.
					CreateEventConnection();
				}
				catch
				{
				}
			}
			else if ( m_eventClient == null || m_eventClient.IsConnected == false )
			{
				try
				{
					CreateEventConnection();
				}
				catch
				{
				}
			}
			return true;
		}

		private void CreateEventConnection()
		{
			if ( m_eventClient != null )
			{
				m_eventClient.Dispose();
			}
			m_eventClient = new DataClient();
			m_eventClient.DataReceived += OnDataReceived;
			List<NamedValue> conProps = new List<NamedValue>();

			string username = GetStringParam("PelviVel.Devices.Param.Username.String");
			if (username == null)
				username = DEFAULT_USERNAME;

			string password = GetStringParam("PelviVel.Devices.Param.Password.String");
			if (password == null)
				password = DEFAULT_PASSWORD;
			
			conProps.Add( new NamedValue ( "username",  username ) );
			conProps.Add( new NamedValue ( "password", password ) );
			// The target uses a fixed port of 554 joined to NetworkAddress, so an address that
			// already carries a port gets two.
			m_eventClient.Connect( string.Format( EVENT_TARGET, NetworkAddress ), conProps.ToArray() );
			m_eventClient.Start();
		}

		private void OnDataReceived( object sender, DataEventArgs e )
		{
			LOG.INFO ( true, "Received event information from {0}", NetworkAddress );
			// The first 8 bytes are skipped as a header; anything shorter is ignored.
			if ( e.Data == null || e.Data.Length < 8 )
			{
				return;
			}
			string msg = Encoding.ASCII.GetString( e.Data, 8, e.Data.Length - 8 );
			LOG.DEBUG( false, "Croswood Message: {0}", msg );
			// Matching is by substring of the lowercased text, and trigger messages raise an event
			// only on "active", never on clear.
			if ( msg.ToLower().Contains( "input 1 alarm" ) )
			{
				if ( m_trigSvc.CanRaiseEvent( 0, "PelviVel.Devices.Event.TriggerAlarm" ) == false )
				{
					LOG.INFO( true, "Ignoring trigger 1 event from device {0}", NetworkAddress );
					return;
				}
				if ( msg.ToLower().Contains( "active" ) )
				{
					RaiseEvent( m_trigSvc.GetDeviceID( 0 ), "PelviVel.Devices.Event.TriggerAlarm" );
				}
			}
			else if ( msg.ToLower().Contains( "input 2 alarm" ) )
			{
				if ( m_trigSvc.CanRaiseEvent( 1, "PelviVel.Devices.Event.TriggerAlarm" ) == false )
				{
					LOG.INFO( true, "Ignoring trigger 2 event from device {0}", NetworkAddress );
					return;
				}
				if ( msg.ToLower().Contains( "active" ) )
				{
					RaiseEvent( m_trigSvc.GetDeviceID( 1 ), "PelviVel.Devices.Event.TriggerAlarm" );
				}
			}
			else if ( msg.ToLower().Contains( "video sync" ) )
			{
				// For video sync "active" means the signal is lost, so active maps to VideoLost
				// and anything else to VideoRestored.
				string evtStr = msg.ToLower().Contains( "active" ) ? 
					"PelviVel.Devices.Event.VideoLost" : "PelviVel.Devices.Event.VideoRestored";
				if ( m_liveSvc.CanRaiseEvent( 0, evtStr ) == false )
				{
					LOG.INFO( true, "Ignoring video event for device {0}", NetworkAddress );
					return;
				}
				RaiseEvent( m_liveSvc.GetDeviceID( 0 ), evtStr );
			}
		}

        protected void ConstructPtzService( int inputs )
        {
            // create PTZ service
            m_ptzSvc = new RCPtzService( inputs );
            RegisterService( m_ptzSvc );

            m_ptzSvc.Init( this, "/raldetor/{0}/serial/sink/{1}",
                new RCDevPtzProtocol( "All-View Serial", "Serial", "allviewv1" ),
                new RCDevPtzProtocol( "All-View V3 Serial", "Serial", "overview" ),
                new RCDevPtzProtocol( "BBV Serial", "Serial", "bbv" ),
                new RCDevPtzProtocol( "C-Dome Serial", "Serial", "cdomev1" ),
                new RCDevPtzProtocol( "Privaza-PT Serial", "Serial", "ganzptv32" ),
                new RCDevPtzProtocol( "Pelco D Serial", "Serial", "pelcod" ),
                new RCDevPtzProtocol( "Pelco P Serial", "Serial", "pelcop" ),
                new RCDevPtzProtocol( "Sensormatic Serial", "Serial", "sensormatic" ),
                new RCDevPtzProtocol( "Vicon Serial", "Serial", "vicon" ) );
        }

		#region --- IRCDevInstance implementation ---
		/// <summary>
		/// Dispose the instance
		/// </summary>
		/// <param name="isDisposing">A value indicating whether this method is called
		/// from Dispose or from the finalizer.</param>
		protected override void Dispose( bool isDisposing )
		{
			try
			{
				if ( isDisposing )
				{
					if ( m_conn != null )
					{
						m_conn.Close();
						m_conn = null;
					}
					if ( m_eventClient != null )
					{
						try
						{
							if ( m_eventClient.IsConnected == true )
							{
								m_eventClient.Disconnect();
							}
							m_eventClient.Dispose();
						}
						finally
						{
							m_eventClient = null;
						}
					}
				}
			}
			finally
			{
				base.Dispose( isDisposing );
			}
		}
		#endregion
		/// <summary>Method that gets where the framework asks if we are alive</summary>
		protected internal override bool IsDeviceAlive
		{
			// Each alive check opens a new RTSP session, so the polling rate sets the load on the
			// camera.
			get { return QueryDevice(); }
		}
		/// <summary>Method that attempts to reconnect</summary>
		protected internal override bool DoDeviceReconnect()
		{
			return QueryDevice();
		}

		#region --- RAPID CORE -----------------------------------

		/// <summary>
		/// Get the number of trigger sources that are active
		/// </summary>
		public int TriggerCount
		{
			get
			{
				return m_triggers;
			}
		}
		#endregion
	}
}
