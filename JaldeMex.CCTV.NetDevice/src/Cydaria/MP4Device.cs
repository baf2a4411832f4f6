/*
 * Camera device that registers an MP4 live service in addition to whatever its base device sets
 * up.
 */
namespace JaldeMex.CCTV.NetDevice.Cydaria {
    [RCNetDevice("561E924FBC924BA498D7740161BC4634", "PelviVel.Devices.SubType.Camera")]
	[RCDevConfigNetworkAddress(2), 
	RCDevConfigPassword(1), 
	RCDevConfigUsername(0)]
	internal class MP4Device : BaseDevice {

        public MP4Device(RCDevice device)
            : base(device) { 
			RegisterService(new MP4LiveSvc());
		}

	}
}
