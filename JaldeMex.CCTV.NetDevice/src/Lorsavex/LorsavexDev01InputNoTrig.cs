/*
 * Declares an encoder device type with one input, one encoder per input and no triggers. Its
 * configuration prompts are username, password and network address, in that order, and it
 * publishes its web configuration page as the ConfigUrl parameter.
 */
using System.Text;

using JaldeMex.CCTV;
using JaldeMex.CCTV.NetDevice;

namespace JaldeMex.CCTV.NetDevice.Lorsavex
{
	[JaldeMex.CCTV.NetDevice.RCNetDevice( DevTypeID, LorsavexDev01InputNoTrig.DevSubType )]
    [RCDevConfigUsername(0, false)]
    [RCDevConfigPassword(1, false)]
    [RCDevConfigNetworkAddress(2)]
	internal sealed class LorsavexDev01InputNoTrig : LorsavexDevBase
	{
		public const string DevTypeID = "E1A7A9C9CA53493790D6D1D944B944DC";

		#region RCDevice Types
		public const string DevSubType = RCDevConst.SubTypes.Encoder;
		#endregion

		#region Device Installation
		#region Capabilities
		public const int VideoInputs = 1;
		public const int EncodersPerInput = 1;
		public const int TriggerInputs = 0;
		#endregion
		#endregion

		public LorsavexDev01InputNoTrig( RCDevice device )
			: base( device, VideoInputs, EncodersPerInput, TriggerInputs )
		{		
			// The URL is built from NetworkAddress as it stands at construction time.
			RCParam param = new RCParam( 
				RCDevConst.Params.ConfigUrl, 
				string.Format( "http://{0}/cgi-bin/videoconfiguration.cgi", NetworkAddress ) );
			SetParam( param );
		}
	}
}
