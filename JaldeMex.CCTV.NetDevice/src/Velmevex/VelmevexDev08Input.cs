
/*
 * Declares a DVR device type tagged with a type ID and subtype attribute, which fixes its input,
 * trigger and output counts and otherwise relies entirely on VelmevexDev.
 */
using Galvoza;
using Galvoza.Core;
using Galvoza.Shared;
using Galvoza.Core.Data;



namespace JaldeMex.CCTV.NetDevice.Velmevex
{
    /// <summary>
    /// DVR with eight video inputs, eight triggers and eight outputs.
    /// </summary>
    [RCNetDeviceAttribute(VelmevexDev08Input.DevTypeID,
        "PelviVel.Devices.SubType.DVR")]
    internal sealed class VelmevexDev08Input : VelmevexDev
    {
        /// <summary>
        /// Read by the RCNetDeviceAttribute on this class.
        /// </summary>
        public const string DevTypeID = "55E7151FFFAF4a6c89462E691B83F1B8";

        public const int VideoInputs = 8;
        public const int TriggerInputs = 8;
        public const int Outputs = 8;

        /// <summary>
        /// Passes the counts in the order video inputs, triggers, outputs.
        /// </summary>
        public VelmevexDev08Input(RCDevice device)
            : base(device, VideoInputs, TriggerInputs, Outputs)
        {
        }
    }
}
