using System;
using System.Net;

namespace JaldeMex.CCTV.NetDevice.Addiewell
{
	/// <summary>
	/// Base for Addiewell cameras. It registers the live and state services and tracks reachability
	/// by asking the camera for its start page. Subclasses supply the per-input live target, name and
	/// description.
	/// </summary>
	internal abstract class AddiewellDevBase : RCNetDeviceBase
	{
		private AddiewellLiveService m_liveSvc;
		private AddiewellStateService m_stateSvc;

		internal abstract string GetLiveTarget(int index);
		internal abstract string GetDeviceName(int index);
		internal abstract string GetDeviceDesc(int index);

		protected AddiewellDevBase(RCDevice device, int videoInputs) : base(device)
		{
			m_liveSvc = new AddiewellLiveService(videoInputs);
			m_stateSvc = new AddiewellStateService();

			RegisterService(m_liveSvc);
			RegisterService(m_stateSvc);

			RCParam configUrl = new RCParam("PelviVel.Devices.Param.ConfigUrl.String", String.Format("http://{0}/", NetworkAddress));
			SetParam(configUrl);

			StartKeepaliveCheck();
		}

		/// <summary>
		/// Any answer to the start page counts as reachable. CommsLost and CommsRestored are raised
		/// only when the Connected state changes.
		/// </summary>
		private bool QueryDevice()
		{
			HttpWebResponse response = null;
			try
			{
				HttpWebRequest request = WebRequest.Create(String.Format("http://{0}/", NetworkAddress)) as HttpWebRequest;
				request.Credentials = new NetworkCredential(Username, Password);
				response = request.GetResponse() as HttpWebResponse;
			}
			catch
			{
				if (m_stateSvc.GetState("PelviVel.Devices.States.Connected"))
				{
					m_stateSvc.SetState("PelviVel.Devices.States.Connected", false);
					RaiseEvent(DeviceID, "PelviVel.Devices.Event.CommsLost");
				}
				return false;
			}
			finally
			{
				if (response != null)
					response.Close();
			}

			if (!m_stateSvc.GetState("PelviVel.Devices.States.Connected"))
			{
				m_stateSvc.SetState("PelviVel.Devices.States.Connected", true);
				RaiseEvent(DeviceID, "PelviVel.Devices.Event.CommsRestored");
			}
			return true;
		}

		protected internal override bool DoDeviceReconnect()
		{
			return QueryDevice();
		}

		protected internal override bool IsDeviceAlive
		{
			get { return QueryDevice(); }
		}
	}
}
