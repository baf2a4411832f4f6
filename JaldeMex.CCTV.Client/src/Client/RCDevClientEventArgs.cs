using System;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.Client
{
	/// <summary>
	/// Event arguments carrying the ID of a device
	/// </summary>
	public sealed class RCDevClientEventArgs : EventArgs
	{
		private string m_deviceID;

		internal RCDevClientEventArgs(string deviceID)
		{
			// Null or empty IDs are rejected here, so DeviceID is never empty.
			ParamCheck.NotNullOrEmpty(deviceID);
			m_deviceID = deviceID;
		}

		/// <summary>
		/// Gets the ID of the device.
		/// </summary>
		public string DeviceID
		{
			get { return m_deviceID; }
		}

	}
}
