/*
 * Defines a one-input network encoder with two encoder streams per input, one output and no alarm
 * inputs, and passes those counts to UphallDevBase. The constructor first creates and registers a
 * PTZ service with a fixed list of control protocols. It then publishes a configuration page URL
 * built from the device's network address. The class adds motion events to the events reported for
 * the device.
 */
using System;
using JaldeMex.CCTV;

namespace JaldeMex.CCTV.NetDevice.Uphall
{
    ////
    //// UphallDev01InputDirectSerial
    ///
    /// <summary>
    /// The Uphall 1 channel encoder (with direct serial protocol).
    /// </summary>
    [
        RCNetDevice("E7326330858411DD8A4D412E56D89593", "PelviVel.Devices.SubType.Encoder"),
        RCDevConfigUsername(0, false),
        RCDevConfigPassword(1, false),
        RCDevConfigNetworkAddress(2)
    ]
    internal sealed class UphallDev01InputDirectSerialPtz
                                : UphallDevBase
    {
        /// <summary>
        /// The RCNetDevice attribute above repeats these type ID and subtype strings as separate
        /// literals, so both places need to change together.
        /// </summary>
        public const string DevTypeID = "E7326330858411DD8A4D412E56D89593";
        public const string DevSubType = "PelviVel.Devices.SubType.Encoder";

        /// <summary>
        /// These counts go to the base constructor, and the video input and encoder counts also go
        /// to the PTZ service.
        /// </summary>
        public const int VideoInputs = 1;
        public const int EncodersPerInput = 2;
        public const int Outputs = 1;
        public const int Inputs = 0;

        RCPtzService m_ptzSvc;

        ////
        //// UphallDev01InputDirectSerial
        ///
        /// <summary>
        /// The constructor.
        /// </summary>
        ///
        public UphallDev01InputDirectSerialPtz(RCDevice device)
            : base(device, VideoInputs, EncodersPerInput, Outputs, Inputs)
        {
            ////
            //// Define a custom config interface URL.

            RCParam param;

            ConstructPtzService(VideoInputs, EncodersPerInput);

            // NetworkAddress is read after the base constructor has run and is inserted unchanged
            // between the scheme and /setup/system.html.
            param = new RCParam("PelviVel.Devices.Param.ConfigUrl.String", string.Format("http://{0}/setup/system.html", NetworkAddress));
            SetParam(param);
        } // constructor

        void ConstructPtzService(int inputs,
                                 int encodersPerInput)
        {
            // The service is registered with the device before Init configures it.
            m_ptzSvc = new RCPtzService(inputs, encodersPerInput);
            RegisterService(m_ptzSvc);

            // Eleven protocols are offered, two over IP and nine serial. Each entry gives a
            // display name, a transport and a short protocol key, and the path template before
            // them has two format placeholders.
            m_ptzSvc.Init(this,
                          "/uphall/{0}/serial/sink/{1}",
                          new RCDevPtzProtocol("Direct", "IP", "direct"),
                          new RCDevPtzProtocol("All-View Serial", "Serial", "allviewv1"),
                          new RCDevPtzProtocol("All-View V3 Serial", "Serial", "overview"),
                          new RCDevPtzProtocol("BBV Serial", "Serial", "bbv"),
                          new RCDevPtzProtocol("Bosch Bicom", "IP", "bicomip"),
                          new RCDevPtzProtocol("C-Dome Serial", "Serial", "cdomev1"),
                          new RCDevPtzProtocol("Privaza-PT Serial", "Serial", "ganzptv32"),
                          new RCDevPtzProtocol("Pelco D Serial", "Serial", "pelcod"),
                          new RCDevPtzProtocol("Pelco P Serial", "Serial", "pelcop"),
                          new RCDevPtzProtocol("Sensormatic Serial", "Serial", "sensormatic"),
                          new RCDevPtzProtocol("Vicon Serial", "Serial", "vicon")
            );
        } // ConstructPtzService

        #region Torridon Events

        ////
        //// DeviceSpecificEventsToRaise
        ///
        /// <summary>
        /// Return an array of RC events that will be raised by the device.
        /// </summary>
        ///
        public override string[] DeviceSpecificEventsToRaise()
        {
            // Only motion events are listed here; UphallLiveService.GetRaisableEvents adds video
            // and comms events for the first encoder of each input.
            return new string[]
                   {
                       "PelviVel.Devices.Event.MotionDetection",
                       "PelviVel.Devices.Event.MotionStopped"
                   };
        } // DeviceSpecificEventsToRaise

        #endregion
    } // UphallDev01InputDirectSerial
}
