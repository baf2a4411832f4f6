using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.NetDevice.Bridgend
{
    /// <summary>
    /// Relies heavily on the RCDeviceLiveServiceBase, an abstract base class that
    /// supports a single input, device database driven live service.
    /// 
    /// To tailor this for use with various devices, supply the following values to the
    /// constructor:
    /// inputs: The number of live stream inputs on this device
    /// MaxInputCount: The maximum allowable number of inputs
    /// 
    /// No changes are required to this class, as the sub-device class will map indexes to
    /// actual targets on the device as appropriate.
    /// </summary>
    internal sealed class BridgendLiveService : RCLiveServiceBase
    {
        private int m_inputs;
        /// <summary>
        /// Only the constructor reads this limit, so changing it afterwards does not affect an
        /// instance that already exists.
        /// </summary>
        public int MaxInputCount = 16;

        public BridgendLiveService( int inputs )
        {
            // Valid input counts run from 1 to MaxInputCount. Zero or an oversized count is
            // rejected here.
            ParamCheck.WithinRange(1, inputs, MaxInputCount);
            m_inputs = inputs;
        }

        private BridgendDevBase Device { get { return base.Device as BridgendDevBase; } }

        protected override int GetInputID(int index)
        {
            // Checked against the input count, so an index past the configured inputs is rejected.
            ParamCheck.WithinRange(0, index, m_inputs);
            return index;
        }

        /// <summary>
        /// Every index maps to the same RTSP address on port 554, so all inputs share one stream.
        /// </summary>
        protected override string GetDeviceTarget(int index)
        {
            return string.Format("/mediastream/RTSP/TCP/{0}:554/video/source/live.sdp", NetworkAddress);
        }

        public override int Count
        {
            get { return m_inputs; }
        }
    }
}
