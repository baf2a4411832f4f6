using JaldeMex.CCTV;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.NetDevice.Valvitro
{
    /// <summary>
    /// Relies heavily on the RCDeviceLiveServiceBase, an abstract base class that
    /// supports a multiple input, device database driven live service.
    /// 
    /// To tailor this for use with various devices, supply the following values to the
    /// constructor:
    /// inputs: The number of live stream inputs on this device
    /// MaxInputCount: The maximum allowable number of inputs
    /// 
    /// No changes are required to this class, as the sub-device class will map indexes to
    /// actual targets on the device as appropriate.
    /// </summary>
    internal sealed class ValvitroLiveService : RCLiveServiceBase
    {
        private int m_inputs;
        /// <summary>
        /// This limit is never checked, so any input count is accepted.
        /// </summary>
        public int MaxInputCount = 28;

        public ValvitroLiveService(int inputs)
        {
            m_inputs = inputs;
        }

        private ValvitroDevBase Device { get { return base.Device as ValvitroDevBase; } }

        /// <summary>
        /// Targets, names and descriptions all come from the owning device, which must derive from
        /// ValvitroDevBase or these calls throw on null.
        /// </summary>
        protected override string GetDeviceTarget(int index)
        {
            return Device.GetLiveTarget(index);
        }

        protected override string GetDeviceName(int index)
        {
            return Device.GetDeviceName(index);
        }

        protected override string GetDeviceDesc(int index)
        {
            return Device.GetDeviceDesc(index);
        }
        public override int Count
        {
            get { return m_inputs; }
        }
    }
}
