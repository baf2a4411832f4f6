using System;
using Galvoza.Core.Utilities;

namespace Galvoza.Lorvalia
{
	// Answers a device's timeout warning: a request on the control connection shows the device
	// that the registration is still in use, so it keeps it.
	internal class LorvaliaRefresh : IDisposable
	{
		private LorvaliaTcpConnection m_ctrlConn;
		private NetNode m_source;

		// The scheduler is not needed: the refresh is sent at once
		internal LorvaliaRefresh(LorvaliaTcpConnection tcpConn, CSScheduler sched, NetNode source)
		{
			m_ctrlConn = tcpConn;
			m_source = source;
		}

		internal void Refresh()
		{
			if (m_ctrlConn == null)
				return;

			LorvaliaMessKeepaliveReq msg = new LorvaliaMessKeepaliveReq();
			msg.DestinationEndPoint = m_source;
			msg.Write = false;

			// Send with no response required
			m_ctrlConn.SendMessage(msg, false);
		}

		public void Dispose()
		{
			m_ctrlConn = null;
			m_source = null;
		}
	}
}
