using System;
using System.Net.Sockets;
using Galvoza.NetMedEx.Utility;
using Galvoza.Core;
using Galvoza.Shared;

namespace JaldeMex.CCTV.NetDevice.Uphall
{
    /// <summary>
    /// Defines a basic One Input Direct PTZ Camera device.
    /// Provides PTZ protocol support for IP and RS485 Direct PTZ
    /// Supports resolutions and codecs of the device.
    /// Device descriptor string as per the below attributes.
    /// </summary>
    [RCNetDevice(DevTypeID, DevSubType)]
    [RCDevConfigNetworkAddress(2)]
    [RCDevConfigUsername(0, false)]
    [RCDevConfigPassword(1, false)]
    internal sealed class UphallDev01InputDirectPtz : UphallDevBase
    {
        public const string DevTypeID = "5C726D58858411DD9BE2BA2856D89593";
        public const string DevSubType = "PelviVel.Devices.SubType.Camera";
        //
        //  ConfigUrl, Format: http://(deviceip/setup/config.html
        //

        public const int VideoInputs = 1;
        public const int EncodersPerInput = 1;
        public const int Outputs = 0;
    	/// <summary>
    	/// There are no alarm inputs or outputs, so the base class sets up no trigger service for
    	/// this device.
    	/// </summary>
    	public const int Inputs = 0;

        private RCPtzService m_ptzSvc;

        #region Constructor
        /// <summary>
        /// The PTZ service is built here so that it is registered before the device is used.
        /// </summary>
        public UphallDev01InputDirectPtz(RCDevice device)
            : base(device, VideoInputs, EncodersPerInput, Outputs, Inputs)
        {
            ConstructPtzService(VideoInputs, EncodersPerInput);
	        RCParam ConfigUrl = new RCParam("PelviVel.Devices.Param.ConfigUrl.String", string.Format("http://{0}/setup/config.html", NetworkAddress));
    		SetParam(ConfigUrl);
        }
        #endregion
        #region Internal Functions
        private void ConstructPtzService(int inputs, int encodersPerInput)
        {
            m_ptzSvc = new RCPtzService(inputs, encodersPerInput);
            RegisterService(m_ptzSvc);

            // The pattern is filled with the device address and the sink index to give each PTZ
            // target.
            m_ptzSvc.Init(this, "/uphall/{0}/serial/sink/{1}", "direct", 1,
              new RCDevPtzProtocol("Direct", "IP", "direct"));
        }

        #endregion
    }
}
