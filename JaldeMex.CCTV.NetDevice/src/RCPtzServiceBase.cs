/*
 * Serves as the shared base of PTZ services. It turns the device's PtzEnabledInputs list into PTZ
 * devices, names each one after the matching camera from the device's live service, and gathers
 * its parameters. Credentials and protocol settings come from the owning device, and a camera's
 * own PTZ protocol and address win over the device defaults.
 */
using System;
using System.Collections.Generic;

namespace JaldeMex.CCTV.NetDevice
{
	public abstract class RCPtzServiceBase : RCDeviceEventSourceBase, IRCPtzService 
	{
		protected RCPtzServiceBase() : base(typeof(IRCPtzService), RCDevConst.DevTypes.PTZ) { }
		
		#region RCDeviceSourceBase implementation

		/// <summary>
		/// Reads PtzEnabledInputs from the device without a null check, so that parameter must
		/// exist first, as RCPtzService.Init ensures. Only indexes with a non-empty entry become
		/// devices.
		/// </summary>
		protected override void SubGetDevices(List<RCDevice> devs)
		{
			RCParam param = Device.GetParam(RCDevConst.Params.PtzEnabledInputs);
			IList<string> ptzEnabledIndex = param.AsStringArray;
			for (int i=0; i<ptzEnabledIndex.Count; i++) 
			{
				if (!String.IsNullOrEmpty(ptzEnabledIndex[i])) 
				{
					devs.Add(GetDevice(i));
				}
			}
		}

		/// <summary>
		/// With a live service, the name is the camera's FullName, a slash, then its Name and the
		/// type name. Without one, index 2 formats as "{device FullName}/{plural camera}/{camera}
		/// 03/{camera} 03 {type}", because index + 1 is padded to two digits.
		/// </summary>
		protected override string GetDeviceName(int index) 
		{
			string camParentName = string.Empty;
			string camFullName = string.Empty;
			IRCDeviceSource source = Device.GetService(typeof(IRCLiveService)) as IRCDeviceSource;
			if (source != null)
			{
				camParentName = source.GetDevice(index).FullName;
				camFullName = source.GetDevice(index).Name;
			}

			if (string.IsNullOrEmpty(camParentName))
			{
				return string.Format("{0}/{1}/{2} {3:00}/{2} {3:00} {4}", Device.FullName, RCConstLookup.GetLocalizedPlural(RCDevConst.DevTypes.CAMERA),
					RCConstLookup.GetLocalized(RCDevConst.DevTypes.CAMERA), index + 1, DeviceTypeName);
			}
			return string.Format("{0}/{1} {2}", camParentName, camFullName, DeviceTypeName); 
		}

		protected override void GetDeviceParams(int index, List<RCParam> list, bool isNew) 
		{
			RCParam param = Device.GetParam(RCDevConst.Params.LoginName);
			if (param != null)
				list.Add(param);

			param = Device.GetParam(RCDevConst.Params.LoginPass);
			if (param != null)
				list.Add(param);

			param = new RCParam(RCConst.CoreParams.MaxLeaseCount, 1);
			if (param != null)
				list.Add(param);

			IRCDeviceSource source = Device.GetService(typeof(IRCLiveService)) as IRCDeviceSource;
			if (source != null) 
			{
				RCDevice camDevice = RCNetDevMgr.Instance.GetRCDevice(source.GetDeviceID(index));
				if (camDevice != null)
				{
					// The camera's PTZ settings are skipped only when its DeviceID is "Unknown"
					// and its Location is "Deleted" together. For each setting, the camera's value
					// is preferred and the device's value is the fallback.
					if (camDevice.DeviceID != "Unknown" || camDevice.Location!="Deleted")
					{
						param = camDevice.GetParam(RCDevConst.Params.PtzProtocol);
						if (param == null)
							param = Device.GetParam(RCDevConst.Params.PtzProtocol);
						if (param != null)
							list.Add(param);

						param = camDevice.GetParam(RCDevConst.Params.PtzAddress);
						if (param == null)
							param = Device.GetParam(RCDevConst.Params.PtzAddress);
						if (param != null)
							list.Add(param);
					}

				}
			}

			// The base parameters are appended after the PTZ-specific ones.
			base.GetDeviceParams(index, list, isNew);
		}

		#endregion
	}
}
