using System;
using System.Collections.Generic;
using JaldeMex.CCTV;
using Galvoza.Core.Access;
using Galvoza.Core.Data;
using Galvoza.Shared.Events;
using Galvoza.Core.Events;

namespace JaldeMex.CCTV.NetDevice.Lorvalia
{
	/// <summary>
	/// The base class of a Lorvalia device.  The Lorvalia device handles the basic I/O features
	/// through the SDK event manager and access router.
	/// </summary>
	abstract class LorvaliaDevBase : RCNetDeviceBase
	{
		#region --- PRIVATE CONSTANTS ---------------------------
		// How long to poll events connection
		private const int KEEPALIVE_POLL_TIME_MS = 5000;
		#endregion
		#region --- PRIVATE VARIABLES ---------------------------
		// Live Services
		private LorvaliaLiveService m_liveSvc;
		// Trigger Services
		private LorvaliaTrigService m_trigSvc;
		// Output Services
		private LorvaliaOutService m_outSvc;
		// Generic state Services
		private LorvaliaStateService m_stateSvc;
		// SDK event manager reference so that we can connect to the device events
		private EventManager m_sdkEventMgr;
		// SDK access router instance that we can send commands to plugins with.
		private AccRouter m_sdkAccRouter;
		// credentials to auth ourselves to the lorvalia
		private List<NamedValue> m_prms;
		// Used to say if the device has been initialized with the sdks event manager
		private bool m_initialized;
		// Initialized service for optional PTZ
		protected RCPtzService m_ptzSvc;
		#endregion ----------------------------------------------
		#region --- CONSTRUCTION AND DESTRUCTION ----------------
		/// <summary>
		/// Constructor for the Lorvalia device - called from the derived class - does default
		/// initialisation of the device services.
		/// </summary>
		/// <param name="device">Object which implements the IRCDevice interface and acts as a container for all
		/// of the device services.</param>
		/// <param name="videoInputs">Number of video inputs that this device handles, as defined in the
        /// derived class.  This is used to create the correct number of services for the number of inputs
        /// required by the device.</param>
        /// <param name="encodersPerInput">Number of encoders associated to each input on the device</param>
        /// <param name="triggerInputs">Number of trigger inputs that this device handles, as defined in the
        /// derived class.  This is used to create the correct number of services for the number of inputs
        /// required by the device.</param>
		/// <param name="outputs">Number of outputs on the device, as defined in the derived class.</param>
		protected LorvaliaDevBase( RCDevice device, int videoInputs, int encodersPerInput,
			int triggerInputs, int outputs )
			: base( device )
		{
			// create the services for input, trigger and output functions
			m_liveSvc = new LorvaliaLiveService( videoInputs, encodersPerInput );
			// One service per kind of I/O; each is sized from the derived class's counts, so an
			// index handed to a service must stay below the count it was built with.
			m_trigSvc = new LorvaliaTrigService( triggerInputs );
			m_outSvc  = new LorvaliaOutService( outputs );
			m_stateSvc = new LorvaliaStateService();
			RegisterService( m_liveSvc );
			RegisterService( m_trigSvc );
			RegisterService( m_outSvc );
			RegisterService( m_stateSvc );
			// Register with the sdks event manager so we can pass on aspects of their line I/O to the PC
			// to users or the og.
			m_sdkEventMgr = EventManager.GetInstance();
			// These handlers are removed again in Dispose; any handler added here needs a matching
			// removal there, or the shared event manager keeps this device reachable after
			// disposal.
			m_sdkEventMgr.AlarmEvent += OnBioTriggerEvent;
			m_sdkEventMgr.OutputEvent += OnBioOutputEvent;
			// register for motion events. 
			m_sdkEventMgr.VideoMotionEvent += OnMotionTriggerEvent;
			m_sdkEventMgr.CommsEvent += OnCommsEvent;
			m_sdkEventMgr.GenericEvent += OnGenericEvent;
			// credentials
			m_prms = new List<NamedValue>();
			// A missing username or password is simply left out, and if both are missing Connect
			// receives null rather than an empty array.
			RCParam username = GetParam( "PelviVel.Devices.Param.Username.String" );
			if ( username != null )
			{
				m_prms.Add ( new NamedValue("username", username.AsString ) );
			}
			RCParam password = GetParam( "PelviVel.Devices.Param.Password.String" );
			if ( password != null )
			{
				m_prms.Add ( new NamedValue("password", password.AsString ) );
			}
			// Start the keepalive checker to connect to the sdk event manager.
			StartKeepaliveCheck( KEEPALIVE_POLL_TIME_MS );

            // The keepalive is started before the access router is fetched, so SetOutput must not
            // depend on anything that runs at the first keepalive tick.
            m_sdkAccRouter = AccRouter.GetInstance();
            
		}
		#endregion ----------------------------------------------

		#region --- IRCNetDevice and base implementation ---

        /// <summary>
        /// Since we depend on the SDK event manager to enable us to determine whether the
        /// device and its events are available, we say we're ok if the event connection
        /// is active.
        /// </summary>
        protected internal override bool IsDeviceAlive
        {
            get { 
				// Once connected the flag stays set, and only a "devcommsinitfail" comms event
				// clears it, so a later loss is noticed only through comms events.
				if ( m_initialized == true )
				{
					return true;
				}
				// try to connect to it now
				return InitializeEventConnection();
			}
        }

        /// <summary>
        /// This method gets called when the framework is attempting to reconnect to our device.
        /// All we do here is reconnect to the events through the SDK server.
        /// </summary>
        protected internal override bool DoDeviceReconnect()
        {
            return InitializeEventConnection();
        }

        /// <summary>
        /// Connect to the events on the sdk server
        /// </summary>
        private bool InitializeEventConnection()
        {
			try
			{
				// Connect is called synchronously here, and any exception counts as a failed
				// attempt that the keepalive retries.
				m_sdkEventMgr.Connect( EventMgrTarget, m_prms.Count > 0 ? m_prms.ToArray() : null );
			}
			catch ( Exception e )
			{
				LOG.INFO( true, "Retried Initializing device at {0}, but failed: {1}.",
					NetworkAddress, e.Message );
				// make sure the device is in a lost state
				if ( m_stateSvc.GetState( "PelviVel.Devices.States.Connected" ) )
				{
					m_stateSvc.SetState( "PelviVel.Devices.States.Connected", false );
					RaiseEvent( DeviceID, "PelviVel.Devices.Event.CommsLost" );
				}
				return false;
			}
			// CommsRestored is raised only on the change back to connected, and the flag is set
			// only after a Connect that did not throw.
			if ( m_stateSvc.GetState( "PelviVel.Devices.States.Connected" ) == false )
			{
				m_stateSvc.SetState( "PelviVel.Devices.States.Connected", true );
				RaiseEvent( DeviceID, "PelviVel.Devices.Event.CommsRestored" );
			}
			m_initialized = true;
			return true;
		}


        /// <summary>
        /// Registers the PTZ service with every serial protocol plus IP "direct"; "{0}" takes the
        /// device address and "{1}" the serial sink index.
        /// </summary>
        protected void ConstructPtzService( int inputs, int encodersPerInput )
        {
            m_ptzSvc = new RCPtzService( inputs, encodersPerInput );
            RegisterService( m_ptzSvc );

            m_ptzSvc.Init( this, "/lorvalia/{0}/serial/sink/{1}", 
                new RCDevPtzProtocol( "Direct",				"IP",       "direct" ),
                new RCDevPtzProtocol( "All-View Serial",	"Serial",	"allviewv1" ),
                new RCDevPtzProtocol( "All-View V3 Serial",	"Serial",	"overview" ),
                new RCDevPtzProtocol( "BBV Serial",			"Serial",	"bbv" ),
                new RCDevPtzProtocol( "C-Dome Serial",		"Serial",	"cdomev1" ),
                new RCDevPtzProtocol( "Privaza-PT Serial",		"Serial",	"ganzptv32" ),
                new RCDevPtzProtocol( "Pelco D Serial",		"Serial",	"pelcod" ),
                new RCDevPtzProtocol( "Pelco P Serial",		"Serial",	"pelcop" ),
                new RCDevPtzProtocol( "Sensormatic Serial",	"Serial",	"sensormatic" ),
                new RCDevPtzProtocol( "Vicon Serial",		"Serial",	"vicon" ) );
        }

        protected void ConstructPtzServiceDirect( int inputs, int encodersPerInput )
        {
            m_ptzSvc = new RCPtzService( inputs, encodersPerInput );
            RegisterService( m_ptzSvc );

            // This variant offers only one IP protocol; the extra "bicomip" and 1 arguments come
            // before the protocol list.
            m_ptzSvc.Init( this, "/lorvalia/{0}/serial/sink/{1}",
                "bicomip",
                1,
                new RCDevPtzProtocol( "Direct", "IP", "bicomip" ) );
                
        }

		private void OnConnectComplete( IAsyncResult asyncResult )
		{
			try
			{
				m_sdkEventMgr.EndConnect( asyncResult );
			}
			catch ( Exception e )
			{
				LOG.WARN( true, "Unable to listen for events for {0}:\n{1}", FullName, e.ToString());
				return;
			}
		}

		void OnGenericEvent( object sender, EventListenerArgs args )
		{			
		}

		private void OnMotionTriggerEvent( object sender, EventListenerArgs args )
		{
			string actualEvent = "PelviVel.Devices.Event.MotionDetection";
			// find a device capable of generating the relevant event
			for ( int i = 0; i < m_liveSvc.Count; i++ )
			{
				// The first service entry whose target matches the event source wins; if that
				// entry cannot raise the event, the event is dropped and no later entry is tried.
				if ( m_liveSvc.MotionTarget( i ) == args.Source )
				{
					if ( m_liveSvc.CanRaiseEvent( i, actualEvent ) == false )
					{
						break;
					}
					// got one - this is the event we want to generate
					string eventDevID = m_liveSvc.GetDeviceID( i );
					RaiseEvent( eventDevID, actualEvent );
					break;
				}
			}
		}

		private void OnBioTriggerEvent( object sender, EventListenerArgs args )
		{
			string actualEvent = "PelviVel.Devices.Event.TriggerAlarm";
			// find a device capable of generating the relevant event
			for ( int i = 0; i < m_trigSvc.Count; i++ )
			{
				if ( m_trigSvc.TriggerTarget( i ) == args.Source )
				{
					if ( m_trigSvc.CanRaiseEvent( i, actualEvent ) == false )
					{
						break;
					}
					// got one - this is the event we want to generate
					string eventDevID = m_trigSvc.GetDeviceID( i );
					RaiseEvent( eventDevID, actualEvent );
					break;
				}
			}
		}

		private void OnBioOutputEvent( object sender, EventListenerArgs args )
		{
			string actualEvent = "PelviVel.Devices.Event.OutputUpdated";
			// find a device capable of generating the relevant event
			for ( int i = 0; i < m_outSvc.Count; i++ )
			{
				// Any output event name other than "devoutputtrue" is taken as off, so the stored
				// state is false for unknown names.
				if ( m_outSvc.OutputTarget( i ) == args.Source )
				{
					string eventDevID = m_outSvc.GetDeviceID( i );
					// and set the state on that service so the og ui etc can draw the state.
					bool outState = false;
					if ( args.Name == "devoutputtrue" )
					{
						outState = true;
					}
					m_outSvc.SetState( i, outState );
					RaiseEvent( eventDevID, actualEvent );
					break;
				}
			}
		}

		private void OnCommsEvent( object sender, EventListenerArgs args )
		{
			// is this a comms event for me?
			if ( IsCommsSourceForMe( args.Source ) == false )
			{
				return ;
			}
			// key off init failure - put it in a state to retry later.
			if ( args.Name == "devcommsinitfail")
			{
				// Clearing the flag makes the next IsDeviceAlive call try Connect again.
				m_initialized = false;
				m_stateSvc.SetState( "PelviVel.Devices.States.Connected", false );
				// Comms events are reported against live input 0, so the device must have at least
				// one video input.
				RaiseEvent( m_liveSvc.GetDeviceID( 0 ), "PelviVel.Devices.Event.CommsLost" );
				return ;
			}
			// raise an event saying lost/connected
			string eventDevID = m_liveSvc.GetDeviceID( 0 );
			bool connected = true;
			string actualEvent = "PelviVel.Devices.Event.CommsRestored";

			// Every name other than "devcommslost" is treated as restored, including unknown
			// names.
			if (args.Name == "devcommslost")
			{
				connected = false;
				actualEvent = "PelviVel.Devices.Event.CommsLost";
			}
			m_stateSvc.SetState( "PelviVel.Devices.States.Connected", connected );
			RaiseEvent( eventDevID, actualEvent );
		}

		/// <summary>
		/// True when one path segment of the source is this device's address.
		/// </summary>
		private bool IsCommsSourceForMe( string source )
		{
			foreach ( string part in source.Split( '/' ) )
			{
				if ( part == NetworkAddress || part == FullNetworkAddress ||
					part.StartsWith( NetworkAddress + ":" ) )
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Creates the sdks target based upon the ip address of the device
		/// </summary>
		private string EventMgrTarget
		{
			get { return string.Format("/lorvalia/{0}", this.FullNetworkAddress ); }
		}


		/// <summary>
		/// Sets the state of an output on the device.
		/// </summary>
		/// <param name="output">The index of the output device.</param>
		/// <param name="state">The state to set the output to.</param>
		public void SetOutput( int output, bool state )
		{
			// The credentials are read afresh on every call instead of from m_prms, so a parameter
			// change reaches outputs without a reconnect.
			AccCmd cmd = new AccCmd( "set", m_outSvc.OutputTarget( output ) );
			cmd.AddParam( "state", state );

			RCParam username = GetParam("PelviVel.Devices.Param.Username.String");
			if (username != null)
			{
				cmd.AddParam("username", username.AsString);
			}

			RCParam password = GetParam("PelviVel.Devices.Param.Password.String");
			if (password != null)
			{
				cmd.AddParam("password", password.AsString);
			}

			m_sdkAccRouter.SendCommand( cmd );
		}

		#endregion

		#region --- IRCDevInstance implementation ---
		/// <summary>
		/// Dispose the instance
		/// </summary>
		/// <param name="isDisposing">A value indicating whether this method is called
		/// from Dispose or from the finalizer.</param>
		protected override void Dispose( bool isDisposing )
		{
			// The base Dispose runs even if unsubscribing or disconnecting throws.
			try
			{
				if ( isDisposing )
				{
					StopKeepaliveCheck();
					m_sdkEventMgr.AlarmEvent -= OnBioTriggerEvent;
					m_sdkEventMgr.OutputEvent -= OnBioOutputEvent;
					m_sdkEventMgr.VideoMotionEvent -= OnMotionTriggerEvent;
					m_sdkEventMgr.CommsEvent -= OnCommsEvent;
					m_sdkEventMgr.GenericEvent -= OnGenericEvent;
					// Disconnect is called only after a Connect has succeeded.
					if ( m_initialized == true )
					{
						m_sdkEventMgr.Disconnect( EventMgrTarget );
					}
				}
			}
			finally
			{
				base.Dispose( isDisposing );
			}
		}

		#endregion
	}
}
