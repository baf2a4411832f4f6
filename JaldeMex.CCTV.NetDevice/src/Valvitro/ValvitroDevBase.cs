using JaldeMex.CCTV;

namespace JaldeMex.CCTV.NetDevice.Valvitro
{
    /// <summary>
    /// Base for Valvitro cameras. It registers the live service and runs the keep-alive check;
    /// subclasses supply the per-input live target, name and description, and the reachability
    /// check that QueryDevice performs.
    /// </summary>
    internal abstract class ValvitroDevBase : RCNetDeviceBase
    {
        private ValvitroLiveService m_liveSvc;

        internal abstract string GetLiveTarget(int index);
        internal abstract string GetDeviceName(int index);
        internal abstract string GetDeviceDesc(int index);

        /// <summary>
        /// Returns whether the device can be reached; it also keeps the Connected state and raises
        /// CommsLost/CommsRestored.
        /// </summary>
        protected abstract bool QueryDevice();

        protected ValvitroDevBase(RCDevice device, int videoInputs)
            : base(device)
        {
            m_liveSvc = new ValvitroLiveService(videoInputs);
            RegisterService(m_liveSvc);

            StartKeepaliveCheck();
        }

        protected internal override bool DoDeviceReconnect()
        {
            return QueryDevice();
        }

        protected internal override bool IsDeviceAlive
        {
            get
            {
                return QueryDevice();
            }
        }
    }
}
