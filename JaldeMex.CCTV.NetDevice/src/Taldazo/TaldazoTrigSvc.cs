
/*
 * Trigger service that holds the alarm-input count, names and states for a device and guards them
 * with the base SyncRoot. Count reports the stored alarm-input count, not an array length, and
 * UpdateTriggerInformation replaces all three values together under the lock. UpdateAIState writes
 * a single state by index and ignores IDs outside the state array.
 */
namespace JaldeMex.CCTV.NetDevice.Taldazo
{
    sealed class TaldazoTrigSvc : RCTriggerServiceBase
    {
        private uint m_nAlarmInCount;
        private string[] m_aAlarmNames;
        private uint[] m_aAlarmInState;

        public TaldazoTrigSvc()
        {
        }

        public TaldazoTrigSvc(uint alarmInCount, string[] alarmInNames, uint[] alarmInStates)       
        {
            m_nAlarmInCount = alarmInCount;
            m_aAlarmNames = alarmInNames;
            m_aAlarmInState = alarmInStates;
        }

        private TaldazoDev16Input Device
        {
            // Null when the base device is not a TaldazoDev16Input.
            get { return base.Device as TaldazoDev16Input; }
        }

        protected override string GetDeviceTarget(int index)
        {
            // Index 3 gives /taldazo/<address>/bio/source/3.
            return string.Format("/taldazo/{0}/bio/source/{1}", 
                this.FullNetworkAddress, 
                index);
        }

        public void UpdateTriggerInformation(uint alarmInCount, string[] alarmInNames, uint[] alarmInStates)
        {
            using (SyncRoot.Enter())
            {
                m_nAlarmInCount = alarmInCount;  
                m_aAlarmNames = alarmInNames;   
                // The arrays are kept by reference, so UpdateAIState writes into the caller's
                // state array.
                m_aAlarmInState = alarmInStates;
            }
        }

        public override int Count
        {
            get 
            {
                int source;
                using (SyncRoot.Enter())
                {
                    source = (int)m_nAlarmInCount;
                }
                return source;
            }
        }

        public void UpdateAIState(uint nAlarmID, uint nNewState)
        {
            using (SyncRoot.Enter())
            {
                if (m_aAlarmInState != null && nAlarmID < m_aAlarmInState.Length)
                {
                    m_aAlarmInState[nAlarmID] = nNewState;
                }
            }
        }
    }

}
