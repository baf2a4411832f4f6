using System;
using JaldeMex.CCTV.NetDevice;

namespace JaldeMex.CCTV.NetDevice.Uphall
{

/// <summary>
/// Attribute arguments give the order of configuration fields, so the username field is shown
/// first, the password second and the network address third.
/// </summary>
[JaldeMex.CCTV.RCDevConfigNetworkAddress(2)]

[RCNetDevice("82CD2B0015924216AE0BBAC437D1369F", JaldeMex.CCTV.RCConst.Devices_SubType_Camera)]

[JaldeMex.CCTV.RCDevConfigUsername(0, false)]

[JaldeMex.CCTV.RCDevConfigPassword(1, false)]

internal sealed class UphallDev01Input : UphallDevBase
{

    /// <summary>
    /// Identifier representing a UphallDev01Input device
    /// </summary>
    public const string DevTypeID = "82CD2B0015924216AE0BBAC437D1369F";

    /// <summary>
    /// Identifier representing the sub type of a UphallDev01Input device
    /// </summary>
    public const string DevSubType = JaldeMex.CCTV.RCConst.Devices_SubType_Camera;

    /// <summary>
    /// The number of video inputs
    /// </summary>
    public const int VideoInputs = 1;

    /// <summary>
    /// The number of encoders per input
    /// </summary>
    public const int EncodersPerInput = 1;

    /// <summary>
    /// The number of output pins
    /// </summary>
    public const int Outputs = 1;

    /// <summary>
    /// The number of input pins
    /// </summary>
    public const int Inputs = 1;


    /// <summary>
    /// Initializes a new instance of the <c>UphallDev01Input</c> class.
    /// </summary>
    /// <param name="device">The device to bind to this instance</param>
    public UphallDev01Input(JaldeMex.CCTV.RCDevice device)
        : base(device, VideoInputs, EncodersPerInput, Outputs, Inputs)
    {
        // The setup page link is built from NetworkAddress as it stands when the constructor runs.
        // A later change to the address does not rebuild it.
        JaldeMex.CCTV.RCParam param = new JaldeMex.CCTV.RCParam(JaldeMex.CCTV.RCDevConst.Params.ConfigUrl, String.Format("http://{0}/setup/config.html", NetworkAddress));
        SetParam(param);
    }
}
}
