namespace JaldeMex.CCTV.NetDevice.Fenbedex
{
	/// <summary>
	/// Live video service whose input count is fixed at construction. Targets, names and
	/// descriptions come from the owning device.
	/// </summary>
	internal sealed class FenbedexLiveService : RCLiveServiceBase
	{
		private int m_inputs;

		public FenbedexLiveService(int inputs)
		{
			m_inputs = inputs;
		}

		private FenbedexDevBase Device
		{
			get { return base.Device as FenbedexDevBase; }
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
