namespace JaldeMex.CCTV.NetDevice.Lanririx
{
    /// <summary>
    /// Relies heavily on the RCDeviceTriggerServiceBase, an abstract base class that
    /// supports a multiple input, device database driven trigger service.
    /// 
    /// To tailor this for use with various devices, supply the following values to the
    /// constructor:
    /// alarmInCount: the number of alarm input triggers on the device
    /// 
    /// Custom functionality supported within this service:
    /// AlarmTarget( index ) : returns the target that can be used to query/set state of given alarm input
    /// </summary>
    internal sealed class LanririxTrigSvc : RCTriggerServiceBase
    {
        private int m_nAlarmInCount;

        /// <summary>
        /// The count is stored without a check. Count reports it as given, even when it is zero or
        /// negative.
        /// </summary>
        public LanririxTrigSvc (int alarmInCount)
        {
            m_nAlarmInCount = alarmInCount;
        }

        private LanririxDevBase Device { get { return base.Device as LanririxDevBase; } }

        /// <summary>
        /// Alarm targets share the video source path, so the same index names both an input and its
        /// alarm.
        /// </summary>
        protected override string GetDeviceTarget(int index)
        {
            return string.Format("/lanririx/{0}/video/source/{1}", FullNetworkAddress, index);
        }

        public override int Count
        {
            get { return m_nAlarmInCount; }
        }

        /// <summary>
        /// Returns the target state that can be used to set the state of the given alarm input
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public string GetAlarmTarget(int index)
        {
            return GetDeviceTarget(index);
        }
    }
}
