/*
 * Declares a Lorsavex encoder device type with one video input, one encoder per input and two
 * trigger inputs, configured by username, password, network address and an MPEG4 or MJPEG codec.
 */
using System.Text;

namespace JaldeMex.CCTV.NetDevice.Lorsavex
{
  [RCNetDeviceAttribute("3481684953A1421DA1C4D05C8F17ADF8", "PelviVel.Devices.SubType.Encoder")]
  [RCDevConfigUsernameAttribute(0, false)]
  [RCDevConfigPasswordAttribute(1, false)]
  [RCDevConfigNetworkAddress(2)]
  [RCDevConfigCodec(3, "MPEG4", "MJPEG")]
  sealed class LorsavexDev01Input : LorsavexDevBase
  {
    public const string DevTypeID="3481684953A1421DA1C4D05C8F17ADF8";
    /// <summary>
    /// Repeats the subtype string given to RCNetDeviceAttribute above.
    /// </summary>
    public const string DevSubType = "PelviVel.Devices.SubType.Encoder";
    public const int VideoInputs = 1;
    public const int EncodersPerInput = 1;
    public const int TriggerInputs = 2;

    public LorsavexDev01Input(RCDevice device) : base(device, VideoInputs, EncodersPerInput, TriggerInputs) { }
  }
}
