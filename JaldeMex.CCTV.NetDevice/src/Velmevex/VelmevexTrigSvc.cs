namespace JaldeMex.CCTV.NetDevice.Velmevex
{
    /// <summary>
    /// Exposes the recorder's alarm (sensor) inputs as triggers.
    /// </summary>
    internal sealed class VelmevexTrigSvc : RCTriggerServiceBase
    {
        private int m_numTriggers;

        public VelmevexTrigSvc(int triggers)
        {
            m_numTriggers = triggers;
        }

        protected override string GetDeviceTarget(int index)
        {
            return string.Format("/velmevex/{0}/bio/source/{1}",
                this.FullNetworkAddress, index);
        }

        public override int Count
        {
            get
            {
                return m_numTriggers;
            }
        }
    }
}
