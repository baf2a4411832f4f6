/*
 * Live service whose inputs are the sessions of a RapidGateway device. Sessions are assigned from
 * outside, and Count is 0 until then. Each index gives an RTSP target from its session's
 * connection string and a name from the session name. CheckSessionCount and CheckSessionChanged
 * replace the stored state and report whether the count or the token changed.
 */
using System;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Devices;
using JaldeMex.CCTV.NetDevice.RapidGateway;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.NetDevice.Galvoza
{
	internal sealed class RapidGatewayLiveService : RCLiveServiceBase
	{
		public const int RTSPStandard = 554;

		#region Members
		
		private RapidGatewaySess[] m_sessions = null;
		private string m_token;
		private int m_rtspPort = 554;
		
		#endregion Members

		#region Constructors
		public RapidGatewayLiveService() : base() { }
		#endregion Constuctors

		#region Properties
		private RapidGatewayDev Device
		{
			// Null when the attached device is not a RapidGatewayDev.
			get { return base.Device as RapidGatewayDev; }
		}

		private RapidGatewayServer GatewayServer
		{
			get { return Device.GatewayServer; }
		}
		#endregion Properties

		#region Methods
		protected override int GetInputID(int index)
		{
			ParamCheck.WithinRange(0L, index, this.Count);
			return index;
		}

		protected override string GetDeviceTarget(int index)
		{
			ParamCheck.WithinRange(0L, index, this.Count);

			// Uses RTSPPort rather than the RTSPStandard constant, so a changed port applies here.
			string rtspLive = string.Format("/mediastream/RTSP/TCP/{0}:{1}/video/source{2}", Device.NetworkAddress, RTSPPort, m_sessions[index].ConnectionString);
			return rtspLive;
		}

		protected override string GetDeviceName(int index)
		{
			// When sessions are missing or the index is past the end, this falls back to the base
			// name instead of failing.
			if (m_sessions != null && index < m_sessions.Length)
			{
				return string.Format("{0}/{1}/{2}", Device.FullName, RCConstLookup.GetLocalizedPlural(DeviceType), m_sessions[index].Name);
			}
			else
			{
				return base.GetDeviceName(index);
			}
		}

		public override int Count
		{
			get
			{
				return ((null == m_sessions))
					? 0
					: m_sessions.Length;
			}
		}

		public int RTSPPort
		{
			get { return m_rtspPort; }
			set { m_rtspPort = value; }
		}

		public RapidGatewaySess[] Sessions
		{
			get { return m_sessions; }
			set { m_sessions = value; }
		}

		public bool CheckSessionCount(RapidGatewaySess[] sessions)
		{
			// Sessions must already be set, because the old length is read. The new array replaces
			// the old one in both branches.
			if (sessions.Length != m_sessions.Length)
			{
				m_sessions = sessions;
				return true;
			}
			else
			{
				m_sessions = sessions;

				return false;
			}
		}

		public bool CheckSessionChanged(RapidGatewayInfo info)
		{
			// m_token starts as null, so the first non-null token counts as a change.
			if (m_token != info.Token)
			{
				m_token = info.Token;
				return true;
			}

			return false;
		}
		#endregion Methods
	}
}
