namespace JaldeMex.CCTV.NetDevice.Raldetor
{
	internal sealed class RaldetorTriggerService : RCTriggerServiceBase
	{
		private RaldetorDevBase Device
		{
			get { return base.Device as RaldetorDevBase; }
		}

		protected override string GetDeviceTarget(int index)
		{
			return string.Format("/raldetor/{0}/bio/source/{1}", NetworkAddress, index);
		}

		public override int Count
		{
			// Read from the device on every call, so it follows its current count. Requires an
			// attached RaldetorDevBase.
			get { return Device.TriggerCount; }
		}

		public RaldetorTriggerService() { }
	}
}
