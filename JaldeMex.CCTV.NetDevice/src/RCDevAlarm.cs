namespace JaldeMex.CCTV.NetDevice
{
	/// <summary>
	/// An alarm reported by a serial device: its ID, the fields it carried, the event parameters
	/// built from them and its source.
	/// </summary>
	public abstract class RCDevAlarm
	{
		public abstract string ID { get; }

		public abstract string[] Fields { get; }

		public abstract RCParam[] Parameters { get; }

		public abstract string Source { get; }
	}

	/// <summary>
	/// An action reported by a serial device.
	/// </summary>
	public abstract class RCDevAction
	{
		public abstract string ID { get; }

		public abstract string[] Fields { get; }

		public abstract RCParam[] Parameters { get; }
	}

	/// <summary>
	/// An indication (acknowledgement or status) reported by a serial device.
	/// </summary>
	public abstract class RCDevIndication
	{
		public abstract string ID { get; }

		public abstract string[] Fields { get; }

		public abstract RCParam[] Parameters { get; }
	}

	public delegate void DevAlarmDelegate(RCDevAlarm alarm, string id);

	public delegate void DevActionDelegate(RCDevAction action, string id);

	public delegate void DevIndicationDelegate(RCDevIndication indication, string id);
}
