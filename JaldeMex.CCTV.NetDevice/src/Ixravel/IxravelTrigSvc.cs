namespace JaldeMex.CCTV.NetDevice.Ixravel
{
	/// <summary>
	/// Trigger service for the recorder's alarm inputs, raised from its async VSR messages.
	/// </summary>
	internal sealed class IxravelTrigSvc : RCTriggerServiceBase
	{
		uint	m_nAlarmInCount;

		public IxravelTrigSvc(uint alarmInCount)
		{
			m_nAlarmInCount = alarmInCount;
		}

		protected override string GetDeviceTarget(int index)
		{
			return string.Format("/ixravel/{0}/bio/source/{1}", NetworkAddress, index);
		}

		public override int Count
		{
			get { return (int)m_nAlarmInCount; }
		}
	}
}
