/*
 * Trigger service with a fixed trigger count whose targets are bio source paths on the device
 * address. TriggerTarget makes the protected target available publicly.
 */
namespace JaldeMex.CCTV.NetDevice.Lorsavex
{
	internal sealed class LorsavexTrigService : RCTriggerServiceBase
	{
		private int m_numTriggers;

		public LorsavexTrigService(int triggers)
			: base()
		{
			m_numTriggers = triggers;
		}

		private LorsavexDevBase Device
		{
			get { return base.Device as LorsavexDevBase; }
		}

		protected override string GetDeviceTarget(int index)
		{
			return string.Format("/lorsavex/{0}/bio/source/{1}", NetworkAddress, index);
		}

		public override int Count
		{
			get { return m_numTriggers; }
		}

		public string TriggerTarget(int index)
		{
			return GetDeviceTarget(index);
		}
	}
}
