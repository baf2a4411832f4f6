using System;
using System.Net;
using System.Xml.XPath;

namespace JaldeMex.CCTV.NetDevice.Drarenex
{
	[RCNetDeviceAttribute(DevTypeID, DevSubType)]
	[RCDevConfigNetworkAddress(2)]
	[RCDevConfigCodec(4, "MPEG4", "MJPEG")]
	[RCDevConfigTransport(3, "HTTP", "UDP", "TCP")]
	[RCDevConfigPassword(1, false)]
	[RCDevConfigUsernameAttribute(0, false)]
	internal sealed class DrarenexDevice : RCNetDeviceBase
	{
		// Information about device type
		public const string		DevTypeID			= ("739597D079A541b2A781E144BD80484E");
		public const string		DevSubType			= ("PelviVel.Devices.SubType.Camera");
		const string DEFAULT_USERNAME	= "admin";
		const string DEFAULT_PASSWORD	= "1234";

		// Capabilities
		public const int		VideoInputs				= 1;

		DrarenexLiveService			m_liveSvc;
		DrarenexStateService			m_stateSvc;

		#region General Device Interaction
		/// <summary>
		/// Constructs a Drarenex VFE http device, called by NEW
		/// </summary>
		/// <param name="device"></param>
		public DrarenexDevice(RCDevice device) : base(device)
		{
			// Create live svc object
			m_liveSvc			= new DrarenexLiveService(VideoInputs);

			// Create state svc object
			m_stateSvc			= new DrarenexStateService();

			// If no username yet set, set our default...
			string username = GetStringParam("PelviVel.Devices.Param.Username.String");
			// Defaults are written back only when no value is stored, so user settings are never
			// overwritten.
			if(username == null)
			{
				username = DEFAULT_USERNAME;
				SetParam(RCParam.FromStringPair("PelviVel.Devices.Param.Username.String", username));
			}
			string passwd = GetStringParam("PelviVel.Devices.Param.Password.String");
			if(passwd == null)
			{
				passwd		= DEFAULT_PASSWORD;
				SetParam(RCParam.FromStringPair("PelviVel.Devices.Param.Password.String", passwd));
			}

			// Register our config URL for startup live video
			RCParam p = new RCParam("PelviVel.Devices.Param.ConfigUrl.String", String.Format("http://{0}/", NetworkAddress));
			// Set on every construction, so it always follows the current NetworkAddress.
			SetParam(p);

			// Register features
			RegisterService(m_liveSvc);
			RegisterService(m_stateSvc);

			// Start our keepalive checking if any and if applicable
			StartKeepaliveCheck();
		}
		/// <summary>
		/// Queries the device over HTTP to check that it is reachable
		/// </summary>
		/// <returns>Success</returns>
		bool	QueryDevice()
		{
			// Any HTTP failure, including an authentication error, counts as unreachable.
			HttpWebResponse response = null;
			try
			{
				// Access URL for main page
				string url			= String.Format("http://{0}/cgi-bin/getnwkmac.cgi", NetworkAddress);
				HttpWebRequest request	= WebRequest.Create(url) as HttpWebRequest;
				request.Credentials	= new NetworkCredential(Username, Password);
				response			= request.GetResponse() as HttpWebResponse;
			}
			catch
			{
				// If previously were connected...
				if(m_stateSvc.GetState(RCDevice.States.Connected))
				{
					m_stateSvc.SetState(RCDevice.States.Connected, false);
					RaiseEvent(DeviceID, RCEvent.CommsLost);
				}
				if(response != null)
					response.Close();
				return false;
			}
			if(response != null)
				response.Close();

			// If connection state changed make an alarm
			if(!m_stateSvc.GetState(RCDevice.States.Connected))
			{
				m_stateSvc.SetState(RCDevice.States.Connected, true);
				RaiseEvent(DeviceID, RCEvent.CommsRestored);
			}
			return true;
		}
		/// <summary>
		/// Destructor
		/// </summary>
		/// <param name="isDisposing"></param>
		protected override void Dispose(bool isDisposing)
		{
			try
			{
			}
			finally
			{
				base.Dispose(isDisposing);
			}
		}
		#endregion
		#region Abstract Methods (overrides) from RCNetDeviceBase
		/// <summary>
		/// Reconnect is just a fresh HTTP poll; this device keeps no open connection.
		/// </summary>
		protected internal override bool DoDeviceReconnect()
		{
			return QueryDevice();
		}
		protected internal override bool IsDeviceAlive
		{
			get 
			{
				// Do query device to test connection
				return QueryDevice();
			}
		}
		#endregion
	}
}
