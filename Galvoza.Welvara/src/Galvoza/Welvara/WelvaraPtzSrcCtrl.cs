using System;
using System.Net;

using Galvoza.Shared;
using Galvoza.Core.Logging;
using Galvoza.Core.Media;
using Galvoza.Core.Ptz;
using Galvoza.Core.Utilities;
using Welvara.net.openstack.Core.Providers.NET;

namespace Galvoza.Welvara
{
	/// <summary>
	/// PTZ control of a Welvara camera's source. The camera is moved through its
	/// PositioningControl SOAP service, so only the "direct" protocol is offered: SetDirection
	/// (pan, tilt, zoom) is sent as SetVelocity.
	/// </summary>
	internal class WelvaraPtzSrcCtrl : BasePtzSrcCtrl
	{
		private NetNode m_controlAddr;
		private PositioningControl m_positioning;

		public WelvaraPtzSrcCtrl(KeyframeRequestHandler handler, NetNode controlAddr) : base(handler)
		{
			m_controlAddr = controlAddr;
		}

		protected override bool EnablePtzChannel()
		{
			lock (this)
			{
				if (m_positioning == null)
				{
					m_positioning = new PositioningControl();
					m_positioning.Url = "http://" + m_controlAddr.ToString() + "/control/PositioningControl-1";
					ServicePoint servicePoint = ServicePointManager.FindServicePoint(new System.Uri(m_positioning.Url));
					servicePoint.Expect100Continue = false;
				}
			}
			return true;
		}

		protected override bool DisablePtzChannel()
		{
			lock (this)
			{
				if (m_positioning != null)
				{
					m_positioning.Dispose();
					m_positioning = null;
				}
			}
			return false;
		}

		protected override void OnSendPtzData(object sender, byte[] buffer)
		{
			LOG.WARN("Welvara PTZ takes no serial protocol data");
		}

		protected override string[] FilterProtocols(string[] protocols)
		{
			return new string[] { PARAMS.PTZ_IP_DIRECT };
		}

		[PtzControl(PtzCommands.SetDirection)]
		private object SetDirection(string control, object value)
		{
			double[] argvs = value as double[];
			PositioningControl positioning = m_positioning;
			if (argvs == null || argvs.Length < 3 || positioning == null)
			{
				return false;
			}

			Velocity velocity = new Velocity();
			velocity.x = (int)argvs[0];
			velocity.xSpecified = true;
			velocity.y = (int)argvs[1];
			velocity.ySpecified = true;
			velocity.z = (int)argvs[2];
			velocity.zSpecified = true;
			positioning.SetVelocity(velocity);
			return true;
		}
	}
}
