namespace JaldeMex.CCTV.NetDevice
{
	/// <summary>An interface for devices where the number of devices is known and fixed and can raise events.</summary>
	public interface IRCDeviceEventSource : IRCDeviceSource, IRCNetDevService
	{
		/// <summary>Get a list of events that this device can raise for the given device index.</summary>
		/// <param name="index">Index of the device to retrieve possible raisable events for.</param>
		/// <returns>Array of events that this device can raise on demand.</returns>
		string[] GetRaisableEvents(int index);

		/// <summary>Get a list of enabled events that this device can raise for the given device index.</summary>
		/// <param name="index">Index of the device to retrieve enabled raisable events for.</param>
		/// <returns>Array of events that this device will raise on demand.</returns>
		string[] GetEventsToRaise(int index);

		/// <summary>Controls which events a device will raise on demand.</summary>
		/// <param name="index">The index of the device for which to configure raisable events.</param>
		/// <param name="eventsToRaise">List of event names this device will raise.</param>
		/// <remarks>A <see cref="JaldeMex.CCTV.NetDevice.IRCDeviceEventSource"/> device will raised the events listed here
		/// when <see cref="JaldeMex.CCTV.NetDevice.IRCDeviceEventSource.CanRaiseEvent"/> is called even if the
		/// event isn't normally raisable at that particular time.</remarks>
		void SetEventsToRaise(int index, string[] eventsToRaise);

		/// <summary>Determines whether this device can raise a particular event.</summary>
		/// <param name="index">The index of the device for which determine whether it can raise the specified event.</param>
		/// <param name="eventType">Event to check.</param>
		/// <returns>true if the device can currently raise the specified event; otherwise, false.</returns>
		bool CanRaiseEvent(int index, string eventType);
	}
}
