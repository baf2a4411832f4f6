/*
 * Event arguments carrying one RCDevice. The constructor is internal, so only this assembly
 * creates them, and it checks the device with ParamCheck.NotNull before storing it.
 */
using System;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.UI
{
    public sealed class RCMapTriggerArgs : EventArgs
    {
        private RCDevice m_device;

        internal RCMapTriggerArgs(RCDevice device)
        {
            ParamCheck.NotNull(device);
            m_device = device;
        }

        public RCDevice Device
        {
            get { return m_device; }
        }
    }
}
