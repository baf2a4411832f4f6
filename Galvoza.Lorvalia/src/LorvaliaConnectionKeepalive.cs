/*
 * Sends periodic keepalive requests over an existing TCP connection. Start sends one request
 * carrying the session ID to the source node without waiting for a reply, then schedules
 * OnKeepaliveTime after Interval milliseconds, which repeats the send and reschedules itself. The
 * cycle continues until disposal, or until a send throws: the exception is rethrown and no further
 * send is scheduled. Dispose cancels the pending schedule under the lock and drops the connection
 * and scheduler references.
 */
using System;
using Galvoza.Core.Media;
using Galvoza.Core.Logging;
using Galvoza.Core.Utilities;
using Galvoza.Core.Messaging;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Lorvalia
{
	// This class sends the periodic keepalive message
	internal class LorvaliaConnectionKeepalive : IDisposable
	{
		private const int KEEPALIVE_INTERVAL = 2000;

		private LorvaliaTcpConnection m_ctrlConn;
		private uint m_sessionid;
		private NetNode m_source;

		private CSScheduler m_sched;
		private CSScheduleArgs m_schedArgs;
		private int m_interval = KEEPALIVE_INTERVAL;

		private bool m_fDisposed = false;
		private SafeLock m_lock = new SafeLock();
		internal SafeLock SyncRoot
		{
			get{return m_lock;}
		}
		internal int Interval
		{
			// A new value takes effect only at the next reschedule. For example, setting 5000
			// after Start leaves the already scheduled 2000 ms send in place, and only the sends
			// after it use 5000.
			get { return m_interval;}
			set { m_interval = value;}
		}

		internal LorvaliaConnectionKeepalive(LorvaliaTcpConnection tcpConn, CSScheduler sched, NetNode source, uint sessionid)
		{
			m_sched = sched;
			m_sessionid = sessionid;
			m_source = source;
			m_ctrlConn = tcpConn;
		}

		internal void Start()
		{
			Refresh();
		}

		private void Refresh()
		{
			if(m_fDisposed)
				return;

			LorvaliaMessKeepaliveReq msg = new LorvaliaMessKeepaliveReq();
			msg.DestinationEndPoint = m_source;
			msg.SessionID = m_sessionid;
			msg.Write = false;

			try
			{
				// Send with no response required
				m_ctrlConn.SendMessage(msg, false);
			}
			catch(Exception)
			{
				//connection lost.  throw exception
				throw;
			}
				
			// Reschedule the next keepalive
			if(m_sched != null)
				m_schedArgs = m_sched.Schedule(System.DateTime.UtcNow.AddMilliseconds(m_interval), new CSScheduleCallback(OnKeepaliveTime), this);
		}

		private void OnKeepaliveTime(CSScheduleArgs schedArgs)
		{
			Refresh();

		}

		public void Dispose()
		{
			GC.SuppressFinalize(this);
			InternalDispose(true);
		}

		~LorvaliaConnectionKeepalive()
		{
			InternalDispose(false);
		}

		protected void InternalDispose(bool fDisposing)
		{
			using(SyncRoot.Enter())
			{
				if(!m_fDisposed)
				{
					if(fDisposing)
					{
						// If Start never ran, or the scheduler was null, there is no pending entry
						// to cancel.
						if(m_schedArgs != null)
						{
							m_sched.Cancel(m_schedArgs);
							m_schedArgs = null;
						}

						m_ctrlConn = null;
						m_sched = null;
					}

					m_fDisposed = true;
				}
			}
		}
	}
}
