/*
 * Keeps a networked video encoder's connection state and turns its multicast event messages into
 * application events. The constructor builds the live, trigger and state services, stores default
 * credentials when none are configured, registers the services and starts the keepalive check.
 * Liveness checks and reconnects both run QueryDevice, whose HTTP probe flips the shared Connected
 * state. On a restore it rebuilds the UDP listener and reprograms the device over HTTP to
 * multicast its events. OnEventData decodes each datagram, keeps only those from this device and
 * raises events through the services. Dispose stops the keepalive and then closes the listener.
 */
using System;
using System.Net;

using Galvoza.Core.DataConn;
using Galvoza.Core.Utilities;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.NetDevice.Sytator
{
	/// <summary>
	/// Subclasses supply the input, encoder, output and trigger counts and may add PTZ control
	/// through ConstructPtzService.
	/// </summary>
	internal abstract class SytatorNvcDevBase : RCNetDeviceBase
	{
		private const string DEFAULT_USERNAME = "root";
		private const string DEFAULT_PASSWORD = "pass";

		/// <summary>
		/// One constant both programs the device and sets the group the listener joins, so the two
		/// always agree.
		/// </summary>
		private const string EVENT_MULTICAST = "226.3.3.3";
		private const int    EVENT_PORT      = 30000;

		private int m_nVidInputCount;
		private int m_nTriggerCount;
		private int m_nOutputCount;
		/// <summary>
		/// Maps an input index to its first stream number: input i is stream i *
		/// m_nEncodersPerInput, so with 2 encoders per input, input 3 is stream 6.
		/// </summary>
		private int m_nEncodersPerInput;

		protected SytatorNvcLiveService  m_liveSvc;
		protected SytatorNvcStateService m_stateSvc;
		protected SytatorNvcTrigSvc      m_trigSvc;
		protected RCPtzService            m_ptzSvc;

		protected UdpConn m_eventConn;

		// Constructor
		public SytatorNvcDevBase( 
			RCDevice device,
			int videoInputs,				// # of video input connectors
			int encodersPerInput,			// # of encoders each with their own stream
			int outputs,					// # of telemetry output ports
			int triggers					// # of trigger inputs
			) :
			base( device )
		{
			// Create services
			m_liveSvc = new SytatorNvcLiveService( videoInputs, encodersPerInput );
			m_stateSvc = new SytatorNvcStateService();
			m_trigSvc = new SytatorNvcTrigSvc();

			// Set basic data
			m_nVidInputCount = videoInputs;
			m_nEncodersPerInput = encodersPerInput;
			m_nTriggerCount = triggers;
			m_nOutputCount = outputs;

			// A null lookup means the parameter was never set, so the default is stored with
			// SetParam and the parameter holds it from then on.
			string strUsername = GetStringParam( "PelviVel.Devices.Param.Username.String" );
			if( strUsername == null )
			{
				strUsername = DEFAULT_USERNAME;
				SetParam( RCParam.FromStringPair( "PelviVel.Devices.Param.Username.String", strUsername ) );
			}

			string strPassword= GetStringParam( "PelviVel.Devices.Param.Password.String" );
			if( strPassword == null )
			{
				strPassword = DEFAULT_PASSWORD;
				SetParam( RCParam.FromStringPair( "PelviVel.Devices.Param.Password.String", strPassword ) );
			}
			
			RegisterService( m_liveSvc );
			RegisterService( m_trigSvc );

			RegisterService( m_stateSvc );

			StartKeepaliveCheck();
		}

		// CreateEventConnection
		private void CreateEventConnection()
		{
			// Any failure, whether the UDP bind or an HTTP update, is only logged. Connected stays
			// true, so the setup is retried only after comms are next lost and restored.
			try
			{
				// Close if the event connection already exists
				if( m_eventConn != null )
				{
					try
					{
						// Closing the old listener first frees the event port before a new one
						// binds to it on reconnect.
						m_eventConn.Close();
					}
					catch  // Ignore any errors
					{
					}
				}

				// Create the event connections and register for events
				// Listen for events to our ip not the devices ip
				m_eventConn = new UdpConn( 
					new NetNode( IPAddress.Any, EVENT_PORT ), 
					string.Format( "Event Connection for {0}", DeviceFriendlyName ), 
					new NetNode( EVENT_MULTICAST, EVENT_PORT ) );

				// Receiving starts before the device is told to send, so messages sent right after
				// the HTTP updates are not missed.
				m_eventConn.StartReceive( new RxDataHandler( OnEventData ) );

				RegisterForEvents();
			}
			catch
			{
				LOG.DEBUG( true, "Failed to register for events for device {0} {1}",
					NetworkAddress , DeviceFriendlyName );
			}
		}

        /// <summary>
        /// Decodes one datagram and raises application events for the changes it reports.
        /// </summary>
        private void OnEventData( byte[] abData, int nCount, DateTime utcTime )
        {
            NVCEventMsg msgEvent = new NVCEventMsg(abData);

            // Every device on the group sends to the same address and port, so this listener also
            // hears other devices. Only messages whose SourceIP matches this device's address are
            // kept.
            NetNode nodeFrom = new NetNode( NetworkAddress );
            if( msgEvent.SourceIP != nodeFrom.Address.ToString() )
            {
                // Ignore events that come from other devices.
                return;
            }

            switch( msgEvent.EventType )
            {
                // The masks hold one bit per input, read with Sys.GetBoolValue, and only inputs
                // whose bit changed raise an event. Taking bit i as input i, PrevMask 101 and
                // CurrentMask 001 change only input 2, to off, which gives VideoLost on stream 2 *
                // m_nEncodersPerInput.
                case "vsignal":
                    if( msgEvent.PrevMask == msgEvent.CurrentMask )
                    {
                        break;
                    }
                    
                    for( int i = 0; i < msgEvent.InputCount; i++ )
                    {
                        if( Sys.GetBoolValue( i, msgEvent.PrevMask ) !=
                            Sys.GetBoolValue( i, msgEvent.CurrentMask ) )
                        {
                            string strEvent;
                            // A set bit means the signal is present, so the change is a restore; a
                            // cleared bit means the signal was lost.
                            if( Sys.GetBoolValue( i, msgEvent.CurrentMask ) )
                            {
                                strEvent = "PelviVel.Devices.Event.VideoRestored";
                            }
                            else
                            {
                                strEvent = "PelviVel.Devices.Event.VideoLost";
                            }

                            // Video events are raised on the first encoder of input i
                            if( !m_liveSvc.CanRaiseEvent( i * m_nEncodersPerInput, strEvent ) )
                            {
                                LOG.INFO( true, "Ignoring video event for device {0}",
                                    this.NetworkAddress );
                                // Skips only this input; the remaining bits of the mask are still
                                // checked.
                                continue;
                            }


                            RaiseEvent( strEvent, i * m_nEncodersPerInput );
                        }
                    }
                    break;

                // A trigger bit changing either way raises TriggerAlarm for that trigger's device
                // ID. A refused trigger ends handling of the whole message.
                case "di":
                    if( msgEvent.PrevMask == msgEvent.CurrentMask )
                    {
                        break;
                    }
                    
                    for( int i = 0; i < msgEvent.InputCount; i++ )
                    {
                        if( Sys.GetBoolValue( i, msgEvent.PrevMask ) !=
                            Sys.GetBoolValue( i, msgEvent.CurrentMask ) )
                        {
                            if( !m_trigSvc.CanRaiseEvent( i, "PelviVel.Devices.Event.TriggerAlarm" ) )
                            {
                                LOG.INFO( true, "Ignoring trigger eventfrom device {0}",
                                    this.NetworkAddress );
                                return;
                            }

                            RaiseEvent( m_trigSvc.GetDeviceID( i ), "PelviVel.Devices.Event.TriggerAlarm" );
                        }
                    }
                    break;

                // The codec number is used directly as the stream number. Only detections raise an
                // event; messages with IsMotionDetected false raise nothing.
                case "md":
                    if( !m_liveSvc.CanRaiseEvent( msgEvent.MotionOnCodecNo, "PelviVel.Devices.Event.MotionDetection" ) )
                    {
                        LOG.INFO( true, "Ignoring motion event form device {0}",
                            this.NetworkAddress );
                        return;
                    }
                    
                    if( msgEvent.IsMotionDetected )
                    {
                        RaiseEvent( "PelviVel.Devices.Event.MotionDetection", msgEvent.MotionOnCodecNo );
                    }
                    break;

                // Health messages are accepted and dropped, matching the multicast=no set in
                // RegisterForEvents.
                case "health":
                    break;
            }
        }

		/// <summary>
		/// Seven HTTP updates run in order. They point the device's multicast notification at the
		/// group and port, enable it, and choose which event rules are multicast. Each response is
		/// closed to free its connection. Any failure throws to CreateEventConnection, and the
		/// later steps are left undone.
		/// </summary>
		private void RegisterForEvents()
		{
			// Set the device to send events to us using multicast
			HttpWebRequest opWebRequest = 
				WebRequest.Create( "http://" + NetworkAddress + 
				"/nvc-cgi/admin/param.cgi?action=update&group=Event.Notify.multicast&ip=" + 
				EVENT_MULTICAST ) as HttpWebRequest;
			opWebRequest.KeepAlive = false;
			opWebRequest.Credentials = new NetworkCredential( Username, Password );
			opWebRequest.GetResponse().Close();

			// And on the port we are listening on
			opWebRequest = 
				WebRequest.Create( "http://" + NetworkAddress + 
				"/nvc-cgi/admin/param.cgi?action=update&group=Event.Notify.multicast&port=" + 
				EVENT_PORT ) as HttpWebRequest;
			opWebRequest.KeepAlive = false;
			opWebRequest.Credentials = new NetworkCredential( Username, Password );
			opWebRequest.GetResponse().Close();
      
			// Enable multicast for the device
			opWebRequest = WebRequest.Create( "http://" + NetworkAddress + 
				"/nvc-cgi/admin/param.cgi?action=update&group=Event.Notify.multicast&enable=yes" ) as HttpWebRequest;
			opWebRequest.KeepAlive = false;
			opWebRequest.Credentials = new NetworkCredential( Username, Password );
			opWebRequest.GetResponse().Close();

			// Enable multicasting of trigger events
			opWebRequest = 
				WebRequest.Create( "http://" + NetworkAddress + 
				"/nvc-cgi/admin/param.cgi?action=update&group=Event.Rule.di&multicast=yes") as HttpWebRequest;
			opWebRequest.KeepAlive = false;
			opWebRequest.Credentials = new NetworkCredential( Username, Password );
			opWebRequest.GetResponse().Close();

			// Enable multicasting of video events
			opWebRequest = 
				WebRequest.Create( "http://" + NetworkAddress + 
				"/nvc-cgi/admin/param.cgi?action=update&group=Event.Rule.video&multicast=yes") as HttpWebRequest;
			opWebRequest.KeepAlive = false;
			opWebRequest.Credentials = new NetworkCredential( Username, Password );
			opWebRequest.GetResponse().Close();

			// Enable multicasting of motion events
			opWebRequest = 
				WebRequest.Create( "http://" + NetworkAddress + 
				"/nvc-cgi/admin/param.cgi?action=update&group=Event.Rule.md&multicast=yes") as HttpWebRequest;
			opWebRequest.KeepAlive = false;
			opWebRequest.Credentials = new NetworkCredential( Username, Password );
			opWebRequest.GetResponse().Close();

			// Disable multicasting of health events
			opWebRequest = 
				WebRequest.Create( "http://" + NetworkAddress + 
				"/nvc-cgi/admin/param.cgi?action=update&group=Event.Rule.health&multicast=no") as HttpWebRequest;
			opWebRequest.KeepAlive = false;
			opWebRequest.Credentials = new NetworkCredential( Username, Password );
			opWebRequest.GetResponse().Close();
        }

		/// <summary>
		/// Resolves the stream number to a device ID through the live service and raises the event
		/// with fixed location and username placeholders.
		/// </summary>
		private void RaiseEvent( string strEvType, int nStreamNo )
		{
			string strDeviceID = m_liveSvc.GetDeviceID( nStreamNo );

			RCEvent evt;
			evt = new RCEvent(
				strEvType,
				DeviceFriendlyName,
				"UnknownLocation",
				"UnknownUsername",
				strDeviceID
				);
			RaiseEvent( evt );
		}

		/// <summary>
		/// A query of the brand group serves as a liveness probe; only whether the request succeeds
		/// matters. The Connected state works as an edge detector. CommsLost is raised only on a
		/// true-to-false change and CommsRestored only on false to true, so repeated failures or
		/// successes raise nothing.
		/// </summary>
		private bool QueryDevice()
		{
		    HttpWebResponse response = null;
			try
			{
				string url = "http://" + NetworkAddress + "/nvc-cgi/admin/param.cgi?action=query&group=Brand.brand";

				HttpWebRequest opWebRequest = WebRequest.Create( url ) as HttpWebRequest;
				opWebRequest.Credentials = new NetworkCredential( Username, Password );
				response = opWebRequest.GetResponse() as HttpWebResponse;
			}
			catch( Exception exp )
			{
			    if( m_stateSvc.GetState( "PelviVel.Devices.States.Connected" ) )
		        {
			        m_stateSvc.SetState( "PelviVel.Devices.States.Connected", false );
			        RaiseEvent( DeviceID, "PelviVel.Devices.Event.CommsLost" );
		        }

			    if( response != null )
			        response.Close();

			    return false;
			}

		    if( response != null )
		        response.Close();

		    // The first success after a loss sets Connected, rebuilds the event connection and
		    // then raises CommsRestored. The first success ever does the same if Connected starts
		    // false.
		    if( !m_stateSvc.GetState( "PelviVel.Devices.States.Connected" ) )
			{
				// Restore comms
				m_stateSvc.SetState( "PelviVel.Devices.States.Connected", true );

				// Set up event stuff
				CreateEventConnection();

			    RaiseEvent( DeviceID, "PelviVel.Devices.Event.CommsRestored" );
			}

			return true;
		}

		/// <summary>
		/// The serial variant offers Direct plus nine serial protocols. Otherwise only Direct over
		/// IP is offered, and Init also gets "direct" and 1. The template's two placeholders are
		/// filled by the PTZ service.
		/// </summary>
		protected void ConstructPtzService( int inputs, int encodersPerInput, bool serial )
		{
			m_ptzSvc = new RCPtzService( inputs, encodersPerInput );
			this.RegisterService( m_ptzSvc );
			if( serial )
			{
				m_ptzSvc.Init( this, "/sytator/NVC/{0}/serial/sink/{1}",
					new RCDevPtzProtocol( "Direct", "IP", "direct" ),
					new RCDevPtzProtocol( "All-View Serial", "Serial", "allviewv1" ),
					new RCDevPtzProtocol( "All-View V3 Serial", "Serial", "overview" ),
					new RCDevPtzProtocol( "BBV Serial", "Serial", "bbv" ),
					new RCDevPtzProtocol( "C-Dome Serial", "Serial", "cdomev1" ),
					new RCDevPtzProtocol( "Privaza-PT Serial", "Serial", "ganzptv32" ),
					new RCDevPtzProtocol( "Pelco D Serial", "Serial", "pelcod" ),
					new RCDevPtzProtocol( "Pelco P Serial", "Serial", "pelcop" ),
					new RCDevPtzProtocol( "Sensormatic Serial", "Serial", "sensormatic" ),
					new RCDevPtzProtocol( "Vicon Serial", "Serial", "vicon" )
					);
			}
			else
			{
				m_ptzSvc.Init( this, "/sytator/NVC/{0}/serial/sink/{1}", "direct", 1,
					new RCDevPtzProtocol( "Direct", "IP", "direct" )
					);
			}
		}

		/// <summary>
		/// The nested finally blocks close the event connection even if StopKeepaliveCheck throws,
		/// and they run base.Dispose in every case. Nulling the field stops a second Dispose from
		/// closing the connection again.
		/// </summary>
		protected override void Dispose( bool isDisposing )
		{
			try
			{
				if( isDisposing )
				{
					try
					{
						StopKeepaliveCheck();
					}
					finally
					{
						if( m_eventConn != null )
						{
							m_eventConn.Close();
							m_eventConn = null;
						}
					}
				}
			}
			finally
			{
				// Call Dispose in the base class
				base.Dispose( isDisposing );
			}
		}

		/// <summary>
		/// A reconnect attempt runs the full probe, so on success it also sets Connected, rebuilds
		/// the event listener and raises CommsRestored.
		/// </summary>
		protected internal override bool DoDeviceReconnect()
		{
			return QueryDevice();
		}

		/// <summary>
		/// Each liveness check runs the full probe too, so reading this property can change
		/// Connected and raise comms events.
		/// </summary>
		protected internal override bool IsDeviceAlive
		{
			get
			{
				return QueryDevice();
			}
		}

		/// <summary>
		/// This returns the count passed to the constructor. Event handling bounds trigger indexes
		/// through m_trigSvc.CanRaiseEvent rather than through this count.
		/// </summary>
		public int TriggerCount
		{
			get
			{
				return m_nTriggerCount;
			}
		}

		public int OutputCount
		{
			get
			{
				return m_nOutputCount;
			}
		}
	}
}
