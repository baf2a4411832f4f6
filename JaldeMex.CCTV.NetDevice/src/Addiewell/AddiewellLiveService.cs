namespace JaldeMex.CCTV.NetDevice.Addiewell
{
	/// <summary>
	/// Live video service whose input count is fixed at construction. Targets, names and
	/// descriptions come from the owning device.
	/// </summary>
	internal sealed class AddiewellLiveService : RCLiveServiceBase
	{
		private int m_inputs;

		public AddiewellLiveService(int inputs)
		{
			m_inputs = inputs;
		}

		private AddiewellDevBase Device
		{
			get { return base.Device as AddiewellDevBase; }
		}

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
