/*
 * Single-input camera variant that passes one video input, one encoder per input and no trigger
 * inputs to its base device and adds nothing of its own.
 */
using JaldeMex.CCTV;

namespace JaldeMex.CCTV.NetDevice.Lorsavex {
    [RCNetDevice(DevTypeID, DevSubType)]
    [RCDevConfigUsername(0), RCDevConfigPassword(1), RCDevConfigNetworkAddress(2)]
    internal sealed class LorsavexDevCam : LorsavexDevBase {

		public const string DevTypeID = "B643435286CB4DB69BE937EA83FFFC57";
        public const string DevSubType = "PelviVel.Devices.SubType.Camera";
        public const int VideoInputs = 1;
        public const int EncodersPerInput = 1;
        public const int TriggerInputs = 0;

        public LorsavexDevCam(RCDevice device)
            : base(device, VideoInputs, EncodersPerInput, TriggerInputs) {
		}

	}
}
