using System;

using Galvoza.Shared;
using Galvoza.Core.Logging;
using Galvoza.Core.Media;
using Galvoza.Core.Ptz;
using Galvoza.Core.Utilities;

namespace Galvoza.Welvara
{
	/// <summary>
	/// PTZ sink of a Welvara camera (/welvara/&lt;camera&gt;/ptz/sink/&lt;n&gt;): each data packet
	/// holds a PTZ command as the IP PTZ protocol serialises it (PTZXMLCommand), carried out by a
	/// WelvaraPtzSrcCtrl on the camera's control address with the "direct" protocol.
	/// </summary>
	internal sealed class WelvaraPtzSink : BaseMedSink
	{
		private WelvaraPtzSrcCtrl m_ctrl;

		public WelvaraPtzSink(string name, NetNode controlAddr) : base(name)
		{
			// the camera's SOAP control port, as WelvaraSource sets it
			controlAddr.Port = 49152;
			m_ctrl = new WelvaraPtzSrcCtrl(null, controlAddr);
			((IMediaSourceControl)m_ctrl).Control(PtzCommands.EnablePTZ, true);
			m_ctrl.SetProtocol(PARAMS.PTZ_IP_DIRECT);
		}

		protected override bool ImplCanHandle(MediaDescription desc)
		{
			return desc.MajorType == MediaMajorType.MMT_DATA;
		}

		protected override void ImplControlSink(MediaSnkCtrl ctrl, object data)
		{
		}

		protected override void ImplSendMedia(MediaPacket mPacket)
		{
			PTZXMLCommand cmd = PTZXMLCommand.Deserialise(mPacket.PayLoadDataCopy);
			if (cmd.Command == PTZXMLType.SetDirection)
			{
				m_ctrl.SetDirection(cmd.Pan, cmd.Tilt, cmd.Zoom);
			}
			else
			{
				LOG.WARN("Welvara PTZ serves no " + cmd.Command + " command");
			}
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					((IMediaSourceControl)m_ctrl).Control(PtzCommands.EnablePTZ, false);
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
