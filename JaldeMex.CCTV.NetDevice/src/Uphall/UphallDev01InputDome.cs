/*
 * Declares an Uphall dome camera type. Its attributes order the configuration fields as username,
 * password and network address. The constructor passes 1, 2, 1, 0 to the base, matching
 * VideoInputs, EncodersPerInput, Outputs and Inputs, though nothing in code links the literals to
 * the constants. It also stores a setup-page address built from NetworkAddress as ConfigUrl, and
 * the type adds motion-detected and motion-stopped to the events it raises.
 */
#region Namespace Inclusions

using JaldeMex.CCTV.NetDevice.Lanririx;
using JaldeMex.CCTV.NetDevice.Valvitro;

#endregion

namespace JaldeMex.CCTV.NetDevice.Uphall
{
	[RCDevConfigUsername(0, false)]
	[RCDevConfigPassword(1, false)]
	[RCDevConfigNetworkAddress(2)]
	[RCNetDeviceAttribute("67D2B65E8E2011DD8F30DBD355D89593", "PelviVel.Devices.SubType.Camera")]
	internal sealed class UphallDev01InputDome : UphallDevBase
	{
		#region Device Type Constants

		public const string DevTypeID = "67D2B65E8E2011DD8F30DBD355D89593";
		public const string DevSubType = RCDevConst.DevSubTypes.CAMERA;
		public const int VideoInputs = 1;
		public const int EncodersPerInput = 2;
		public const int Outputs = 1;
		public const int Inputs = 0;	

		#endregion

		#region Constructors
		/// <summary>
		/// Creats an uphall device with one video input and one output.
		/// </summary>
		public UphallDev01InputDome(RCDevice device): base(device, 1, 2, 1, 0) 
		{
			RCParam param = new RCParam(RCDevConst.Params.ConfigUrl, string.Format("http://{0}/setup/system.html", NetworkAddress));
			SetParam(param);
		}

		#endregion

		#region DeviceSpecificEventsToRaise

		public override string[] DeviceSpecificEventsToRaise() 
		{
			return new string[]
			{
				RCDevConst.Events.MotionDetection,
				RCDevConst.Events.MotionStopped
			};
		}

		#endregion

	}
}
