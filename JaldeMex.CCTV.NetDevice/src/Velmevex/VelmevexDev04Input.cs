namespace JaldeMex.CCTV.NetDevice.Velmevex
{
    /// <summary>
    /// DVR with four video inputs, four triggers and four outputs.
    /// </summary>
    [RCNetDeviceAttribute(VelmevexDev04Input.DevTypeID,
        "PelviVel.Devices.SubType.DVR")]
    internal sealed class VelmevexDev04Input : VelmevexDev
    {
        public const string DevTypeID = "46BA4C22DEE64e7e90D3953BF10E6CD3";

        public const int VideoInputs = 4;
        public const int TriggerInputs = 4;
        public const int Outputs = 4;

        public VelmevexDev04Input(RCDevice device)
            : base(device, VideoInputs, TriggerInputs, Outputs)
        {
        }
    }
}
