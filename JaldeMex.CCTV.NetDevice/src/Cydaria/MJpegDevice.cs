/*
 * Defines a camera-subtype device class that carries the RCNetDevice attribute and single-RCDevice
 * constructor the device manager scans for, and registers one MJpegLiveSvc service.
 */
using JaldeMex.CCTV;

namespace JaldeMex.CCTV.NetDevice.Cydaria
{
    [RCDevConfigUsername(0, false)]
    [RCDevConfigPassword(1, false)]
    [RCDevConfigNetworkAddress(2)]
    [RCNetDevice("F255C2135E614646A4B1FA28898C8054", "PelviVel.Devices.SubType.Camera")]
    class MJpegDevice : BaseDevice
    {
        public MJpegDevice(RCDevice device) : base(device)
        {
            RegisterService(new MJpegLiveSvc());
        }
    }
}
