/*
 * Single-input PTZ dome camera type that adds one PTZ control service to the Welvara base and sets
 * its PTZ parameters. These are an enabled-index list, kept if already configured, one supported
 * IP protocol with "direct" selected, and PTZ address 1.
 */
using System.Net.NetworkInformation;

using JaldeMex.CCTV;
using JaldeMex.CCTV.NetDevice;

namespace JaldeMex.CCTV.NetDevice.Welvara
{
	[JaldeMex.CCTV.NetDevice.RCNetDevice( DevTypeID, WelvaraPtzDomeDev.DevSubType )]
    [RCDevConfigUsername(0, false)]
    [RCDevConfigPassword(1, false)]
    [RCDevConfigNetworkAddress(2)]
	internal sealed class WelvaraPtzDomeDev : WelvaraDevBase
	{
		public const string DevTypeID = "694836E329644321A2580A9FBCEBA413";

		#region Device Installation
		#region Capabilities
		public const int VideoInputs = 1;
		#endregion

		public const int PTZControls = 1;
		#endregion

		private WelvaraPtzService m_ptzService;

		public WelvaraPtzDomeDev( RCDevice device )
			: base( device, VideoInputs )
		{
			m_ptzService = new WelvaraPtzService( PTZControls );

			RCParam param;
			// PTZ Enable
			param = GetParam( RCDevConst.Params.PtzEnabledIndexes );
			// An existing PtzEnabledIndexes value is kept. The protocol list, protocol and address
			// are overwritten on every construction.
			if( param == null )
			{
				param = new RCParam( RCDevConst.Params.PtzEnabledIndexes, new string[] { "Enabled" } );
				SetParam( param );
			}
			// PTZ Protocol
			param = new RCParam( RCDevConst.Params.PtzProtocolSupported
				, new RCDevPtzProtocolList( new RCDevPtzProtocol[]{
					new RCDevPtzProtocol( "SpectraIV-IP", "IP", "direct" )
				} ) );
			SetParam( param );

			param = new RCParam( RCDevConst.Params.PtzProtocol, "direct" );
			SetParam( param );
			// PTZ Address
			param = new RCParam( RCDevConst.Params.PtzAddress, 1 );
			SetParam( param );

			// Registered last, after the PTZ parameters are in place.
			RegisterService( m_ptzService );
		}
	}
}
