using System;

namespace JaldeMex.CCTV.NetDevice.Rensavan {
    [RCNetDevice(DevTypeID, DevSubType)]
    internal sealed class RensavanDev16Input : RensavanDev {
        /// <summary>
        /// Device Type ID for 16 input devices.
        /// </summary>
        public const string DevTypeID = "2E748896AB164d8C9F9265DC6A333F24";

        /// <summary>
        /// 16 Video Inputs
        /// </summary>
        public const int VideoInputs = 16;

        /// <summary>
        /// 16 Trigger Inputs
        /// </summary>
        public const int TriggerInputs = 16;

        /// <summary>
        /// 4 Relay Outputs
        /// </summary>
        public const int Outputs = 4;


        /// <summary>
        /// Outputs is passed to the base, but the base builds no output service from it.
        /// </summary>
        public RensavanDev16Input(RCDevice device)
            : base(device, VideoInputs, TriggerInputs, Outputs) {
		}

	}
}
