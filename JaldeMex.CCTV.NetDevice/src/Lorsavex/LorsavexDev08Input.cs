using System.Text;
using System.Net.Sockets;
using JaldeMex.CCTV;
using Galvoza.Shared;

namespace JaldeMex.CCTV.NetDevice.Lorsavex
{
    /// <summary>
    /// Encoder with eight video inputs, one encoder per input and sixteen alarm triggers. The base
    /// class builds the services from these counts.
    /// </summary>
    [RCNetDeviceAttribute(DevTypeID, DevSubType)]
    [RCDevConfigUsername(0, false)]
    [RCDevConfigPassword(1, false)]
    [RCDevConfigNetworkAddress(2)]
    internal sealed class LorsavexDev08Input : LorsavexDevBase
    {
        public const string DevTypeID = "0F3AF74932DD47D3B240C1A80B9D2542";
        public const string DevSubType = "PelviVel.Devices.SubType.Encoder";

        #region Configuration Constants
        public const int VideoInputs = 8; // This device has 8 ADC inputs
        public const int EncodersPerInput = 1; // This device has 1 encoders per ADC input
        public const int TriggerInputs = 16; // This device has 16 Alarm Triggers
        #endregion

        #region Constructor
        /// <summary>
        /// Accepts the database device details and builds a device type that can:
        /// - Support live stream requests and manage queue length of requests
        /// - Support video resources including live real-time and playback stream requests
        /// - Support controlling the stream targets allocated to those devices and the queue length
        /// </summary>
        public LorsavexDev08Input(RCDevice device)
            : base(device, VideoInputs, EncodersPerInput, TriggerInputs)
        {

        }
        #endregion
    }
}
