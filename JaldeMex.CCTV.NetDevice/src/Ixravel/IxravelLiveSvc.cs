namespace JaldeMex.CCTV.NetDevice.Ixravel
{
	/// <summary>
	/// Live video of the recorder's inputs; the targets come from the device.
	/// </summary>
	internal sealed class IxravelLiveSvc : RCLiveServiceBase
	{
		int		m_inputs;

		public IxravelLiveSvc(int inputs)
		{
			m_inputs = inputs;
		}

		IxravelDev Device
		{
			get { return base.Device as IxravelDev; }
		}

		protected override string GetDeviceTarget(int index)
		{
			return Device.GetDeviceTarget(index);
		}

		public override int Count
		{
			get { return m_inputs; }
		}

		/// <summary>
		/// The motion event that IxravelDev raises for an input from its async VSR messages.
		/// </summary>
		public override string[] GetRaisableEvents(int index)
		{
			return new string[]
			{
				"PelviVel.Devices.Event.MotionDetection"
			};
		}
	}
}
