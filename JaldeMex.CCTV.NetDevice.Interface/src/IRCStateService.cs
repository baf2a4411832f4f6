namespace JaldeMex.CCTV.NetDevice
{
	/// <summary>An interface for sharing up to 32 state settings across PelviVel NetDevices.</summary>
	public interface IRCStateService : IRCNetDevService
	{
		/// <summary>Overrides a state value.</summary>
		/// <param name="stateName"> The label of the state to override.</param>
		/// <param name="state">The state value to use for this state.</param>
		/// <exception cref="JaldeMex.CCTV.NetDevice.RCNetDevException"> Thrown if the <paramref name="stateName" /> is null or empty.</exception>
		void SetState(string stateName, bool state);

		/// <summary>Query the current state of the specified state.</summary>
		/// <param name="stateName"> The label of the state to examine.</param>
		/// <returns> The value of that state.</returns>
		/// <exception cref="JaldeMex.CCTV.NetDevice.RCNetDevException"> Thrown if the <paramref name="stateName" /> is null or empty.</exception>
		bool GetState(string stateName);

		/// <summary>Allow state management to update state queries automatically</summary>
		void Start();

		/// <summary>Stop state management from updating state query automatically</summary>
		void Stop();
	}
}
