/*
 * Describes a single-input MJPEG camera and builds its per-input strings. The live path uses the
 * zero-based index, while the name and description show index + 1.
 */
using System;

namespace JaldeMex.CCTV.NetDevice.Addiewell
{
	[RCNetDevice(AddiewellMJPegDevice.DevTypeID, "PelviVel.Devices.SubType.Camera")]
	[RCDevConfigUsername(0, false)]
	[RCDevConfigPassword(1, false)]
	[RCDevConfigNetworkAddress(2)]
	internal sealed class AddiewellMJPegDevice : AddiewellDevBase
	{
		public const string DevTypeID = "98AC0E6422104ffdBB66315B89DB5E46";
		public const int VideoInputs = 1;

		public AddiewellMJPegDevice(RCDevice device) : base(device, VideoInputs) { }

		internal override string GetLiveTarget(int index)
		{
			return string.Format("/addiewell/{0}/video/source/mjpeg/{1}", NetworkAddress, index);
		}

		internal override string GetDeviceName(int index)
		{
			// The {3:00} format pads the one-based number, so index 0 gives a name ending in "01"
			// and index 11 one ending in "12".
			return string.Format("{0}/{1}/{2} {3:00}",
				FullName,
				RCConstLookup.GetLocalizedPlural("PelviVel.Devices.Type.Camera"),
				RCConstLookup.GetLocalized("PelviVel.Devices.Descriptions.Input"),
				index + 1);
		}

		internal override string GetDeviceDesc(int index)
		{
			// Unlike GetDeviceName, the number here is unpadded, so index 0 ends in " - 1".
			return string.Format("{0} - {1} - {2}",
				RCDevice.GetName(FullName),
				DeviceTypeName,
				index + 1);
		}

		private string DeviceTypeName {
			get { return RCConstLookup.GetLocalized("PelviVel.Devices.Type.Camera"); }
		}
	}
}
