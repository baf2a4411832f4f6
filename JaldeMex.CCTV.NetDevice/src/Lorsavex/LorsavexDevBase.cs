/*
 * Shared base for Lorsavex devices. The constructor builds and registers live, trigger and state
 * services, sized by the counts the subclass passes in. It then takes the SDK event manager
 * singleton and starts the base class's keepalive check. Liveness is judged by an authenticated
 * HTTP system-info request. The state service's Connected flag records the last result, so
 * CommsLost and CommsRestored are raised only when that result changes. The motion and trigger
 * handlers map an SDK event source back to a service index and raise the matching event for that
 * sub-device.
 */
using System;
using System.Net;
using System.IO;

using JaldeMex.CCTV.NetDevice;

namespace JaldeMex.CCTV.NetDevice.Lorsavex
{
	internal abstract class LorsavexDevBase : RCNetDeviceBase
	{		
		private LorsavexLiveService m_liveSvc;
		private LorsavexTrigService m_trigSvc;
		private LorsavexStateService m_stateSvc;

		private global::Galvoza.Core.Events.EventManager m_sdkEventMgr;

		protected LorsavexDevBase( RCDevice device, int videoInputs, int encodersPerInput, int triggerInputs )
			: base( device )											
		{
			m_liveSvc = new LorsavexLiveService( videoInputs, encodersPerInput );
			m_trigSvc = new LorsavexTrigService( triggerInputs );
			m_stateSvc = new LorsavexStateService();
						
			RegisterService( m_liveSvc );
			RegisterService( m_trigSvc );
			RegisterService( m_stateSvc );

			m_sdkEventMgr = global::Galvoza.Core.Events.EventManager.GetInstance();
										
			// Called last, after m_stateSvc exists, since QueryDevice reads and writes it.
			StartKeepaliveCheck();
		}

		#region C# SDK Event Handlers
		private void OnConnectComplete( IAsyncResult asyncResult )
		{
			try
			{
				m_sdkEventMgr.EndConnect( asyncResult );
			}
			catch( Exception ex )
			{
				LOG.WARN( true, "Unable to listen for events for {0}:\n{1}", FullName, ex.ToString() );
			}
		}

		private void OnMotionTriggerEvent( object sender, global::Galvoza.Shared.Events.EventListenerArgs args )
		{
			string evt = RCConst.LiveEvents.MotionDetection;
			// Scans for the index whose motion target equals the event source. If that index may
			// not raise the event, the search stops with nothing raised. If no index matches,
			// nothing is raised either.
			for( int index = 0; index < m_liveSvc.Count; ++index )
			{
				if( m_liveSvc.MotionTarget( index ) == args.Source )
				{
					if( !m_liveSvc.CanRaiseEvent( index, evt ) ) break;
					string deviceId = m_liveSvc.GetDeviceID( index );
					this.RaiseEvent( deviceId, evt );
					return;
				}
			}
		}

		private void OnBioTriggerEvent( object sender, global::Galvoza.Shared.Events.EventListenerArgs args )
		{
			string evt = RCDevConst.Events.TriggerAlarm;
			// Same matching as the motion handler, but against trigger targets and raising
			// TriggerAlarm.
			for( int index = 0; index < m_trigSvc.Count; ++index )
			{
				if( m_trigSvc.TriggerTarget( index ) == args.Source )
				{
					if( !m_trigSvc.CanRaiseEvent( index, evt ) ) break;
					string deviceId = m_trigSvc.GetDeviceID( index );
					this.RaiseEvent( deviceId, evt );
					return;
				}
			}
		}
		#endregion

		private string EventMgrTarget
		{ 
			get 
			{ 
				return string.Format( "/lorsavex/{0}", NetworkAddress );
			} 
		}
						
		/// <summary>
		/// Sends SYSTEM_INFO with the configured credentials and never reads the response body. Any
		/// exception counts as unreachable, including an HTTP error status, which GetResponse
		/// reports by throwing.
		/// </summary>
		private bool QueryDevice()
		{
			HttpWebResponse response = null;
			try
			{
				string cmd = "SYSTEM_INFO";
				String url = String.Format( "http://{0}/cgi-bin/cmd/system?{1}", NetworkAddress, cmd );
				HttpWebRequest request = WebRequest.Create( url ) as HttpWebRequest;
				request.Credentials = new NetworkCredential( Username, Password );
				response = request.GetResponse() as HttpWebResponse;
			}
			catch( Exception )
			{
				// Only the change from connected to lost raises CommsLost, so repeated failures
				// raise it once.
				if( m_stateSvc.GetState( RCDevConst.States.Connected ) )
				{
					m_stateSvc.SetState( RCDevConst.States.Connected, false );
					this.RaiseEvent( DeviceID, RCConst.General.CommsLost );
				}
				if( response != null ) response.Close();
				return false;
			}
			if( response != null ) response.Close();
			// Only the change from lost to connected raises CommsRestored.
			if( !m_stateSvc.GetState( RCDevConst.States.Connected ) )
			{
				m_stateSvc.SetState( RCDevConst.States.Connected, true );
				RaiseEvent( DeviceID, RCConst.General.CommsRestored );
			}
			return true;
		}

		protected override void Dispose( bool isDisposing )
		{
			try
			{
			}
			finally
			{
				base.Dispose( isDisposing );
			}
		}

		/// <summary>
		/// Reconnect and the alive check run the same query, so each call can update Connected and
		/// raise an event.
		/// </summary>
		protected internal override bool DoDeviceReconnect()
		{
			return QueryDevice();
		}

		protected internal override bool IsDeviceAlive
		{
			get
			{
				return QueryDevice();
			}
		}
	}
}
