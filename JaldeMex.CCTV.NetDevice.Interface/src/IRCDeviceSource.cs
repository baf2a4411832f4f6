using System.Collections.Generic;

namespace JaldeMex.CCTV.NetDevice
{
	/// <summary>An interface for items exposing one or more devices.</summary>
	public interface IRCDeviceSource : IRCNetDevService
	{
		/// <summary>Gets the device type, exemplified by the constants in <see cref="Devices.RCDeviceType"/>.</summary>
		/// <value>The device type.</value>
		string DeviceType
		{
			// Compared as a string, so matching against the device type constants must be exact.
			get;
		}

		/// <summary>Gets the number of devices being exposed by this object.</summary>
		/// <value>The most recent number of devices exposed by this object.</value>
		int Count
		{
			// This is the most recent count and may change between calls, so a valid index can go
			// out of range later.
			get;
		}

		/// <summary>Retrieves a specified device object from this object based on the zero-based index.</summary>
		/// <param name="index">Index of the desired device object.</param>
		/// <returns>Device object at the given index.</returns>
		RCDevice GetDevice(int index);

		/// <summary>Retrieves a specified device object from this object based on the device's unique ID.</summary>
		/// <param name="deviceID">Unique ID of the desired device object.</param>
		/// <returns>Device object with the given ID, or <c><c>null</c></c> if no object of that ID is being exported.</returns>
		RCDevice GetDevice(string deviceID);

		/// <summary>Returns the zero-based index of the device with the specified ID.</summary>
		/// <param name="deviceID">Unique ID of the device sought.</param>
		/// <returns>Zero-based index of the device, or -1 if the specified ID was not found.</returns>
		int GetDeviceIndex(string deviceID);

		/// <summary>Get the unique ID for the device at the given index.</summary>
		/// <param name="index">Zero-based index of the device ID desired.</param>
		/// <returns>Unique ID of the device at the given index, or null if the given index was not non-negative and less than the device count.</returns>
		string GetDeviceID(int index);

		/// <summary>Builds up a list of trees of RCDevice objects.</summary>
		/// <param name="devs">- On return, contains a list of RCDevice objects which jointly describe the various devices available to be controlled in a tree structure.</param>
		void GetDeviceStructure(List<RCDevice> devs);
	}
}
