namespace JaldeMex.CCTV.Client
{
	#region References

	using System;
	using System.Threading;

	using JaldeMex.CCTV.Utility;

	#endregion

	#region RCProgressPoller

	/// <summary>
	/// Polls a service for the progress of one long running call and hands each value to a
	/// progress handler. The caller passes ProgressID to the service call and disposes the
	/// poller when the call returns.
	/// </summary>
	internal sealed class RCProgressPoller : IDisposable
	{
		#region Construction

		public RCProgressPoller(IRCClientService service, RCProgressHandler handler, object userParam, object sender)
		{
			m_service = service;
			m_handler = handler;
			m_userParam = userParam;
			m_sender = sender;
			m_progressID = RCObject.GetNewID();
			m_timer = new Timer(OnPollTimer, null, PollInterval, PollInterval);
		}

		#endregion

		#region Data members

		private const int PollInterval = 1000;

		private IRCClientService m_service;
		private RCProgressHandler m_handler;
		private object m_userParam;
		private object m_sender;
		private string m_progressID;
		private Timer m_timer;
		private object m_sync = new object();

		#endregion

		#region Properties

		/// <summary>
		/// The ID the service reports the progress under.
		/// </summary>
		public string ProgressID { get { return m_progressID; } }

		#endregion

		#region Polling

		/// <summary>
		/// The service only knows the ID once the call using it has started, so a failed poll is
		/// logged and the next tick tries again.
		/// </summary>
		private void OnPollTimer(object state)
		{
			// A tick still running when the next one fires is not overlapped.
			if(!Monitor.TryEnter(m_sync)) return;
			try
			{
				if(m_timer == null) return;
				RCProgress progress = m_service.GetProgress(m_progressID);
				if(progress != null)
					m_handler(m_sender, new RCProgressEventArgs(progress, m_userParam));
			}
			catch(Exception e)
			{
				LOG.DEBUG(false, "Failed to get progress {0}: {1}", m_progressID, e.Message);
			}
			finally
			{
				Monitor.Exit(m_sync);
			}
		}

		#endregion

		#region IDisposable

		public void Dispose()
		{
			lock(m_sync)
			{
				if(m_timer != null)
				{
					m_timer.Dispose();
					m_timer = null;
				}
			}
		}

		#endregion
	}

	#endregion
}
