using System;

using Galvoza.NetMedEx.Utility;
using Galvoza.Core.Utilities;

namespace JaldeMex.CCTV.NetDevice.Sytator
{
	/// <summary>
	/// Trigger service for Sytator NVE devices; Count comes from the owning device.
	/// </summary>
	internal sealed class SytatorNveTrigSvc : RCTriggerServiceBase
	{
		#region SytatorNveTrigSvc Specifics

		SytatorNveDevBase Device
		{
			// Null if the service is attached to a device of another type, which makes Count
			// throw.
			get { return base.Device as SytatorNveDevBase; }
		}
		#endregion

		#region Override From RCTriggerServiceBase

		protected override string GetDeviceTarget(int index)
		{
			return String.Format(
				"/sytator/NVE/{0}/bio/source/{1}",
				NetworkAddress,
				index);
		}

		public override int Count
		{
			get { return Device.TriggerCount; }
		}
		#endregion
	}
}
