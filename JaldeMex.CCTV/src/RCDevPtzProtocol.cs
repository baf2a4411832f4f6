using System;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// A PTZ protocol a device supports, as offered for choice in the device settings, for
    /// example ("Direct", "IP", "direct"). Travels as XML inside the PtzProtocolSupported
    /// param, so it has a public parameterless constructor and settable properties.
    /// </summary>
    [Serializable]
    public class RCDevPtzProtocol
    {
        string m_display;
        string m_kind;
        string m_value;

        /// <summary>
        /// For XML serialization
        /// </summary>
        public RCDevPtzProtocol()
        {
        }

        /// <param name="display">Name shown to the user</param>
        /// <param name="kind">How the protocol reaches the camera, such as "IP" or "Serial"</param>
        /// <param name="value">Protocol ID stored in the PtzProtocol param</param>
        public RCDevPtzProtocol(string display, string kind, string value)
        {
            m_display = display;
            m_kind = kind;
            m_value = value;
        }

        public string Display
        {
            get { return m_display; }
            set { m_display = value; }
        }

        public string Kind
        {
            get { return m_kind; }
            set { m_kind = value; }
        }

        public string Value
        {
            get { return m_value; }
            set { m_value = value; }
        }
    }

    /// <summary>
    /// The PTZ protocols a device supports; the value of RCDevConst.Params.PtzProtocolSupported.
    /// </summary>
    [Serializable]
    public class RCDevPtzProtocolList
    {
        RCDevPtzProtocol[] m_protocols = new RCDevPtzProtocol[0];

        /// <summary>
        /// For XML serialization
        /// </summary>
        public RCDevPtzProtocolList()
        {
        }

        public RCDevPtzProtocolList(RCDevPtzProtocol[] protocols)
        {
            Protocols = protocols;
        }

        public RCDevPtzProtocol[] Protocols
        {
            get { return m_protocols; }
            set { m_protocols = value == null ? new RCDevPtzProtocol[0] : value; }
        }

        public int Count
        {
            get { return m_protocols.Length; }
        }
    }
}
