/*
 * Finds PTZ devices and keyboards on the server and builds keyboard drivers for them. The
 * constructor starts an asynchronous PTZ device query, and its callback stores the PTZ devices
 * before starting the keyboard query, so each keyboard is built with the PTZ list already filled.
 * Keyboards whose target parses as a local keyboard of the fennezo model are created and stored by
 * device ID.
 */
namespace JaldeMex.CCTV.Keyboard
{
	#region References

	using System;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;
	using Galvoza.NetMedEx.Utility;
	using JaldeMex.CCTV.Client;
	using Galvoza.Core.Utilities;

	#endregion

	public class RCKeyboardManager : BaseAsync
	{
		#region Singleton

		#endregion

		#region Construction

		public RCKeyboardManager(RCServerClient client)
		{
			m_client = client;

			RCDeviceQuery ptzQuery = new RCDeviceQuery();
			ptzQuery.DeviceTypes = new string[]{"PelviVel.Devices.Type.PTZDevice"};
			Devices.BeginQueryDevices(ptzQuery, OnPtzQuery, null);
		}

		#endregion

		#region Query Helpers


		private void OnPtzQuery(IAsyncResult ar)
		{
			RCDevice[] devices = Devices.EndQueryDevices(ar);
			// A null PTZ result ends the chain, so no keyboard query is made.
			if(devices != null)
			{
				// Add all of the PTZ devices
				m_ptzDevices.AddRange(devices);

				// Get all available keyboards
				RCDeviceQuery kbQuery = new RCDeviceQuery();
				kbQuery.DeviceTypes = new string[]{"PelviVel.Devices.Type.Keyboard"};
				Devices.BeginQueryDevices(kbQuery, OnKeyboardQuery, null);
			}
		}

		private void OnKeyboardQuery(IAsyncResult ar)
		{
			RCDevice[] devices = Devices.EndQueryDevices(ar);
			if(devices == null)
				return;

			#region Unsupported NM Keyboards
			foreach(RCDevice device in devices)
			{
				if(!String.IsNullOrEmpty(device.Target))
				{
					ResPath path = new ResPath(device.Target);
					string model;
					int port;
					// Targets that are not local keyboards, or that name another model, are
					// skipped. A repeated device ID replaces the earlier entry.
					if(RCKeyboard.IsLocalKeyboard(device.Target, out model, out port))
					{
						RCKeyboard keyboard = null;

						switch(model)
						{
							case "fennezo":
								keyboard = new FennezoKeyboard(m_client, device, port, m_ptzDevices.ToArray());
								break;
						}

						if(keyboard != null)
							m_keyboards[device.DeviceID] = keyboard;
					}
				}
			}
			#endregion
		}

		#endregion

		#region Data members

		RCServerClient m_client;
		RCDeviceClient Devices
		{
			get { return m_client.GetServiceClient(typeof(IRCDeviceManager)) as RCDeviceClient; }
		}

		Dictionary<string, RCKeyboard> m_keyboards = new Dictionary<string, RCKeyboard>();
		List<RCDevice> m_ptzDevices = new List<RCDevice>();

		#endregion
	}
}
