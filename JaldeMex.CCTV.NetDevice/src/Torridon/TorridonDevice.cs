using System;
using System.Net;
using System.Net.Sockets;

using Galvoza.Core.Utilities;

namespace JaldeMex.CCTV.NetDevice.Torridon
{
	/// <summary>
	/// Tab indexes 0 to 3 fix the prompt order, because RCDevConfigParams sorts by TabIndex. The
	/// local port default "13121" matches DEFAULT_LOCAL_PORT.
	/// </summary>
	[RCNetDevice(TorridonDevice.DevTypeID)]
	[RCDevConfigUsername(0, false)]
	[RCDevConfigPassword(1, false)]
	[RCDevConfigNetworkAddress(2)]
	[RCDevConfig("PromptLocalPort", 3, "PelviVel.Devices.Param.LocalPort.Integer", false, "13121")]
	internal sealed class TorridonDevice : RCNetDeviceBase
	{
		public const string DevTypeID = "76E57D6BE59046318F602E86A7876E0B";

		private const int DEFAULT_LOCAL_PORT = 13121;
		private const int DEFAULT_REMOTE_PORT = 13121;
		private const string DEFAULT_REMOTE_PORT_AS_STRING = "13121";
		private const string DEFAULT_USERNAME = "admin";
		private const string DEFAULT_PASSWORD = "password";

		private TorridonCustomService m_customSvc;
		private TorridonBMSClient m_client;

		/// <summary>
		/// Registers the custom event service, resolves credentials and endpoints, then logs in.
		/// Any failure is logged and rethrown, so no device is built half-connected.
		/// </summary>
		public TorridonDevice(RCDevice device) : base(device)
		{
			string addr = null;
			try{
				// Construct the services we need
				m_customSvc = new TorridonCustomService();
				RegisterService(m_customSvc);

				// Get the name and password info
				string username = GetStringParam("PelviVel.Devices.Param.Username.String");
				// Only null falls back to the default; an empty username or password is passed on
				// as is.
				if (username == null) { username = DEFAULT_USERNAME; }
				string password = GetStringParam("PelviVel.Devices.Param.Password.String");
				if (password == null) { password = DEFAULT_PASSWORD; }
				
				// Create an endpoint
				addr = GetStringParam("PelviVel.Devices.Param.NetworkAddress.String");
				// A null or empty address gets an ArgumentException, which the first catch below
				// logs and rethrows unwrapped.
				if (string.IsNullOrEmpty(addr))
				{
					throw new ArgumentException("Invalid Device Address");
				}

				// A port of 0 means the address carried none, so the remote port is forced to
				// 13121.
				NetNode remoteNode = new NetNode(addr);
				// Force the remote port to the correct port number if it's empty
				if (remoteNode.Port == 0)
				{
                    //<!--@@KLUDGE since there is no port-->
                    remoteNode.Port = DEFAULT_REMOTE_PORT;
				}

				// Create an endpoint for the local connection (0.0.0.0)
				NetNode localNode;
				// Any failure reading the local port falls back to the remote port number, not to
				// DEFAULT_LOCAL_PORT.
				try
				{
					localNode = new NetNode(GetParam("PelviVel.Devices.Param.LocalPort.Integer").AsInt32);
				}
				catch (Exception) // Assume we couldn't get the port..
				{
					localNode = new NetNode(remoteNode.Port);
				}

				// Create our torridon class
				m_client = new TorridonBMSClient(username, password, localNode, remoteNode);
				// Register for alarm events
				m_client.AlarmReceived += OnAlarmReceived;
				// Both handlers are attached before Login, so they are in place when the client
				// starts delivering.
				m_client.ActionReceived += OnActionReceived;
				m_client.Login();
			}
			catch (ArgumentException e) {
				LOG.ERROR(true, "Could not initialize device: {0}", e.Message);
				throw e;
			}
			catch (Exception e) {
				LOG.ERROR(true, "Could not initialize device: {0}: Reason: {1}", addr, e.Message);
				throw new Exception(string.Format("Could not initialize device: {0}: Reason: Unexpected exception", addr), e);
			}
		}

		#region Event management
		private void OnActionReceived(TAction action, string id){
		}

		/// <summary>
		/// The event name is "link:device:endpoint" before CustomEventName; link "3", device "7",
		/// endpoint "2" gives "3:7:2". The first custom service index that can raise it supplies
		/// sourceID. Alarms no index accepts are only logged.
		/// </summary>
		private void OnAlarmReceived(TAlarm alarm, string id){		//id - Link ID is the link id that raised the alarm
			// Find out whether we support this event or not using the attributes
			string eventName = string.Format("{0}:{1}:{2}",id, alarm.Device, alarm.Endpoint) ;
			eventName = RCConst.CoreEvents.CustomEventName(eventName);
			//<!--@@KLUDGE: its a little dubious creating a new ID for a pre-existing event-->
			string sourceID = null;
			for (int i = 0; i < m_customSvc.Count; i++)
			{
				if (m_customSvc.CanRaiseEvent(i, eventName))
				{
					sourceID = m_customSvc.GetDeviceID(i);
					break;
				}
			}
			if (sourceID == null)
			{
				LOG.INFO(true, "Ignoring custom alarm {0}", eventName);
				return;
			}
			// The UTC offset is taken from the local time zone at the alarm's own time, so a
			// daylight-saving change is respected.
			RCEvent evt = new RCEvent(
				RCObject.GetNewID(),
				new RCTimestamp(alarm.Timestamp, TimeZone.CurrentTimeZone.GetUtcOffset(alarm.Timestamp)),
				eventName,
				//<!--@@KLUDGE (Is there no base device you can use?!)-->
				alarm.Device,	// deviceID
				"UnknownLocation", // device Location
				"UnknownUsername", // username
				sourceID,
				alarm.Parameters);

			RaiseEvent(evt);
		}
		#endregion

		#region Destruction

		/// <summary>
		/// Logout runs whether or not isDisposing is true, and before the base dispose.
		/// </summary>
		protected override void Dispose(bool isDisposing){
			if (m_client != null) m_client.Logout();
			base.Dispose(isDisposing);
		} 

		#endregion
	}
}
