namespace JaldeMex.CCTV.NetDevice.Lorvalia
{
	/// <summary>
	/// The 1-input model of the LorvaliaDev02Input family: the same encoders per input, triggers and
	/// output as its 2-input sibling.
	/// </summary>
	[RCDevConfigUsername(0, false)]
	[RCDevConfigPassword(1, false)]
	[RCDevConfigNetworkAddress(2)]
	[RCNetDevice( DevTypeID, LorvaliaDev01Input.DevSubType )]
	internal sealed class LorvaliaDev01Input : LorvaliaDevBase
	{
		public const string DevTypeID = "003DE4E5315142348A11BA95970543D2";

		#region RCDevice Types
		public const string DevSubType = RCDevConst.SubTypes.Encoder;
		#endregion

		#region Device Installation
		#region Capabilities
		public const int VideoInputs = 1;
		public const int EncodersPerInput = LorvaliaDev02Input.EncodersPerInput;
		public const int TriggerInputs = LorvaliaDev02Input.TriggerInputs;

		public const int Outputs = LorvaliaDev02Input.Outputs;
		#endregion
		#endregion

		public LorvaliaDev01Input( RCDevice device )
			: base( device, VideoInputs, EncodersPerInput, TriggerInputs, Outputs )
		{
			ConstructPtzService( VideoInputs, EncodersPerInput );

			RCParam param = new RCParam( 
				RCDevConst.Params.ConfigUrl, 
				string.Format( "http://{0}/inner_frmset02.html", NetworkAddress ) );
			SetParam( param );
		}
	}
}
