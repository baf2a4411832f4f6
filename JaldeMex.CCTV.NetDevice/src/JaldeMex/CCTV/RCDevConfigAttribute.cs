using System;
using System.Collections.Generic;
using System.Reflection;

namespace JaldeMex.CCTV
{
	/// <summary>
	/// AllowMultiple lets one device class declare several configuration parameters.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RCDevConfigAttribute : Attribute
	{
		#region Instance variables
		private RCDevConfParam m_configParam;
		#endregion

		/// <summary>
		/// Constructor for the device param structure
		/// </summary>
		/// <param name="prompt">Label of the output element</param>
		/// <param name="tabIndex">Position index</param>
		/// <param name="name">Param key</param>
		/// <param name="defaultValue">Default value</param>
		/// <param name="optionSet">Optional set of values which is required to be part of the set..</param>
		public RCDevConfigAttribute(string prompt, int tabIndex, string name, bool required, string defaultValue, params string[] optionSet){
			// A non-null default is built from its string form by FromStringPair. A null default
			// gives a parameter whose value is null.
			if (defaultValue != null) {
				m_configParam = new RCDevConfParam(string.Empty,
					prompt,
					tabIndex,
					required,
					RCParam.FromStringPair(name, defaultValue),
					optionSet);
			}
			else 
			{
				m_configParam = new RCDevConfParam(string.Empty, prompt, 
					tabIndex,
					required,
					new RCParam(name, null), optionSet);
			}
		}

		/// <summary>
		/// Constructor for the device param structure
		/// </summary>
		/// <param name="prompt">Label of the output element</param>
		/// <param name="tabIndex">Position index</param>
		/// <param name="name">Param key</param>
		public RCDevConfigAttribute(string prompt, int tabIndex, string name, bool required)
			: this(prompt, tabIndex, name, required, null, null) { }

		/// <summary>
		/// Constructor for the device param structure
		/// </summary>
		/// <param name="prompt">Label of the output element</param>
		/// <param name="tabIndex">Position index</param>
		/// <param name="name">Param key</param>
		public RCDevConfigAttribute(string prompt, int tabIndex, string name)
			: this(prompt, tabIndex, name, true, null, null) { }

		/// <summary>
		/// Retrieves the device param info
		/// </summary>
		public string Prompt { get { return m_configParam.Prompt; } }

		/// <summary>
		/// Retrieves the device param tab index
		/// </summary>
		public int TabIndex { get { return m_configParam.TabIndex; } }

		/// <summary>
		/// Retrieves the device param key
		/// </summary>
		public string FullName { get { return m_configParam.DefaultParam.FullName; } }

		/// <summary>
		/// Retrieves the device param friendly name
		/// </summary>
		public string FriendlyName { get { return m_configParam.DefaultParam.FriendlyName; } }

		/// <summary>
		/// Retrieves the default value
		/// </summary>
		public RCParam DefaultParam { get { return m_configParam.DefaultParam; } }

		/// <summary>
		/// Retrieves the config param
		/// </summary>
		public RCDevConfParam Param { get { return m_configParam; } }

		/// <summary>
		/// Is it required?
		/// </summary>
		public bool Required { get { return m_configParam.Required; } }

		/// <summary>
		/// Returns the device type's parameters in ascending TabIndex order. Each item is inserted
		/// before the first entry with a strictly larger index, so equal indexes keep the order
		/// reflection returned them in. Indexes 2, 0, 1 come out as 0, 1, 2. An unknown deviceID
		/// gives an empty array.
		/// </summary>
		public static RCDevConfParam[] RCDevConfigParams(string deviceID)
		{
			List<RCDevConfParam> paramList = new List<RCDevConfParam>();
			RCDevConfigAttribute[] configParamAttributes = RCDevConfigAttributes(deviceID);

			// Sort the order so configuration of devices is easy
			int j = 0;
			foreach (RCDevConfigAttribute attribute in configParamAttributes)
			{
				// When no larger TabIndex is found, j ends at Count and the item is appended.
				for (j = 0; j < paramList.Count; j++)
				{
					if (attribute.TabIndex < paramList[j].TabIndex)
					{
						break;
					}
				}
				// Insert the item sorted by position
				paramList.Insert(j, attribute.Param);
			}
			// Copied to an array sized exactly to the list.
			RCDevConfParam[] array = new RCDevConfParam[paramList.Count];
			paramList.CopyTo(array);
			return array;	// Create a new array conforming to the size of the collection
		}

		/// <summary>
		/// Retrieves all of the device attributes for the connect device
		/// </summary>
		/// <returns></returns>
		public static RCDevConfigAttribute[] RCDevConfigAttributes()
		{
			// Get the assembly we're interested in (which is our assembly)
			Assembly assembly = Assembly.GetExecutingAssembly();

			// Cast the attribute to the type we're interested in
			var attributes = (RCDevConfigAttribute[])assembly.GetCustomAttributes(typeof(RCDevConfigAttribute), false);
			// Only assembly-level attributes are read here; attributes on device classes come from
			// the deviceID overload.
			return attributes;
		}

		/// <summary>
		/// Scans every type in the executing assembly, and the first type whose RCNetDevice
		/// attribute matches deviceID wins. The match is ordinal and case-sensitive. Inherited
		/// config attributes are not included because inherit is false. GetTypes throws
		/// ReflectionTypeLoadException if any type fails to load.
		/// </summary>
		public static RCDevConfigAttribute[] RCDevConfigAttributes(string deviceID)
		{
			// Get the assembly we're interested in
			// This code will be a prob for Mono, because of the assemblies we use
			Assembly assembly = Assembly.GetExecutingAssembly();
			// Get the types that exist in the assembly
			Type[] types = assembly.GetTypes();
			foreach (Type type in types) {
				NetDevice.RCNetDeviceAttribute[] attributess =
					(NetDevice.RCNetDeviceAttribute[])type.GetCustomAttributes(typeof(NetDevice.RCNetDeviceAttribute), false);
				if (attributess.Length > 0) {
					foreach (NetDevice.RCNetDeviceAttribute attribute in attributess) {
						if (attribute.DeviceType == deviceID) {
							// Cast the attribute to the type we're interested in
							var attributes = (RCDevConfigAttribute[])type.GetCustomAttributes(typeof(RCDevConfigAttribute), false);
							return attributes;
						}
					}
				}
			}
			return new RCDevConfigAttribute[] { };
		}
	}

	/// <summary>
	/// These are utility configuration parameters that will be utilized in many device configs
	/// </summary>
	#region Utility Configs
	public class RCDevConfigUsernameAttribute : RCDevConfigAttribute
	{
		/// <summary>
		/// The prompt is the localized label plus a colon; the caller chooses whether it is
		/// required.
		/// </summary>
		public RCDevConfigUsernameAttribute(int tabIndex, bool required)
			: base(RCConstLookup.GetLocalized("PelviVel.Devices.Param.Username.String") + " :", tabIndex, "PelviVel.Devices.Param.Username.String", required) { }

		public RCDevConfigUsernameAttribute(int tabIndex)
			: this(tabIndex, false) { }
	}
		
	public class RCDevConfigPasswordAttribute : RCDevConfigAttribute
	{
		public RCDevConfigPasswordAttribute(int tabIndex, bool required)
			: base(RCConstLookup.GetLocalized("PelviVel.Devices.Param.Password.String") + ":", tabIndex, "PelviVel.Devices.Param.Password.String", required) { }

		public RCDevConfigPasswordAttribute(int tabIndex)
			: this(tabIndex, false) { }
	}
		
	public class RCDevConfigNetworkAddressAttribute : RCDevConfigAttribute
	{
		/// <summary>
		/// The three-argument base constructor makes the network address always required.
		/// </summary>
		public RCDevConfigNetworkAddressAttribute(int tabIndex)
			: base(RCConstLookup.GetLocalized("PelviVel.Devices.Param.NetworkAddress.String") + ":", tabIndex, "PelviVel.Devices.Param.NetworkAddress.String") { }
	}
		
	public class RCDevConfigMulticastAddressAttribute : RCDevConfigAttribute {
		public RCDevConfigMulticastAddressAttribute(int tabIndex)
			: base(RCConstLookup.GetLocalized("PelviVel.Devices.Param.MulticastAddress.String") + ":", tabIndex, "PelviVel.Devices.Param.MulticastAddress.String") { }
	}
		
	public class RCDevConfigTransportAttribute : RCDevConfigAttribute {
		/// <summary>
		/// Transport and codec are required, have no default, and are limited to the given options.
		/// </summary>
		public RCDevConfigTransportAttribute(int tabIndex, params string[] options)
			: base(RCConstLookup.GetLocalized("PelviVel.Devices.Param.Transport.String") + ":", tabIndex, "PelviVel.Devices.Param.Transport.String", true, null, options) {}
	}
		
	public class RCDevConfigCodecAttribute : RCDevConfigAttribute {
		public RCDevConfigCodecAttribute(int tabIndex, params string[] options)
			: base(RCConstLookup.GetLocalized("PelviVel.Devices.Param.Codec.String") + ":", tabIndex, "PelviVel.Devices.Param.Codec.String", true, null, options) { }
	}
	#endregion

}
