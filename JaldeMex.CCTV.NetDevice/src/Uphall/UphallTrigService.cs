namespace JaldeMex.CCTV.NetDevice.Uphall
{
    /// <summary>
    /// Relies heavily on the RCDeviceTriggerServiceBase, an abstract base class that
    /// supports a multiple input, device database driven trigger service.
    /// 
    /// Custom functionality supported within this service:
    /// AlarmTarget( index ) : returns the target that can be used to query/set state of given alarm input
    /// </summary>
    internal sealed class UphallTrigService : RCTriggerServiceBase
    {
        private int m_numTriggers;
        private bool[] m_stateMap;

        /// <summary>
        /// A negative count makes the array allocation throw. Zero gives a service with no
        /// triggers.
        /// </summary>
        public UphallTrigService(int triggers)
        {
            m_numTriggers = triggers;
            m_stateMap = new bool[m_numTriggers];

            // New bool arrays already hold false, so this loop only makes the starting state
            // explicit.
            for (int i = 0; i < m_numTriggers; i++)
                m_stateMap[i] = false;
        }

        private UphallDevBase Device { get { return base.Device as UphallDevBase; } }

        protected override string GetDeviceTarget(int index)
        {
            return string.Format("/uphall/{0}/bio/source/{1}", FullNetworkAddress, index);
        }



        public override int Count
        {
            get { return m_numTriggers; }
        }
        

        public string TriggerTarget(int index)
        {
            return GetDeviceTarget(index);
        }

        /// <summary>
        /// An index out of range reads as false instead of throwing.
        /// </summary>
        public bool GetState(int index)
        {
            if (index >= m_numTriggers || index < 0)
                return false;

            return m_stateMap[index];
        }

        /// <summary>
        /// An index out of range is ignored without any error.
        /// </summary>
        public void SetState(int index, bool state)
        {
            if (index >= m_numTriggers || index < 0)
                return;

            m_stateMap[index] = state;
        }
    }
}
