/*
 * Base for Welvara cameras. The constructor registers live and state services, publishes the
 * /setup/ page as ConfigUrl and starts the keepalive check. Liveness is an ICMP ping of the
 * network address, retried once. The Connected flag in the state service makes sure CommsLost and
 * CommsRestored are raised only when it changes.
 */
using System.Net.NetworkInformation;

using JaldeMex.CCTV;
using JaldeMex.CCTV.NetDevice;

namespace JaldeMex.CCTV.NetDevice.Welvara
{
	internal abstract class WelvaraDevBase : RCNetDeviceBase
	{
		#region RCDevice Types
		public const string DevSubType = RCDevConst.SubTypes.Camera;
		#endregion

		private WelvaraLiveService m_liveSvc;
		private WelvaraStateService m_stateSvc;
		private Ping m_ping;

		protected WelvaraDevBase( RCDevice device, int videoInputs )
			: base( device )
		{
			m_liveSvc = new WelvaraLiveService( videoInputs );
			m_stateSvc = new WelvaraStateService();

			RegisterService( m_liveSvc );
			RegisterService( m_stateSvc );

			RCParam param = new RCParam(
				RCDevConst.Params.ConfigUrl,
				string.Format( "http://{0}/setup/", NetworkAddress ) );
			SetParam( param );

			m_ping = new Ping();
			// Called last, after m_ping and m_stateSvc exist, since QueryDevice uses both.
			StartKeepaliveCheck();
		}

		private bool QueryDevice()
		{
			PingReply reply = m_ping.Send( NetworkAddress );
			if( reply.Status != IPStatus.Success )
			{
				// Retry once before reporting the device as lost
				reply = m_ping.Send( NetworkAddress );
				if( reply.Status != IPStatus.Success )
				{
					// Two failed pings in a row mark the device lost, and CommsLost fires only on
					// the change from connected to lost.
					if( m_stateSvc.GetState( RCDevConst.States.Connected ) )
					{
						m_stateSvc.SetState( RCDevConst.States.Connected, false );
						RaiseEvent( DeviceID, RCConst.General.CommsLost );
					}
					return false;
				}
			}
			// A success on either ping counts as reachable; CommsRestored fires once, on the
			// change back to connected.
			if( !m_stateSvc.GetState( RCDevConst.States.Connected ) )
			{
				m_stateSvc.SetState( RCDevConst.States.Connected, true );
				RaiseEvent( DeviceID, RCConst.General.CommsRestored );
			}
			return true;
		}

		/// <summary>
		/// Reconnect and the alive check run the same ping, so each can change state and raise an
		/// event.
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
	}
}
