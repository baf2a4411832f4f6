/*
 * Declares a single-input Dechmont device type whose configuration takes a username, password and
 * network address. It hands its one video input to the shared Dechmont base.
 */
namespace JaldeMex.CCTV.NetDevice.Dechmont
{
    [RCNetDevice(DevTypeID)]
    [RCDevConfigUsername(0, false)]
    [RCDevConfigPassword(1, false)]
    [RCDevConfigNetworkAddress(2)]
    internal sealed class DechmontDev01Input : DechmontDevBase
    {
        public const string DevTypeID = "607F228B58354146843F061D00197613";
        public const int VideoInputs = 1;

        // Constructions
        public DechmontDev01Input(RCDevice device) : base(device, VideoInputs) {
        }
    }
}
