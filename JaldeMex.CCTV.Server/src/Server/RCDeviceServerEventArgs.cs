/*
 * Event arguments holding one non-null device; only code in the same assembly can create them.
 */
using System;
using Galvoza.NetMedEx.Utility;
using Galvoza.NetMedEx.Utility.Logging;

namespace JaldeMex.CCTV.Server
{
	public class RCDeviceServerEventArgs : EventArgs
	{
		internal RCDeviceServerEventArgs(RCDevice device)
		{
			ParamCheck.NotNull(device);
			m_device = device;
		}

		public RCDevice Device
		{
			get { return m_device; }
		}
		private RCDevice m_device;
	}
}
