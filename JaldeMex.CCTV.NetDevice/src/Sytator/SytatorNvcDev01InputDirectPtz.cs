using System;
using Galvoza.Core;

namespace JaldeMex.CCTV.NetDevice.Sytator
{
    /// <summary>
    /// Defines a basic One Input Direct PTZ Camera device.
    /// Provides PTZ protocol support for IP and RS485 Direct PTZ
    /// Supports resolutions and codecs of the device.
    /// Device descriptor string as per the below attributes.
    /// </summary>
    [RCNetDevice(DevTypeID, DevSubType)]
    [RCDevConfigUsername(0, false)]
    [RCDevConfigPassword(1, false)]
    [RCDevConfigNetworkAddress(2)]
    [RCDevConfigCodec(4, new string[] { "MPEG4", "MJPEG", "H264" })]
    [RCDevConfigTransport(3, new string[] { "UDP", "TCP", "Multicast" })]
    internal sealed class SytatorNvcDev01InputDirectPtz : SytatorNvcDevBase
    {
        public const string DevTypeID = "D035DAF353DF49339D7319F9B6AEDE0E";
        public const string DevSubType = "PelviVel.Devices.SubType.Camera";
        //
        //  ConfigUrl, Format: http://(deviceip/ 
        //

        public const int VideoInputs = 1;
        public const int EncodersPerInput = 2;
        public const int Outputs = 1;
        public const int Inputs = 1;
        #region Constructor
        // The PTZ service must be built in the constructor so that it exists before the device is
        // used.
        public SytatorNvcDev01InputDirectPtz(RCDevice device)
            : base(device, VideoInputs, EncodersPerInput, Outputs, Inputs)
        {
            ConstructPtzService(VideoInputs, EncodersPerInput, false);
            // The config link is built from the address known at construction, so a later address
            // change leaves it out of date.
            RCParam ConfigUrl = new RCParam("PelviVel.Devices.Param.ConfigUrl.String", string.Format("http://{0}/", NetworkAddress));
            SetParam(ConfigUrl);
        }
        #endregion
    }
}
