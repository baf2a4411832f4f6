using System;

namespace JaldeMex.CCTV.NetDevice
{
	/// <summary>Attribute class used to describe the type of device being exposed by a <see cref="JaldeMex.CCTV.NetDevice.DeviceHost.RCDeviceHostAgent"/>
	/// for use by configuration management software like the <see cref="JaldeMex.CCTV.NetDevice.DeviceHost.RCDeviceHost"/> and the <see href="../NetDeviceConfig/PelviVel_UserGuide_NetDeviceConfig.htm">NetDevice Config</see>.</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public sealed class RCNetDeviceAttribute : Attribute
	{
		/// <summary>
		/// Never null or empty, because both constructors reject such a value before storing it.
		/// </summary>
		private string m_deviceType;

		/// <summary>
		/// Never null or empty: the single-argument constructor fills in the unknown subtype, and
		/// the two-argument constructor rejects null or empty values.
		/// </summary>
		private string m_subType;

		/// <summary>Initializes a new instance of the <see cref="RCNetDeviceAttribute"/> class.</summary>
		/// <param name="deviceType">Type of device that the <see cref="JaldeMex.CCTV.NetDevice.DeviceHost.RCDeviceHostAgent"/>
		/// being described by this attribute is exposing.</param>
		public RCNetDeviceAttribute(string deviceType)
		{
			if (String.IsNullOrEmpty(deviceType))
			{
				throw new ArgumentException("Must supply a valid device type string");
			}
			m_deviceType = deviceType;
			// Callers that name no subtype still get a non-empty SubType, so readers never need to
			// handle null here.
			m_subType = "PelviVel.Devices.SubType.Unknown";
		}

		/// <summary>Initializes a new instance of the <see cref="RCNetDeviceAttribute"/> class.</summary>
		/// <param name="deviceType">Type of device that the <see cref="JaldeMex.CCTV.NetDevice.DeviceHost.RCDeviceHostAgent"/>
		/// being described by this attribute is exposing.</param>
		/// <param name="subType">Subtype that further refines the type of device exposed by the device host agent.</param>
		public RCNetDeviceAttribute(string deviceType, string subType)
		{
			if (String.IsNullOrEmpty(deviceType))
			{
				throw new ArgumentException("Must supply a valid device type string");
			}
			// An explicit subtype must be non-empty; to fall back to the unknown subtype, use the
			// single-argument constructor instead of passing null.
			if (String.IsNullOrEmpty(subType))
			{
				throw new ArgumentException("Must supply a valid subtype string");
			}
			m_deviceType = deviceType;
			m_subType = subType;
		}

		/// <summary>Gets the device type.</summary>
		/// <value>The device type.</value>
		public string DeviceType
		{
			get
			{
				return m_deviceType;
			}
		}

		/// <summary>Gets the subtype.</summary>
		/// <value>The subtype.</value>
		public string SubType
		{
			get
			{
				return m_subType;
			}
		}
	}
}
