using System;

namespace JaldeMex.CCTV.NetDevice
{
	/// <summary>An interface for controlling digital outputs.</summary>
    public interface IRCOutputService : IRCDeviceSource, IRCNetDevService
    {
		/// <summary>Turns the specified output on or off.</summary>
		/// <param name="endpointID"> Hardware ID of the output.</param>
		/// <param name="state">      true to turn the output on, false to turn it off.</param>
		/// <exception cref="JaldeMex.CCTV.NetDevice.RCNetDevException"> Thrown if there is a problem setting the output for any reason.</exception>
		void BeginSetOutput(string endpointID, bool state, AsyncCallback callback, object asyncState);
		/// <summary>
		/// Blocking form of BeginSetOutput and EndSetOutput; it throws RCNetDevException on any
		/// failure.
		/// </summary>
		void SetOutput(string endpointID, bool state);
		/// <summary>
		/// Completes BeginSetOutput. BeginSetOutput returns void, so the IAsyncResult must come
		/// from the callback argument.
		/// </summary>
		void EndSetOutput(IAsyncResult asyncResult);

		/// <summary> Requests the current state for the specified output.</summary>
		/// <param name="endpointID">Hardware ID of the output.</param>
		/// <returns> true if the output is on, false if the output is off.</returns>
		/// <exception cref="JaldeMex.CCTV.NetDevice.RCNetDevException"> Thrown if there is a problem setting the output for any reason.</exception>
		bool GetOutput(string endpointID);
    }
}
