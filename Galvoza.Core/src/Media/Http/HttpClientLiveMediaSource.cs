/*
 * Streams live images from a remote HTTP server in one of three transfer modes, while subclasses
 * supply RequestImage and ProcessImageData. StartStreaming opens an HttpClientSession whose events
 * arrive in OnConnectionEvent. In plain client pull, each delivered reply triggers the next
 * request. In server push, a single request is sent on a reused session. In throttled pull, a
 * dedicated thread paces requests to the frame rate and waits on m_evImageRcv for each reply. The
 * session, the request thread and the flags are guarded by SyncRoot, and Dispose stops streaming
 * before it closes the session and the event.
 */
#define CS_LOGGING_SDK
namespace Galvoza.Core.Media.Http
{
    using System;
    using System.Net;
    using System.Threading;
    using System.Collections.Generic;

	using Galvoza.Core.Logging;
    using Galvoza.Core.Utilities;
    using Galvoza.Core.Messaging;

    public abstract class HttpClientLiveMediaSource : BaseMedSrc
    {
		/// <summary>
		/// Auto-reset, so each Set releases exactly one wait of the throttled request thread. It is
		/// signaled by a delivered reply, a network error, a failed request or stopping.
		/// </summary>
		protected AutoResetEvent m_evImageRcv = new AutoResetEvent(false);

		private HttpClientSession m_httpConn;

		private int m_nCamera;
		private NetNode     m_remAddr;
		private bool        m_fReuseConnection;
		private HTTP_TRANSFER_MODE m_nTransferMode;
		private double      m_nFrameRate;
		/// <summary>
		/// Truncated to whole milliseconds: 15 fps gives 1000 / 15 = 66.67, stored as 66. It stays
		/// 0 for a zero or negative frame rate, so throttled requests then follow each other as
		/// fast as replies allow.
		/// </summary>
		private double		m_nWaitTimeMS;
		private string		m_strPassword;
		private string		m_strUsername;
		private bool		m_fActive;
		private bool		m_fRunning;
		private Thread		m_reqThread;
		private string[]    m_cookieJar;

		/// <summary>
		/// When set, the next throttled cycle restarts the pacing deadline from the current time
		/// instead of continuing the old schedule.
		/// </summary>
		protected bool      m_fResync;

		/// <summary>
		/// Random starting point for session IDs. GetNewID increments it atomically, so instances
		/// built on different threads get distinct IDs; the value wraps past int.MaxValue.
		/// </summary>
		private static int  sm_idStart = RandGen.Next();
		protected int	    m_nID = GetNewID();

		protected abstract void ProcessImageData(MessageTransport msgTrans, TransportEvent transEv, WebMessage httpMsg);
		protected abstract void RequestImage();

		//
		// Public Accessors
		//
		protected string Username { get { return m_strUsername; } }
		protected string Password { get { return m_strPassword; } }
			
		protected int SessionID { get { return m_nID; } }
		protected int CameraID { get { return m_nCamera; } }
		protected double Framerate { get { return m_nFrameRate; } }
		protected NetNode RemoteAddress { get { return m_remAddr; } }
		protected HTTP_TRANSFER_MODE TransferMode { get { return m_nTransferMode; } }

		public HttpClientLiveMediaSource(
			string strName, 
			MediaDescription medDesc, 
			HTTP_TRANSFER_MODE nSourceType,
			bool fChannelReuse,
			NetNode remAddr,
			int nCamera,
			double nFPS,
			string strUserName, string strPassword) : base(strName, medDesc)
		{
			this.InitTimeout = Timeout.Infinite;
			this.CleanUp = false;

			if (remAddr == null) throw new ArgumentNullException();

			m_nTransferMode    = nSourceType;
			m_fReuseConnection = fChannelReuse;
			m_nFrameRate       = nFPS;

			m_strPassword  = strPassword;
			m_strUsername  = strUserName;

			if(m_nFrameRate > 0) 
				m_nWaitTimeMS = (int)(1000.0 / m_nFrameRate);

			// Port 0 becomes 80, the standard HTTP port, set on the passed object itself.
			if (remAddr.Port == 0) remAddr.Port = 80;

			m_remAddr  = remAddr;
			m_nCamera = nCamera;
		}

		protected override bool IsStarted
		{
            get { lock(this.SyncRoot) { return m_fRunning; } }
		}

		/// <summary>
		/// The source disposes itself once its last sink detaches. The base call sits in finally,
		/// so it runs even if Dispose throws.
		/// </summary>
		protected override void OnSinkDetach()
		{
			try
			{
				if (this.SinkCount == 0)
				{
					Dispose();
				}
			}
			finally
			{
				base.OnSinkDetach();
			}
		}

		protected override void Dispose(bool fDisposing)
		{
            lock(this.SyncRoot)
			{
				try
				{
					if (!this.IsDisposed)
					{
						if (fDisposing)
						{
							// Stopping comes first so the request thread leaves its loop before
							// the event it waits on is closed.
							StopStreaming();

							if (m_httpConn != null)
							{
								m_httpConn.Dispose();
								m_httpConn = null;
							}

							if (m_evImageRcv != null)
							{
								m_evImageRcv.Close();
								m_evImageRcv = null;
							}
						}
					}
				}
				finally
				{
					base.Dispose (fDisposing);
				}			
			}
		}

		protected override void StartStreaming()
		{
			// Set before the first request: its reply, which may come at once, checks it to
			// request the next image.
			m_fRunning = true;

			switch (m_nTransferMode)
			{
				case HTTP_TRANSFER_MODE.CLIENT_PULL:
					this.CreateHTTPClient();
					this.RequestImage();
					break;
				case HTTP_TRANSFER_MODE.CLIENT_PULL_THROTTLED:
					this.StartThrottledClientPull();
					break;
				case HTTP_TRANSFER_MODE.SERVER_PUSH:
					// Push mode forces connection reuse, so the single session is kept rather than
					// replaced.
					m_fReuseConnection = true;
					this.CreateHTTPClient();
					this.RequestImage();
					break;
			}
		}

		protected void StopStreaming()
		{
			switch (m_nTransferMode)
			{
				case HTTP_TRANSFER_MODE.CLIENT_PULL_THROTTLED:
					StopThrottledClientPull();
					break;
				case HTTP_TRANSFER_MODE.SERVER_PUSH:
					break;
				case HTTP_TRANSFER_MODE.CLIENT_PULL:
					break;
			}

			m_fRunning = false;
		}

		private void StartThrottledClientPull()
		{
            lock(this.SyncRoot)
			{
				m_fActive = true;
				m_reqThread = new Thread(new ThreadStart(RunImageRequestThread));
				m_reqThread.Start();
			}
		}

		protected void StopThrottledClientPull()
		{
            lock(this.SyncRoot)
			{
				m_fActive = false;
				// Wakes the request thread if it is blocked waiting for a reply, so it sees
				// m_fActive false and exits.
				m_evImageRcv.Set();

				// Waiting releases SyncRoot, so the request thread can finish a call that needs it.
				while (m_reqThread != null)
				{
					Monitor.Wait(this.SyncRoot);
				}
			}
		}

		private void RunImageRequestThread()
		{
			try
			{
				ImageRequestThread();
			}
			finally
			{
				lock (this.SyncRoot)
				{
					// The field is cleared only if it still names this thread, so a thread from a
					// later start is not lost. PulseAll ends the wait loop in
					// StopThrottledClientPull.
					if (m_reqThread == Thread.CurrentThread) m_reqThread = null;
					Monitor.PulseAll(this.SyncRoot);
				}
			}
		}

		protected void CreateHTTPClient()
		{
            lock(this.SyncRoot)
			{
				if (m_httpConn != null)
				{
					// Cookies from the old session are carried into the new one, so server-set
					// state survives the reconnect.
					m_cookieJar = m_httpConn.Cookies;
					m_httpConn.Dispose();
				}

				m_httpConn = new HttpClientSession(
					m_remAddr, new OnHttpEvent(OnConnectionEvent), m_fReuseConnection,
					m_strUsername, m_strPassword);

				if (m_cookieJar != null) m_httpConn.Cookies = m_cookieJar;
			}
		}

		protected void ImageRequestThread()
		{
			// dtWatch is the deadline for the next request. At 10 fps each cycle sends a request,
			// sleeps a full 100 ms if the deadline is still ahead, moves the deadline on by 100
			// ms, then waits for the reply.
			DateTime dtWatch = DateTime.UtcNow.AddMilliseconds(m_nWaitTimeMS);

			while (m_fActive)
			{
				// Without reuse, every cycle gets a fresh session; with reuse, a session is
				// created only when none exists.
				if (!m_fReuseConnection) 
					CreateHTTPClient();
				else if (m_httpConn == null) 
					CreateHTTPClient();

				double nWaitTimeMS = m_nWaitTimeMS;

				// Resync, just in case
				if (m_fResync)
				{
					dtWatch = DateTime.UtcNow.AddMilliseconds(nWaitTimeMS);
					m_fResync = false;
				}

				try
				{
					RequestImage();
				}
				catch(Exception e)
				{
					LOG.ERROR_SDK("ImageRequestThread: Failed to RequestImage! {0}", e.Message);
					// No reply will come for a failed request, so the wait below must not block.
					m_evImageRcv.Set();
				}

				TimeSpan ts = dtWatch - DateTime.UtcNow;
				// Once replies run late and the deadline has passed, the sleep is skipped so
				// requests catch up, while the deadline keeps advancing one interval per cycle.
				if (ts.TotalMilliseconds > 0)
				{
					Thread.Sleep((int)nWaitTimeMS);
				}

				// Calculate next expected send time
				dtWatch = dtWatch.AddMilliseconds(nWaitTimeMS);

				m_evImageRcv.WaitOne();
			}
		}

		protected virtual void SendURIRequest(string reqStr)
		{
			// Holding SyncRoot keeps the session from being replaced mid-send. Errors are logged
			// and rethrown to the caller.
			lock (this.SyncRoot)
			{
				try
				{
					m_httpConn.SendRequest(reqStr);
				}
				catch(Exception e)
				{
					LOG.ERROR_SDK("HttpClientLiveMediaSource: Failed to send URI request {0} [{1}]",
						reqStr, e.Message);

					throw;
				}
			}
		}

		protected virtual void SendURIRequest(string reqStr, List<WebHeaderField> fields)
		{
			lock (this.SyncRoot)
			{
				try
				{
					m_httpConn.SendRequest(reqStr, fields);
				}
				catch(Exception e)
				{
					LOG.ERROR_SDK("HttpClientLiveMediaSource: Failed to send URI request {0} [{1}]",
						reqStr, e.Message);

					throw;
				}
			}
		}

		/// <summary>
		/// Replaces the session with a new one that keeps the cookies, then waits for a reply. A
		/// null response or a missing request counts as a timeout, and any status other than OK
		/// throws. Only a successful response is disposed here.
		/// </summary>
		protected virtual void GetURIResponse(string reqStr)
		{
			lock (this.SyncRoot)
			{
				try
				{
					// Create client
					CreateHTTPClient();

					// Send request and get response
					DateTime dtGet1 = DateTime.UtcNow;
					WebMsgResponse respMsg = m_httpConn.GetResponse(reqStr);
					if(respMsg == null || respMsg.WebRequest == null)
					{
						LOG.INFO_SDK("Timed out receiving response for '{0}' in {1} ms", 
							reqStr, (DateTime.UtcNow - dtGet1).TotalMilliseconds.ToString("f3"));
						throw (new ApplicationException("Failed to receive HTTP response!"));
					}

					if (respMsg.WebResponse.StatusCode != (uint)WebStatusCodes.WSC_OK)
					{
						LOG.INFO_SDK("Invalid status code: {0}", respMsg.WebResponse.StatusCode);
						throw (new ApplicationException("Error response received: " + respMsg.WebResponse.StatusCode));
					}

					respMsg.Dispose();
				}
				catch(Exception e)
				{
					LOG.ERROR_SDK("HttpClientLiveMediaSource: Failed to connect to {0} [{1}]",
						reqStr, e.Message);

					throw;
				}
			}
		}

		private static int GetNewID() 
		{
			return Interlocked.Increment(ref sm_idStart);
		}

		protected void OnConnectionEvent(MessageTransport msgTrans, TransportEvent transEv, WebMessage httpMsg)
		{
			switch (transEv)
			{
				case TransportEvent.TE_MSG_DELIVERED:
				{
					try
					{
						// Plain pull chains requests: each delivered reply sends the next request
						// before its own data is processed. The finally still processes the data
						// if that request throws, and the exception then propagates.
						if(m_nTransferMode == HTTP_TRANSFER_MODE.CLIENT_PULL && m_fRunning)
						{
							if (!m_fReuseConnection) 
								CreateHTTPClient();
							RequestImage();
						}
					}
					finally 
					{
						ProcessImageData(msgTrans, transEv, httpMsg);

                        // In throttled mode, this releases the request thread's wait only after
                        // the image has been processed.
                        if (m_nTransferMode == HTTP_TRANSFER_MODE.CLIENT_PULL_THROTTLED && m_fRunning)
						    m_evImageRcv.Set();
					}
					break;
				}
				case TransportEvent.TE_NETWORK_ERROR:
				{
					LOG.ERROR_SDK("HttpClientLiveMediaSource: Network has error occurred!");

					// Releasing the wait on a network error lets the throttled loop retry instead
					// of hanging. Other transport events are ignored.
					if (m_nTransferMode == HTTP_TRANSFER_MODE.CLIENT_PULL_THROTTLED && m_fRunning)
						m_evImageRcv.Set();
				}
				break;
			}
		}
    }
}
