/*
 * Live source for one recorder camera, built on VelmevexBaseSource. It attaches a
 * VelmevexPtzControl bound to the same address, session and camera number as its control
 * interface.
 */
using Galvoza.Core;
using Galvoza.Core.Logging;
using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;
using Galvoza.Core.Ptz;

using Galvoza.NetMedEx.Utility;


namespace Galvoza.Velmevex
{
	class VelmevexLiveVideoSource : VelmevexBaseSource
	{
		public VelmevexLiveVideoSource(string strSourceID, int nCameraNumber, NetNode remoteControlAddress, ISourceTable srcTable, VelmevexSession session, string strUserName, string strPassword)
			: base(strSourceID, nCameraNumber, remoteControlAddress, srcTable, session, strUserName, strPassword)
		{
			SetControlInterface(new VelmevexPtzControl(remoteControlAddress, session, nCameraNumber));
		}
		/// <summary>
		/// Adds nothing to the base disposal.
		/// </summary>
		protected override void Dispose(bool fDisposing)
		{
			base.Dispose(fDisposing);
		}
	}
}
