/*
 * Declares a single-input Dechmont device type whose configuration attributes list username,
 * password, network address, a UDP or TCP transport, and an H264 or MJPEG codec.
 */
namespace JaldeMex.CCTV.NetDevice.Dechmont
{
  [RCNetDeviceAttribute("2ABED1297E4547E8B52E048AC81C1619")]
  [RCDevConfigUsernameAttribute(0, false)]
  [RCDevConfigPasswordAttribute(1, false)]
  [RCDevConfigNetworkAddress(2)]
  [RCDevConfigTransport(3,"UDP","TCP")]
  [RCDevConfigCodec(4,"H264","MJPEG")]    
  sealed class DechmontH264Dev01Input : DechmontDevBase
  {
    /// <summary>
    /// Repeats the identifier given to RCNetDeviceAttribute above.
    /// </summary>
    public const string DevTypeID="2ABED1297E4547E8B52E048AC81C1619";
    public const int VideoInputs = 1;

    public DechmontH264Dev01Input(RCDevice device) : base(device, VideoInputs) { }
  }
}
