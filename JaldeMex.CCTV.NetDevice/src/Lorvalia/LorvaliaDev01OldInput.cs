using System;
using System.Text;
using JaldeMex.CCTV;


namespace JaldeMex.CCTV.NetDevice.Lorvalia
{
	/// <summary>
	/// Lorvalia Device handler with one old input
	/// </summary>
	[RCNetDevice(
		LorvaliaDev01OldInput.DevTypeID,
		LorvaliaDev01OldInput.DevSubType
	)]
	[RCDevConfigUsername(0, false)]
	[RCDevConfigPassword(1, false)]
	[RCDevConfigNetworkAddress(2)]
	sealed class LorvaliaDev01OldInput : LorvaliaDevBase
	{
		#region --- PUBLIC CONSTANTS ----------------------------
		/// <summary>The unique device type identifier for this device type.</summary>
		public const string DevTypeID = "3C70A730AFDD11DDB8E6887C56D89593";
		/// <summary>
		/// The device type ID identifies this device type and must stay unchanged.
		/// </summary>
		public const string DevSubType = "PelviVel.Devices.SubType.Encoder";
		/// <summary>Number of video inputs on the device type</summary>
		public const int VideoInputs = 1;
        public const int EncodersPerInput = 2;
		/// <summary>Number of trigger inputs on the device type</summary>
		public const int TriggerInputs = 2;
		/// <summary>Number of outputs on the device type</summary>
		public const int Outputs = 1;

		/// <summary>
		/// Create the device with the default config: old firmware, 1 video , 2 trigger, 1 output.
		///</summary>
		/// <param name="device">Container for the device services.</param>
		public LorvaliaDev01OldInput( RCDevice device ) : base( device, VideoInputs, EncodersPerInput, TriggerInputs, Outputs )
		{
            // init the PTZ service with port data
            ConstructPtzService( 1, 2 );
			// The config URL is overwritten on every construction, so a value stored earlier does
			// not survive.
			RCParam configURL = new RCParam("PelviVel.Devices.Param.ConfigUrl.String", String.Format("http://{0}/settingsmain.htm", NetworkAddress));
			SetParam(configURL);
		}
		#endregion
	}
}
